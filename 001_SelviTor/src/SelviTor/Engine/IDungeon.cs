/*
 * Read-only view of a dungeon: its config data, its current state and the id of its area.
 */
using SelviTor.Engine.Config;

namespace SelviTor.Engine
{
    public interface IDungeon
    {
        DungeonData DungeonData { get; }

        DungeonState DungeonState { get; }

        AreaDataId AreaId { get; }
    }
}
