namespace TorvaRio.DataSheets.Google
{
	/// <summary>
	/// This class mimics the JSON passed back from 
	/// device/user verification code request.
	/// 
	/// {
	/// "device_code" : "DEVICE_CODE_PLACEHOLDER", 
	/// "user_code" : "USER_CODE_PLACEHOLDER", 
	/// "verification_url" : "https://accounts.google.com/o/oauth2/device/usercode", 
	/// "expires_in" : 1800, 
	/// "interval" : 5
	/// }
	/// 
	/// </summary>
	class GoogleAuthUserCodeResponse
	{
		public string device_code; 
		public string user_code; 
		public string verification_url; 
		/// <summary>
		/// Both time values are in seconds.
		/// </summary>
		public int expires_in; 
		public int interval; 
	}
}
