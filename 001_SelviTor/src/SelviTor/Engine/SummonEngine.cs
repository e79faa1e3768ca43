/*
 * Handles hero summon requests as enumerators that yield events. ProcessAction rejects the request
 * when the hero collection is full, then branches on the summon type. Soft and hard summons use a
 * free summon when the player has one. Otherwise, like material summons, they pay through
 * ShopEngine.UseCurrencyRoutine with the shop entry SummonHero plus the type name, giving a paid
 * SummonHero routine as the success action and an unpaid one as the failure action. The engine's
 * single random state supplies every roll.
 */
using System.Collections;
using System.Linq;

using SelviTor.Client.Tracking;
using SelviTor.Engine.Config;
using SelviTor.Engine.Impl;
using SelviTor.Engine.Messages;
using SelviTor.Utility;

namespace SelviTor.Engine
{
    internal class SummonEngine
    {
        private Metagame metagame;
        readonly SelviTorConfig conf;
        private IRandomState random;

        public SummonEngine(SelviTorConfig c, Metagame m, INoiseVal noise)
        {
            conf = c;
            metagame = m;
            random = noise.ToRng();
        }

        internal IEnumerator ProcessAction(SummonAction action)
        {
            // Check if hero collection is already full:
            if (metagame.Player.HeroCollection.CollectedHeroCount >= metagame.Player.HeroCollection.CollectionLimit) {
                yield return new InfoEvent {
                    NotificationId = (NotificationDataId)"Summon_MaximumHeroes"
                };
                yield return new SummonEvent {
                    HeroId = HeroId.Empty,
                    Success = false,
                    ReasonId = "Summon_MaximumHeroes",
                    Reason = "Maximum number of heroes reached!"
                };
                yield break;
            }

            switch (action.SummonType) {
                case SummonType.Soft:
                    yield return SummonHeroSoft(action);
                    break; 
                case SummonType.Hard:
                    yield return SummonHeroHard(action);
                    break;
                case SummonType.Material:
                    yield return SummonHeroMaterial(action);
                    break;
            }
        }

        IEnumerator SummonHeroSoft(SummonAction action)
        {
            if (metagame.Player.TryConsumeFreeSummon()) {
                Analytics.Instance.TrackSummon(action.SummonType, true, metagame.Player);
                yield return SummonHero(conf.globals.SoftSummonId, action);
            } else {
                Analytics.Instance.TrackSummon(action.SummonType, false, metagame.Player);
                // Both SummonHero routines are created here, but as iterators they do nothing
                // until enumerated. UseCurrencyRoutine yields only the one that matches the
                // payment result.
                yield return metagame.ShopEngine.UseCurrencyRoutine(
                    (ShopDataId)Str.Format("SummonHero{0}", action.SummonType), null, null, null,
                    SummonHero(conf.globals.SoftSummonId, action, true), SummonHero(conf.globals.SoftSummonId, action, false));
            }
        }

        IEnumerator SummonHeroHard(SummonAction action)
        {
            if (metagame.Player.TryConsumeFreeRareSummon()) {
                Analytics.Instance.TrackSummon(action.SummonType, true, metagame.Player);
                yield return SummonHero(conf.globals.HardSummonId, action);
            } else {
                Analytics.Instance.TrackSummon(action.SummonType, false, metagame.Player);
                yield return metagame.ShopEngine.UseCurrencyRoutine(
                    (ShopDataId)Str.Format("SummonHero{0}", action.SummonType), null, null, null,
                    SummonHero(conf.globals.HardSummonId, action, true), SummonHero(conf.globals.HardSummonId, action, false));            
            }
        }

        IEnumerator SummonHeroMaterial(SummonAction action)
        {
            Analytics.Instance.TrackSummon(action.SummonType, false, metagame.Player);
            yield return metagame.ShopEngine.UseCurrencyRoutine(
                (ShopDataId)Str.Format("SummonHero{0}", action.SummonType), null, null, null,
                SummonHero(conf.globals.MaterialSummonId, action, true), SummonHero(conf.globals.MaterialSummonId, action, false));
        }

        /// <summary>
        /// When enoughCurrency is false, it reports failure without rolling. When true, it checks
        /// the collection limit again, rolls a pool, creates and collects a hero, and adds 1 to
        /// three achievement counters. Every path ends by yielding a SummonEvent.
        /// </summary>
        IEnumerator SummonHero(SummonDataId summonDataId, SummonAction action, bool enoughCurrency = true)
        {
            var player = metagame.Player;
            var heroId = HeroId.Empty;
            var result = false;
            var reasonId = string.Empty;
            var reason = string.Empty;
            if (enoughCurrency) {
                if (player.HeroCollection.CollectedHeroCount < player.HeroCollection.CollectionLimit) {
                    SummonData summonData;
                    if (conf.summon.TryGetValue(summonDataId, out summonData)) {
                        // PoolChances weights out of 100 pick an index into Pools. The roll is
                        // drawn even on a first summon, so the random state advances the same way
                        // in both cases.
                        var index = random.Next().GetBucket(100, summonData.PoolChances);
                        // A saved flag is kept for each summon data id and defaults to 1 when
                        // absent. It is cleared only after a hero has been created, so a summon
                        // whose pool lookup fails keeps it set.
                        var firstSummon = EngineUtils.LoadInt(Str.Format("First{0}Summon", summonDataId), 1) == 1;
                        // if first summon, always get a hero from the first pool
                        var poolId = firstSummon ? summonData.FirstPool : summonData.Pools[index];
                        SummonPoolData poolData;
                        // An unknown pool id logs nothing and leaves result false, so the event
                        // reports failure with empty reasons.
                        if (conf.summonPools.TryGetValue(poolId, out poolData)) {
                            var baseHeroId = random.Next().PickOne(poolData.HeroIds);

                            // The hero is created with IsNew set to false and then collected by
                            // its id, with Summon as the source.
                            var hero = new Hero(conf, baseHeroId, metagame, random.Next()) {
                                IsNew = false
                            };
                            heroId = hero.Id;

                            player.CollectHero(hero.Id, HeroSource.Summon);

                            metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Recruiter01", 1);
                            metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Recruiter02", 1);
                            metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Recruiter03", 1);

                            result = true;

                            reason = Str.Format("Successful summon hero '{2}' aka '{3}' from pool '{0}' with a roll of {1}", poolId, 666, baseHeroId, hero.Name);

                            EngineUtils.SaveData(Str.Format("First{0}Summon", summonDataId), 0);
                        }
                    } else {
                        SelviTorGame.LogError("Couldn't find summon data for id {0}", summonDataId);
                    }
                } else {
                    reasonId = "Summon_MaximumHeroes";
                    reason = "Maximum number of heroes reached!";
                    yield return new InfoEvent {
                        NotificationId = (NotificationDataId)"Summon_MaximumHeroes"
                    };
                }
            } else {            
                // This is the path for the failure routine passed to UseCurrencyRoutine.
                reasonId = "Summon.NotEnoughCurrency";
                reason = "Not enough currency for summon!";
            }

            yield return new SummonEvent {
                HeroId = heroId,                
                Success = result,
                ReasonId = reasonId,
                Reason = reason
            };
        }
    }
}
