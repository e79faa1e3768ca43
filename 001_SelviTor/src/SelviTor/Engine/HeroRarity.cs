/*
 * Hero rarity tiers: None is 0, and Common through Legendary are 1 to 4.
 */
namespace SelviTor.Engine
{
    public enum HeroRarity
    {
        None = 0, 
        Common, 
        Rare, 
        Epic, 
        Legendary
    }
}
