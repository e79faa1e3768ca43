using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using DarkTonic.MasterAudio;
using SelviTor;
using SelviTor.Assets;
using SelviTor.Client;
using SelviTor.Client.Tracking;
using SelviTor.Engine;
using SelviTor.UI;
using UnityEngine;

namespace SelviTor.Example
{
  /// <summary>
  /// The host's part of the game, as Unity runs it on Android: the backend stand-in on a free
  /// 127.0.0.1 port, the expansion files in a temp folder, scene "AndroidStartup", which loads scene
  /// "Main" (ClientHandler, GConf with the shipped data, AssetRefContainer and the other scene
  /// components), frames, and the user's taps. The views are the text prefabs of 001_SelviTor/Resources.
  /// </summary>
  public sealed class GameHost : IDisposable
  {
    public readonly string Root;
    public readonly GameServer.Stub.GameServer Server;
    public readonly string PrefsPath;
    public readonly string ObbPath;
    public ClientHandler Client;
    public TextWriter Out = Console.Out;
    public int Frame;
    string shown = "";
    int opened;

    public readonly string BackendPath;
    readonly bool keepFiles;

    /// <summary>
    /// The player's saved data is the PlayerPrefs file at prefsPath, the backend keeps its players
    /// in backendPath; both are deleted at the end unless keepFiles.
    /// </summary>
    public GameHost(string prefsPath, string backendPath, bool keepFiles)
    {
      Host.Reset();
      BackendPath = backendPath;
      this.keepFiles = keepFiles;
      Root = AppContext.BaseDirectory;
      while (!Directory.Exists(Path.Combine(Root, "001_SelviTor", "Data"))) Root = Path.GetDirectoryName(Root);
      PrefsPath = prefsPath;
      Server = new GameServer.Stub.GameServer(0, backendPath);
      Environment.SetEnvironmentVariable("UNITY_WWW_URL_MAP", "https://backend.example=" + Server.Url);
      Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_PATH", prefsPath);
      Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", Path.Combine(Root, "001_SelviTor", "Resources"));
      AndroidJavaObject.Device["android.os.Build.DEVICE"] = "generic";
      AndroidJavaObject.Device["android.content.pm.PackageInfo.versionName"] = "1.0.0";
      AndroidJavaObject.Device["android.content.pm.PackageInfo.versionCode"] = 1;
      AndroidJavaObject.Device["com.google.android.gms.ads.identifier.AdvertisingIdClient$Info.getId"] = "00000000-0000-0000-0000-000000000000";
      AndroidJavaObject.Device["android.provider.Settings$Secure.getString"] = "0000000000000000";

      // The expansion files as the store installs them: the patch's first line is the main file's MD5.
      ObbPath = Path.Combine(Path.GetTempPath(), "selvitor-obb-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(ObbPath);
      var main = Path.Combine(ObbPath, "main.1.selvitor.obb");
      File.WriteAllBytes(main, RandomNumberGenerator.GetBytes(4096));
      using (var md5 = MD5.Create())
        File.WriteAllText(Path.Combine(ObbPath, "patch.1.selvitor.obb"), Convert.ToHexString(md5.ComputeHash(File.ReadAllBytes(main))).ToLowerInvariant() + "\n");
      Environment.SetEnvironmentVariable(GooglePlayDownloader.PathVariable, ObbPath);

      Host.RegisterScene("Main", () => Client = BuildScene());
      foreach (var element in new[] { "Fire", "Water", "Nature", "Light", "Dark" })
        Host.RegisterScene("Dungeon" + element, () => BuildDungeon(element));
    }

    /// <summary>
    /// Scene "AndroidStartup", Android's first: AndroidStartup checks the expansion files and loads
    /// "Main"; true once the game has logged in and shows its first screen (the intro for a new
    /// player).
    /// </summary>
    public bool Launch()
    {
      new GameObject("AndroidStartup").AddComponent<AndroidStartup>();
      return Run(3000, () => Client != null && Screen() != ScreenType.None && Screen() != ScreenType.Loading);
    }

    /// <summary>
    /// The input ended: the game goes to the background and quits, as the device sends it (after
    /// Application.Quit it only quits); then the reminders the notification plug-in holds.
    /// </summary>
    public void End()
    {
      if (Host.QuitRequested) Out.WriteLine("Frame {0}: the game quits (Application.Quit)", Frame);
      else Host.Pause(true);
      Host.Quit();
      foreach (var n in Area730.Notifications.AndroidNotifications.Scheduled)
        Out.WriteLine("Reminder in {0}h{1:00}m: {2}", n.DelayMs / 3600000, n.DelayMs / 60000 % 60, n.Title);
    }

    public void Dispose()
    {
      Server.Dispose();
      Directory.Delete(ObbPath, true);
      if (keepFiles) return;
      File.Delete(PrefsPath);
      File.Delete(BackendPath);
    }

    /// <summary>
    /// Runs frames until done holds or maxFrames ran, printing what the client shows when it
    /// changes and the URLs it opens; false on a timeout, on an exception of the game or once it quit.
    /// </summary>
    public bool Run(int maxFrames, Func<bool> done)
    {
      var exceptions = Host.Exceptions.Count;
      for (int i = 0; i < maxFrames; i++, Frame++)
      {
        if (Host.Exceptions.Count > exceptions || Host.QuitRequested) return false;
        if (done()) return true;
        Host.RunFrame();
        Thread.Sleep(1);
        for (; opened < Host.OpenedUrls.Count; opened++) Out.WriteLine("Frame {0}: opens {1}", Frame, Host.OpenedUrls[opened]);
        if (Out == TextWriter.Null) continue;
        var now = Shown();
        if (now != shown) Out.WriteLine("Frame {0}: {1}", Frame, now);
        shown = now;
      }
      return false;
    }

    /// <summary>Half a second passes, as a person looks before tapping.</summary>
    public bool Look()
    {
      var exceptions = Host.Exceptions.Count;
      Run(30, () => false);
      return Host.Exceptions.Count == exceptions;
    }

    public ScreenType Screen()
    {
      var handler = Client == null ? null : Client.GetComponent<ScreenHandler>();
      return handler == null ? ScreenType.None : handler.CurrentScreen;
    }

    /// <summary>
    /// One of the user's commands: `tap PATH`, `drag PATH PATH`, `type PATH TEXT`, `wait SECONDS` or `show`. What does
    /// not exist is said in one line; false then.
    /// </summary>
    public bool Command(string line)
    {
      var words = line.Trim().Split(new[] { ' ' }, 2);
      var rest = words.Length > 1 ? words[1].Trim() : "";
      switch (words[0])
      {
        case "": return true;
        case "show":
          Out.WriteLine(Show());
          return true;
        case "wait":
          float seconds;
          if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) break;
          var before = Host.Exceptions.Count;
          Run((int)(seconds / Host.DefaultDeltaTime), () => false);
          return Host.Exceptions.Count == before;
        case "tap":
        {
          var target = Find(rest);
          if (target == null) return Missing(rest);
          Out.WriteLine("Player taps {0}", rest);
          if (!Tap(target)) Out.WriteLine("Nothing takes a tap at {0}", rest);
          return Look();
        }
        case "drag":
        {
          var ends = rest.Split(new[] { ' ' }, 2);
          var from = Find(ends[0]);
          if (from == null) return Missing(ends[0]);
          var to = ends.Length > 1 ? Find(ends[1].Trim()) : null;
          if (to == null) return Missing(ends.Length > 1 ? ends[1].Trim() : "(where to)");
          Out.WriteLine("Player drags {0} onto {1}", ends[0], ends[1].Trim());
          if (!Drag(from, to)) Out.WriteLine("Nothing takes a press at {0}", ends[0]);
          return Look();
        }
        case "type":
        {
          var parts = rest.Split(new[] { ' ' }, 2);
          var target = Find(parts[0]);
          var field = target == null ? null : target.GetComponent<UnityEngine.UI.InputField>();
          if (field == null) return Missing(parts[0] + " (an input field)");
          Type(field, parts[0], parts.Length > 1 ? parts[1] : "");
          return Look();
        }
      }
      Out.WriteLine("No command \"{0}\" (tap PATH, drag PATH PATH, type PATH TEXT, wait SECONDS, show)", line.Trim());
      return false;
    }

    bool Missing(string path)
    {
      Out.WriteLine("Nothing shown at {0}", path);
      return false;
    }

    /// <summary>
    /// A finger's tap on target: put down, a tenth of a second, lifted; false when the tap hit nothing.
    /// </summary>
    public bool Tap(GameObject target)
    {
      var press = Host.PointerDown(target);
      if (press == null) return false;
      Run(6, () => false);
      Host.PointerUp(press);
      return true;
    }

    /// <summary>
    /// A finger put down on from, moved onto to over a tenth of a second and lifted there; false
    /// when the press hit nothing.
    /// </summary>
    public bool Drag(GameObject from, GameObject to)
    {
      var press = Host.PointerDown(from);
      if (press == null) return false;
      Run(3, () => false);
      Host.Drag(press, to);
      Run(3, () => false);
      Host.PointerUp(press);
      return true;
    }

    /// <summary>Typing into the input field and ending the edit.</summary>
    public void Type(UnityEngine.UI.InputField field, string path, string text)
    {
      Out.WriteLine("Player types \"{0}\" into {1}", text, path);
      field.text = text;
      field.onEndEdit.Invoke(text);
    }

    static string Name(Transform t)
    {
      return t.name.Replace("(Clone)", "");
    }

    /// <summary>Active, and no CanvasGroup above it hides it (alpha 0).</summary>
    static bool Visible(Transform t)
    {
      if (!t.gameObject.activeInHierarchy) return false;
      for (; t != null; t = t.parent)
      {
        var group = t.GetComponent<CanvasGroup>();
        if (group != null && group.alpha <= 0) return false;
      }
      return true;
    }

    /// <summary>
    /// The visible object at path: a screen, overlay or other object of the scene by name, then
    /// names below it; "Name#N" is the N-th of the visible objects of that name. Null if none.
    /// </summary>
    public GameObject Find(string path)
    {
      IEnumerable<Transform> within = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
      Transform found = null;
      foreach (var step in path.Split('/'))
      {
        var hash = step.LastIndexOf('#');
        int n = 1;
        var name = hash > 0 && int.TryParse(step.Substring(hash + 1), out n) ? step.Substring(0, hash) : step;
        found = within.SelectMany(t => t.GetComponentsInChildren<Transform>()).Where(t => Name(t) == name && Visible(t)).Distinct().Skip(n - 1).FirstOrDefault();
        if (found == null) return null;
        within = new[] { found };
      }
      return found.gameObject;
    }

    /// <summary>The object of that name under the named screen (or overlay), shown or not.</summary>
    public GameObject Find(string view, string name)
    {
      var root = Client.transform.GetComponentsInChildren<Transform>(true).First(t => t.name == view);
      return root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
    }

    /// <summary>
    /// What the user sees: the screen, overlays, window, notifications and tutorial text, then the texts
    /// of the visible objects of the active screen (and the menu it is a subscreen of), open window, overlays, notifications and info
    /// popups, one a line with its path; then the paths of those objects and of the tutorial's
    /// dialogues that take a tap, and of those objects that take a drag (a hero tile with its hero's name).
    /// </summary>
    public string Show()
    {
      var lines = new List<string> { Shown() };
      var handler = Client.GetComponent<ScreenHandler>();
      var screens = Client.GetComponentsInChildren<UIScreen>();
      var current = screens.FirstOrDefault(s => s.ScreenType == handler.CurrentScreen);
      var views = screens.Where(s => s == current || s.IsWindow && s.IsActive || current != null && current.ActAsSubscreen && s.ScreenType == current.ParentType).Select(s => s.transform)
        .Concat(Client.GetComponentsInChildren<UIOverlay>().Where(o => o.IsActive).Select(o => o.transform))
        .Concat(Client.GetComponentsInChildren<Notification>().Select(n => n.transform))
        .Concat(Client.GetComponentsInChildren<InfoClient>().Select(i => i.transform));
      // The screen's objects are its own, not those of the menu it lies in.
      Func<Transform, Transform, bool> own = (view, t) => current == null || view == current.transform || !Up(t).Contains(current.transform);
      foreach (var view in views)
      {
        var proxied = new HashSet<UnityEngine.UI.Text>(view.GetComponentsInChildren<TextProxy>().SelectMany(p => p.Texts));
        foreach (var t in view.GetComponentsInChildren<Transform>().Where(t => Visible(t) && own(view, t)))
        {
          var proxy = t.GetComponent<TextProxy>();
          var text = t.GetComponent<UnityEngine.UI.Text>();
          var value = proxy != null ? proxy.Text : text != null && !proxied.Contains(text) ? text.text : null;
          if (string.IsNullOrEmpty(value)) continue;
          var path = Name(t);
          for (var p = t; p != view; p = p.parent) path = Name(p.parent) + "/" + path;
          lines.Add("  " + path + ": " + value.Replace("\n", " | "));
        }
      }
      lines.Add("  can tap:");
      foreach (var view in views.Concat(Client.transform.GetComponentsInChildren<Transform>().Where(t => t.name == "Tutorials")))
        lines.AddRange(view.GetComponentsInChildren<Transform>().Where(t => Takes(t) && own(view, t)).Select(t => "    " + PathOf(view, t)));
      lines.Add("  can drag:");
      foreach (var view in views)
        lines.AddRange(view.GetComponentsInChildren<Transform>().Where(t => Drags(t) && own(view, t)).Select(t => "    " + PathOf(view, t) + HeroOf(t)));
      return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Whether a drag can start on t: t has a drag handler that is not only a scroll view's (nor an event
    /// proxy's, which hands a drag to no one), or t is an item of a list that takes a swipe (a list with such
    /// a handler, or one that snaps to its items); and a press reaches t.
    /// </summary>
    static bool Drags(Transform t)
    {
      Func<Transform, bool> handles = x => x.GetComponents(typeof(UnityEngine.EventSystems.IDragHandler)).Any(c => ((Behaviour)c).isActiveAndEnabled && !(c is UnityEngine.UI.ScrollRect) && !(c is EventProxy));
      var list = t.parent == null ? null : t.parent.GetComponentInParent<ScrollList>();
      return Reached(t) && (handles(t) && t.GetComponent<ScrollList>() == null || list != null && list.GetAddedItems.Contains(t as RectTransform) && (handles(list.transform) || list.SnapToItems));
    }

    /// <summary>
    /// " (Name)" when t is the tile of one of the player's heroes (in battle, of the hero it stands for while
    /// the battle lasts) or of an initial hero to choose, else "".
    /// </summary>
    string HeroOf(Transform t)
    {
      var tile = t.GetComponent<HeroElement>();
      if (tile == null || string.IsNullOrEmpty(tile.Id)) return "";
      var metagame = Client.GameEngine.Metagame;
      var battle = Client.BattleClient == null ? null : Client.BattleClient.BattleEngine;
      if (tile.ElementFunction == HeroElementFunctions.Battle && battle == null) return "";
      var id = tile.ElementFunction == HeroElementFunctions.Battle ? battle.GetBaseHeroId(tile.BattleHeroId) : tile.HeroId;
      var name = metagame.Player.HeroCollection.CollectedHeroes.Contains(id) ? metagame.GetHeroName(id)
        : metagame.InitialHeroSelection.Contains((HeroDataId)tile.Id) ? metagame.GetHeroData((HeroDataId)tile.Id).Name : null;
      return name == null ? "" : " (" + name + ")";
    }

    /// <summary>
    /// Whether a tap on t reaches a handler of t: a control that is interactable, else a pointer-click
    /// handler, an element that the event proxy above hands to its client (a hero tile, rune, list entry),
    /// or a pointer-down handler where no drag handler (a scroll view) takes the press; and a press reaches t.
    /// </summary>
    static bool Takes(Transform t)
    {
      var handlers = t.GetComponents(typeof(Component)).Where(c => !(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled).ToList();
      var control = t.GetComponent<UnityEngine.UI.Selectable>();
      return Reached(t) && (control != null ? control.isActiveAndEnabled && control.IsInteractable()
          : handlers.Any(c => c is UnityEngine.EventSystems.IPointerClickHandler) || handlers.Any(c => c is UnityEngine.EventSystems.IPointerDownHandler) && !handlers.Any(c => c is UnityEngine.EventSystems.IDragHandler)
            || handlers.Any(c => c is IInteractableElement) && Up(t.parent).Any(p => p.GetComponent<EventProxy>() != null && p.GetComponent<EventProxy>().isActiveAndEnabled));
    }

    /// <summary>Whether a press can reach t: t visible, on a canvas with a raycaster, and no CanvasGroup above it blocks raycasts.</summary>
    static bool Reached(Transform t)
    {
      var canvas = t.GetComponentInParent<Canvas>();
      return Visible(t) && canvas != null && canvas.GetComponents(typeof(UnityEngine.EventSystems.BaseRaycaster)).Any(r => ((Behaviour)r).isActiveAndEnabled)
        && !Up(t).Any(p => p.GetComponent<CanvasGroup>() != null && !p.GetComponent<CanvasGroup>().blocksRaycasts);
    }

    static IEnumerable<Transform> Up(Transform t)
    {
      for (; t != null; t = t.parent) yield return t;
    }

    /// <summary>
    /// The path that Find takes to t: view/name when no other object of the view has that name, else
    /// view/parent/name (#N when the parent holds more of them), else view/name#N.
    /// </summary>
    string PathOf(Transform view, Transform t)
    {
      var root = Step(UnityEngine.Object.FindObjectsOfType<Transform>().Where(r => r.parent == null), view);
      if (t == view) return root;
      if (view.GetComponentsInChildren<Transform>(true).Count(x => Name(x) == Name(t)) == 1) return root + "/" + Name(t);
      var path = root + "/" + Name(t.parent) + "/" + Step(new[] { t.parent }, t);
      return Find(path) == t.gameObject ? path : root + "/" + Step(new[] { view }, t);
    }

    /// <summary>t's name, with #N when it is the N-th (N > 1) of the visible objects of that name within.</summary>
    static string Step(IEnumerable<Transform> within, Transform t)
    {
      var n = within.SelectMany(w => w.GetComponentsInChildren<Transform>()).Where(x => Name(x) == Name(t) && Visible(x)).Distinct().ToList().IndexOf(t) + 1;
      return n > 1 ? Name(t) + "#" + n : Name(t);
    }

    readonly HashSet<GameObject> answered = new HashSet<GameObject>();

    /// <summary>The newest tutorial dialogue or speech bubble not yet answered, or null.</summary>
    public GameObject Dialogue()
    {
      var dialogues = Find("Tutorials", "Dialogue").transform;
      if (dialogues.childCount == 0) return null;
      var last = dialogues.GetChild(dialogues.childCount - 1).gameObject;
      return answered.Contains(last) ? null : last;
    }

    /// <summary>
    /// The game as a user plays it, until done holds: a tutorial dialogue or speech bubble waiting
    /// for its OK or Next button gets it tapped, so does a notification's first button, a dropped
    /// chest is opened once the room is won; otherwise Deal when it is offered, Hit while the hand
    /// (the count the mana bar shows) is below 17, else Stand unless it is over 21. Half a second
    /// passes before each tap.
    /// </summary>
    public bool Play(int maxFrames, Func<bool> done)
    {
      for (int end = Frame + maxFrames; Frame < end; )
      {
        if (Host.Exceptions.Count > 0) return false;
        if (done()) return true;
        if (NextTap() == null)
        {
          Run(1, () => false);
          continue;
        }
        if (!Look()) return false;
        if (done()) return true;
        var tap = NextTap();
        if (tap == null) continue;
        Out.WriteLine("Player taps {0}", tap.Item1);
        if (tap.Item3 != null) answered.Add(tap.Item3);
        Tap(tap.Item2);
      }
      return false;
    }

    /// <summary>
    /// What the player taps next (its path, the object and the dialogue or notification it
    /// answers), or null while nothing waits for a tap.
    /// </summary>
    public Tuple<string, GameObject, GameObject> NextTap()
    {
      var dialogue = Dialogue();
      var ok = dialogue == null ? null : dialogue.GetComponentsInChildren<UnityEngine.UI.Button>().FirstOrDefault(b => b.interactable);
      if (ok != null) return Tuple.Create("Tutorials/Dialogue/" + Name(dialogue.transform) + "/" + (ok.name == "Button" ? ok.transform.parent.name + "/" : "") + ok.name, ok.gameObject, dialogue);
      var notification = Find("UI", "Notifications").GetComponentsInChildren<Notification>().LastOrDefault(n => !answered.Contains(n.gameObject));
      var answer = notification == null ? null : notification.GetComponentsInChildren<UnityEngine.UI.Button>().FirstOrDefault(b => b.interactable);
      if (answer != null) return Tuple.Create("Notifications/" + Name(notification.transform) + "/" + answer.name, answer.gameObject, notification.gameObject);
      if (Screen() != ScreenType.Battle || Client.BattleClient == null || !Client.BattleClient.IsInited || Client.BattleClient.IsFinished) return null;
      var chest = Find("BattleScreen", "EffectPanel").GetComponentsInChildren<BattleChest>().FirstOrDefault(c => !c.Collecting);
      if (chest != null && Client.BattleClient.CanCollectRewards) return Tuple.Create("BattleScreen/EffectPanel/" + Name(chest.transform), chest.gameObject, (GameObject)null);
      var deal = Find("BattleScreen", "DealButton").GetComponentsInChildren<UnityEngine.UI.Button>().FirstOrDefault(b => b.interactable);
      if (deal != null) return Tuple.Create("BattleScreen/DealButton/Button", deal.gameObject, (GameObject)null);
      var mana = Client.BattleClient.BattleEngine.Mana;
      var hit = Find("BattleScreen", "HitButton").GetComponent<UnityEngine.UI.Button>();
      if (hit.gameObject.activeInHierarchy && hit.interactable && mana < 17) return Tuple.Create("BattleScreen/HitButton (hand " + mana + ")", hit.gameObject, (GameObject)null);
      var stand = Find("BattleScreen", "StandButton").GetComponent<UnityEngine.UI.Button>();
      if (stand.gameObject.activeInHierarchy && stand.interactable && mana <= 21) return Tuple.Create("BattleScreen/StandButton (hand " + mana + ")", stand.gameObject, (GameObject)null);
      return null;
    }

    /// <summary>A tap on the object named path[last] found under the earlier names of the view.</summary>
    public bool Press(string view, params string[] path)
    {
      var go = Find(view, path[0]);
      foreach (var name in path.Skip(1))
        go = go.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
      Out.WriteLine("Player taps {0}/{1}", view, string.Join("/", path));
      return Tap(go);
    }

    /// <summary>
    /// The new player's path through the start: the intro skipped, a name typed and accepted, the
    /// first of the initial heroes chosen, the tutorial dungeon played through the battle screen
    /// up to its reward screen, whose rewards play until its buttons show; then on to the next
    /// dungeon the tutorial leads to (party screen, reinforcement screen, quest), played the same
    /// way to its reward screen, and from there to the main menu; after each screen shows, half a
    /// second passes before the player acts.
    /// </summary>
    public bool PlayNewPlayer()
    {
      return Screen() == ScreenType.Intro && Look()
        && Press("IntroScreen", "SkipButton", "Button")
        && Run(600, () => Screen() == ScreenType.PlayerCreation) && Look()
        && Typed("PlayerCreationScreen", "PlayerNameInput", "Player One")
        && Run(600, () => Find("PlayerCreationScreen", "AcceptButton").GetComponent<CanvasGroup>().interactable)
        && Press("PlayerCreationScreen", "AcceptButton")
        && Run(3000, () => Screen() == ScreenType.InitialHeroSelection) && Look()
        && Press("InitialHeroSelectionScreen", "OKButton")
        && Run(3000, () => Client.GameEngine.GetTutorialStage == TutorialStage.TutorialDungeon)
        && Run(3000, () => Screen() == ScreenType.Battle && Client.BattleClient != null && Client.BattleClient.IsInited) && Look()
        && Play(20000, () => Screen() == ScreenType.DungeonReward) && Look()
        && Play(3000, () => Find("DungeonRewardScreen", "Buttons").activeInHierarchy && Dialogue() == null) && Look()
        && Press("DungeonRewardScreen", "NextDungeonButton")
        && Run(3000, () => Screen() == ScreenType.BattlePreparation && Dialogue() != null) && Play(600, () => Dialogue() == null) && Look()
        && Press("BattlePreparationScreen", "OKButton", "Button")
        && Run(3000, () => Screen() == ScreenType.Reinforcements) && Look() && Look()
        && Press("ReinforcementsScreen", "QuestButton", "Button")
        && Run(3000, () => Screen() == ScreenType.Battle && Client.BattleClient != null && Client.BattleClient.IsInited) && Look()
        && Play(40000, () => Screen() == ScreenType.DungeonReward) && Look()
        && Play(3000, () => Find("DungeonRewardScreen", "Buttons").activeInHierarchy && NextTap() == null) && Look()
        && Press("DungeonRewardScreen", "NextDungeonButton")
        && Run(3000, () => Screen() == ScreenType.MainMenu && NextTap() != null) && Play(3000, () => NextTap() == null) && Look();
    }

    bool Typed(string view, string name, string text)
    {
      Type(Find(view, name).GetComponent<UnityEngine.UI.InputField>(), view + "/" + name, text);
      return true;
    }

    /// <summary>Scene "Main": its root object with its components, and the other scene objects.</summary>
    ClientHandler BuildScene()
    {
      new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
      new GameObject("Coroutines").AddComponent<Coroutines>();
      var analytics = new GameObject("Analytics");
      analytics.AddComponent<OmniataSDK.Omniata>();
      analytics.AddComponent<Analytics>();
      new GameObject("LocalNotifications").AddComponent<LocalNotifications>();
      new GameObject("FacebookLauncher").AddComponent<FacebookLauncher>();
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
      gconf.SheetData = LoadSheets();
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
    /// Scene "Dungeon" + element (each dungeon's, by its element): the dungeon camera and a path of one tile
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
    List<GConf.Table> LoadSheets()
    {
      var tables = new List<GConf.Table>();
      foreach (var file in Directory.GetFiles(Path.Combine(Root, "001_SelviTor", "Data"), "*.tsv"))
      {
        var table = new GConf.Table { Name = Path.GetFileNameWithoutExtension(file) };
        foreach (var line in File.ReadAllLines(file).Where(l => l.Length > 0))
          table.Rows.Add(new GConf.Row { Data = line.Split('\t').ToList() });
        tables.Add(table);
      }
      return tables;
    }

    /// <summary>The active screen, the active overlays, the open window, the notifications shown, the tutorial hints open and the loading message.</summary>
    public string Shown()
    {
      var handler = Client == null ? null : Client.GetComponent<ScreenHandler>();
      if (handler == null) return "";
      var overlays = Client.GetComponentsInChildren<UIOverlay>(true).Where(o => o.IsActive).Select(o => o.OverlayType.ToString());
      var text = "screen " + handler.CurrentScreen + "; overlays [" + string.Join(", ", overlays) + "]";
      var window = Client.GetComponentsInChildren<UIScreen>(true).FirstOrDefault(s => s.IsWindow && s.IsActive);
      if (window != null) text += "; window " + window.ScreenType;
      var notifications = Client.transform.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == "Notifications");
      if (notifications != null && notifications.childCount > 0)
        text += "; notifications [" + string.Join(", ", notifications.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name)) + "]";
      // Every tutorial hint open, with an OK button or not (a dialogue, a speech bubble), but one answered.
      if (Client.transform.GetComponentsInChildren<Transform>(true).Any(t => t.name == "Tutorials"))
        foreach (Transform hint in Find("Tutorials", "Dialogue").transform)
          if (!answered.Contains(hint.gameObject))
            text += string.Concat(hint.GetComponentsInChildren<UnityEngine.UI.Text>().Where(t => t.name == "Description").Select(t => "; tutorial \"" + t.text + "\""));
      var loading = Client.transform.GetComponentsInChildren<UnityEngine.UI.Text>(true).FirstOrDefault(t => t.name == "LoadingDetailText");
      if (loading != null && handler.CurrentScreen == ScreenType.Loading) text += "; loading \"" + loading.text + "\"";
      return text;
    }
  }
}
