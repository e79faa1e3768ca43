namespace GooglePlayGames
{
    using System;

    /// <summary>
    /// Provides tokens for accessing resources for the currently signed in user.
    /// </summary>
    internal interface TokenClient
    {
        /// <summary>
        /// The email address of the currently authenticated player, if available.
        /// </summary>
        string GetEmail();

        /// <summary>
        /// Gets the OAuth 2.0 Access Token for the signed-in account.
        /// </summary>
        string GetAccessToken();

        /// <summary>
        /// Gets the OpenID Connect ID token for the currently signed in player.
        /// </summary>
        void GetIdToken(string serverClientId, Action<string> idTokenCallback);

        /// <summary>
        /// Sets an optional rationale to present to the user when asking for particular OAuth 2.0
        /// scopes. May be ignored on platforms that do not present a consent dialog to the user.
        /// </summary>
        void SetRationale(string rationale);
    }
}
