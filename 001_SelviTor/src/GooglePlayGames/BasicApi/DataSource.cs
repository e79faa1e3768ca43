namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// The data source of snapshots returned from <see
    /// cref="SavedGame.ISavedGameClient.OpenWithAutomaticConflictResolution"/>.
    /// </summary>
    public enum DataSource
    {
        /// <summary>
        /// ReadCacheOrNetwork is 0, so it is the default.
        /// </summary>
        ReadCacheOrNetwork,
        ReadNetworkOnly
    }
}
