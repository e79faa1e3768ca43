using System;
using System.IO;
using SelviTor.Client;
using SelviTor.Example;
using Xunit;

namespace SelviTor.Tests.Start
{
  /// <summary>
  /// The start (examples/Player's GameHost) from a copy of a saved player past the tutorial: the
  /// tutorial dungeon and the one after it won, on the main menu. SavedPlayer.json is its PlayerPrefs
  /// file, SavedPlayer.backend.json the backend's players, as `examples/Player` leaves them.
  /// beforeLaunch runs once the backend is up, before the game starts and logs in (it may change the
  /// copy's PlayerPrefs).
  /// </summary>
  public static class SavedPlayer
  {
    public static GameHost Launch(Action<GameHost> beforeLaunch = null)
    {
      var dir = AppContext.BaseDirectory;
      while (!Directory.Exists(Path.Combine(dir, "tests", "SelviTor.Tests", "Start"))) dir = Path.GetDirectoryName(dir);
      var saved = Path.Combine(dir, "tests", "SelviTor.Tests", "Start", "SavedPlayer");
      var prefs = Path.Combine(Path.GetTempPath(), "selvitor-saved-" + Guid.NewGuid().ToString("N") + ".json");
      File.Copy(saved + ".json", prefs);
      File.Copy(saved + ".backend.json", Path.ChangeExtension(prefs, ".backend.json"));
      var host = new GameHost(prefs, Path.ChangeExtension(prefs, ".backend.json"), false) { Out = TextWriter.Null };
      if (beforeLaunch != null) beforeLaunch(host);
      Assert.True(host.Launch(), "the saved player's start");
      Assert.Equal(ScreenType.MainMenu, host.Screen());
      return host;
    }

    /// <summary>
    /// The saved player once its tutorial is finished, as winning the next dungeon leaves it: the
    /// buttons the tutorial locks (summon, evolve, ...) are open.
    /// </summary>
    public static GameHost LaunchFinished()
    {
      return Launch(h => UnityEngine.PlayerPrefs.SetString("TutorialStage", "Finished"));
    }
  }
}
