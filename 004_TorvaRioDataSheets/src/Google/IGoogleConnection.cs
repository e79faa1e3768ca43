namespace TorvaRio.DataSheets.Google
{
	/// <summary>
	/// A connection to Google that GoogleSheets sends its requests through: anonymous
	/// (AnonymousGoogleConnection) or signed in (AuthenticatedGoogleConnection).
	/// </summary>
	public interface IGoogleConnection
	{
	}
}
