/*
 * Summarizes one area from the states of its dungeons, looked up through the dungeon engine.
 * Nothing is cached: each read of a property queries every dungeon again. Two derived values are
 * offered, an overall state and a star count.
 */
using SelviTor.Client;
using SelviTor.Engine.Config;
using SelviTor.Engine.Messages;
using SelviTor.Engine.Impl.Battle;

namespace SelviTor.Engine.Impl {
    class Area : IArea
    {
        readonly DungeonEngine dungeonEngine;
        public AreaData AreaData { get; private set; }


        public Area(AreaData ad, DungeonEngine dungeonEngine) 
        {
            AreaData = ad;
            this.dungeonEngine = dungeonEngine;
        }

        public AreaState GetAreaState
        {
            get
            {
                // Both flags start true and any dungeon that breaks one clears it. Locked is
                // checked before Completed, so an area with no dungeons is Locked. One Completed
                // and one Locked dungeon gives Open.
                bool allLocked = true;
                bool allCompleted = true;

                foreach (var d in AreaData.DungeonIds)
                {
                    var dungeon = dungeonEngine.GetDungeon(d);

                    if (dungeon.DungeonState != DungeonState.Locked)
                        allLocked = false;

                    if (dungeon.DungeonState != DungeonState.Completed)
                        allCompleted = false;
                }

                if (allLocked)
                    return AreaState.Locked;

                if (allCompleted)
                    return AreaState.Completed;

                return AreaState.Open;
            }
        }

        public int GetStarCount
        {
            get
            {
                // Gives 0 to 2 stars: one when every regular dungeon is Completed, which also
                // holds for an empty list, and one when every nightmare dungeon is Completed.
                var stars = 0;

                bool allCompleted = true;
                foreach (var d in AreaData.DungeonIds)
                {
                    var dungeon = dungeonEngine.GetDungeon(d);

                    if (dungeon.DungeonState != DungeonState.Completed)
                        allCompleted = false;
                }
                if (allCompleted)
                    stars++;


                allCompleted = true;
                // An empty nightmare list earns no star.
                if (AreaData.NightmareDungeonIds.Length > 0)
                {
                    foreach (var d in AreaData.NightmareDungeonIds)
                    {
                        var dungeon = dungeonEngine.GetDungeon(d);

                        if (dungeon.DungeonState != DungeonState.Completed)
                            allCompleted = false;
                    }
                }
                else
                    allCompleted = false;
                if (allCompleted)
                    stars++;


                return stars;
            }
        }

    }

}
