/*
 * Ability effectiveness values: Neutral is 0, Good is 1, Bad is 2.
 */
namespace SelviTor.Engine
{
    public enum AbilityEffectiveness
    {
        Neutral = 0,
        Good, 
        Bad
    }
}
