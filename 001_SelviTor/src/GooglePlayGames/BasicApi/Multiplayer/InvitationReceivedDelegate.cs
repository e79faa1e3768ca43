namespace GooglePlayGames.BasicApi.Multiplayer
{
    using GooglePlayGames;

    /// <summary>
    /// Be notified of invitations.
    /// </summary>
    /// <remarks> See
    /// <code>PlayGamesClientConfiguration.Builder.WithInvitationDelegate</code>
    /// </remarks>
    public delegate void InvitationReceivedDelegate(Invitation invitation,
                                                    bool shouldAutoAccept);
}
