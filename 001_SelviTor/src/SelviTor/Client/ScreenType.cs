namespace SelviTor.Client
{
    /// <summary>
    /// None is 0 and the rest number by declaration order up to HeroLimitUp_NEW at 43. Inserting a
    /// screen shifts every later value.
    /// </summary>
    public enum ScreenType
    {
        None = 0,
        BattlePreparation,
        Battle,
        BattlePause,
        DungeonSelection,
        End,
        Info,
        Loss,
        MainMenu,
        Result,
        Start,
        PlayerCreation,
        Player,
        Victory,
        World,
        HeroCollection,
        HeroInfo,
        HeroFusion,
        HeroFusionResult,
        HeroEvolve,
        HeroEvolveResult,
        Options,
        DungeonReward,
        DungeonDeath,
        HeroSell,
        Shop,
        Summon,
        SummonSoft,
        SummonHard,
        HeroRune,
        Loading,
        HeroMenu,
        HeroSummon,
        SummonResult,
        Reinforcements,
        Intro,
        InitialHeroSelection,
        Map,
        Friends,
        Achievements,
        Settings,
        Events,
        Capsule,
        HeroLimitUp_NEW
    }
}
