using System;
using System.IO;
using SelviTor.Client;
using UnityEngine;

namespace SelviTor.Example
{
  /// <summary>
  /// The game's start as Unity hosts it on Android (see GameHost): the user's commands are read from
  /// standard input, one a line, until it ends or the game quits; a new player's begin on the intro
  /// (with no input at all it plays the fixed path through the tutorial to the main menu), a saved
  /// player's on the main menu.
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
        // A new player's user begins on the intro; with no input the fixed path plays.
        var first = ok && host.Screen() == ScreenType.Intro ? Console.ReadLine() : null;
        if (ok && host.Screen() == ScreenType.Intro && first == null)
        {
          ok = host.PlayNewPlayer();
          Console.WriteLine(ok ? "Start done at frame " + host.Frame + ": player \"" + host.Client.GameEngine.Metagame.Player.Name + "\" created, initial hero selected, tutorial dungeon and the next one won, main menu shown"
            : "Start stopped at frame " + host.Frame + ": " + (Host.Exceptions.Count > 0 ? "exception above" : "step not reached"));
        }
        else if (first != null)
          Console.WriteLine("New player: the intro shown at frame " + host.Frame + "; the commands begin there");
        else if (ok)
          Console.WriteLine("Saved player \"" + host.Client.GameEngine.Metagame.Player.Name + "\" loaded at frame " + host.Frame);
        if (ok)
        {
          // Once the game has quit, the rest of the input stays unread.
          for (var line = first ?? Console.ReadLine(); line != null; line = Host.QuitRequested ? null : Console.ReadLine())
            host.Command(line);
          host.End();
        }
      }
      return ok && Host.Exceptions.Count == 0 ? 0 : 1;
    }
  }
}
