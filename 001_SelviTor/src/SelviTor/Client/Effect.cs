/*
 * Effect categories numbered from 0 in declaration order, so HitEffect is 4.
 */
namespace SelviTor.Client
{
    public enum Effect
    {
        Ability = 0,
        Status,
        Other,
        AbilityCharge,
        HitEffect
    }
}
