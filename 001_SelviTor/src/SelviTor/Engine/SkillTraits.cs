/*
 * Defines spell targeting categories with explicit values zero to six, and SpecialSkills, a
 * bit-flag set of seven effects. In that set, All combines every bit and equals 127.
 */
namespace SelviTor.Engine
{
    public enum SpellType
    {
        OffensiveSingle = 0,
        OffensiveArea = 1,
        DefensiveSingle = 2,
        DefensiveArea = 3,
        TransferringSingle = 4,
        OffDefArea = 5,
        Support = 6
    }

    [System.Flags]
    public enum SpecialSkills
    {
        None = 0,
        Stun = 1 << 0,
        Enrage = 1 << 1,
        Freeze = 1 << 2,
        Curse = 1 << 3,
        Heal = 1 << 4,
        DrainLife = 1 << 5,
        Regeneration = 1 << 6,
        All = Stun | Enrage | Freeze | Curse | Heal | DrainLife | Regeneration
    }
}
