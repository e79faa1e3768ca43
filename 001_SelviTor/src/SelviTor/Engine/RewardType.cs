/*
 * Reward kinds, with Nothing as the zero and default value.
 */
namespace SelviTor.Engine
{
    public enum RewardType
    {
        Nothing,
        Monster,
        Gold,
        Rune,
        Item,
        Chest
    }
}
