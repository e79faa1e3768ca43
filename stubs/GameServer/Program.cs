// Stand-in for the game's backend server: the command that starts it.
using System;
using System.Threading;

namespace GameServer.Stub
{
  static class Program
  {
    /// <summary>
    /// dotnet run --project stubs/GameServer [port] [--data FILE] [--refuse-login CODE TEXT]
    /// </summary>
    static void Main(string[] args)
    {
      var data = Array.IndexOf(args, "--data");
      var server = new GameServer(args.Length > 0 && !args[0].StartsWith("--") ? int.Parse(args[0]) : 0, data >= 0 ? args[data + 1] : null);
      var refuse = Array.IndexOf(args, "--refuse-login");
      if (refuse >= 0)
      {
        server.RefuseLoginCode = int.Parse(args[refuse + 1]);
        server.RefuseLoginText = args.Length > refuse + 2 ? args[refuse + 2] : "";
      }
      Console.WriteLine("game server stand-in on " + server.Url + " (Ctrl+C stops it)");
      Thread.Sleep(Timeout.Infinite);
    }
  }
}
