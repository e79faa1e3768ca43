/*
 * Shard kinds: None is zero, Rune is one and Soul is two.
 */
namespace SelviTor.Engine
{
    public enum RuneShardType
    {
        None = 0,
        Rune,
        Soul
    }
    
}
