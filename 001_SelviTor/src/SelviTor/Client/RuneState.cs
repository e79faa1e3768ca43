/*
 * Rune display states, from Empty at 0 through Unavailable at 5.
 */
namespace SelviTor.Client
{
    public enum RuneState
    {
        Empty = 0,
        Normal,
        Disabled,
        Highlighted,
        Locked,
        Unavailable
    }
}
