/*
 * Manages a fusion selection: one target hero plus a list of sacrifice heroes, built up and
 * cleared through the coroutines that ProcessAction dispatches by action type. TryFusion charges
 * gold based on levels and sums the sacrifices' fusion experience with an element bonus. It then
 * removes the sacrifices, scales the experience by a random success multiplier, levels the target,
 * saves and advances achievements. The target id and the sacrifice list are state shared across
 * calls, so a fusion uses whatever earlier add and remove actions left behind. Most routines
 * report through yielded events: InfoEvent for notifications and a result event at the end.
 */
using System.Collections;
using System.Collections.Generic;
using SelviTor.Engine.Config;
using SelviTor.Engine.Messages;
using UnityEngine.Events;

namespace SelviTor.Engine.Impl
{
    internal class FusionEngine
    {
        private Metagame metagame;
        private readonly SelviTorConfig conf;

        private IRandomState random;
        /// <summary>
        /// HeroId.Empty means no target is chosen, and TryFusion refuses to run until one is set.
        /// </summary>
        private HeroId targetHeroId = HeroId.Empty;
        /// <summary>
        /// Sacrifices are kept in the order added. A hero appears at most once because
        /// TryAddToFusion checks IsFusionHero first.
        /// </summary>
        private List<HeroId> fusionHeroes = new List<HeroId>();

        public FusionEngine(SelviTorConfig c, Metagame m, INoiseVal noise)
        {
            conf = c;
            metagame = m;
            random = noise.ToRng();
        }

        /// <summary>
        /// Lists heroes that can still be chosen. Heroes already in the sacrifice list are skipped,
        /// and party members are skipped only once at least one sacrifice exists. The current
        /// target is not filtered out here.
        /// </summary>
        public IEnumerable<HeroId> FusionReadyHeroIds
        {
            get
            {
                List<HeroId> heroIds = new List<HeroId>();
                foreach (HeroId heroId in metagame.CollectedHeroes)
                {
                    //can't fuse with a party member
                    if (metagame.IsPartyMember(heroId) && fusionHeroes.Count > 0)
                        continue;
                    //can't add a hero twice for fusion
                    if (IsFusionHero(heroId))
                        continue;

                    heroIds.Add(heroId);
                }
                return heroIds;
            }
        }

        public HeroId TargetHeroId
        {
            get { return targetHeroId; }
        }

        public IEnumerable<HeroId> FusionHeroIds
        {
            get { return fusionHeroes.ToArray(); }
        }

        private bool IsFusionHero(HeroId heroId)
        {
            foreach (HeroId id in fusionHeroes)
            {
                if (id == heroId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Dispatches on the concrete action type and yields the chosen routine's enumerator. An
        /// action of any other type yields nothing.
        /// </summary>
        internal IEnumerator ProcessAction(FusionAction action)
        {
            if (action is TryAddToFusionAction)
            {
                yield return TryAddToFusion((TryAddToFusionAction)action);
            }
            else if (action is TryFusionAction)
            {
                yield return TryFusion((TryFusionAction)action);
            }
            else if (action is RemoveFromFusionAction)
            {
                yield return RemoveFromFusionRoutine((RemoveFromFusionAction)action);
            }
            else if (action is ClearFusionAction)
            {
                yield return ClearFusion((ClearFusionAction)action);
            }
        }

        internal IEnumerator TryAddToFusion(TryAddToFusionAction action)
        {
            HeroId heroId = action.HeroId;
            bool result = true;
            string reason = string.Empty;

            //add target hero for fusion
            if (action.IsTargetHero)
            {
                // A hero already in the sacrifice list cannot become the target.
                if (!IsFusionHero(heroId)) // invalid hero, added as a sacrifice
                {
                    //if target hero already selected, remove it
                    if (!targetHeroId.IsEmpty())
                    {
                        if (targetHeroId != heroId) // invalid hero, added as target already
                        {
                            // The new target is set before the old one is removed. Reset is passed
                            // as false so the removal leaves targetHeroId alone, and replace as
                            // true marks the event as a swap.
                            HeroId prevTargetHeroId = targetHeroId;
                            targetHeroId = heroId;
                            yield return RemoveFromFusion(prevTargetHeroId, true, true, false);
                            reason = "Successfully added target hero for fusion!";
                        }
                        else
                        {
                            result = false;
                            reason = "Hero already added as a target!";
                        }
                    }
                    else
                    {
                        targetHeroId = heroId;
                        reason = "Successfully added target hero for fusion!";
                    }
                }
                else
                {
                    result = false;
                    reason = "Hero already added as a sacrifice!";
                }
            }
            else if (action.ForceFail)
            {
                // ForceFail makes a sacrifice request fail without touching any state.
                result = false;
                reason = "Forced Fail";
            }
            else
            {
                //can't have more than maxsac
                if (fusionHeroes.Count >= conf.globals.MaxFusionSacrifices)
                {
                    // The limit is checked before the duplicate check, so a full list reports the
                    // limit even for a hero that was already added.
                    object[] descriptionVariables = new object[] { conf.globals.MaxFusionSacrifices };
                    yield return new InfoEvent { NotificationId = (NotificationDataId)"Fusion.MaxSacrifices", DescriptionVariables = descriptionVariables };
                    result = false;
                    reason = "Maximun number of heroes selected for fusion!";
                }
                //can't add a hero twice for fusion
                else if (IsFusionHero(heroId))
                {
                    // This check and the target check below keep one hero from filling two roles.
                    result = false;
                    reason = "Already added for fusion!";
                }
                //can't add the target hero as a sacrifice
                else if (targetHeroId == heroId)
                {
                    result = false;
                    reason = "Already added as target hero!";
                }
                //is the hero in party?
                else
                {
                    // A party member without IgnoreParty yields a notification carrying two
                    // callbacks into GameExts.TryAddToFusion for the same hero. It then ends with
                    // yield break, so no AddToFusionEvent is sent for this attempt.
                    if(metagame.IsPartyMember(heroId) && !action.IgnoreParty)
                    {
                        UnityAction[] calls = new UnityAction[] 
                        {
                            () => GameExts.TryAddToFusion((IGame)metagame.game, action.HeroId, action.IsTargetHero, true),
                            () => GameExts.TryAddToFusion((IGame)metagame.game, true, action.HeroId, action.IsTargetHero, true)
                        };
                        yield return new InfoEvent
                        {
                            NotificationId = (NotificationDataId)"Fusion.SacrificeInParty",
                            Calls = calls
                        };
                        result = false;
                        reason = "Can't add party member for fusion!";
                        yield break;
                    }
                    else
                    {
                        // With IgnoreParty set, the hero leaves the party first and only then
                        // joins the sacrifices.
                        if (metagame.IsPartyMember(heroId))
                        {
                            RemoveFromPartyAction removeFromPartyAction = new RemoveFromPartyAction { HeroId = heroId };
                            yield return metagame.RemoveFromPartyRoutine(removeFromPartyAction);
                        }

                        //actual process of adding the hero to fusion, no checks above failed
                        fusionHeroes.Add(heroId);
                        reason = "Successfully added hero for fusion!";
                    }
                }
            }

            // Computed after any addition, so it is true when this add filled the last slot.
            bool maxSacrifices = fusionHeroes.Count >= conf.globals.MaxFusionSacrifices;
            yield return new AddToFusionEvent { HeroId = action.HeroId, IsTargetHero = action.IsTargetHero, MaxSacrifices = maxSacrifices, Success = result, Reason = reason };
        }

        internal IEnumerator RemoveFromFusionRoutine(RemoveFromFusionAction action)
        {
            yield return RemoveFromFusion(action.HeroId, action.IsTargetHero, false, true);
        }

        /// <summary>
        /// For the target, reset false keeps targetHeroId, so a replacement set beforehand
        /// survives. For a sacrifice, the outcome depends only on the list being non-empty, not on
        /// whether this hero was in it.
        /// </summary>
        internal IEnumerator RemoveFromFusion(HeroId heroId, bool isTargetHero, bool replace = false, bool reset = true)
        {
            bool result;
            string reason;

            //remove target hero
            if (isTargetHero)
            {
                if (reset)
                    targetHeroId = HeroId.Empty;
                result = true;
                reason = "Successfully removed target hero from fusion!";
            }
            //remove a fusion hero
            else if (fusionHeroes.Count > 0)
            {
                fusionHeroes.Remove(heroId);
                result = true;
                reason = "Successfully removed hero from fusion!";
            }
            else
            {
                result = false;
                reason = "No heroes to remove from fusion!";
            }

            yield return new RemoveFromFusionEvent { HeroId = heroId, IsTargetHero = isTargetHero, Replace = replace, Success = result, Reason = reason };
        }

        internal IEnumerator TryFusion(TryFusionAction action)
        {
            //temporary result variables
            bool result = true;
            string reason = string.Empty;
            string reasonId = string.Empty;
            int levelsGained = 0;
            int initialExperience = 0;
            int experienceGained = 0;
            float successMultiplier = 1f;

            HeroId heroId = targetHeroId;
            // A copy, so clearing fusionHeroes later does not change the ids reported in the final
            // event.
            HeroId[] consumeHeroIds = fusionHeroes.ToArray();

            if (heroId.IsEmpty())
            {
                yield return new InfoEvent { NotificationId = (NotificationDataId)"Fusion_NotEnoughHeroes" };
                result = false;
                reason = "Need target hero for fusion!";
                reasonId = "NotEnoughHeroes";
            }
            else if (consumeHeroIds == null || consumeHeroIds.Length == 0)
            {
                yield return new InfoEvent { NotificationId = (NotificationDataId)"Fusion_NotEnoughHeroes" };
                result = false;
                reason = "Need at least one hero to fuse with!";
                reasonId = "NotEnoughHeroes";
            }
            else
            {
                Hero hero = metagame.GetHero(heroId);
                if (consumeHeroIds.Length < 1)
                {
                    yield return new InfoEvent { NotificationId = (NotificationDataId)"Fusion_NotEnoughHeroes" };
                    result = false;
                    reason = "Need at least one hero to fuse with!";
                    reasonId = "NotEnoughHeroes";
                }
                else
                {
                    //calculate gold price for fusion
                    int requiredGold = 0;
                    int playerGold = metagame.Player.Gold;
                    foreach (HeroId cHeroId in consumeHeroIds)
                    {
                        // Each sacrifice adds (target level + sacrifice level) times 100, or times
                        // 30 once the target is at max level. A level 5 target with two level 3
                        // sacrifices costs 2 × 8 × 100 = 1600 gold.
                        requiredGold += (metagame.GetHeroLevel(hero.Id) + metagame.GetHeroLevel(cHeroId)) * (metagame.IsHeroMaxLevel(hero.Id) ? 30 : 100);
                    }

                    if (metagame.Player.TryConsumeGold(requiredGold))
                    {
                        //calculate experience to gain from fusion
                        foreach (HeroId heroConsId in consumeHeroIds)
                        {
                            // An empty id among the sacrifices stops the experience loop and marks
                            // the fusion failed before any hero is removed.
                            if (heroConsId.IsEmpty())
                            {
                                result = false;
                                reason = "One of the heroes used in fusion is null!";
                                break;
                            }
                            else
                            {
                                // Sharing any element with the target raises a sacrifice's fusion
                                // experience by half, truncated to int, so 75 becomes 112.
                                float multiplier = metagame.GetHeroElements(heroConsId).HasAny(metagame.GetHeroElements(hero.Id)) ? 1.5f : 1;
                                experienceGained += (int)(metagame.GetHeroFusionExp(heroConsId) * multiplier);
                            }
                        }

                        if (result)
                        {
                            //remove fusion materials and save file
                            foreach (HeroId cHeroId in consumeHeroIds)
                            {
                                metagame.Player.HeroCollection.RemoveHero(cHeroId);
                            }

                            // Read before GiveExp so the event can show where the target's
                            // experience started.
                            initialExperience = hero.Experience;

                            //calculate success multiplier
                            switch (random.Next().GetBucket(10000, 6000, 3000, 1000))
                            {
                                case 0:
                                    successMultiplier = 1;
                                    break;
                                case 1:
                                    successMultiplier = 1.5f;
                                    break;
                                case 2:
                                    successMultiplier = 2;
                                    break;
                            }

                            //correct experienceGained by successMultiplier
                            experienceGained = (int)(experienceGained * successMultiplier);

                            //level up target hero, save list of changes
                            int prevLevel = hero.Level;
                            // GiveExp returns the number of levels gained, which is the amount
                            // each of the seven achievements below advances by. prevLevel is kept
                            // for the threshold checks.
                            levelsGained = hero.GiveExp(experienceGained);
                            metagame.Player.HeroCollection.SaveHeroCollection();
                            metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Upgrade01", levelsGained);
                            metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Upgrade02", levelsGained);
                            metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Upgrade03", levelsGained);
                            metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Upgrade04", levelsGained);
                            metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Trainer01", levelsGained);
                            metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Trainer02", levelsGained);
                            metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Trainer03", levelsGained);
                            TryProgressLevelAchievement("PowerPlay01", 20, hero.Level, prevLevel);
                            TryProgressLevelAchievement("PowerPlay02", 30, hero.Level, prevLevel);
                            TryProgressLevelAchievement("PowerPlay03", 40, hero.Level, prevLevel);

                            //Clear fusion heroes, but not the target
                            yield return ClearFusion(new ClearFusionAction{RemoveTargetHero = false});

                            reason = "Successfully fused heroes!";
                        }
                    }
                    else
                    {
                        result = false;
                        // Computed from the gold read before the charge attempt, so 1600 required
                        // with 1000 owned gives 600.
                        int missingGold = requiredGold - playerGold;
                        yield return new InfoEvent { NotificationId = (NotificationDataId)"Fusion_NotEnoughGold", DescriptionVariables = new object[] { missingGold } };

                    }
                }
            }

            // Sent on every path. The experience and level fields stay 0 when the fusion did not
            // complete.
            yield return new HeroFusionEvent { HeroId = heroId, ConsumeHeroIds = consumeHeroIds, InitialExperience = initialExperience, ExperienceGained = experienceGained, SuccessMultiplier = successMultiplier, LevelsGained = levelsGained, Success = result, Reason = reason, ReasonId = reasonId };
        }

        /// <summary>
        /// Advances an achievement only when this fusion crosses the level. With a target of 20,
        /// levels 18 → 21 count, but 20 → 23 do not, since 20 was already reached.
        /// </summary>
        private void TryProgressLevelAchievement(string achievementId, int targetLevel, int level, int prevLevel)
        {
            if (prevLevel < targetLevel && level >= targetLevel)
            {
                metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)achievementId);
            }
        }

        /// <summary>
        /// Always clears the sacrifices, while the target is cleared only when the action asks for
        /// it. Yields a single null.
        /// </summary>
        internal IEnumerator ClearFusion(ClearFusionAction action)
        {
            if (action.RemoveTargetHero)
            {
                targetHeroId = HeroId.Empty;
            }
            fusionHeroes.Clear();
            yield return null;
        }
    }
}
