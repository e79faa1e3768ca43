/*
 * Dungeon difficulty, from Normal 0 to Hell 2, and the dungeon progression state values.
 */
namespace SelviTor.Engine
{
    public enum DungeonDifficulty
    {
        Normal = 0, 
        Nightmare, 
        Hell
    }

    public enum DungeonState
    {
        Locked,
        Open,
        Completed,
        Previous
    }
}
