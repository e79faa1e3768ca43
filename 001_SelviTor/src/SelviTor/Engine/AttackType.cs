/*
 * Attack kinds numbered 0 to 3, with Melee first and Custom last.
 */
namespace SelviTor.Engine
{
    public enum AttackType
    {
        Melee = 0,
        Spell,
        Ranged,
        Custom
    }
}
