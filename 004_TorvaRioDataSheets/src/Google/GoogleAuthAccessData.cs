namespace TorvaRio.DataSheets.Google
{
	/// <summary>
	/// This class mimics the data passed back from the finalized 
	/// (after user constraint) google connection, with 
	/// long-lived refresh token
	/// 
	/// {
	/// "access_token" : "ACCESS_TOKEN_PLACEHOLDER", 
		/// "token_type" : "Bearer", 
		/// "expires_in" : 3600, 
		/// "refresh_token" : "REFRESH_TOKEN_PLACEHOLDER", 
		/// }
		/// 
		/// </summary>
		class GoogleAuthAccessData
	{
		public string access_token; 
		public string token_type; 
		/// <summary>
		/// Time to live of access_token in seconds; it is stored but never checked.
		/// </summary>
		public int expires_in; 
		public string refresh_token; 
	}

}
