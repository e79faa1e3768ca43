using System;
using UnityEngine;
using System.Collections;
using TorvaRio.DataSheets.Util;
using System.Collections.Generic;

namespace TorvaRio.DataSheets.Google
{
	/// <summary>
	/// An instance of this class will handle the fetching and saving of data to a users 
	/// Google data, including the their google docs. All data is stored in the user's own
	/// Google docs, so your game will not be needed to have a massive, and costly, backend 
	/// for anything like high scores (as it would be user saved data). This class takes 
	/// responsiblity for the google protocols to negotiate the connection. 
	/// 
	/// To view the data, they simple open the google sheet (USER's Google Drive -> 
	/// Docs -> NAME_OF_GAME -> USER_SAVED_DATA -> XXXX.google_doc) in their own browser. 
	/// (You can change that structure to the Document.google_doc and DesignData.google_doc
	/// only if you are using the "Classic" Data Sheets system).
	/// 
	/// Stores the access code in PlayerPrefs. 
	/// </summary>
	public class AuthenticatedGoogleConnection : IGoogleConnectionInternal
	{
		/// <summary>
		/// Token URL. 
		/// https://accounts.google.com/o/oauth2/device/code 
		/// Posted with key
		///		String	client_id	typically: "XXXXXXXXXXXX.apps.googleusercontent.com"
		///		String	scope	List of scopes. e.g. https://www.googleapis.com/auth/userinfo.email, https://www.googleapis.com/auth/userinfo.profile
		/// 
		/// returns: 
		/// {
		/// "device_code" : "DEVICE_CODE_PLACEHOLDER", 
		/// "user_code" : "USER_CODE_PLACEHOLDER", 
		/// "verification_url" : "https://accounts.google.com/o/oauth2/device/usercode", 
		/// "expires_in" : 1800, 
		/// "interval" : 5
		/// }
		/// </summary>
		const string oauthEndpoint = "https://accounts.google.com/o/oauth2/device/code";

		/// <summary>
		/// Where to post to get OAuth Tokens
		/// https://accounts.google.com/o/oauth2/token
		/// 
		/// Send one of three things in the post: 
		/// 
		/// Post from authentication
		///		String	client_id	
		///		String	client_secret	
		///		String	code	device_code from first step
		///		String	grant_type	 "http://oauth.net/grant_type/device/1.0"
		/// 
		/// Post from cached auth
		///		String	client_id
		///		String	client_secret
		///		String	refresh_token
		///		String	grant_type	:	refresh_token
		/// 
		/// Response
		/// {
		/// "access_token" : "ACCESS_TOKEN_PLACEHOLDER", 
		/// "token_type" : "Bearer", 
		/// "expires_in" : 3600, 
		/// "refresh_token" : "REFRESH_TOKEN_PLACEHOLDER", 
		/// }
		/// </summary>
		const string tokenEndpoint = "https://accounts.google.com/o/oauth2/token";

		/// <summary>
		/// Google scopes (for Docs API and Sheets API.)
		/// https://www.googleapis.com/auth/docs 
		/// https://www.googleapis.com/auth/spreadsheets
		/// </summary>
		const string googleScope = "https://www.googleapis.com/auth/docs https://www.googleapis.com/auth/spreadsheets https://spreadsheets.google.com/feeds";

		/// <summary>
		/// The preferences key that stores the refresh token for the cached user. 
		/// </summary>
		const string refreshTokenPref = "torvario_google_docs_refeshtoken"; 

		/// <summary>
		/// Sent in every token and user-code request.
		/// </summary>
		private string clientID; 
		private string clientSecret; 

		/// <summary>
		/// Only one request is tracked at a time; starting a new one replaces the old one whatever
		/// state it was in.
		/// </summary>
		private WWW activeRequest;

		// Time counter for waiting until verification code is successfully 
		// retrieved by the user. 
		private int updateDelayCounter; 

		#region Public Members
		public delegate void AuthUserCodeResponse(string userCodeUrl, string userCode); 

		#endregion 

		#region Private members
		Action<string> OnReady; 
		AuthUserCodeResponse OnReadyUserCodeResponse; 
		Action<bool> OnReadyAuthenticateWithCached; 
		#endregion

		#region Private data
		AuthorizedGoogleConnectionStatus status; 
		GoogleAuthUserCodeResponse userCodeResponse;
		GoogleAuthAccessData data; 
		System.Exception _exception;
		#endregion 

		#region public properties
		public AuthorizedGoogleConnectionStatus Status
		{
			get
			{
				return status;
			}
			private set
			{
				status = value;
			}
		}

		internal GoogleAuthUserCodeResponse UserCodeResponse
		{
			get
			{
				return userCodeResponse;
			}
			private set
			{
				userCodeResponse = value;
			}
		}

		internal GoogleAuthAccessData AccessData
		{
			get
			{
				return data;
			}
			private set
			{
				data = value;
			}
		}

		internal System.Exception ErrorException
		{
			get
			{
				return _exception;
			}
			private set
			{
				_exception = value;
			}
		}
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="TorvaRio.DataSheets.Google.AuthenticatedGoogleConnection"/> class.
		/// </summary>
		/// <param name="clientID">Client I.</param>
		/// <param name="clientSecret">Client secret.</param>
		public AuthenticatedGoogleConnection(string clientID, string clientSecret)
		{
			// Status decides which branch Update runs, so each request method sets it together
			// with activeRequest.
			Status = AuthorizedGoogleConnectionStatus.UNINITIALIZED; 
			this.clientID = clientID; 
			this.clientSecret = clientSecret; 
			this.updateCoroutineStarted = false;
		}

		public GoogleSheetDocumentEntry CreateDocumentEntryFromUrl(string url)
		{
			string urlTemplate = "https://spreadsheets.google.com/feeds/worksheets/{0}/private/full";
			string documentId = url.Substring ( url.IndexOf( "spreadsheets/d/" ) + "spreadsheets/d/".Length ); 
			if (documentId.IndexOf ("/") >= 0)
			{
				documentId = documentId.Substring( 0, documentId.IndexOf ("/") ); 
			}  
			return new GoogleSheetDocumentEntry() { Key = null, Name = null, WorksheetsRef = string.Format (urlTemplate, documentId) }; 
		}
		   
		private bool updateCoroutineStarted; 
		/// <summary>
		/// Call this function from within updateCoroutine: MonoBehaviour.StartCoroutine(googleConnection.UpdateCoroutine());
		/// </summary>
		public IEnumerator UpdateCoroutine()
		{
			Util.Dbg.Assert (updateCoroutineStarted == false, "Update Coroutine already started!"); 
			updateCoroutineStarted = true; 

			while(true)
			{
				// Unlike the anonymous connection, Update runs before the first wait, so polling
				// starts in the same frame the coroutine is started.
				Update (); 				
				yield return new WaitForEndOfFrame(); 
			}
		}

		/// <summary>
		/// Determines whether this instance has a cached session (saved refresh token).
		/// </summary>
		/// <returns><c>true</c> if this instance has cached session; otherwise, <c>false</c>.</returns>
		public bool HasCachedSession()
		{
			return PlayerPrefs.HasKey(refreshTokenPref); 
		}

		/// <summary>
		/// Checks for cached session and uses it to get a new accessToken. 
		/// OnReady bool true for success false for failure. 
		/// </summary>
		public void AuthenticateWithCachedSession(System.Action<bool> OnReady)
		{
			Util.Dbg.Assert (updateCoroutineStarted, "You must start UpdateCoroutine first! Call MonoBehaviour.StartCoroutine(UpdateCoroutine)"); 
			Status = AuthorizedGoogleConnectionStatus.REFRESHING_TOKEN;
			WWWForm form = new WWWForm (); 
			form.AddField("client_id", clientID); 
			form.AddField("client_secret", clientSecret); 
			// With no refresh token saved, GetString returns an empty string and the server should
			// reject the request, which leads to the false callback.
			form.AddField ("refresh_token", PlayerPrefs.GetString (refreshTokenPref)); 
			form.AddField ("grant_type", "refresh_token"); 
			activeRequest = new WWW(tokenEndpoint, form);
			this.OnReadyAuthenticateWithCached = OnReady;
		}

		/// <summary>
		/// Request a user code from the OAuth server. 
		/// This will result in a url and code to display -- and the user 
		/// must visit the url and enter the code. You will then poll for verification 
		/// success and finally have a 'refresh_token' which remains active until 
		/// the user changes the password or otherwise revokes access. 
		/// </summary>
		/// <param name="OnReady">On ready.</param>
		public void StartNewAuthentication(AuthUserCodeResponse OnReady)
		{
			Util.Dbg.Assert (updateCoroutineStarted, "You must start UpdateCoroutine first! Call MonoBehaviour.StartCoroutine(UpdateCoroutine)"); 
			RequestUserCode (OnReady);     	
		}

		/// <summary>
		/// Make a connection request to the given endpoint, using a GET request. 
		/// </summary>
		/// <param name="endpoint">Endpoint.</param>
		/// <param name="OnReady">On ready.</param>
		public void MakeRequest(string endpoint, Action<string> OnReady)
		{
			Util.Dbg.Assert (updateCoroutineStarted, "You must start UpdateCoroutine first! Call MonoBehaviour.StartCoroutine(UpdateCoroutine)"); 
			Dictionary<string, string> headers = new Dictionary<string, string>();  
			// This needs AccessData, so it fails with a null reference until a token has been
			// decoded.
			headers["Authorization"] = AccessData.token_type + " " + AccessData.access_token; 
			activeRequest = new WWW (endpoint , null, headers); 
			// Only one API request can be in flight; a second call replaces activeRequest and
			// OnReady.
			Status = AuthorizedGoogleConnectionStatus.API_REQUEST_IN_PROGRESS; 
			this.OnReady = OnReady; 
		}

		/// <summary>
		/// Make a connectino request to the given endpoint, using a POST request
		/// with the given string for the request body. 
		/// </summary>
		/// <param name="endpoint">Endpoint.</param>
		/// <param name="postData">Post data.</param>
		/// <param name="OnReady">On ready.</param>
		public void MakeRequest(string endpoint, string postData, Action<string> OnReady)
		{
			Util.Dbg.Assert (updateCoroutineStarted, "You must start UpdateCoroutine first! Call MonoBehaviour.StartCoroutine(UpdateCoroutine)"); 

			// Requests to add/update don't seem to succeed unless there is a first character that is not an xml element. 
			// Recieveing apps should discard unrecognized charachters, expecting some are bound to be errant whitespace or something. 
			postData = '\n' + postData;			

			Dictionary<string, string> headers = new Dictionary<string, string>();  
			headers["Content-Type"] = "application/atom+xml"; 
			headers["Authorization"] = AccessData.token_type + " " + AccessData.access_token; 
			activeRequest = new WWW (endpoint , System.Text.Encoding.UTF8.GetBytes (postData), headers); 
			Status = AuthorizedGoogleConnectionStatus.API_REQUEST_IN_PROGRESS; 
			this.OnReady = OnReady; 
		}

		/// <summary>
		/// Polls the OAuth server to see if the user has verified the userCode with the URL. 
		/// </summary>
		public void CheckForUserCodeVerification(Action<string> OnReady)
		{
			Util.Dbg.Assert (updateCoroutineStarted, "You must start UpdateCoroutine first! Call MonoBehaviour.StartCoroutine(UpdateCoroutine)"); 
			// This state would otherwise overwrite the pending poll before it finishes.
			Util.Dbg.Assert (Status != AuthorizedGoogleConnectionStatus.CHECKING_FOR_USER_CODE_VERIFICATION, "User code verification already in progress!"); 

			Status = AuthorizedGoogleConnectionStatus.CHECKING_FOR_USER_CODE_VERIFICATION; 

			// 'code' is the device_code from earlier request.
			WWWForm form = new WWWForm (); 
			form.AddField("client_id", clientID); 
			form.AddField("client_secret", clientSecret); 
			// Needs UserCodeResponse from a finished StartNewAuthentication.
			form.AddField ("code", UserCodeResponse.device_code); 
			form.AddField ("grant_type", "http://oauth.net/grant_type/device/1.0"); 
			activeRequest = new WWW(tokenEndpoint, form);
			this.OnReady = OnReady; 
		}

		/// <summary>
		/// The branches run in sequence, so a status set by one branch can be handled by a later
		/// branch in the same call.
		/// </summary>
		private void Update()
		{
			if (Status == AuthorizedGoogleConnectionStatus.API_REQUEST_IN_PROGRESS)
			{
				if (activeRequest.isDone)
				{
					if (activeRequest.error != null)
					{
						// On error the callback is dropped without being called; callers must
						// watch Status or ErrorException.
						Status = AuthorizedGoogleConnectionStatus.ERROR; 
						ErrorException = new System.Exception( activeRequest.error ); 
						activeRequest = null;
						OnReady = null; 
					}
					else
					{
						string responseText = activeRequest.text; 
						// Status is set before the handler runs so the handler can start a new
						// request.
						Status = AuthorizedGoogleConnectionStatus.READY; 
						Action<string> handler = OnReady; 
						OnReady = null; 
						handler(responseText); 
					}
				}
			}

			if (Status == AuthorizedGoogleConnectionStatus.REQUESTING_AUTH_USER_CODE)
			{
				HandleUserCodeResponse(); 
			}

			if (Status == AuthorizedGoogleConnectionStatus.WAITING_FOR_USER_CODE_VERIFICATION)
			{
			} 

			if (Status == AuthorizedGoogleConnectionStatus.REFRESHING_TOKEN)
			{
				if (activeRequest.isDone)
				{
					if (activeRequest.error != null)
					{

						Status = AuthorizedGoogleConnectionStatus.ERROR;  
						if (OnReadyAuthenticateWithCached != null)
						{
							// Cached access code was attempted, but failed. 
							OnReadyAuthenticateWithCached(false); 
						} 
					}
					else
					{

						// The text is decoded before Status changes, so a parse failure leaves the
						// state as REFRESHING_TOKEN.
						this.AccessData = DecodeGoogleAuthAccessData(activeRequest.text);

						Status = AuthorizedGoogleConnectionStatus.READY; 

						string responseText = activeRequest.text; 
						activeRequest = null; 

						// OnReady here is whatever an earlier API or verification call left
						// behind; a successful refresh may call it too.
						if (OnReady != null)
						{
							// Cached access code was successfully used. 
							OnReady(responseText); 
						} 

						if (OnReadyAuthenticateWithCached != null)
						{
							// Cached access code was successfully used. 
							OnReadyAuthenticateWithCached(true); 
						} 
					}
				}
			}

			if (Status == AuthorizedGoogleConnectionStatus.CHECKING_FOR_USER_CODE_VERIFICATION)
			{
				if (activeRequest.isDone)
				{
					// Any response that contains "error", such as authorization pending, is
					// treated as not verified yet. The state returns to waiting, and the caller
					// must call CheckForUserCodeVerification again.
					if (activeRequest.error != null || activeRequest.text.Contains("error"))
					{						
						// User hasn't finished verification, try again in a while. 
						updateDelayCounter = this.UserCodeResponse.interval * 1000; 						
						Status = AuthorizedGoogleConnectionStatus.WAITING_FOR_USER_CODE_VERIFICATION;  
					}
					else
					{
						this.AccessData = DecodeGoogleAuthAccessData(activeRequest.text);

						// The refresh token is saved only after the device-code grant; a refresh
						// with the cached token does not save it again.
						PlayerPrefs.SetString( refreshTokenPref, AccessData.refresh_token);
						PlayerPrefs.Save(); 

						Status = AuthorizedGoogleConnectionStatus.READY; 

						string responseText = activeRequest.text; 
						activeRequest = null; 

						if (OnReady != null)
						{
							OnReady(responseText); 
						} 
					}
				}
			}
		}
			
		void RequestUserCode(AuthUserCodeResponse OnReady)
		{
			Status = AuthorizedGoogleConnectionStatus.REQUESTING_AUTH_USER_CODE; 
			WWWForm form = new WWWForm (); 
			form.AddField("client_id", clientID); 
			form.AddField ("scope", googleScope); 

			activeRequest = new WWW(oauthEndpoint, form);
			this.OnReadyUserCodeResponse = OnReady; 
		}

		void HandleUserCodeResponse()
		{
			if (Status == AuthorizedGoogleConnectionStatus.REQUESTING_AUTH_USER_CODE)
			{
				if (activeRequest.isDone)
				{
					if (activeRequest.error != null)
					{
						Status = AuthorizedGoogleConnectionStatus.ERROR; 
						ErrorException = new System.Exception( activeRequest.error );  
						return; 
					}

					// The decoded interval is the wait between verification polls, in seconds.
					UserCodeResponse = DecodeAuthUserCodeResponse(activeRequest.text); 

					// Wait for user to verify
					Status = AuthorizedGoogleConnectionStatus.WAITING_FOR_USER_CODE_VERIFICATION; 
					updateDelayCounter = this.UserCodeResponse.interval * 1000; 

					activeRequest = null; 

					// Show user visitation url/code
					// and prompt them to verify.
					if (OnReadyUserCodeResponse != null)
					{
						OnReadyUserCodeResponse( UserCodeResponse.verification_url, UserCodeResponse.user_code); 
						// Cleared after the call so the url and code are shown only once for each
						// request.
						OnReadyUserCodeResponse = null;  
					}
				}
			}
		}

		GoogleAuthAccessData DecodeGoogleAuthAccessData(string json)
		{ 
			object o = JSON.JsonDecode(json);
			Dbg.Assert (o is Hashtable, "Expectected hashtable"); 
			Hashtable ht = (Hashtable)o; 
			GoogleAuthAccessData ret = new GoogleAuthAccessData { 
				access_token = (string)ht["access_token"],  
				token_type = (string)ht["token_type"], 
				expires_in = (int)(double)ht["expires_in"], 
				refresh_token = (string)ht["refresh_token"], 
			}; 
			return ret; 
		}

		GoogleAuthUserCodeResponse DecodeAuthUserCodeResponse(string json)
		{ 
			object o = JSON.JsonDecode(json);
			Dbg.Assert (o is Hashtable, "Expectected hashtable"); 
			Hashtable ht = (Hashtable)o; 
			GoogleAuthUserCodeResponse ret = new GoogleAuthUserCodeResponse { 
				device_code = (string)ht["device_code"],  
				user_code = (string)ht["user_code"], 
				verification_url = (string)ht["verification_url"], 
				expires_in = (int)(double)ht["expires_in"], 
				interval = (int)(double)ht["interval"], 
			}; 
			return ret; 
		}
	}
}
