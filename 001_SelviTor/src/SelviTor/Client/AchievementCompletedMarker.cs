/*
 * Counts the achievements whose stage is Completed, checking the daily list first and then the
 * persistent list of achievements in progress. Marker uses the result to show or hide the badge,
 * set its text and drive its animator. When there is no metagame the count is zero.
 */
using UnityEngine;
using System.Collections;
using SelviTor.Engine;
using System.Collections.Generic;

namespace SelviTor.Client
{
    public class AchievementCompletedMarker : CollectableMarker
    {
        public override int Count
        {
            get
            {
                int count = 0;
                if (metagame == null)
                    return count;
                // Check daily
                IEnumerable<AchievementDataId> achievmentList = metagame.GetAchievementsInProgress(AchievementType.Daily, string.Empty);
                // Only completed entries are counted. For example, three daily achievements with
                // one completed, plus two persistent achievements that are both completed, give 1
                // + 2 = 3.
                foreach (AchievementDataId aId in achievmentList)
                {
                    if (metagame.GetAchievementStage(aId) == AchievementStage.Completed)
                        count++;
                }

                // Check achievements
                achievmentList = metagame.GetAchievementsInProgress(AchievementType.Persistent, string.Empty);
                foreach (AchievementDataId aId in achievmentList)
                {
                    if (metagame.GetAchievementStage(aId) == AchievementStage.Completed)
                        count++;
                }

                return count;
            }
        }
    }
}
