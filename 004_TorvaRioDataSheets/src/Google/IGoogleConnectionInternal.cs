using System;

namespace TorvaRio.DataSheets.Google
{
	/// <summary>
	/// The requests GoogleSheets makes through a connection; each OnReady gets the response text.
	/// </summary>
	internal interface IGoogleConnectionInternal : IGoogleConnection
	{
		/// <summary>
		/// GET request.
		/// </summary>
		void MakeRequest(string endpoint, Action<string> OnReady);

		/// <summary>
		/// POST request with the given Atom XML as the body.
		/// </summary>
		void MakeRequest(string endpoint, string postData, Action<string> OnReady);

		/// <summary>
		/// The document entry for a spreadsheet's url (".../spreadsheets/d/KEY/...").
		/// </summary>
		GoogleSheetDocumentEntry CreateDocumentEntryFromUrl(string url);
	}
}
