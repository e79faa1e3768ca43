using System;
using System.IO;
using SelviTor.Client;
using UnityEngine;

namespace SelviTor.Example
{
  /// <summary>
  /// The game's start as Unity hosts it on Android (see GameHost): a new player plays the fixed path
  /// through the tutorial to the main menu, a saved player goes straight there; then the user's
  /// commands are read from standard input, one a line, until it ends.
  /// </summary>
  public static class Program
  {
    static int Main()
    {
      // The user's PlayerPrefs file (and the backend's players beside it) is kept; else a temp one.
      var keep = Environment.GetEnvironmentVariable(PlayerPrefs.PathVariable);
      var prefs = string.IsNullOrEmpty(keep) ? Path.Combine(Path.GetTempPath(), "selvitor-player-" + Guid.NewGuid().ToString("N") + ".json") : Path.GetFullPath(keep);
      bool ok;
      using (var host = new GameHost(prefs, Path.ChangeExtension(prefs, ".backend.json"), !string.IsNullOrEmpty(keep)))
      {
        Console.WriteLine("Backend stand-in at " + host.Server.Url);
        Console.WriteLine("Scene \"AndroidStartup\" built; running frames");
        ok = host.Launch();
        var newPlayer = ok && host.Screen() == ScreenType.Intro;
        if (newPlayer)
        {
          ok = host.PlayNewPlayer();
          Console.WriteLine(ok ? "Start done at frame " + host.Frame + ": player \"" + host.Client.GameEngine.Metagame.Player.Name + "\" created, initial hero selected, tutorial dungeon and the next one won, main menu shown"
            : "Start stopped at frame " + host.Frame + ": " + (Host.Exceptions.Count > 0 ? "exception above" : "step not reached"));
        }
        else if (ok)
          Console.WriteLine("Saved player \"" + host.Client.GameEngine.Metagame.Player.Name + "\" loaded at frame " + host.Frame);
        if (ok)
        {
          string line;
          while ((line = Console.ReadLine()) != null)
            host.Command(line);
          host.End();
        }
      }
      return ok && Host.Exceptions.Count == 0 ? 0 : 1;
    }
  }
}
