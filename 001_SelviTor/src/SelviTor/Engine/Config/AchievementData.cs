/*
 * Plain configuration record for one achievement: goal, rank range, type and flags, rewards, and
 * links to prerequisites, the next achievement and dungeons.
 */
using SelviTor.Engine;

namespace SelviTor.Engine.Config {

    public class AchievementData {

        public AchievementDataId Id;
        public string Name;
        public string Description;
        public int Goal;
        public int MinRank;
        public int MaxRank;
        public AchievementType Type;
        public string PoolId;
        public bool OneTime;
        public bool Cumulative;
        public bool InDungeon;
        public int GoldReward;
        public int GemReward;
        public int ExperienceReward;
        public int HonorReward;
        public int SummonReward;
        public int RareSummonReward;
        /// <summary>
        /// Array fields start empty and id links start as the Empty id, so unset links read as
        /// empty rather than null.
        /// </summary>
        public AchievementDataId[] PrequisiteIds = new AchievementDataId[0];
        public AchievementDataId NextAchievementId = AchievementDataId.Empty;
        public DungeonId[] DungeonIds = new DungeonId[0];
        public HeroDataId HeroReward = HeroDataId.Empty;
    }
}
