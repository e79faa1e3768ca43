namespace SelviTor.Engine
{
    /// <summary>
    /// What happened to a hero, as reported to analytics.
    /// </summary>
    public enum HeroEvent
    {
        Sell
    }
}
