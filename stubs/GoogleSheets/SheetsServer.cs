// Stand-in for Google's spreadsheets feed API (spreadsheets.google.com/feeds/...) and its OAuth device
// sign-in (accounts.google.com/o/oauth2/...): one HTTP server on 127.0.0.1, reached through UrlMap.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;

namespace Stubs.GoogleSheets
{
  public class SheetsServer : IDisposable
  {
    public const string SheetsHost = "https://spreadsheets.google.com";
    public const string AccountsHost = "https://accounts.google.com";
    const string Feeds = SheetsHost + "/feeds";
    const string Namespaces = "xmlns='http://www.w3.org/2005/Atom' xmlns:gs='http://schemas.google.com/spreadsheets/2006' xmlns:gsx='http://schemas.google.com/spreadsheets/2006/extended'";
    static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
    static readonly XNamespace Gs = "http://schemas.google.com/spreadsheets/2006";
    static readonly XNamespace Gsx = "http://schemas.google.com/spreadsheets/2006/extended";

    readonly HttpListener listener = new HttpListener();
    readonly List<Spreadsheet> spreadsheets;
    public readonly DeviceSignIn SignIn = new DeviceSignIn();

    public int Port { get; private set; }
    public string Url { get { return "http://127.0.0.1:" + Port; } }
    /// <summary>The WWW stand-in's UNITY_WWW_URL_MAP value that sends both Google hosts here.</summary>
    public string UrlMap { get { return SheetsHost + "=" + Url + ";" + AccountsHost + "=" + Url; } }

    /// <summary>Serves each subfolder of folder as a spreadsheet (Spreadsheet.Load); port 0 picks a free one.</summary>
    public SheetsServer(string folder, int port = 0)
    {
      spreadsheets = Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal).Select(Spreadsheet.Load).ToList();
      if (port == 0)
      {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
      }
      Port = port;
      listener.Prefixes.Add(Url + "/");
      listener.Start();
      Task.Run(Serve);
    }

    public Spreadsheet this[string key] { get { return spreadsheets.FirstOrDefault(s => s.Key == key); } }

    public void Dispose() { listener.Close(); }

    async Task Serve()
    {
      while (listener.IsListening)
      {
        HttpListenerContext context;
        try { context = await listener.GetContextAsync(); }
        catch (Exception) { return; }
        int status;
        string type = "application/atom+xml; charset=UTF-8", reply;
        try
        {
          var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
          lock (this) status = Handle(context.Request, body, ref type, out reply);
        }
        catch (Exception e)
        {
          status = e is InvalidDataException ? 400 : 500;
          type = "text/plain";
          reply = e.Message;
        }
        var bytes = Encoding.UTF8.GetBytes(reply);
        context.Response.StatusCode = status;
        context.Response.ContentType = type;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
      }
    }

    int Handle(HttpListenerRequest request, string body, ref string type, out string reply)
    {
      var path = request.Url.AbsolutePath.Trim('/').Split('/');
      bool post = request.HttpMethod == "POST";
      if (path[0] == "o")
      {
        type = "application/json; charset=utf-8";
        var form = HttpUtility.ParseQueryString(post ? body : request.Url.Query);
        switch (string.Join("/", path))
        {
          // The device code request reads no client_id or scope from the form, though Google's
          // endpoint requires them; every request gets a new code.
          case "o/oauth2/device/code":
            reply = SignIn.RequestCode();
            return 200;
          // The form's client_id and client_secret are not checked, unlike Google's token
          // endpoint, which refuses a request without a valid client.
          case "o/oauth2/token":
            return SignIn.Token(form, out reply) ? 200 : 400;
          // A plain request with user_code approves the device at once, with no account sign-in or
          // consent screen as on Google's page.
          case "o/oauth2/device/usercode":
            type = "text/plain";
            reply = SignIn.Approve(form["user_code"]) ? "Success: the device is signed in." : "Unknown code.";
            return reply.StartsWith("Success") ? 200 : 404;
        }
        reply = "Not Found";
        return 404;
      }

      // feeds/spreadsheets/private/full, feeds/worksheets/KEY/VIS/full, feeds/cells|list/KEY/WS/VIS/full
      var visibility = path.Length > 2 ? path[path.Length - 2] : "";
      if (path[0] != "feeds" || path.Last() != "full" || (visibility != "public" && visibility != "private"))
        return Text("Not Found", 404, ref type, out reply);
      // Only private feeds ask for a token; public feeds are served for every spreadsheet in the
      // folder with no check that it is published, unlike Google, which serves public feeds only
      // for published spreadsheets.
      if (visibility == "private" && !SignIn.IsAuthorized(request.Headers["Authorization"]))
        return Text("Token invalid - AuthSub token has wrong scope", 401, ref type, out reply);
      if (post && visibility != "private")
        return Text("Feed is read-only", 403, ref type, out reply);
      if (path[1] == "spreadsheets" && path.Length == 4 && visibility == "private" && !post)
        return Feed(Feeds + "/spreadsheets/private/full", "Available Spreadsheets", "", spreadsheets.Select(SpreadsheetEntry), out reply);

      var spreadsheet = path.Length > 4 ? this[path[2]] : null;
      var sheet = path.Length == 6 && spreadsheet != null ? spreadsheet.Find(path[3]) : null;
      if (path[1] == "worksheets" && path.Length == 5 && spreadsheet != null)
        return post ? AddWorksheet(spreadsheet, body, out reply) : Feed(Feeds + "/worksheets/" + spreadsheet.Key + "/" + visibility + "/full", spreadsheet.Key,
          visibility == "private" ? PostLink(Feeds + "/worksheets/" + spreadsheet.Key + "/private/full") : "",
          spreadsheet.Worksheets.Select(w => WorksheetEntry(spreadsheet, w, visibility)), out reply);
      if (path[1] == "cells" && sheet != null)
        return post ? SetCell(sheet, body, out reply) : Feed(Feeds + "/cells/" + spreadsheet.Key + "/" + sheet.Id + "/" + visibility + "/full", sheet.Title, "",
          sheet.Cells.Select(c => CellEntry(c.Key.Row, c.Key.Col, c.Value)), out reply);
      if (path[1] == "list" && sheet != null)
        return post ? AddRow(sheet, body, out reply) : Feed(Feeds + "/list/" + spreadsheet.Key + "/" + sheet.Id + "/" + visibility + "/full", sheet.Title,
          visibility == "private" ? PostLink(Feeds + "/list/" + spreadsheet.Key + "/" + sheet.Id + "/private/full") : "",
          Enumerable.Range(2, Math.Max(0, sheet.LastRow - 1)).Select(r => RowEntry(sheet, r)), out reply);
      return Text("Spreadsheet or worksheet not found", 404, ref type, out reply);
    }

    int AddWorksheet(Spreadsheet spreadsheet, string body, out string reply)
    {
      var entry = Parse(body);
      var title = entry.Element(Atom + "title").Value;
      if (spreadsheet.Worksheets.Any(w => w.Title == title))
        throw new InvalidDataException("A worksheet with the name \"" + title + "\" already exists.");
      var sheet = spreadsheet.AddWorksheet(title, (int?)entry.Element(Gs + "rowCount") ?? 100, (int?)entry.Element(Gs + "colCount") ?? 20);
      reply = Document(WorksheetEntry(spreadsheet, sheet, "private"));
      return 201;
    }

    int SetCell(Worksheet sheet, string body, out string reply)
    {
      var cell = Parse(body).Element(Gs + "cell");
      int row = (int)cell.Attribute("row"), col = (int)cell.Attribute("col");
      sheet.SetCell(row, col, (string)cell.Attribute("inputValue"));
      reply = Document(CellEntry(row, col, (string)cell.Attribute("inputValue")));
      return 201;
    }

    /// <summary>Writes the entry's gsx: values under the header columns of those names, in the row after the last one.</summary>
    int AddRow(Worksheet sheet, string body, out string reply)
    {
      var columns = sheet.ColumnNames();
      int row = sheet.LastRow + 1;
      foreach (var value in Parse(body).Elements().Where(e => e.Name.Namespace == Gsx && columns.ContainsKey(e.Name.LocalName)))
        sheet.SetCell(row, columns[value.Name.LocalName], value.Value);
      reply = Document(RowEntry(sheet, row));
      return 201;
    }

    /// <summary>A POSTed Atom entry; XML that does not parse is a 400 (see Serve).</summary>
    static XElement Parse(string body)
    {
      try { return XElement.Parse(body.Trim()); }
      catch (System.Xml.XmlException e) { throw new InvalidDataException("Invalid XML: " + e.Message); }
    }

    static string SpreadsheetEntry(Spreadsheet s)
    {
      return "<entry>\n<id>" + Feeds + "/spreadsheets/private/full/" + s.Key + "</id>\n<title type='text'>" + X(s.Key) + "</title>\n" +
        "<link rel='http://schemas.google.com/spreadsheets/2006#worksheetsfeed' type='application/atom+xml' href='" + Feeds + "/worksheets/" + s.Key + "/private/full'/>\n</entry>\n";
    }

    static string WorksheetEntry(Spreadsheet s, Worksheet w, string visibility)
    {
      var tail = s.Key + "/" + w.Id + "/" + visibility + "/full";
      return "<entry>\n<id>" + Feeds + "/worksheets/" + s.Key + "/" + visibility + "/full/" + w.Id + "</id>\n<title type='text'>" + X(w.Title) + "</title>\n" +
        "<link rel='http://schemas.google.com/spreadsheets/2006#listfeed' type='application/atom+xml' href='" + Feeds + "/list/" + tail + "'/>\n" +
        "<link rel='http://schemas.google.com/spreadsheets/2006#cellsfeed' type='application/atom+xml' href='" + Feeds + "/cells/" + tail + "'/>\n" +
        "<gs:rowCount>" + w.RowCount + "</gs:rowCount>\n<gs:colCount>" + w.ColCount + "</gs:colCount>\n</entry>\n";
    }

    /// <summary>
    /// Cell entries carry no id or edit link, unlike Google's cells feed, whose entries have both.
    /// </summary>
    static string CellEntry(int row, int col, string value)
    {
      return "<entry>\n<title type='text'>R" + row + "C" + col + "</title>\n<content type='text'>" + X(value) + "</content>\n" +
        "<gs:cell row='" + row + "' col='" + col + "' inputValue='" + X(value, true) + "'>" + X(value) + "</gs:cell>\n</entry>\n";
    }

    static string RowEntry(Worksheet sheet, int row)
    {
      string first, value;
      sheet.Cells.TryGetValue((row, 1), out first);
      var entry = new StringBuilder("<entry>\n<title type='text'>" + X(first) + "</title>\n");
      foreach (var column in sheet.ColumnNames())
        entry.Append("<gsx:" + column.Key + ">" + (sheet.Cells.TryGetValue((row, column.Value), out value) ? X(value) : "") + "</gsx:" + column.Key + ">\n");
      return entry.Append("</entry>\n").ToString();
    }

    static string PostLink(string href) { return "<link rel='http://schemas.google.com/g/2005#post' type='application/atom+xml' href='" + href + "'/>\n"; }

    static int Feed(string id, string title, string links, IEnumerable<string> entries, out string reply)
    {
      reply = "<?xml version='1.0' encoding='UTF-8'?>\n<feed " + Namespaces + ">\n<id>" + id + "</id>\n<title type='text'>" + X(title) + "</title>\n" +
        links + string.Concat(entries) + "</feed>\n";
      return 200;
    }

    static string Document(string entry) { return "<?xml version='1.0' encoding='UTF-8'?>\n" + entry.Replace("<entry>", "<entry " + Namespaces + ">"); }

    static int Text(string text, int status, ref string type, out string reply)
    {
      type = "text/plain";
      reply = text;
      return status;
    }

    /// <summary>Escapes text for XML content as Google's feeds do (&amp;, &lt;, &gt;), in attributes also quotes.</summary>
    static string X(string s, bool attribute = false)
    {
      s = (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
      return attribute ? s.Replace("'", "&#39;").Replace("\"", "&quot;") : s;
    }
  }
}
