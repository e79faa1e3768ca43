using UnityEngine;
using System;

namespace TorvaRio.DataSheets.Google
{
	/// <summary>
	/// An endpoint and optional postdata bundled for sending in a queue.
	/// </summary>
	public class GoogleRequest
	{
		/// <summary>
		/// The request counts as pending only while this is set; the handler nulls it on error
		/// before the callback runs.
		/// </summary>
		public WWW www;
		public Action<string> OnReady;
	}
}
