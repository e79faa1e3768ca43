using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DarkTonic.MasterAudio;
using SelviTor;
using SelviTor.Assets;
using SelviTor.Client;
using SelviTor.Client.Tracking;
using SelviTor.Engine;
using UnityEngine;

namespace SelviTor.Example
{
  /// <summary>
  /// The host's part of the game: the backend stand-in on a free 127.0.0.1 port, scene "Main"
  /// (ClientHandler, GConf with the shipped data, AssetRefContainer and the other scene components)
  /// and frames, as Unity runs them. The views are the text prefabs of 001_SelviTor/Resources.
  /// </summary>
  public static class Program
  {
    static int Main()
    {
      var root = AppContext.BaseDirectory;
      while (!Directory.Exists(Path.Combine(root, "001_SelviTor", "Data"))) root = Path.GetDirectoryName(root);
      var prefs = Path.Combine(Path.GetTempPath(), "selvitor-player-" + Guid.NewGuid().ToString("N") + ".json");
      using (var server = new GameServer.Stub.GameServer())
      {
        Console.WriteLine("Backend stand-in at " + server.Url);
        Environment.SetEnvironmentVariable("UNITY_WWW_URL_MAP", "https://backend.example=" + server.Url);
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_PATH", prefs);
        Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", Path.Combine(root, "001_SelviTor", "Resources"));
        AndroidJavaObject.Device["android.os.Build.DEVICE"] = "generic";
        AndroidJavaObject.Device["android.content.pm.PackageInfo.versionName"] = "1.0.0";
        AndroidJavaObject.Device["android.content.pm.PackageInfo.versionCode"] = 1;
        AndroidJavaObject.Device["com.google.android.gms.ads.identifier.AdvertisingIdClient$Info.getId"] = "00000000-0000-0000-0000-000000000000";
        AndroidJavaObject.Device["android.provider.Settings$Secure.getString"] = "0000000000000000";

        Host.RegisterScene("DungeonNature", () => BuildDungeon("Nature"));
        Host.RegisterScene("DungeonFire", () => BuildDungeon("Fire"));
        client = BuildScene(root);
        Console.WriteLine("Scene \"Main\" built; running frames");

        // The player's path through the start: the intro skipped, a name typed and accepted, the
        // first of the initial heroes chosen, the tutorial dungeon played through the battle screen
        // up to its reward screen, whose rewards play until its buttons show; then on to the next
        // dungeon the tutorial leads to (party screen, reinforcement screen, quest), played the same
        // way to its reward screen, and from there to the main menu; after each screen shows, half a
        // second passes before the player acts, as a person looks before tapping.
        var ok = Run(3000, () => Screen() == ScreenType.Intro) && Look()
          && Press("IntroScreen", "SkipButton", "Button")
          && Run(600, () => Screen() == ScreenType.PlayerCreation) && Look()
          && Type("PlayerCreationScreen", "PlayerNameInput", "Player One")
          && Run(600, () => Find("PlayerCreationScreen", "AcceptButton").GetComponent<CanvasGroup>().interactable)
          && Press("PlayerCreationScreen", "AcceptButton")
          && Run(3000, () => Screen() == ScreenType.InitialHeroSelection) && Look()
          && Press("InitialHeroSelectionScreen", "OKButton")
          && Run(3000, () => client.GameEngine.GetTutorialStage == TutorialStage.TutorialDungeon)
          && Run(3000, () => Screen() == ScreenType.Battle && client.BattleClient != null && client.BattleClient.IsInited) && Look()
          && Play(20000, () => Screen() == ScreenType.DungeonReward) && Look()
          && Play(3000, () => Find("DungeonRewardScreen", "Buttons").activeInHierarchy && Dialogue() == null) && Look()
          && Press("DungeonRewardScreen", "NextDungeonButton")
          && Run(3000, () => Screen() == ScreenType.BattlePreparation && Dialogue() != null) && Play(600, () => Dialogue() == null) && Look()
          && Press("BattlePreparationScreen", "OKButton", "Button")
          && Run(3000, () => Screen() == ScreenType.Reinforcements) && Look() && Look()
          && Press("ReinforcementsScreen", "QuestButton", "Button")
          && Run(3000, () => Screen() == ScreenType.Battle && client.BattleClient != null && client.BattleClient.IsInited) && Look()
          && Play(40000, () => Screen() == ScreenType.DungeonReward) && Look()
          && Play(3000, () => Find("DungeonRewardScreen", "Buttons").activeInHierarchy && NextTap() == null) && Look()
          && Press("DungeonRewardScreen", "NextDungeonButton")
          && Run(3000, () => Screen() == ScreenType.MainMenu && NextTap() != null) && Play(3000, () => NextTap() == null) && Look();
        Console.WriteLine(ok ? "Start done at frame " + frame + ": player \"" + client.GameEngine.Metagame.Player.Name + "\" created, initial hero selected, tutorial dungeon and the next one won, main menu shown"
          : "Start stopped at frame " + frame + ": " + (Host.Exceptions.Count > 0 ? "exception above" : "step not reached"));
        File.Delete(prefs);
        return ok && Host.Exceptions.Count == 0 ? 0 : 1;
      }
    }

    static ClientHandler client;
    static string shown = "";
    static int frame;

    /// <summary>
    /// Runs frames until done holds or maxFrames ran, printing what the client shows when it
    /// changes; false on a timeout or on an exception of the game.
    /// </summary>
    static bool Run(int maxFrames, Func<bool> done)
    {
      for (int i = 0; i < maxFrames; i++, frame++)
      {
        if (Host.Exceptions.Count > 0) return false;
        if (done()) return true;
        Host.RunFrame();
        Thread.Sleep(1);
        var now = Shown();
        if (now != shown) Console.WriteLine("Frame {0}: {1}", frame, now);
        shown = now;
      }
      return false;
    }

    /// <summary>
    /// The tutorial dungeon as a user plays it, until done holds: a tutorial dialogue or speech
    /// bubble waiting for its OK or Next button gets it tapped, so does a notification's first button,
    /// a dropped chest is opened once the
    /// room is won; otherwise Deal when it is offered,
    /// Hit while the hand (the count the mana bar shows) is below 17, else Stand unless it is over 21. Half a second
    /// passes before each tap.
    /// </summary>
    static bool Play(int maxFrames, Func<bool> done)
    {
      for (int end = frame + maxFrames; frame < end; )
      {
        if (Host.Exceptions.Count > 0) return false;
        if (done()) return true;
        if (NextTap() == null)
        {
          Run(1, () => false);
          continue;
        }
        if (!Look()) return false;
        var tap = NextTap();
        if (tap == null) continue;
        Console.WriteLine("Player taps {0}", tap.Item1);
        tap.Item2();
      }
      return false;
    }

    static readonly HashSet<GameObject> answered = new HashSet<GameObject>();

    /// <summary>The newest tutorial dialogue or speech bubble not yet answered, or null.</summary>
    static GameObject Dialogue()
    {
      var dialogues = Find("Tutorials", "Dialogue").transform;
      if (dialogues.childCount == 0) return null;
      var last = dialogues.GetChild(dialogues.childCount - 1).gameObject;
      return answered.Contains(last) ? null : last;
    }

    /// <summary>What the player taps next (its path and the tap), or null while nothing waits for a tap.</summary>
    static Tuple<string, Action> NextTap()
    {
      var dialogue = Dialogue();
      var ok = dialogue == null ? null : dialogue.GetComponentsInChildren<UnityEngine.UI.Button>().FirstOrDefault(b => b.interactable);
      if (ok != null) return Tap("Tutorials/Dialogue/" + dialogue.name.Replace("(Clone)", "") + "/" + (ok.name == "Button" ? ok.transform.parent.name + "/" : "") + ok.name, ok, dialogue);
      var notification = Find("UI", "Notifications").GetComponentsInChildren<Notification>().LastOrDefault(n => !answered.Contains(n.gameObject));
      var answer = notification == null ? null : notification.GetComponentsInChildren<UnityEngine.UI.Button>().FirstOrDefault(b => b.interactable);
      if (answer != null) return Tap("Notifications/" + notification.name.Replace("(Clone)", "") + "/" + answer.name, answer, notification.gameObject);
      if (Screen() != ScreenType.Battle || client.BattleClient == null || !client.BattleClient.IsInited || client.BattleClient.IsFinished) return null;
      var chest = Find("BattleScreen", "EffectPanel").GetComponentsInChildren<BattleChest>().FirstOrDefault(c => !c.Collecting);
      if (chest != null && client.BattleClient.CanCollectRewards) return Tuple.Create<string, Action>("BattleScreen/EffectPanel/" + chest.name.Replace("(Clone)", ""), () => chest.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)));
      var deal = Find("BattleScreen", "DealButton").GetComponentsInChildren<UnityEngine.UI.Button>().FirstOrDefault(b => b.interactable);
      if (deal != null) return Tap("BattleScreen/DealButton/Button", deal);
      var mana = client.BattleClient.BattleEngine.Mana;
      var hit = Find("BattleScreen", "HitButton").GetComponent<UnityEngine.UI.Button>();
      if (hit.gameObject.activeInHierarchy && hit.interactable && mana < 17) return Tap("BattleScreen/HitButton (hand " + mana + ")", hit);
      var stand = Find("BattleScreen", "StandButton").GetComponent<UnityEngine.UI.Button>();
      if (stand.gameObject.activeInHierarchy && stand.interactable && mana <= 21) return Tap("BattleScreen/StandButton (hand " + mana + ")", stand);
      return null;
    }

    /// <summary>A tap on the button; a dialogue or notification it answers is not answered again.</summary>
    static Tuple<string, Action> Tap(string path, UnityEngine.UI.Button button, GameObject answers = null)
    {
      return Tuple.Create<string, Action>(path, () =>
      {
        if (answers != null) answered.Add(answers);
        button.onClick.Invoke();
      });
    }

    static bool Look()
    {
      Run(30, () => false);
      return Host.Exceptions.Count == 0;
    }

    static ScreenType Screen()
    {
      var handler = client.GetComponent<ScreenHandler>();
      return handler == null ? ScreenType.None : handler.CurrentScreen;
    }

    /// <summary>The object of that name under the named screen (or overlay) of the UI.</summary>
    static GameObject Find(string view, string name)
    {
      var root = client.transform.GetComponentsInChildren<Transform>(true).First(t => t.name == view);
      return root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
    }

    /// <summary>A tap on the button named path[last] found under the earlier names.</summary>
    static bool Press(string view, params string[] path)
    {
      var go = Find(view, path[0]);
      foreach (var name in path.Skip(1))
        go = go.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
      Console.WriteLine("Player taps {0}/{1}", view, string.Join("/", path));
      go.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
      return true;
    }

    /// <summary>Typing into the named input field and ending the edit.</summary>
    static bool Type(string view, string name, string text)
    {
      var field = Find(view, name).GetComponent<UnityEngine.UI.InputField>();
      Console.WriteLine("Player types \"{0}\" into {1}/{2}", text, view, name);
      field.text = text;
      field.onEndEdit.Invoke(text);
      return true;
    }

    /// <summary>The scene's root object with its components, and the other scene objects.</summary>
    static ClientHandler BuildScene(string root)
    {
      new GameObject("Coroutines").AddComponent<Coroutines>();
      var analytics = new GameObject("Analytics");
      analytics.AddComponent<OmniataSDK.Omniata>();
      analytics.AddComponent<Analytics>();
      new GameObject("Main Camera").AddComponent<Camera>();
      for (int i = 1; i <= 3; i++)
        new GameObject("PlaylistController" + i).AddComponent<PlaylistController>();

      // The pools of hero tiles: the layout prefab the scene refers to, and the portraits added on use.
      var layoutPool = new GameObject("HeroUILayoutPool");
      layoutPool.SetActive(false);
      layoutPool.AddComponent<PathologicalGames.SpawnPool>()._perPrefabPoolOptions.Add(new PathologicalGames.PrefabPool(((GameObject)Resources.Load("Heroes/UILayouts/HeroUILayoutPrefab", typeof(GameObject))).transform));
      layoutPool.SetActive(true);
      new GameObject("HeroPortraitsPool").AddComponent<PathologicalGames.SpawnPool>();
      // The battle's pools: card effects, attack and other effects, particles.
      Pool("GameCardEffectsPool", "Effects/GameCardComboEffect", "Effects/ComboFeedbackText01", "Effects/ElementComboFeedbackText01");
      Pool("EffectsPool", "Effects/GameCardOverchargeEffect");
      Pool("ParticlesPool", "Effects/RewardSparks");

      var main = new GameObject("Main");
      main.SetActive(false);
      var gconf = main.AddComponent<GConf>();
      gconf.SheetData = LoadSheets(root);
      main.AddComponent<AssetRefContainer>().AssetPairs = new AssetPair[0];
      main.AddComponent<SettingsClient>().MainAudioMixer = (UnityEngine.Audio.AudioMixer)Resources.Load("Audio/MainMixer", typeof(UnityEngine.Audio.AudioMixer));
      var client = main.AddComponent<ClientHandler>();
      client.DebugSettings = new ClientHandler.DebugSetting { Events = false };
      client.TemporaryVariables = new TemporaryVariables();
      main.SetActive(true);
      return client;
    }

    /// <summary>A scene object with a pool of the prefabs at those paths.</summary>
    static void Pool(string name, params string[] prefabs)
    {
      var owner = new GameObject(name);
      owner.SetActive(false);
      var pool = owner.AddComponent<PathologicalGames.SpawnPool>();
      foreach (var prefab in prefabs)
        pool._perPrefabPoolOptions.Add(new PathologicalGames.PrefabPool(((GameObject)Resources.Load(prefab, typeof(GameObject))).transform));
      owner.SetActive(true);
    }

    /// <summary>
    /// Scene "Dungeon" + element (the tutorial dungeon's and the first dungeon's): the dungeon camera and a path of one tile
    /// whose nodes lead from the entrance through the two rooms (each with its "Room" canvas) to the exit.
    /// Both are dungeon objects, which the client destroys when the dungeon is left.
    /// </summary>
    static void BuildDungeon(string element)
    {
      var camera = new GameObject("DungeonCamera");
      camera.AddComponent<Camera>();
      camera.AddComponent<DungeonMaster.BezierCamera>();
      camera.AddComponent<DungeonMaster.DungeonObject>();
      var dungeon = new GameObject("Dungeon", typeof(DungeonMaster.DungeonObject)).AddComponent<DungeonMaster.Dungeon>();
      dungeon.Initialize(element);
      var tile = new GameObject("Tile").AddComponent<DungeonMaster.Tile>();
      tile.transform.SetParent(dungeon.transform, false);
      for (int i = 0; i < 4; i++)
      {
        var node = new GameObject("Node" + i).AddComponent<DungeonMaster.Node>();
        node.transform.SetParent(tile.transform, false);
        node.transform.localPosition = Vector3.forward * (1 + 26 * i);
        node.Init();
        if (i == 1 || i == 2)
        {
          node.NodeType = DungeonMaster.NodeType.Room;
          new GameObject("Room", typeof(RectTransform), typeof(Canvas)).transform.SetParent(node.transform, false);
        }
      }
      dungeon.ResetTilePositions();
    }

    /// <summary>What Unity's scene deserialisation gives GConf: one table per file of 001_SelviTor/Data.</summary>
    static List<GConf.Table> LoadSheets(string root)
    {
      var tables = new List<GConf.Table>();
      foreach (var file in Directory.GetFiles(Path.Combine(root, "001_SelviTor", "Data"), "*.tsv"))
      {
        var table = new GConf.Table { Name = Path.GetFileNameWithoutExtension(file) };
        foreach (var line in File.ReadAllLines(file).Where(l => l.Length > 0))
          table.Rows.Add(new GConf.Row { Data = line.Split('\t').ToList() });
        tables.Add(table);
      }
      return tables;
    }

    /// <summary>The active screen, the active overlays, the notifications shown and the loading message.</summary>
    static string Shown()
    {
      var handler = client.GetComponent<ScreenHandler>();
      if (handler == null) return "";
      var overlays = client.GetComponentsInChildren<UIOverlay>(true).Where(o => o.IsActive).Select(o => o.OverlayType.ToString());
      var text = "screen " + handler.CurrentScreen + "; overlays [" + string.Join(", ", overlays) + "]";
      var notifications = client.transform.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == "Notifications");
      if (notifications != null && notifications.childCount > 0)
        text += "; notifications [" + string.Join(", ", notifications.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name)) + "]";
      var dialogue = client.transform.GetComponentsInChildren<Transform>(true).Any(t => t.name == "Tutorials") ? Dialogue() : null;
      if (dialogue != null && dialogue.GetComponentsInChildren<UnityEngine.UI.Button>().Any(b => b.interactable))
        text += "; tutorial \"" + dialogue.GetComponentsInChildren<UnityEngine.UI.Text>().First(t => t.name == "Description").text + "\"";
      var loading = client.transform.GetComponentsInChildren<UnityEngine.UI.Text>(true).FirstOrDefault(t => t.name == "LoadingDetailText");
      if (loading != null && handler.CurrentScreen == ScreenType.Loading) text += "; loading \"" + loading.text + "\"";
      return text;
    }
  }
}
