/*
 * Config record for an area and its dungeon ids. NightmareDungeonIds starts as an empty array, not
 * null.
 */
namespace SelviTor.Engine.Config {
    public class AreaData {

        public AreaDataId Id;
        public string Name;
        public string Description;

        public DungeonId[] DungeonIds;
        public DungeonId[] NightmareDungeonIds = new DungeonId[] { };
    }
}
