using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using Stubs.GoogleSheets;
using TorvaRio.DataSheets;
using TorvaRio.DataSheets.Google;
using UnityEngine;

// The DataSheets library as a caller uses it: reads a spreadsheet's sheets anonymously, then signs in
// with the device flow and sets a cell. Google is the stand-in of stubs/GoogleSheets, started here on a
// free 127.0.0.1 port with the spreadsheets of Sheets/; the WWW stand-in's URL map sends Google's hosts to it.
static class Program
{
  const string DocumentUrl = "https://docs.google.com/spreadsheets/d/design/edit#gid=0";

  static int Main()
  {
    using var google = new SheetsServer(Path.Combine(AppContext.BaseDirectory, "Sheets"));
    Environment.SetEnvironmentVariable(WWW.UrlMapVariable, google.UrlMap);
    Console.WriteLine($"Google Sheets stand-in on {google.Url}");

    // Anonymous: the spreadsheet is shared with anyone who has the link.
    var anonymous = new AnonymousGoogleConnection();
    var anonymousLoop = Start(anonymous.UpdateCoroutine());
    var sheets = new GoogleSheets(anonymous);
    GoogleSheetDocumentContents document = null;
    sheets.RequestDocumentData(DocumentUrl, contents => document = contents);
    RunUntil(anonymousLoop, () => document != null);
    foreach (var worksheet in document.worksheets)
    {
      DataSheet sheet = null;
      sheets.RequestSheetContents(worksheet, s => sheet = s);
      RunUntil(anonymousLoop, () => sheet != null);
      Print(sheet);
    }

    // Signed in with the device flow: the user enters a code at a Google page.
    var signedIn = new AuthenticatedGoogleConnection("selvitor-example.apps.googleusercontent.com", "example-secret");
    var signedInLoop = Start(signedIn.UpdateCoroutine());
    string pageUrl = null, userCode = null;
    signedIn.StartNewAuthentication((url, code) => { pageUrl = url; userCode = code; });
    RunUntil(signedInLoop, () => userCode != null);
    Console.WriteLine($"sign in: visit {pageUrl} and enter {userCode}");
    var page = new WWW(pageUrl + "?user_code=" + userCode); // the user's part
    RunUntil(signedInLoop, () => page.isDone);
    signedIn.CheckForUserCodeVerification(_ => { });
    RunUntil(signedInLoop, () => signedIn.Status != AuthorizedGoogleConnectionStatus.CHECKING_FOR_USER_CODE_VERIFICATION);
    Console.WriteLine($"status: {signedIn.Status}");

    var editor = new GoogleSheets(signedIn);
    document = null;
    editor.RequestDocumentData(DocumentUrl, contents => document = contents);
    RunUntil(signedInLoop, () => document != null);
    var heroes = document.worksheets.First(w => w.Name == "Heroes");
    string reply = null;
    editor.RequestSetCellValue(heroes, 3, 4, "5", r => reply = r);
    RunUntil(signedInLoop, () => reply != null);
    Console.WriteLine("wrote 5 into Heroes row 3, column 4 (Bren's Stars)");
    DataSheet after = null;
    editor.RequestSheetContents(heroes, s => after = s);
    RunUntil(signedInLoop, () => after != null);
    Console.WriteLine($"read back: Bren has {after.GetRow("Bren")["Stars"]} stars");
    return 0;
  }

  /// <summary>What StartCoroutine does first: runs the coroutine to its first yield.</summary>
  static IEnumerator Start(IEnumerator coroutine)
  {
    coroutine.MoveNext();
    return coroutine;
  }

  /// <summary>Runs the coroutine a frame at a time until done says so.</summary>
  static void RunUntil(IEnumerator coroutine, Func<bool> done)
  {
    for (int frame = 0; !done(); frame++)
    {
      if (frame > 1000) throw new TimeoutException("no answer from the Google stand-in");
      Thread.Sleep(10);
      coroutine.MoveNext();
    }
  }

  static void Print(DataSheet sheet)
  {
    Console.WriteLine($"sheet {sheet.Name} ({sheet.RowCount} x {sheet.ColumnCount}):");
    for (int row = 0; row < sheet.RowCount; row++)
      Console.WriteLine("  " + string.Join(" | ", Enumerable.Range(0, sheet.ColumnCount).Select(col => sheet.GetValue(row, col))));
  }
}
