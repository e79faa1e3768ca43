/*
 * Rune element roles, from None at 0 through Other at 4.
 */
namespace SelviTor.Client
{
    public enum RuneElementFunction
    {
        None = 0,
        Collection,
        Equipped,
        Battle,
        Other
    }
}
