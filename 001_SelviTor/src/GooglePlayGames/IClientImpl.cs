namespace GooglePlayGames
{
    using GooglePlayGames.Native.PInvoke;

    /// <summary>
    /// Abstract factory used by the <see cref="PlayGamesClientFactory"/> to build
    /// platform-specific implementations.
    /// </summary>
    internal interface IClientImpl
    {
        /// <summary>
        /// Each platform implementation supplies both the TokenClient and the PlatformConfiguration
        /// factories.
        /// </summary>
        TokenClient CreateTokenClient(bool reset);

        PlatformConfiguration CreatePlatformConfiguration();
    }
}
