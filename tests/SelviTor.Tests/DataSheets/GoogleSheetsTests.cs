/*
 * Drives the DataSheets Google connections and GoogleSheets requests against a local SheetsServer
 * that serves TSV worksheets from a temp folder, stepping each connection's update coroutine by
 * hand rather than through an engine loop. The constructor writes the "book" spreadsheet with two
 * worksheets, starts the server, and points WWW's URL map and PlayerPrefs' file at it through
 * environment variables; Dispose clears them again. Start, RunUntil and Await turn the callback
 * API into blocking calls: a request is issued, then the loop is advanced every 10 ms until its
 * callback has fired. Anonymous and SignIn build the two kinds of connection, SignIn walking the
 * user-code flow until the connection is signed in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Stubs.GoogleSheets;
using TorvaRio.DataSheets;
using TorvaRio.DataSheets.Google;
using TorvaRio.DataSheets.Util;
using UnityEngine;
using Xunit;
using Status = TorvaRio.DataSheets.Google.AuthorizedGoogleConnectionStatus;

namespace SelviTor.Tests.DataSheets
{
  /// <summary>Each test runs the Google Sheets stand-in on a free port, with its spreadsheet "book" and PlayerPrefs in a temp folder.</summary>
  public class GoogleSheetsTests : IDisposable
  {
    /// <summary>
    /// The segment after /d/ is the spreadsheet key "book", the folder name the constructor creates
    /// and the server serves; the missing key in the error test gives a 404 instead.
    /// </summary>
    const string Url = "https://docs.google.com/spreadsheets/d/book/edit#gid=0";
    /// <summary>
    /// A new GUID folder per test instance keeps one test's worksheets and prefs.json away from
    /// every other test.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "datasheets-" + Guid.NewGuid().ToString("N"));
    readonly SheetsServer google;

    public GoogleSheetsTests()
    {
      Directory.CreateDirectory(Path.Combine(dir, "book"));
      // The first column is the key GetRow looks rows up by; Bren's Name holds &, < and > so the
      // escaping test has something to escape.
      File.WriteAllText(Path.Combine(dir, "book", "Heroes.tsv"), "Id\tName\tStars\nAria\tAria\t3\nBren\tBren & Kesh <2>\t2\n");
      File.WriteAllText(Path.Combine(dir, "book", "Monsters.tsv"), "Id\tHealth\nSlime\t30\n");
      google = new SheetsServer(dir);
      // WWW is given the server's URL map and PlayerPrefs writes to prefs.json in the temp folder,
      // so both the requests and the saved session stay inside this test.
      Environment.SetEnvironmentVariable(WWW.UrlMapVariable, google.UrlMap);
      Environment.SetEnvironmentVariable(PlayerPrefs.PathVariable, Path.Combine(dir, "prefs.json"));
    }

    public void Dispose()
    {
      google.Dispose();
      // The environment is process-wide, so it is cleared before the next test, which runs only
      // after this one because parallel runs are turned off.
      Environment.SetEnvironmentVariable(WWW.UrlMapVariable, null);
      Environment.SetEnvironmentVariable(PlayerPrefs.PathVariable, null);
      Directory.Delete(dir, true);
    }

    /// <summary>StartCoroutine's first step.</summary>
    static IEnumerator Start(IEnumerator coroutine)
    {
      // Runs the coroutine up to its first yield, so the connection's loop is already going when
      // the first request is made.
      coroutine.MoveNext();
      return coroutine;
    }

    static void RunUntil(IEnumerator loop, Func<bool> done)
    {
      // Checks done before each step, so an answer that has already come needs no frame; frame
      // reaches 501 after about 5 s of sleeps and then TimeoutException ends the wait. An
      // exception thrown inside MoveNext also leaves through here.
      for (int frame = 0; !done(); frame++)
      {
        if (frame > 500) throw new TimeoutException();
        Thread.Sleep(10);
        loop.MoveNext();
      }
    }

    /// <summary>
    /// Only reference types fit, because null means not answered yet; a callback that passed null
    /// would wait until the TimeoutException.
    /// </summary>
    static T Await<T>(IEnumerator loop, Action<Action<T>> request) where T : class
    {
      T result = null;
      request(r => result = r);
      RunUntil(loop, () => result != null);
      return result;
    }

    (AnonymousGoogleConnection, IEnumerator, GoogleSheets) Anonymous()
    {
      var connection = new AnonymousGoogleConnection();
      return (connection, Start(connection.UpdateCoroutine()), new GoogleSheets(connection));
    }

    (AuthenticatedGoogleConnection, IEnumerator) SignIn()
    {
      var connection = new AuthenticatedGoogleConnection("client.apps.googleusercontent.com", "secret");
      var loop = Start(connection.UpdateCoroutine());
      // The first callback hands over the user code, the server approves it as if the user had
      // typed it in, and the verification check then answers with a non-null string.
      var code = Await<string>(loop, done => connection.StartNewAuthentication((url, userCode) => done(userCode)));
      google.SignIn.Approve(code);
      Await<string>(loop, connection.CheckForUserCodeVerification);
      return (connection, loop);
    }

    [Fact]
    public void ReadsSheetAnonymouslyIntoDataSheet()
    {
      var (_, loop, sheets) = Anonymous();
      var heroes = Await<DataSheet>(loop, done => sheets.RequestSheet(Url, "Heroes", done));
      Assert.Equal("Heroes", heroes.Name);
      // RowCount 3 counts the header row with the two data rows, while GetColumnAsList returns
      // only the two data values.
      Assert.Equal(3, heroes.RowCount);
      Assert.Equal("3", heroes.GetRow("Aria")["Stars"]);
      Assert.Equal(new[] { "3", "2" }, heroes.GetColumnAsList("Stars"));
    }

    [Fact]
    public void SignInGoesThroughStatesToReadyAndKeepsRefreshToken()
    {
      var connection = new AuthenticatedGoogleConnection("client.apps.googleusercontent.com", "secret");
      var loop = Start(connection.UpdateCoroutine());
      string code = null;
      connection.StartNewAuthentication((url, userCode) => code = userCode);
      // The status changes as soon as StartNewAuthentication is called; the user code itself
      // arrives only once the loop has been stepped.
      Assert.Equal(Status.REQUESTING_AUTH_USER_CODE, connection.Status);
      RunUntil(loop, () => code != null);
      Assert.Equal(Status.WAITING_FOR_USER_CODE_VERIFICATION, connection.Status);

      connection.CheckForUserCodeVerification(_ => { });
      Assert.Equal(Status.CHECKING_FOR_USER_CODE_VERIFICATION, connection.Status);
      RunUntil(loop, () => connection.Status != Status.CHECKING_FOR_USER_CODE_VERIFICATION);
      Assert.Equal(Status.WAITING_FOR_USER_CODE_VERIFICATION, connection.Status); // the user has not entered the code yet

      Assert.True(google.SignIn.Approve(code));
      connection.CheckForUserCodeVerification(_ => { });
      RunUntil(loop, () => connection.Status != Status.CHECKING_FOR_USER_CODE_VERIFICATION);
      Assert.Equal(Status.READY, connection.Status);
      Assert.True(connection.HasCachedSession());
      // The refresh token is saved through PlayerPrefs into prefs.json, and
      // CachedSessionSignsInAgain needs it from there.
      Assert.Contains("torvario_google_docs_refeshtoken", File.ReadAllText(Path.Combine(dir, "prefs.json")));
    }

    [Fact]
    public void CachedSessionSignsInAgain()
    {
      // Only the saved refresh token is kept from this sign-in; the new connection finds it in
      // prefs.json within the same test.
      SignIn();
      var connection = new AuthenticatedGoogleConnection("client.apps.googleusercontent.com", "secret");
      var loop = Start(connection.UpdateCoroutine());
      Assert.True(connection.HasCachedSession());
      bool? ok = null;
      connection.AuthenticateWithCachedSession(result => ok = result);
      RunUntil(loop, () => ok != null);
      Assert.True(ok);
      Assert.Equal(Status.READY, connection.Status);
    }

    [Fact]
    public void FileListNamesTheSpreadsheets()
    {
      var (connection, loop) = SignIn();
      var sheets = new GoogleSheets(connection);
      var list = Await<GoogleSheetDocumentList>(loop, sheets.RequestFileList);
      var book = Assert.Single(list.Documents);
      // Here the key and the name are both the folder name "book".
      Assert.Equal(("book", "book"), (book.Key, book.Name));
      var contents = Await<GoogleSheetDocumentContents>(loop, done => sheets.RequestDocumentData(book, done));
      Assert.Equal(new[] { "Heroes", "Monsters" }, contents.worksheets.Select(w => w.Name));
    }

    [Fact]
    public void AddSheetSetCellsAddRowThenReadBack()
    {
      var (connection, loop) = SignIn();
      var sheets = new GoogleSheets(connection);
      var book = Await<GoogleSheetDocumentContents>(loop, done => sheets.RequestDocumentData(Url, done));
      Await<string>(loop, done => sheets.RequestAddSheet(book, "Scores", done));

      sheets = new GoogleSheets(connection); // the first one keeps the document as it was
      book = Await<GoogleSheetDocumentContents>(loop, done => sheets.RequestDocumentData(Url, done));
      var scores = book.worksheets.Single(w => w.Name == "Scores");
      // Rows and columns count from 1, so row 1 becomes the header row Player, Score and row 2 the
      // first data row.
      foreach (var (row, col, value) in new[] { (1, 1, "Player"), (1, 2, "Score"), (2, 1, "Zoë"), (2, 2, "10") })
        Await<string>(loop, done => sheets.RequestSetCellValue(scores, row, col, value, done));
      // The list feed is fetched raw with MakeRequest and parsed here, because RequestAddRow takes
      // the parsed feed.
      var rows = GoogleSheetWorksheetContentsListFeed.Create(scores, XmlDocument.Create(Await<string>(loop, done => connection.MakeRequest(scores.ListfeedRef, done))));
      // List-feed keys are the header names in lower case: "player" and "score" fill the Player
      // and Score columns.
      var bob = new GoogleSheetWorksheetRow { Values = new[] { Tuple.Create("player", "bob"), Tuple.Create("score", "7") } };
      Await<string>(loop, done => sheets.RequestAddRow(rows, bob, done));

      var sheet = Await<DataSheet>(loop, done => sheets.RequestSheetContents(scores, done));
      // Only data rows come back: Zoë's 10 set cell by cell, then bob's 7 in the row added below
      // it.
      Assert.Equal(new[] { "10", "7" }, sheet.GetColumnAsList("Score"));
      Assert.Equal("7", sheet.GetRow("bob")["Score"]);
      // Reads the server's own store, so the check does not depend on the client's read-back.
      Assert.Equal("Zoë", google["book"].Worksheets.Single(w => w.Title == "Scores").Cells[(2, 1)]);
    }

    [Fact]
    public void HttpErrorGivesNullAnonymouslyAndDropsTheCallbackSignedIn()
    {
      var (anonymous, loop, sheets) = Anonymous();
      bool called = false;
      GoogleSheetDocumentContents contents = null;
      sheets.RequestDocumentData("https://docs.google.com/spreadsheets/d/missing/edit", c => { contents = c; called = true; });
      RunUntil(loop, () => called);
      Assert.Null(contents);
      // Anonymously, a failed request reaches the callback as null and the error is kept in
      // ErrorException.
      Assert.Contains("404", anonymous.ErrorException.Message);
      // the null is cached: asking for a sheet of it now throws at once
      Assert.Contains("SHARED ON WEB", Assert.Throws<Exception>(() => sheets.RequestSheet("https://docs.google.com/spreadsheets/d/missing/edit", "Heroes", _ => { })).Message);

      var (connection, signedInLoop) = SignIn();
      called = false;
      // The key book has no worksheet od99, so the request fails; the signed-in connection goes to
      // ERROR and does not call back.
      connection.MakeRequest("https://spreadsheets.google.com/feeds/cells/book/od99/private/full", _ => called = true);
      RunUntil(signedInLoop, () => connection.Status != Status.API_REQUEST_IN_PROGRESS);
      Assert.Equal(Status.ERROR, connection.Status);
      Assert.False(called);
    }

    [Fact]
    public void UnknownSheetNameThrowsFromTheCallback()
    {
      var (_, loop, sheets) = Anonymous();
      sheets.RequestSheet(Url, "Villains", _ => { });
      // The name lookup fails inside the callback, so the exception comes out of MoveNext through
      // RunUntil; done never returns true, so only that throw ends the wait.
      Assert.Equal("No sheet named \"Villains\" found.", Assert.Throws<Exception>(() => RunUntil(loop, () => false)).Message);
    }

    [Fact]
    public void RefusedCachedSessionAnswersFalse()
    {
      // A refresh token the server does not know, saved before the connection is built so it
      // counts as a cached session.
      PlayerPrefs.SetString("torvario_google_docs_refeshtoken", "revoked");
      var connection = new AuthenticatedGoogleConnection("client.apps.googleusercontent.com", "secret");
      var loop = Start(connection.UpdateCoroutine());
      bool? ok = null;
      connection.AuthenticateWithCachedSession(result => ok = result);
      RunUntil(loop, () => ok != null);
      Assert.False(ok);
      Assert.Equal(Status.ERROR, connection.Status);
    }

    [Fact]
    public void XmlAttributesAreLookedUpByName()
    {
      var feed = XmlDocument.Create("<feed><entry><id>a/b/key1</id><link href='x'/><link rel=\"schemas#worksheetsfeed\" href='y'/></entry></feed>");
      var link = feed.SelectSingleNode("feed").ChildNodes.Single().ChildNodes.ElementAt(1);
      // The first link has no rel attribute, so GetNamedItem gives null rather than an empty
      // attribute.
      Assert.Null(link.Attributes.GetNamedItem("rel"));
      Assert.Equal("x", link.Attributes.GetNamedItem("href").Value);
      var entry = GoogleSheetDocumentList.Create(feed).Documents.Single();
      // The key is the last segment of the id; with no title the name is "<unnamed>", and
      // WorksheetsRef comes from the link with the worksheetsfeed rel, not from the first link.
      Assert.Equal(("key1", "<unnamed>", "y"), (entry.Key, entry.Name, entry.WorksheetsRef));
    }

    /// <summary>Values come as the feed escapes them (GConf.FixDataSheetsValue undoes that); written values go into the XML as given.</summary>
    [Fact]
    public void ValuesStayEntityEscapedBothWays()
    {
      var (_, loop, anonymousSheets) = Anonymous();
      Assert.Equal("Bren &amp; Kesh &lt;2&gt;", Await<DataSheet>(loop, done => anonymousSheets.RequestSheet(Url, "Heroes", done)).GetRow("Bren")["Name"]);

      var (connection, signedInLoop) = SignIn();
      var sheets = new GoogleSheets(connection);
      var heroes = Await<GoogleSheetDocumentContents>(signedInLoop, done => sheets.RequestDocumentData(Url, done)).worksheets[0];
      sheets.RequestSetCellValue(heroes, 2, 2, "Salt & Pepper", _ => { });
      RunUntil(signedInLoop, () => connection.Status != Status.API_REQUEST_IN_PROGRESS);
      Assert.Equal(Status.ERROR, connection.Status); // not XML: the server refuses it
      // Escaped by the caller, the value is valid XML, and the server stores it decoded as "Salt &
      // Pepper".
      Await<string>(signedInLoop, done => sheets.RequestSetCellValue(heroes, 2, 2, "Salt &amp; Pepper", done));
      Assert.Equal("Salt & Pepper", google["book"].Worksheets[0].Cells[(2, 2)]);
    }
  }
}
