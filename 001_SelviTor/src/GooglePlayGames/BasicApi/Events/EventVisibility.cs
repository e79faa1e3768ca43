#if UNITY_ANDROID && !UNITY_EDITOR
namespace GooglePlayGames.BasicApi.Events
{
    /// <summary>
    /// Visibility of an event.
    /// </summary>
    public enum EventVisibility
    {
        /// <summary>
        /// The event is not revealed on the Events page.
        /// </summary>
        Hidden = 1,

        /// <summary>
        /// The event is revealed on the Events page.
        /// </summary>
        Revealed = 2
    }
}
#endif // UNITY_ANDROID && !UNITY_EDITOR
