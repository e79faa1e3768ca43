/*
 * Roles a hero element can take, numbered in declaration order from None at 0 through Selected at
 * 12.
 */
namespace SelviTor.Client
{
    public enum HeroElementFunctions
    {
        None = 0,
        Collection,
        FusionCollection,
        Fusion,
        Battle,
        PartyCollection,
        Party,
        FriendCollection,
        SellCollection,
        ComboPreview,
        MonsterPreview,
        Other,
        Selected
    }
}
