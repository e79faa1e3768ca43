/*
 * Carries out a hero evolve request as a coroutine. The hero must be at max level and have a next
 * form, every material entry must be covered by spare collected heroes, and the gold cost must be
 * payable, checked in that order. On success the matching spare heroes are removed and the hero
 * takes its next form. It may then be pulled from the party if the party cost now exceeds the
 * limit, four achievements advance and the collection is saved. Most failures yield an InfoEvent,
 * and every path ends with one HeroEvolveEvent that reports the outcome against the form the hero
 * had at the start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelviTor.Engine.Config;
using SelviTor.Engine.Messages;

namespace SelviTor.Engine.Impl
{
    internal class EvolutionEngine
    {
        private Metagame metagame;
        private readonly SelviTorConfig conf;

        public EvolutionEngine(SelviTorConfig c, Metagame m)
        {
            conf = c;
            metagame = m;
        }

        internal IEnumerator ProcessAction(TryEvolveAction action)
        {
            Player player = metagame.Player;
            HeroId heroId = action.HeroId;
            Hero hero = metagame.GetHero(heroId);
            // Captured before any change so the final event can look up the form the hero had when
            // the action started, even after EvolveHero has switched it.
            HeroDataId initialHeroDataId = hero.HeroDataId;

            //temporary result variables
            bool result = false;
            string reason = string.Empty;
            string reasonId = string.Empty;
            Dictionary<string, Tuple<string, int>> missingMaterials = new Dictionary<string, Tuple<string, int>>();

            if (hero.IsMaxLevel())
            {
                if (hero.TryGetNextFormData(out HeroDataId nextFormDataId))
                {
                    HeroDataId[] materialIds = hero.HeroData.EvolveMaterialIds;
                    int[] materialCounts = hero.HeroData.EvolveMaterialCounts;
                    // Sets result, reasonId and missingMaterials. A false result here skips the
                    // gold step, and the material message further down is built only when reasonId
                    // is "InsufficientMaterials".
                    CheckMaterialCounts(heroId, materialIds, materialCounts, out missingMaterials, out result, out reason, out reasonId);

                    if (result)
                    {
                        int requiredGold = hero.EvolveCost;
                        // Gold is taken only after the materials are confirmed, so a material
                        // shortfall never costs gold.
                        if (player.TryConsumeGold(requiredGold))
                        {
                            EvolveHero(hero, nextFormDataId, materialIds, materialCounts);

                            // Evolving can raise the party cost, so an evolved party member is
                            // removed when the total passes the player's current maximum. The
                            // removal routine is yielded before the success reason is set.
                            if (metagame.IsPartyMember(heroId) && metagame.CurrentPartyCost > player.CurrentPlayerProgressionData.MaxPartyCost)
                            {
                                RemoveFromPartyAction removeFromPartyAction = new RemoveFromPartyAction { HeroId = heroId };
                                yield return metagame.RemoveFromPartyRoutine(removeFromPartyAction);
                            }

                            reason = "Succesfully evolved hero!";
                        }
                        else
                        {
                            result = false;
                            // The gold was not consumed, so this is the shortfall: 500 required
                            // with 320 owned gives "180".
                            string missingGold = Utility.Str.Format("{0}", requiredGold - player.Gold);
                            reason = "Not enough gold for evolve! Missing " + missingGold + " gold!";
                            reasonId = "NotEnoughGold";
                            yield return new InfoEvent { NotificationId = (NotificationDataId)"Evolve_NotEnoughGold", DescriptionVariables = new object[] { missingGold } };
                        }
                    }
                }
                else
                {
                    result = false;
                    reason = "Hero doesn't have next form, evolve impossible!";
                    reasonId = "HeroNotEvolvable";
                    yield return new InfoEvent { NotificationId = (NotificationDataId)"Evolve_HeroNot_Evolvable" };
                }
            }
            else
            {
                result = false;
                reason = "Hero hasn't reached max level!" + Environment.NewLine + "Please use Fusion to level up!";
                reasonId = "HeroLevelInsufficient";
                yield return new InfoEvent { NotificationId = (NotificationDataId)"Evolve_HeroLevelInsufficient" };
            }

            if (result)
            {
                metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Evolutionist01");
                metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Evolutionist02");
                metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Evolutionist03");
                metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Evolutionist04");
                player.HeroCollection.SaveHeroCollection();
            }
            else if (reasonId == "InsufficientMaterials")
            {
                // Lists one line per missing material name with its tally, such as a newline
                // followed by "Name x 1". The same list without the heading is passed to the
                // notification.
                reason = "Insufficient fusion materials, missing:" + Environment.NewLine;
                string missingMaterials01 = string.Empty;
                foreach (Tuple<string, int> materialTuple in missingMaterials.Values)
                {
                    missingMaterials01 += Environment.NewLine + materialTuple.Item1 + " x " + materialTuple.Item2;
                }
                reason += missingMaterials01;
                yield return new InfoEvent { NotificationId = (NotificationDataId)"Evolve_InsufficientMaterials", DescriptionVariables = new object[] { missingMaterials01 } };
            }

            // Sent on every path, including the invalid-material case, which yields no InfoEvent
            // of its own.
            yield return new HeroEvolveEvent { HeroId = heroId, PreviousFormData = conf.heroes[initialHeroDataId], Success = result, Reason = reason, ReasonId = reasonId };
        }

        /// <summary>
        /// Counts spare copies of a material: collected heroes with the given data id. Party
        /// members are left out, and so is the hero being evolved, which can share the material's
        /// data id.
        /// </summary>
        internal int EvolveMaterialsOwned(HeroId heroId, HeroDataId materialId)
        {
            int result = 0;
            foreach (HeroId cHeroId in metagame.CollectedHeroes)
            {
                if (metagame.IsPartyMember(cHeroId))
                    continue;

                if (cHeroId == heroId)
                    continue;

                HeroDataId cHeroDataId = metagame.GetHeroDataId(cHeroId);
                if (cHeroDataId == materialId)
                    result++;
            }
            return result;
        }

        /// <summary>
        /// Checks each material entry in order and records shortages in missingMaterials. Earlier
        /// entries with the same id are subtracted from what is owned. For ids [A, A] with counts
        /// [2, 1] and two spare A heroes, the first entry passes (2 ≥ 2) and the second fails (2 −
        /// 2 = 0 &lt; 1).
        /// </summary>
        private void CheckMaterialCounts(HeroId heroId, HeroDataId[] materialIds, int[] materialCounts, out Dictionary<string, Tuple<string, int>> missingMaterials, out bool result, out string reason, out string reasonId)
        {
            missingMaterials = new Dictionary<string, Tuple<string, int>>();
            result = true;
            reason = string.Empty;
            reasonId = string.Empty;
            for (int i = 0; i < materialIds.Length; i++)
            {
                // Heroes that an earlier entry of the same material needs are not counted again.
                int materialsOwned = EvolveMaterialsOwned(heroId, materialIds[i]);
                for (int j = 0; j < i; j++)
                    if (materialIds[j] == materialIds[i])
                        materialsOwned -= materialCounts[j];
                //not enough materials owned for evolve, so we update missingMaterials dictionary
                if (materialsOwned < materialCounts[i])
                {
                    result = false;
                    if (conf.heroes.TryGetValue(materialIds[i], out HeroData materialData))
                    {
                        string materialName = materialData.Name;
                        // reasonId is set only while the dictionary is still empty, that is, on
                        // the first recorded shortage.
                        if (missingMaterials.Keys.Count == 0)
                            reasonId = "InsufficientMaterials";

                        //if this is the first missing material of this type, add it to the dictionary
                        if (!missingMaterials.TryGetValue(materialName, out Tuple<string, int> materialTuple))
                        {
                            // Keyed by material name. Each failing entry adds one to the tally for
                            // its name, whatever number of heroes it lacks.
                            missingMaterials.Add(materialName, new Tuple<string, int>(materialName, 1));
                        }
                        //if this is the nth missing material, update it in the dictionary
                        else
                        {
                            materialTuple = new Tuple<string, int>(materialTuple.Item1, materialTuple.Item2 + 1);
                            missingMaterials[materialName] = materialTuple;
                        }
                    }
                    else
                    {
                        // An unknown material id stops the check at once and replaces any earlier
                        // reasonId. ProcessAction then reports it only through the final event.
                        reason = "Evolve material data couldn't be found! MaterialId: " + (string)(SelvitorId)materialIds[i];
                        reasonId = "InvalidMaterialId";
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the heroes to spend for each entry, using the same exclusions as
        /// EvolveMaterialsOwned. It removes them only after every entry has been walked, and then
        /// evolves the hero.
        /// </summary>
        private void EvolveHero(Hero hero, HeroDataId nextFormDataId, HeroDataId[] materialIds, int[] materialCounts)
        {
            Player player = metagame.Player;

            //evolve is success remove the materials used
            // we can not remove while iterating an iterator of the same thing so instead we will collect all to be removed ID's then remove them
            // and while iterating we need to limit how much we take from the original list 
            List<HeroId> collectHeroIds = new List<HeroId>();
            for (int i = 0; i < materialIds.Length; i++)
            {
                HeroDataId materialHeroDataId = materialIds[i];
                int materialCount = materialCounts[i];
                int materialUsed = 0;
                foreach (HeroId cHeroId in metagame.CollectedHeroes)
                {
                    if (metagame.IsPartyMember(cHeroId))
                        continue;

                    if (cHeroId == hero.Id)
                        continue; // This is the evolving hero. which might be a material for itself.

                    HeroDataId cHeroDataId = metagame.GetHeroDataId(cHeroId);
                    if (cHeroDataId == materialHeroDataId && !collectHeroIds.Contains(cHeroId))
                    {
                        // Collect the Evolution materials to be removed
                        collectHeroIds.Add(cHeroId);
                        materialUsed++;
                        // Stops taking heroes once the required count for this material is
                        // reached. A later entry for the same data id skips heroes that were
                        // already collected, because collectHeroIds is checked.
                        if (materialUsed >= materialCount)
                            break;
                    }
                }
            }

            //remove the materials used
            foreach (var materialId in collectHeroIds)
            {
                player.HeroCollection.RemoveHero(materialId);
            }
            // Runs after the removals, so the hero is evolved only once its materials are gone
            // from the collection.
            hero.Evolve(nextFormDataId);
        }
    }
}
