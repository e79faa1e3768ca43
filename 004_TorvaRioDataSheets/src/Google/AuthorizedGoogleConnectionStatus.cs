namespace TorvaRio.DataSheets.Google
{
	/// <summary>
	/// The states of AuthenticatedGoogleConnection; Update handles the request of the current one.
	/// </summary>
	public enum AuthorizedGoogleConnectionStatus
	{
		UNINITIALIZED,
		REQUESTING_AUTH_USER_CODE,
		WAITING_FOR_USER_CODE_VERIFICATION,
		CHECKING_FOR_USER_CODE_VERIFICATION,
		REFRESHING_TOKEN,
		API_REQUEST_IN_PROGRESS,
		READY,
		ERROR
	}
}
