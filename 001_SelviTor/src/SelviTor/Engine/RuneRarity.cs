/*
 * Rune rarities: None is zero, then Common through Unique are one to five.
 */
namespace SelviTor.Engine
{
    public enum RuneRarity
    {
        None = 0,
        Common,
        Rare,
        Epic,
        Legendary,
        Unique
    }
}
