/*
 * Monster categories: None, Normal, and five boss tiers, including a tutorial boss.
 */
namespace SelviTor.Engine
{
    public enum MonsterType
    {
        None,
        Normal,
        EarlyBoss,
        MidBoss,
        Boss,
        FinalBoss,
        TutorialBoss
    }
}
