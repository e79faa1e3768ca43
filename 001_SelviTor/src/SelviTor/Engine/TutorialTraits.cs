namespace SelviTor.Engine
{
    public enum SpeechBubbleAnchor
    {
        LeaderHero,
        PartyLeader,
    }

    public enum InfoPosition
    {
        Top,
        Bottom,
        Automatic,
        Center,
    }
    
    /// <summary>
    /// This is not a flags enum, so Both is a value of its own.
    /// </summary>
    public enum NotificationHideSetting
    {
        None,
        Cancel,
        Confirm,
        Both
    }

    public enum NotificationType
    {
        Timed,
        RequireConfirmation,
        YesNo,
        GemConfirmation,
        GoldConfirmation,
        Ok,
        EnergyConfirmation,
        Toggle,
        Alert
    }

    public enum NotificationPosition
    {
        Top,
        Middle,
        Bottom,
    }
    
    /// <summary>
    /// Finished is the first member, so it is 0 and default(TutorialStage). A zeroed field
    /// therefore reads as Finished.
    /// </summary>
    public enum TutorialStage
    {
        Finished,                   // Tutorial finished
        PlayerCreation,             // User creation page shown
        InitialHeroSelection,       // Not yet done hero selection
        TutorialDungeon,            // Tutorial dungeon in progress
        FirstDungeon,               // First dungeon in progress
        SecondDungeon               // Rest of tutorial availble in second dungeon
    }

    public enum TutorialSlideActivationType
    {
        OKButton,
        NextButton,
        GameAction,
    }
}
