namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// The time span of the leaderboard.
    /// </summary>
    public enum LeaderboardTimeSpan
    {
        /// <summary>
        /// Values start at 1, so default(LeaderboardTimeSpan), which is 0, is not a named member.
        /// </summary>
        Daily = 1,
        Weekly = 2,
        AllTime = 3,
    }
}
