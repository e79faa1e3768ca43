/*
 * Summon kinds, the parameter type of GetSummonCost: Soft, Hard and Material.
 */
namespace SelviTor.Engine
{
    public enum SummonType
    {
        Soft,
        Hard,
        Material
    }
}
