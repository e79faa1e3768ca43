using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TorvaRio.DataSheets.Google
{
	/// <summary>
	/// Fetches from spreadsheets to which anyone with the link can view.
	/// </summary>
	public class AnonymousGoogleConnection : IGoogleConnectionInternal
	{
		private List<GoogleRequest> requests; 
		private bool updateCoroutineStarted; 

		#region Private data
		System.Exception _exception;
		#endregion 

		#region Public properties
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
		/// Initializes a new instance of the <see cref="TorvaRio.DataSheets.Google.AnonymousGoogleConnection"/> class.
		/// </summary>
		public AnonymousGoogleConnection()
		{
			requests = new List<GoogleRequest>(); 
			this.updateCoroutineStarted = false;
		}

		public GoogleSheetDocumentEntry CreateDocumentEntryFromUrl(string url)
		{
			string urlTemplate = "https://spreadsheets.google.com/feeds/worksheets/{0}/public/full";
			// Takes the text after "spreadsheets/d/" up to the next slash as the document id. If
			// the marker is absent, IndexOf gives -1, so the cut starts at character 14 of the
			// url.
			string documentId = url.Substring ( url.IndexOf( "spreadsheets/d/" ) + "spreadsheets/d/".Length ); 
			if (documentId.IndexOf ("/") >= 0)
			{
				documentId = documentId.Substring( 0, documentId.IndexOf ("/") ); 
			}  
			// The public feed serves only sheets that anyone with the link can view; Key and Name
			// stay null here.
			return new GoogleSheetDocumentEntry() { Key = null, Name = null, WorksheetsRef = string.Format (urlTemplate, documentId) }; 
		}


		/// <summary>
		/// Call this function from within updateCoroutine: MonoBehaviour.StartCoroutine(googleConnection.UpdateCoroutine());
		/// </summary>
		public IEnumerator UpdateCoroutine()
		{
			// A second coroutine would poll the same list twice in a frame.
			Util.Dbg.Assert (updateCoroutineStarted == false, "UpdateCoroutine already started!"); 
			updateCoroutineStarted = true; 

			while(true)
			{
				// Polling happens after the wait, so a request made this frame is first checked at
				// the end of the frame.
				yield return new WaitForEndOfFrame(); 
				Update (); 
			}
		}

		public void MakeRequest(string endpoint, Action<string> OnReady)
		{
			Util.Dbg.Assert (this.updateCoroutineStarted, "UpdateCoroutine has not been started! You must call MonoBehaviour.StartCoroutine(AnonymousGoogleConnection.UpdateCoroutine());");

			Dictionary<string, string> headers = new Dictionary<string, string>();  
			// The empty header dictionary still selects the overload that takes headers; with null
			// post data this is a GET.
			WWW www = new WWW (endpoint , null, headers); 
			requests.Add( new GoogleRequest() { OnReady = OnReady, www = www }   ); 
		}

		public void MakeRequest(string endpoint, string postData, Action<string> OnReady)
		{
			Util.Dbg.Assert (this.updateCoroutineStarted, "UpdateCoroutine has not been started! You must call MonoBehaviour.StartCoroutine(AnonymousGoogleConnection.UpdateCoroutine());");

			// Requests to add/update don't seem to succeed unless there is a first character that is not an xml element. 
			// Recieveing apps should discard unrecognized charachters, expecting some are bound to be errant whitespace or something. 
			postData = '\n' + postData;			

			Hashtable headers = new Hashtable();
			headers["Content-Type"] = "application/atom+xml";

			// UTF-8 encoding keeps non-ASCII characters in the body intact.
			WWW www = new WWW(endpoint, System.Text.Encoding.UTF8.GetBytes(postData), headers);
			requests.Add( new GoogleRequest() { OnReady = OnReady, www = www }   ); 
		}

		void Update()
		{
			// The index is stepped back after RemoveAt so the next item, now moved into slot i, is
			// not skipped.
			for (int i = 0; i < requests.Count; ++i)
			{
				GoogleRequest request = requests[i]; 
				bool complete = HandleRequest(request);   
				if (complete)
				{
					requests.RemoveAt(i); 
					--i;
				}
			}
		}
			
		/// <summary>
		/// Handles the request.
		/// </summary>
		/// <returns><c>true</c>, if request was complete, <c>false</c> otherwise.</returns>
		private bool HandleRequest(GoogleRequest request)
		{
			// A request that has not finished stays in the list and is checked again next frame.
			if (request.www.isDone)
			{
				string responseData = null; 
				if (request.www.error != null)
				{
					// Only the last error is kept; a later failure overwrites an earlier one.
					ErrorException = new System.Exception( request.www.error ); 
					request.www = null; 
				}
				else
				{
					responseData = request.www.text; 
				}

				// OnReady is cleared before the call so a callback that adds new requests cannot
				// run the same handler twice. On error the handler gets null.
				Action<string> handler = request.OnReady; 
				request.OnReady = null; 
				handler(responseData); 
				return true; 
			}
			else
			{
				return false; 
			}
		}

	}
}
