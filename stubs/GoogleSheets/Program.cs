// Stand-in for Google's spreadsheets feed API and OAuth device sign-in, started by hand:
//   dotnet run --project stubs/GoogleSheets -- FOLDER [PORT]
using System;
using System.Threading;

namespace Stubs.GoogleSheets
{
  static class Program
  {
    static int Main(string[] args)
    {
      if (args.Length < 1)
      {
        Console.Error.WriteLine("usage: GoogleSheets.Stub FOLDER [PORT]   (each subfolder of FOLDER is a spreadsheet, each *.tsv in it a worksheet)");
        return 2;
      }
      using (var server = new SheetsServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 5001))
      {
        Console.WriteLine("Google Sheets stand-in on " + server.Url + ", serving " + args[0]);
        Console.WriteLine("export UNITY_WWW_URL_MAP=\"" + server.UrlMap + "\"");
        Console.WriteLine("sign-in page: " + DeviceSignIn.VerificationUrl + "?user_code=CODE (through the map). Ctrl+C stops.");
        var stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
        stop.WaitOne();
      }
      return 0;
    }
  }
}
