/*
 * Element display states numbered 0 to 5 in declaration order, with Normal first.
 */
namespace SelviTor.Client
{
    public enum ElementStates
    {
        Normal = 0,
        Disabled,
        Highlighted,
        NotAvailable,
        Charging,
        Selected
    }
}
