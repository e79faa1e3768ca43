/*
 * Reads and writes Google Sheets feeds through a connection that delivers each response to a
 * callback. A document's worksheets feed becomes a GoogleSheetDocumentContents with one
 * GoogleSheetWorksheetEntry per entry element. An entry's cells-feed link is then fetched and its
 * cells are laid into a DataSheet grid. Document fetches are cached by worksheets URL, and
 * requests made while a fetch is pending wait for that same response. Write requests fill Atom XML
 * templates and send them to links read from earlier feeds.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using TorvaRio.DataSheets.Util;

namespace TorvaRio.DataSheets.Google {
    public class GoogleSheets {

	const string apiListFiles = "https://spreadsheets.google.com/feeds/spreadsheets/private/full";
	const string apiGetListBasedFeed = "https://spreadsheets.google.com/feeds/list/key/{0}/private/full";

	const string addSheetFeed = "<entry xmlns='http://www.w3.org/2005/Atom'\n    xmlns:gs='http://schemas.google.com/spreadsheets/2006'>\n  <title>{0}</title>\n  <gs:rowCount>150</gs:rowCount>\n  <gs:colCount>20</gs:colCount>\n</entry>";

	const string addRowFeedBody = "<entry xmlns='http://www.w3.org/2005/Atom'\n    xmlns:gsx='http://schemas.google.com/spreadsheets/2006/extended'>\n\t{0}\n</entry>";

	const string setCellFeed = "<entry xmlns='http://www.w3.org/2005/Atom'\n    xmlns:gs='http://schemas.google.com/spreadsheets/2006'>\n  <gs:cell row='{0}' col='{1}' inputValue='{2}'/>\n</entry>";

	const string getCellFeed = "<entry xmlns='http://www.w3.org/2005/Atom'\n    xmlns:gs='http://schemas.google.com/spreadsheets/2006'>\n  <gs:cell row='{0}' col='{1}' />\n</entry>";

	const string addRowFeedVal = "<gsx:{0}>{1}</gsx:{0}>\n";

	/// <summary>
	/// These three collections share one key, the document's WorksheetsRef. A key is in the
	/// in-progress set only while its fetch is outstanding, and queued handlers under that key run
	/// when it completes.
	/// </summary>
	private Dictionary<string, GoogleSheetDocumentContents> cachedDocumentContents;
	private HashSet<string> documentContentsRequestsInProgress;
	private Dictionary<string, List<Action<GoogleSheetDocumentContents>>> documentContentsRequestHandlers;

	private IGoogleConnectionInternal google;

	public GoogleSheets(IGoogleConnection google) {
	    // The cast throws InvalidCastException if the given connection does not also implement
	    // IGoogleConnectionInternal.
	    this.google = (IGoogleConnectionInternal)google;
	    cachedDocumentContents = new Dictionary<string, GoogleSheetDocumentContents>();
	    documentContentsRequestsInProgress = new HashSet<string>();
	    documentContentsRequestHandlers = new Dictionary<string, List<Action<GoogleSheetDocumentContents>>>();
	}


	public void RequestFileList(Action<GoogleSheetDocumentList> OnReady) {
	    Debug.Log("Requesting file list");
	    google.MakeRequest(apiListFiles, (data) => OnReady(GoogleSheetDocumentList.Create(XmlDocument.Create(data))));
	}

	public void RequestDocumentData(string url, Action<GoogleSheetDocumentContents> OnReady) {
	    RequestDocumentData(google.CreateDocumentEntryFromUrl(url), OnReady);
	}

	/// <summary>
	/// Chains two fetches: document contents first, then the cells of the first worksheet whose
	/// name matches exactly. The exceptions are thrown inside the callback, so they surface
	/// wherever the connection invokes it.
	/// </summary>
	public void RequestSheet(string url, string sheetName, Action<DataSheet> OnReady) {
	    RequestDocumentData(url, (GoogleSheetDocumentContents contents) => {
		if (contents == null) {
		    // Contents are null when the response data is null or cannot be parsed as XML.
		    throw new Exception("No document at url " + url + " found. Make sure the document has been SHARED ON WEB.");
		}
		GoogleSheetWorksheetEntry worksheet = null;
		foreach(var w in contents.worksheets) {
		    if (w.Name == sheetName) {
			worksheet = w;
			break;
		    }
		}
		if (worksheet == null) {
		    throw new Exception("No sheet named \"" + sheetName + "\" found.");
		}

		RequestSheetContents(worksheet, OnReady);
	    });
	}

	/// <summary>
	/// Checks run in a fixed order: a pending fetch queues the callback, a cached result calls it
	/// at once, and only otherwise is a new fetch started. A null result is cached too, so later
	/// calls receive null without fetching again.
	/// </summary>
	public void RequestDocumentData(GoogleSheetDocumentEntry document, Action<GoogleSheetDocumentContents> OnReady) {
	    Debug.Log("RequestDocumentData: " + document.WorksheetsRef);
	    if (documentContentsRequestsInProgress.Contains(document.WorksheetsRef)) {
		if (!documentContentsRequestHandlers.ContainsKey(document.WorksheetsRef)) {
		    documentContentsRequestHandlers.Add(document.WorksheetsRef, new List<Action<GoogleSheetDocumentContents>>());
		}
		documentContentsRequestHandlers[document.WorksheetsRef].Add(OnReady);
	    } else if (cachedDocumentContents.ContainsKey(document.WorksheetsRef)) {
		var docContents = cachedDocumentContents[document.WorksheetsRef];
		OnReady(docContents);
	    } else {
		documentContentsRequestsInProgress.Add(document.WorksheetsRef);
		google.MakeRequest(document.WorksheetsRef, (data) => {
		    // The key leaves the in-progress set before any callback runs, so a callback that
		    // requests the same document again finds it in the cache.
		    documentContentsRequestsInProgress.Remove(document.WorksheetsRef);
		    var newDocContents = GoogleSheetDocumentContents.Create(document, data);
		    cachedDocumentContents.Add(document.WorksheetsRef, newDocContents);
		    // The caller that started the fetch is served first, then queued handlers in the order
		    // they arrived.
		    OnReady(newDocContents);
		    if (documentContentsRequestHandlers.ContainsKey(document.WorksheetsRef)) {
			foreach (var handler in documentContentsRequestHandlers[document.WorksheetsRef]) {
			    handler(newDocContents);
			}
			documentContentsRequestHandlers.Remove(document.WorksheetsRef);
		    }
		});
	    }
	}

	public void RequestAddSheet(GoogleSheetDocumentContents document, string name, Action<string> OnReady) {
	    Debug.Log("Requesting addsheet to document " + document.name + ": " + name);
	    // The new sheet is created with a fixed size of 150 rows by 20 columns, set in
	    // addSheetFeed.
	    google.MakeRequest(document.PostRef, string.Format(addSheetFeed, name), OnReady);
	}

	public void RequestSheetContents(GoogleSheetWorksheetEntry sheet, Action<DataSheet> OnReady) {
	    Debug.Log("Requesting sheet contents: " + sheet.Name);
	    google.MakeRequest(sheet.CellsfeedRef, (data) => OnReady(GoogleSheetWorksheetContentsCellsFeed.Create(sheet, XmlDocument.Create(data)).CreateDatasheet()));
	}

	/// <summary>
	/// Each value becomes an element named after its column key. For [(name, Ann), (age, 3)] the
	/// body is &lt;gsx:name&gt;Ann&lt;/gsx:name&gt; followed by &lt;gsx:age&gt;3&lt;/gsx:age&gt;,
	/// wrapped in one entry and sent to the sheet's post link.
	/// </summary>
	internal void RequestAddRow(GoogleSheetWorksheetContentsListFeed sheet, GoogleSheetWorksheetRow row, Action<string> OnReady) {
	    Debug.Log("Requesting row addage");
	    string rowFeedBody = "";
	    foreach(var val in row.Values) {
		rowFeedBody += string.Format(addRowFeedVal, val.Item1, val.Item2);
	    }
	    string feed = string.Format(addRowFeedBody, rowFeedBody);
	    google.MakeRequest(sheet.PostRef, feed, OnReady);
	}

	/// <summary>
	/// The row and column go into the cell element as given; CreateDatasheet reads cell positions
	/// as 1-based.
	/// </summary>
	public void RequestSetCellValue(GoogleSheetWorksheetEntry sheet, int row, int col, string value, Action<string> OnReady) {
	    string url = sheet.CellsfeedRef;
	    string feed = string.Format(setCellFeed, row, col, value);
	    google.MakeRequest(url, feed, OnReady);
	}
    }


    /// <summary>
    /// Row and Column come from the cell's row and col attributes and are 1-based.
    /// </summary>
    internal class WorksheetCell {
	public int Row;
	public int Column;
	public string OriginalFormula;
	public string Value;
    }

    internal class GoogleSheetWorksheetContentsCellsFeed {
	public GoogleSheetWorksheetEntry WorksheetEntry;
	public WorksheetCell[] Cells;

	/// <summary>
	/// The grid is sized by the largest row and column seen. Cells at (1,1) and (3,2) give a 3 by 2
	/// array, and unlisted positions stay null. DataSheet then treats row 1 and column 1 as
	/// headers.
	/// </summary>
	public DataSheet CreateDatasheet() {
	    int rowCount = 0;
	    int colCount = 0;
	    foreach(var cell in Cells) {
		rowCount = cell.Row > rowCount ? cell.Row : rowCount;
		colCount = cell.Column > colCount ? cell.Column : colCount;
	    }
	    string[,] data = new string[rowCount, colCount];
	    foreach (var cell in Cells) {
		data[cell.Row - 1, cell.Column - 1] = cell.Value;
	    }
	    return new DataSheet(data, WorksheetEntry.Name);
	}

	/// <summary>
	/// Only entry children of the feed element become cells, in feed order.
	/// </summary>
	public static GoogleSheetWorksheetContentsCellsFeed Create(GoogleSheetWorksheetEntry worksheet, XmlDocument feed) {
	    XmlNode doc = feed.SelectSingleNode("feed");
	    List<WorksheetCell> cells = new List<WorksheetCell>();
	    foreach (XmlNode child in doc.ChildNodes) {
		if (child.Name == "entry") {
		    cells.Add(ParseEntry(child));
		}
	    }
	    return new GoogleSheetWorksheetContentsCellsFeed() { Cells = cells.ToArray(), WorksheetEntry = worksheet };
	}

	/// <summary>
	/// Uses the first gs:cell child. The displayed value is taken from the element's value and the
	/// formula from its inputValue attribute. Returns null when the entry has no such child.
	/// </summary>
	static WorksheetCell ParseEntry(XmlNode node) {
	    foreach(XmlNode child in node.ChildNodes) {
		if (child.Name == "gs:cell") {
		    return new WorksheetCell() {
			Row = int.Parse(child.Attributes.GetNamedItem("row").Value),
			Column = int.Parse(child.Attributes.GetNamedItem("col").Value),
			OriginalFormula = child.Attributes.GetNamedItem("inputValue").Value,
			Value = child.Value
		    };
		}
	    }
	    return null;
	}

    }

    internal class GoogleSheetWorksheetRow {
	public string Title;
	public Tuple<string, string>[] Values;

	/// <summary>
	/// Column keys lose their gsx: prefix, so gsx:name becomes name. The title stays
	/// &lt;unknown&gt; if the entry has none.
	/// </summary>
	public static GoogleSheetWorksheetRow Create(XmlNode node) {
	    string title = "<unknown>";
	    List<Tuple<string, string>> values = new List<Tuple<string, string>>();
	    foreach (XmlNode child in node.ChildNodes) {
		if (child.Name == "title") {
		    title = child.Value;
		}
		if (child.Name.StartsWith("gsx:")) {
		    values.Add(Tuple.Create(child.Name.Substring(child.Name.IndexOf(':') + 1), child.Value));
		}
	    }
	    return new GoogleSheetWorksheetRow() { Title = title, Values = values.ToArray()};
	}
    }

    internal class GoogleSheetWorksheetContentsListFeed {
	public GoogleSheetWorksheetEntry WorksheetEntry;

	public GoogleSheetWorksheetRow[] Rows;

	public string Name;
	public string PostRef;

	/// <summary>
	/// If several title or post links appear, the last one read wins. Each entry becomes a
	/// GoogleSheetWorksheetRow.
	/// </summary>
	public static GoogleSheetWorksheetContentsListFeed Create(GoogleSheetWorksheetEntry worksheetEntry, XmlDocument document) {
	    XmlNode doc = document.SelectSingleNode("feed");
	    string name = "<unnamed>";
	    string PostRef = "<unknown>";
	    var rows = new List<GoogleSheetWorksheetRow>();
	    foreach (XmlNode child in doc.ChildNodes) {
		if (child.Name == "title") {
		    name = child.Value;
		}
		if (child.Name == "link") {
		    if (child.Attributes.GetNamedItem("rel").Value.Contains("#post")) {
			PostRef = child.Attributes.GetNamedItem("href").Value;
		    }
		}
		if (child.Name == "entry") {
		    rows.Add(GoogleSheetWorksheetRow.Create(child));
		}
	    }
	    return new GoogleSheetWorksheetContentsListFeed() {
		WorksheetEntry = worksheetEntry,
		Name = name,
		PostRef = PostRef,
		Rows = rows.ToArray()
	    };
	}
    }

    public class GoogleSheetWorksheetEntry {
	public GoogleSheetDocumentContents DocumentContents;
	public string Name;
	public string ListfeedRef;
	public string CellsfeedRef;
	public string WorksheetId;

	/// <summary>
	/// The id keeps only the text after "full/", so an id ending in full/abc gives abc. If "full/"
	/// is absent, IndexOf returns -1 and only the first four characters are dropped.
	/// </summary>
	public static GoogleSheetWorksheetEntry Create(GoogleSheetDocumentContents documentContents, XmlNode xml) {
	    string name = "";
	    string ListfeedRef = "";
	    string CellsfeedRef = "";
	    string WorksheetId = "";
	    foreach (XmlNode child in xml.ChildNodes) {
		if (child.Name == "title") {
		    name = child.Value;
		}
		if (child.Name == "id") {
		    string worksheetId = child.Value;
		    worksheetId = worksheetId.Substring(worksheetId.IndexOf("full/") + 5);
		    WorksheetId = worksheetId;
		}
		if (child.Name == "link") {
		    // A link is tested for #listfeed before #cellsfeed, so a rel containing both sets only
		    // ListfeedRef.
		    if (child.Attributes.GetNamedItem("rel").Value.Contains("#listfeed")) {
			ListfeedRef = child.Attributes.GetNamedItem("href").Value;
		    } else if (child.Attributes.GetNamedItem("rel").Value.Contains("#cellsfeed")) {
			CellsfeedRef = child.Attributes.GetNamedItem("href").Value;
		    }
		}
	    }
	    return new GoogleSheetWorksheetEntry() {
		DocumentContents = documentContents,
		Name = name,
		ListfeedRef = ListfeedRef,
		CellsfeedRef = CellsfeedRef,
		WorksheetId = WorksheetId
	    };
	}
    }

    public class GoogleSheetDocumentContents {
	public GoogleSheetDocumentEntry DocumentEntry;
	public GoogleSheetWorksheetEntry[] worksheets;
	public string PostRef;
	public string name;

	/// <summary>
	/// The instance is created before the loop so each worksheet entry can point back to its
	/// parent. Its fields are assigned only after all entries are parsed.
	/// </summary>
	public static GoogleSheetDocumentContents Create(GoogleSheetDocumentEntry documentEntry, string data) {
	    if (data == null) {
		return null;
	    }
	    XmlDocument document = XmlDocument.Create(data);
	    if (document == null) {
		return null;
	    }
	    string PostRef = "<unknown>";
	    string name = "<unnamed>";
	    var worksheets = new List<GoogleSheetWorksheetEntry>();
	    var self = new GoogleSheetDocumentContents();
	    XmlNode doc = document.SelectSingleNode("feed");
	    foreach (XmlNode child in doc.ChildNodes) {
		if (child.Name == "title") {
		    name = child.Value;
		}
		if (child.Name == "link") {
		    if (child.Attributes.GetNamedItem("rel").Value.Contains("#post")) {
			PostRef = child.Attributes.GetNamedItem("href").Value;
		    }
		}
		if (child.Name == "entry") {
		    worksheets.Add(GoogleSheetWorksheetEntry.Create(self, child));
		}
	    }
	    self.DocumentEntry = documentEntry;
	    self.worksheets = worksheets.ToArray();
	    self.name = name;
	    self.PostRef = PostRef;

	    return self;
	}
    }
}
