/*
 * Room kinds: Normal plus the five boss tiers MonsterType lists, without None.
 */
namespace SelviTor.Engine
{
    public enum RoomType
    {
        Normal,
        EarlyBoss,
        MidBoss,
        Boss,
        FinalBoss,
        TutorialBoss
    }
}
