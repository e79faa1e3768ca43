/*
 * Traits as combinable bit flags, returned for heroes and monsters: nine single bits from 1 to
 * 256, so All equals 511.
 */
namespace SelviTor.Engine
{
    [System.Flags]
    public enum Traits
    {
        None = 0,
        Armored = 1 << 0,
        Divine = 1 << 1,
        Flying = 1 << 2,
        Magical = 1 << 3,
        Mechanical = 1 << 4,
        Piercing = 1 << 5,
        Regeneration = 1 << 6,
        Undead = 1 << 7,
        Ranged = 1 << 8,
        All = Armored | Divine | Flying | Magical | Mechanical | Piercing | Regeneration | Undead | Ranged
    }
}
