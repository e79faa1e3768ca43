/*
 * Runs shop purchases as enumerators that yield events and nested enumerators for a caller to
 * drive. ProcessAction dispatches on the action's runtime type. Gem packs add gems directly.
 * Energy and hero-limit purchases go through UseCurrencyRoutine, which looks up the shop entry's
 * gem, gold and honor costs, tries to take them from the player, runs success or failure callbacks
 * and nested routines, then fills in and yields a result event.
 */
using System;
using System.Collections;
using System.Linq;

using SelviTor.Client.Tracking;
using SelviTor.Engine.Config;
using SelviTor.Engine.Impl;
using SelviTor.Engine.Messages;
using SelviTor.Utility;

namespace SelviTor.Engine
{
    internal class ShopEngine
    {
        private Metagame metagame;
        readonly SelviTorConfig conf;

        public ShopEngine(SelviTorConfig c, Metagame m)
        {
            conf = c;
            metagame = m;
        }

        /// <summary>
        /// Types are tested in order and the first match wins; an action of any other type yields
        /// nothing.
        /// </summary>
        internal IEnumerator ProcessAction(ShopAction action)
        {
            if (action as BuyGemPackAction != null) {

                yield return BuyGemPack(((BuyGemPackAction)action));

            } else if (action as BuyFullEnergyAction != null) {

                yield return BuyFullEnergy(((BuyFullEnergyAction)action));

            } else if (action as IncreaseHeroLimitAction != null) {

                yield return IncreaseHeroLimit(((IncreaseHeroLimitAction)action));

            }
        }

        /// <summary>
        /// Charges the shop entry's three costs in one call. On success the calls run at once and
        /// then action is yielded. On failure, an InfoEvent names the first short currency if one
        /// is short, checking gems, then gold, then honor; failAction is yielded and failCalls run.
        /// A missing shop entry also counts as failure, with only Reason set. Nested routines are
        /// yielded as enumerators, so they run only as the caller drives them.
        /// </summary>
        internal IEnumerator UseCurrencyRoutine(ShopDataId shopDataId, ResultEvent resultEvent, Action[] calls, Action[] failCalls,
            IEnumerator action, IEnumerator failAction = null)
        {
            var result = false;
            var reasonId = string.Empty;
            var reason = string.Empty;
            ShopData shopData;
            if (conf.shop.TryGetValue(shopDataId, out shopData)) {

                if (metagame.Player.TryConsumeGemsGoldHonor(shopData.GemCost, shopData.GoldCost, shopData.HonorCost)) {
                    
                    if (calls != null) {
                        foreach (var call in calls) {
                            call();
                        }
                    }

                    result = true;
                } else {
                    if (metagame.Player.Gems < shopData.GemCost) {
                        reasonId = "NotEnoughGems";
                        yield return new InfoEvent {
                            NotificationId = (NotificationDataId)"NotEnoughGems",
                            DescriptionVariables = new object[] { shopData.GemCost, metagame.Player.Gems } };
                    } else if (metagame.Player.Gold < shopData.GoldCost) {
                        reasonId = "NotEnoughGold";
                        yield return new InfoEvent {
                            NotificationId = (NotificationDataId)"NotEnoughGold",
                            DescriptionVariables = new object[] { shopData.GoldCost, metagame.Player.Gold } };
                    } else if (metagame.Player.Honor < shopData.HonorCost) {
                        reasonId = "NotEnoughHonor";
                        yield return new InfoEvent {
                            NotificationId = (NotificationDataId)"NotEnoughHonor",
                            DescriptionVariables = new object[] { shopData.HonorCost, metagame.Player.Honor } };
                    }                
                }

            } else {                
                reason = Str.Format("Couldn't find shop data for '{0}'!", shopDataId);
            }

            if (action != null && result) {
                yield return action;
            }

            if (!result) {
                if (failAction != null) {
                    yield return failAction;
                }

                if (failCalls != null) {
                    foreach (var call in failCalls) {
                        call();
                    }
                }
            }

            // Callers that pass null, as the summon routines do, get no result event. Otherwise
            // the given event is filled in and yielded last.
            if (resultEvent != null) {
                resultEvent.Success = result;
                resultEvent.ReasonId = reasonId;
                resultEvent.Reason = reason;
                yield return resultEvent;
            }
        }

        /// <summary>
        /// No currency is charged here. The pack's GemGain is given, and a missing entry yields an
        /// event with Success false and Gems 0.
        /// </summary>
        IEnumerator BuyGemPack(BuyGemPackAction action)
        {
            int gems;
            var result = GetGemPack(action.PackId, out gems);
            if (result) {       
                metagame.Player.GiveGems(gems);
            }

            yield return new BuyGemPackEvent {
                Success = result,
                Gems = gems
            };
        }

        bool GetGemPack(ShopDataId gemPackId, out int gems)
        {
            ShopData shopData;
            if (conf.shop.TryGetValue(gemPackId, out shopData)) {
                gems = shopData.GemGain;
                return true;
            } else {
                gems = 0;
                return false;
            }
        }

        /// <summary>
        /// The player is given energy equal to the current progression's MaxEnergy. The action's
        /// callbacks are appended after that grant so they run after it, and its cancel callbacks
        /// run only if the purchase fails.
        /// </summary>
        IEnumerator BuyFullEnergy(BuyFullEnergyAction action)
        {
            var actions = new System.Action[] {
                () => metagame.Player.GiveEnergy(metagame.Player.CurrentPlayerProgressionData.MaxEnergy)
            };

            if (action.Callbacks != null) {
                actions = actions.Concat(action.Callbacks).ToArray();
            }

            yield return UseCurrencyRoutine((ShopDataId)"FullEnergy", new BuyFullEnergyEvent(), actions, action.CancelCallbacks, null);
        }

        /// <summary>
        /// There are no failure callbacks, but the result event still reports a failed purchase.
        /// </summary>
        IEnumerator IncreaseHeroLimit(IncreaseHeroLimitAction action)
        {
            var actions = new System.Action[] {
                () => metagame.Player.HeroCollection.IncreaseCollectionLimit()
            };

            yield return UseCurrencyRoutine((ShopDataId)"IncreaseHeroLimit", new IncreaseHeroLimitEvent(), actions, null, null);
        }
    }
}
