/*
 * Config record for one dungeon: its text, scene ids, rooms, costs, rewards, drop lists and rune
 * lists.
 */
namespace SelviTor.Engine.Config {
    public class DungeonData {

        public DungeonId Id;
        public string Name;
        public string Description;
        public Elements Element;

        public string IllustrationId;
        public string DungeonSceneId;

        public RoomDataId[] Rooms;
        public int ExpGain;
        public int EnergyCost;

        public MonsterDataId[] RareMonsters;
        public int[] ChanceToAppear;

        public ItemDataId[] ItemDrops;
        public RuneDataId[] RuneDrops;

        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public RuneRarity[] RuneRarities = new RuneRarity[] { };

        public RuneSetDataId[] RuneSetIds;
        
        public int CompletionGoldReward;

        /// <summary>
        /// Both ids start as Empty instead of null, so comparing them with == does not throw, and
        /// IsEmpty stays true until a value is assigned.
        /// </summary>
        public DungeonId NextDungeonId = DungeonId.Empty;
        public DungeonId NightmareId = DungeonId.Empty;
	}
}
