/*
 * Area progression states with implicit values: Locked 0, Open 1, Completed 2.
 */
namespace SelviTor.Engine
{
    public enum AreaState
    {
        Locked,
        Open,
        Completed
    }
}
