/*
 * Read-only view of an area that gives its config AreaData, its current AreaState and a star
 * count.
 */
using SelviTor.Engine.Config;

namespace SelviTor.Engine
{
    public interface IArea
    {
        AreaData AreaData { get; }

        AreaState GetAreaState { get; }

        int GetStarCount { get; }
    }
}
