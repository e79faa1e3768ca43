namespace Facebook.Unity.Mobile
{
    /// <summary>
    /// This adds mobile-only callbacks to IFacebookCallbackHandler. Each one receives its result as
    /// a serialized string, which the handler must parse before using.
    /// </summary>
    internal interface IMobileFacebookCallbackHandler : IFacebookCallbackHandler
    {

        /// <summary>
        /// Called when app invite request completes.
        /// </summary>
        /// <param name="message">Serialized result.</param>
        void OnAppInviteComplete(string message);

        /// <summary>
        /// Called when Facebook SDK fetches deferred app link.
        /// </summary>
        /// <param name="message">Serialized result.</param>
        void OnFetchDeferredAppLinkComplete(string message);

        /// <summary>
        /// Called when current access token is refreshed.
        /// </summary>
        /// <param name="message">Serialized result.</param>
        void OnRefreshCurrentAccessTokenComplete(string message);

    }
}
