using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SelviTor.Client;
using SelviTor.Client.Tracking;
using SelviTor.Engine;
using SelviTor.Engine.Impl;
using SelviTor.Engine.Messages;
using UnityEngine;

namespace SelviTor.Tests.Engine
{
  /// <summary>
  /// Runs the engine as the client joins it: the shipped data in GConf, the backend stand-in on a
  /// free 127.0.0.1 port, `new SelviTorGame(gconf.GetData)`, GameExts calls and PollEvent.
  /// </summary>
  public sealed class GameHarness : IDisposable
  {
    public readonly GameServer.Stub.GameServer Server;
    public readonly string PrefsPath;
    public readonly List<GameEvent> Events = new List<GameEvent>();
    public SelviTorGame Game { get; private set; }
    GConf gconf;

    /// <summary>
    /// A returning player passes the PlayerPrefs file (and server) of an earlier harness.
    /// </summary>
    public GameHarness(string prefsPath = null, GameServer.Stub.GameServer server = null)
    {
      Host.Reset();
      Server = server ?? new GameServer.Stub.GameServer();
      PrefsPath = prefsPath ?? Path.Combine(Path.GetTempPath(), "selvitor-prefs-" + Guid.NewGuid().ToString("N") + ".json");
      Environment.SetEnvironmentVariable("UNITY_WWW_URL_MAP", "https://backend.example=" + Server.Url);
      Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_PATH", PrefsPath);
      AndroidJavaObject.Device["android.os.Build.DEVICE"] = "generic";
      AndroidJavaObject.Device["android.content.pm.PackageInfo.versionName"] = "1.0.0";
      AndroidJavaObject.Device["android.content.pm.PackageInfo.versionCode"] = 1;

      // The scene's components that the engine reaches.
      new GameObject("Analytics").AddComponent<Analytics>();
      gconf = new GameObject("GConf").AddComponent<GConf>();
      gconf.SheetData = LoadSheets();
    }

    /// <summary>
    /// What Unity's scene deserialisation does: one table per file of 001_SelviTor/Data.
    /// </summary>
    static List<GConf.Table> LoadSheets()
    {
      var dir = AppContext.BaseDirectory;
      while (!Directory.Exists(Path.Combine(dir, "001_SelviTor", "Data"))) dir = Path.GetDirectoryName(dir);
      var tables = new List<GConf.Table>();
      foreach (var file in Directory.GetFiles(Path.Combine(dir, "001_SelviTor", "Data"), "*.tsv"))
      {
        var table = new GConf.Table { Name = Path.GetFileNameWithoutExtension(file) };
        foreach (var line in File.ReadAllLines(file).Where(l => l.Length > 0))
          table.Rows.Add(new GConf.Row { Data = line.Split('\t').ToList() });
        tables.Add(table);
      }
      return tables;
    }

    /// <summary>
    /// A sheet of the data, to be changed before Start.
    /// </summary>
    public GConf.Table Sheet(string name)
    {
      return gconf.SheetData.Single(t => t.Name == name);
    }

    public IMetagame Metagame { get { return Game.Metagame; } }
    public IPlayer Player { get { return Game.Metagame.Player; } }

    /// <summary>
    /// Creates the game, sends the StartAction and polls until the game has started (or the login
    /// was refused).
    /// </summary>
    public GameEvent Start()
    {
      Game = new SelviTorGame(gconf.GetData);
      Game.Start();
      return Until(e => e is GameStartedEvent || e is LoginFailedEvent);
    }

    /// <summary>
    /// A new player named and given the first hero of the initial selection, with the tutorial
    /// done as the client would drive it to its end.
    /// </summary>
    public void StartNewPlayer(string name = "Tester")
    {
      Start();
      Game.CreatePlayer(name);
      Until<CreatePlayerEvent>();
    }

    /// <summary>
    /// Polls until an event matches; every event seen is kept in Events. Between empty polls the
    /// host runs a frame so replies of the backend and timers come in.
    /// </summary>
    public GameEvent Until(Func<GameEvent, bool> match, int maxPolls = 20000)
    {
      for (int i = 0; i < maxPolls; i++)
      {
        var e = Game.PollEvent();
        if (e == null)
        {
          Host.RunFrame();
          Thread.Sleep(1);
          continue;
        }
        Events.Add(e);
        if (match(e)) return e;
      }
      throw new TimeoutException("no matching event; seen: " + string.Join(", ", Events.Select(e => e.GetType().Name)));
    }

    public T Until<T>(Func<T, bool> match = null) where T : GameEvent
    {
      return (T)Until(e => e is T && (match == null || match((T)e)));
    }

    /// <summary>
    /// Polls until the game has nothing more to say for a few rounds.
    /// </summary>
    public void Drain(int quietPolls = 50)
    {
      for (int quiet = 0; quiet < quietPolls;)
      {
        var e = Game.PollEvent();
        if (e == null) { quiet++; Host.RunFrame(); Thread.Sleep(1); }
        else { quiet = 0; Events.Add(e); }
      }
    }

    /// <summary>
    /// Plays the dungeon being entered as the client does, each answer sent once the game is quiet
    /// (the deal and the animations done): EnterRoom after the dungeon or a room is shown, and at
    /// each turn `turn` (true when it acted), or else Forfeit when the party has fallen and Stand.
    /// </summary>
    public DungeonFinishedEvent PlayDungeon(Func<IBattle, bool> turn = null, int maxSteps = 500)
    {
      IBattle battle = null;
      int seen = Events.FindLastIndex(e => e is DungeonEnteredEvent);
      if (seen < 0 || Events.Skip(seen).Any(e => e is DungeonFinishedEvent)) seen = Events.Count;
      for (int step = 0; step < maxSteps; step++)
      {
        Drain(10);
        var news = Events.Skip(seen).ToList();
        seen = Events.Count;
        var finished = news.OfType<DungeonFinishedEvent>().FirstOrDefault();
        if (finished != null) return finished;
        var last = news.LastOrDefault(e => e is DungeonEnteredEvent || e is RoomFinishedEvent || e is HitCardEvent);
        battle = news.OfType<DungeonEnteredEvent>().Select(e => e.Battle).LastOrDefault() ?? battle;
        if (last is DungeonEnteredEvent || last is RoomFinishedEvent) Game.EnterRoom();
        else if (turn != null && turn(battle)) { }
        else if (battle.CombinedHealth <= 0) Game.ForfeitDungeon();
        else Game.Stand(BattleMonsterId.Empty);
      }
      throw new TimeoutException("the dungeon did not end");
    }

    public void Dispose()
    {
      Host.Reset();
    }
  }
}
