using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using SelviTor.Assets;
using SelviTor.Client.Battle;
using SelviTor.Client.Observers;
using DungeonMaster;
using UnityEngine.Events;
using SelviTor.Utility;
using SelviTor.Client.Tracking;
using SelviTor.Engine;
using SelviTor.Engine.Config;
using SelviTor.Engine.Messages;
using SelviTor.Engine.Impl;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

namespace SelviTor.Client
{
	/// <summary>
	/// Client handler
	/// - Initializes the client-side managers
	/// - Implements event dispatcher
	/// - Recieves events from the server
	/// - Properly forwards server events to its managers
	/// </summary>
    public class ClientHandler : BaseBehaviour
    {
        private static ClientHandler _instance;
        public static bool HasInstance
        {
            get
            {
                return _instance != null;
            }
        }
        public static ClientHandler Instance
        {
            get
            {
                if (Application.isEditor && _instance == null)
                {
                    _instance = FindObjectOfType<ClientHandler>();
                }
                return _instance;
            }
        }
        public TemporaryVariables TemporaryVariables;

        private GameObject ui;
        private ScreenHandler screenHandler;
        private IAssets assets;

        public GameObject UI
        {
            get
            {
                if (ui == null)
                {
                    ui = transform.FindRecursive("UI").gameObject;
                }
                return ui;
            }
        }
        public HeroHandler HeroHandler
        {
            get;
            private set;
        }
        public ScreenHandler ScreenHandler
        {
            get
            {
                if (screenHandler == null)
                {
                    screenHandler = gameObject.GetOrAddComponent<ScreenHandler>();
                }
                return screenHandler;
            }
        }
        public EffectHandler EffectHandler
        {
            get;
            private set;
        }
        public NotificationHandler NotificationHandler
        {
            get;
            private set;
        }
        public MetaClient MetaClient
        {
            get; private set;
        }
        public MarkerManager MarkerManager
        {
            get; private set;
        }
        public IGame GameEngine
        {
            get;
            private set;
        }
        public IMetagame metagame
        {
            get { return GameEngine.Metagame; }
        }
        public IAssets Assets
        {
            get
            {
                if (assets == null)
                {
                    AssetRefContainer container = GetComponent<AssetRefContainer>();
                    if (container != null)
                    {
                        assets = new AssetServer(container);
                    }
                    else
                    {
                        assets = new AssetServer();
                    }
                }
                return assets;
            }
        }

        public IRandomState Random;
        public int PlaylistSelect;
        public BattleClient BattleClient
        {
            get; private set;
        }

        public float CanvasScale
        {
            get
            {
                Canvas canvas = ui.transform.FindChild("Canvas").GetComponent<Canvas>();
                float scale = canvas.GetComponent<RectTransform>().localScale.x;
                return scale;
            }
        }

        public float CanvasRatio
        {
            get
            {
                Canvas canvas = ui.transform.FindChild("Canvas").GetComponent<Canvas>();
                float ratio = canvas.pixelRect.height / canvas.GetComponent<RectTransform>().rect.height;
                return ratio;
            }
        }

        private Dictionary<Button, int> backbuttons = new Dictionary<Button, int>();
        private bool isRunning = false;

        [System.Serializable]
        public class DebugSetting{
            public enum PollingType {
                Normal,
                Input
            };
            public bool State = false;
            public bool Events = true;
            public bool EventsEvenMore = false;
            public bool EngineMisc = true;
            public bool ClientMisc = true;
            public bool UnhandledEvents = false;
            public bool Loops = false;
            public bool CurrentRoutines = false;
            public bool LoadingMessages = false;
            public PollingType PollType = PollingType.Normal;
        }
        public DebugSetting DebugSettings;

        private bool StopTheGame = false;

        private ScreenType[] screenTypes = new ScreenType[] { };
        private bool canPoll = true;

        public static float MinFrameRate = 30f;

        private void OnApplicationQuit()
        {
            SaveAll();
            LocalNotifications.Instance.UpdateAll();
        }

        private void OnDestroy()
        {
            SaveAll();
        }

        public void SaveAll()
        {
            if (GameEngine != null && metagame != null && metagame.Player != null)
            {
                metagame.Player.SavePlayer();
            }
            if (MetaClient != null && MetaClient.SettingsClient != null)
            {
                MetaClient.SettingsClient.SaveSettings();
            }
        }

        public static void Log(string fmt, params object[] parms)
        {
            if (!HasInstance || Instance.DebugSettings.ClientMisc)
            {
                Debug.LogFormat(fmt, parms);
            }
        }

        public static void LogWarning(string fmt, params object[] parms)
        {
            Debug.LogWarningFormat(fmt, parms);
        }

        public static void LogError(string fmt, params object[] parms)
        {
            Debug.LogErrorFormat(fmt, parms);
        }


        public static void Log(Object context, string fmt, params object[] parms)
        {
            if (!HasInstance || Instance.DebugSettings.ClientMisc)
            {
                Debug.LogFormat(context, fmt, parms);
            }
        }

        public static void LogWarning(Object context, string fmt, params object[] parms)
        {
            Debug.LogWarningFormat(context, fmt, parms);
        }

        public static void LogError(Object context, string fmt, params object[] parms)
        {
            Debug.LogErrorFormat(context, fmt, parms);
        }

        public static void LogException(System.Exception exception)
        {
            Debug.LogException(exception);
        }

        public static void LogException(Object context, System.Exception exception)
        {
            Debug.LogException(exception, context);
        }

        public void SetBackListener(Button butt, int prio, UnityAction act)
        {
            butt.onClick.AddListener(delegate
                {
                    act();
                    var activebb = backbuttons.Where(b => b.Key && b.Key.isActiveAndEnabled && b.Key.IsInteractable());
                    if (activebb.Count() > 0)
                    {
                        var maxprio = activebb.Max(b => b.Value);
                        var prioritized = activebb.Where(b => b.Value == maxprio).Select(b => b.Key);
                        if (prioritized.Count() > 1)
                        {
                            LogError("ugh, too many back actions: " + prioritized.Aggregate(string.Empty, (a, b) => a + "\n" + GetTransformPath(b.transform)));
                        }
                    }
                    foreach (var bo in backbuttons.Keys.ToArray())
                    {
                        if (!bo)
                        {
                            backbuttons.Remove(bo);
                        }
                    }
                });
            backbuttons[butt] = prio;
        }

        string GetTransformPath(Transform t)
        {
            return t == null ? string.Empty : GetTransformPath(t.parent) + "/" + t.name;
        }

        IEnumerator ScreenInitializationRoutine()
        {
            for (int i = 0; i < screenTypes.Count(); i++)
            {
                var screenType = screenTypes[i];
                var routine = ScreenInitialize(screenType);
                while (routine.MoveNext())
                {
                    yield return routine.Current;
                }
            }
        }

        IEnumerator ScreenInitialize(ScreenType screenType)
        {
            while (Coroutines.IsLowFrameRate() || ScreenHandler.InitializingScreen)
            {
                yield return null;
            }

            UIScreen screen;
            if (!ScreenHandler.TryGetScreen(screenType, out screen))
            {
                screen = ScreenHandler.InstantiateScreen(screenType);
                if (screen == null)
                {
                    yield break;
                }
            }
            if (screen.IsInitialized || screen.Initializing)
            {
                yield break;
            }

            while (Coroutines.IsLowFrameRate() || ScreenHandler.InitializingScreen)
            {
                yield return null;
            }

            if (screen.ParentType != ScreenType.None)
            {
                var routine = ScreenInitialize(screen.ParentType);
                while (routine.MoveNext())
                {
                    yield return routine.Current;
                }
            }

            var e = screen.Initialize();
            bool next = e.MoveNext();
            while (next)
            {
                yield return new WaitForEndOfFrame();
                if (!Coroutines.IsLowFrameRate() && !ScreenHandler.InitializingScreen)
                {
                    yield return e.Current;
                    next = e.MoveNext();
                }
                else
                {
                    yield return null;
                }
            }
        }

        bool CanBackgroundLoad
        {
            get
            {
                if (isInBattle && ScreenHandler.IsScreenInitialized(ScreenType.Battle))
                {
                    return false;
                }
                switch (ScreenHandler.CurrentScreen)
                {
                    case ScreenType.None:
                    default:
                        return true;
                    case ScreenType.Reinforcements:
                    case ScreenType.InitialHeroSelection:
                    case ScreenType.BattlePreparation:
                        if (!ScreenHandler.IsScreenInitialized(ScreenHandler.CurrentScreen))
                        {
                            return true;
                        }
                        return false;
                }

            }
        }

        public void SetCanPoll(bool enable)
        {
            canPoll = enable;
        }

        IEnumerator StopPollAndWait<T>(List<T> list)
        {
            SetCanPoll(false);
            while (list != null && list.Count > 0)
            {
                yield return null;
            }
            SetCanPoll(true);
        }

        #region Actual screen dimensions
        // Note: Unity has a bug with android where it's unable to recognize output resolutions above 1280 x 720
        //       Nearly every screen is 1920 x 1080 which results in uneven scaling
        //       The result is awful scaling
        //       To counter this issue we must force-change the display resolution to 960 x 540.
        //       I.E: Original res of 1440 x 2560 forced to 720 x 1280

        /// <summary>
        /// Note: There is a reason why we're using the actual screen derivation and not the Unity counterparts.
        /// Unity's screen width and screen height has an incorrect value, we explicitly lower the value of the
        /// device resolution due to scaling issues, but we want the real width and height for the star
        /// derivation.
        /// </summary>
        public int ActualScreenWidth { get; private set; }
        public int ActualScreenHeight { get; private set; }
        #endregion

        private void SetResolution()
        {
            if (PlayerPrefs.HasKey("initresx") && PlayerPrefs.HasKey("initresy"))
            {
                int x, y;
                x = PlayerPrefs.GetInt("initresx");
                y = PlayerPrefs.GetInt("initresy");
                if (x != Screen.currentResolution.width || y != Screen.currentResolution.height)
                {
                    Log("chnage res: {0}x{1} -> {2}x{3}", Screen.currentResolution.width, Screen.currentResolution.height, x, y);
                    Screen.SetResolution(x, y, true);
                }
            }
        }

        public IEnumerator Start()
        {
            _instance = this;
            DontDestroyOnLoad(this);				// Do not destroy upon new scene load

            SetResolution();

            #if UNITY_ANDROID && UNITY_5_3
            AndroidJavaObject context = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject display = context.Call<AndroidJavaObject>("getWindowManager")
                .Call< AndroidJavaObject>("getDefaultDisplay");
            AndroidJavaObject metrics = new AndroidJavaObject("android.util.DisplayMetrics");
            display.Call("getRealMetrics", metrics);
            ActualScreenWidth = metrics.Get<int>("widthPixels");
            ActualScreenHeight = metrics.Get<int>("heightPixels");
            #else
            ActualScreenWidth = Screen.currentResolution.width;
            ActualScreenHeight = Screen.currentResolution.height;
            #endif
            Log("actualw: {0} actualh: {1}", ActualScreenWidth, ActualScreenHeight);

            #if UNITY_ANDROID
            PlayerPrefs.SetInt("initresx", Mathf.Max(540, ActualScreenWidth >> 1));
            PlayerPrefs.SetInt("initresy", Mathf.Max(960, ActualScreenHeight >> 1));
            #endif
            #if UNITY_IPHONE
            PlayerPrefs.SetInt("initresx", Mathf.Max(640, ActualScreenWidth >> 1));
            PlayerPrefs.SetInt("initresy", Mathf.Max(480, ActualScreenHeight >> 1));
            #endif

            // Set Resolution Down to match Asset's Resolution
            if (!SystemInfo.graphicsDeviceName.ToLowerInvariant().Contains("powervr"))
            {
                SetResolution();
            }

            List<ScreenType> sTypes = new List<ScreenType>();
            foreach(ScreenType st in System.Enum.GetValues(typeof(ScreenType)))
            {
                if (st != ScreenType.None)
                {
                    sTypes.Add(st);
                }
            }
            screenTypes = sTypes.ToArray();

            yield return Coroutines.Start(Init());
            var gconf = GetComponent<GConf>();
            UpdateLoadMessage("Creating Game Engine");
            yield return Coroutines.WaitIfLowFrameRate();
            yield return new WaitForEndOfFrame();
            GameEngine = new SelviTorGame(gconf.GetData);
            GameEngine.Start();
            Random = GameEngine.Noise["client"].ToRng();
            UpdateLoadMessage("Connecting to the server...");
            yield return Coroutines.WaitIfLowFrameRate();
            var etor = ScreenInitializationRoutine();
            while (true)
            {
                int maxprio;
                var escapePressed = Input.GetKeyDown(KeyCode.Escape);
                if (escapePressed)
                {
                    var activebb = backbuttons.Where(b => b.Key && b.Key.isActiveAndEnabled && b.Key.IsInteractable());
                    if (activebb.Count() > 0)
                    {
                        maxprio = activebb.Max(b => b.Value);
                        activebb.First(b => b.Value == maxprio).Key.onClick.Invoke();
                    }
                }
                if (DebugSettings.Loops)
                {
                    Log("Main Loop Start");
                }
                if (isRunning)
                {
                    RefreshTimers();
                }
                if (DebugSettings.PollType == DebugSetting.PollingType.Normal || (DebugSettings.PollType == DebugSetting.PollingType.Input && Input.GetKeyDown(KeyCode.RightArrow)))
                {
                    
                    if (canPoll)
                    {
                        var iteration = 0;
                        do
                        {
                            GameEvent e = GameEngine.PollEvent();
                            if (e != null)
                            {
                                object returnVal;
                                bool couldDispatch = TryDispatch(this, "HandleEvent", out returnVal, e);
                                if (couldDispatch)
                                {
                                    if (DebugSettings.Events)
                                    {
                                        Log(Str.Format("Event: {0}", e));
                                    }
                                    var iterator = returnVal as IEnumerator;
                                    if (iterator != null)
                                    {
                                        var bE = iterator;
                                        while (true)
                                        {
                                            var ok = bE.MoveNext();
                                            if (!ok)
                                            {
                                                break;
                                            }
                                            yield return bE.Current;
                                        }
                                    }
                                }
                                else if (DebugSettings.UnhandledEvents && (!(e is BattleEvent)))
                                {
                                    Log(Str.Format("UnhandledEvent: {0}", e));
                                }

                                if (e is BattleEvent)
                                {
                                    var bE = e as BattleEvent;
                                    if (BattleClient != null)
                                    {
                                        BattleClient.Post(bE);
                                    }
                                }
                                // Stop casting if Cast End
                                if (e is CastEndEvent)
                                {
                                    var cE = e as CastEndEvent;
                                    if (cE.EndTurn) {
                                        StartCoroutine(StopPollAndWait(BattleClient.HeroesAttacking));
                                    }   
                                }

                            }
                            iteration++;
                            if (e != null && e.Yield)
                            {
                                break;
                            }
                        } while (iteration < 5);
                        if (DebugSettings.Loops)
                        {
                            Log("Total Iterations {0}", iteration);
                        }
                    }
                    if (DebugSettings.Loops)
                    {
                        Log("Battle Routine Main Start");
                    }
                    BattleRoutine();
                    if (DebugSettings.Loops)
                    {
                        Log("Battle Routine Main End");
                    }
                }
                if (isRunning && !Coroutines.IsLowFrameRate() && CanBackgroundLoad)
                {
                    bool ready = etor.MoveNext();
                    if (ready)
                    {
                        yield return etor.Current;
                    }
                    if (!ready)
                    {
                        etor = ScreenInitializationRoutine();
                    }
                }
                if (DebugSettings.Loops)
                {
                    Log("Main Loop End");
                }
                if (StopTheGame)
                {
                    break;
                }
                yield return null;
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                LocalNotifications.Instance.UpdateAll();
                return;
            }
            else
            {
                if (this.MarkerManager != null)
                {
                  this.MarkerManager.RefreshAllMarkers();
                }
            }
        }

        void BattleRoutine()
        {
            if (battleRoutine != null)
            {
                battleRoutine.MoveNext();
            }
        }

        #region IInput

        bool TryDispatch(object obj, string method, object param)
        {
            return Utils.TryDispatch(obj, method, new object[] { param });
        }
        bool TryDispatch(object obj, string method, out object returnvalue, object param)
        {
            return Utils.TryDispatch(obj, method, out returnvalue, new object[] { param });
        }

        #endregion

        #region EventHandlers

        public IEnumerator HandleEvent(GameStartedEvent e)
        {
            Analytics.Instance.Initialize((string)e.PlayerId);
            Log("GameStart: {0}", e);

            this.MetaClient = gameObject.GetOrAddComponent<MetaClient>();
            UpdateLoadMessage("Initializing Meta Clients");
            yield return Coroutines.Start(MetaClient.Init(this));
            UpdateLoadMessage("Refreshing Player Stats...");
            yield return Coroutines.WaitIfLowFrameRate();
            isRunning = true;
            yield return null;
            RefreshPlayerStats();
            yield return null;

            if (e.NewPlayer)
            {
                ScreenHandler.GoToScreen(ScreenType.Intro);
            }
            else
            {
                switch (e.TutorialStage)
                {
                    case TutorialStage.Finished:
                    default:
                        MetaClient.TutorialClient.UnlockAllButtons();
                        ScreenHandler.GoToScreen(ScreenType.MainMenu);
                        break;

                    case TutorialStage.PlayerCreation:
                        ScreenHandler.GoToScreen(ScreenType.PlayerCreation);
                        break;

                    case TutorialStage.InitialHeroSelection:
                        ScreenHandler.GoToScreen(ScreenType.InitialHeroSelection);
                        break;

                    case TutorialStage.TutorialDungeon:
                        break;

                    case TutorialStage.FirstDungeon:
                        MetaClient.TutorialClient.LockButtons(e.TutorialStage);
                        ScreenHandler.GoToScreen(ScreenType.BattlePreparation);
                        break;

                    case TutorialStage.SecondDungeon:
                        MetaClient.TutorialClient.LockButtons(e.TutorialStage);

                        var calls = new System.Action[] { 
                            () => { MetaClient.TutorialClient.OpenSlide ((TutorialSlideDataId)"storyslide3"); } 
                        };
                        ScreenHandler.AddEnableCallback(ScreenType.MainMenu, calls);

                        ScreenHandler.GoToScreen(ScreenType.MainMenu);
                        MasterAudio.FireCustomEvent("MenuResume", Camera.main.transform.position);
                        break;
                }
            }

            MasterAudio.FireCustomEvent("MenuEnable", Camera.main.transform.position);

            this.MarkerManager.RefreshAllMarkers();
        }
        public IEnumerator HandleEvent(GameFinishedEvent e)
        {
            yield return null;
        }

        public IEnumerator HandleEvent(RetryConnectionEvent e)
        {
            var calls = new UnityAction[] { () => { GameEngine.Reconnect(); } };
            SendNotification((NotificationDataId)"Reconnect", null, calls);
            yield return null;
        }


        public IEnumerator HandleEvent(LoginFailedEvent e)
        {
            StopTheGame = true;
            Coroutines.Start(HandleEvent((InfoEvent)e));
            yield break;
        }

        public IEnumerator HandleEvent(PlayerEnergyChangedEvent e)
        {
            RefreshPlayerStats();
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(CreatePlayerEvent e)
        {
            var button = MetaClient.TutorialClient.ObjectCache.GetCachedObject("PlayerCreation.AcceptButton").GetComponent<Button>();
            if (e.Success)
            {
                RefreshPlayerStats();
                button.onClick.RemoveAllListeners();
                ScreenHandler.GoToScreen(ScreenType.InitialHeroSelection, 0.1f);
            }
            else
            {
                button.onClick.AddListener(delegate () { MetaClient.TutorialClient.AcceptPlayerName(); });
            }
            yield break;
        }

        public IEnumerator HandleEvent(CheckPlayerNameEvent e)
        {
            MetaClient.TutorialClient.HandleCheckPlayerName(e.Name, e.IsValid, e.IsEmpty);
            yield break;
        }

        public IEnumerator HandleEvent(SelectInitialHeroEvent e)
        {
            if (e.Success)
            {

                UpdateLoadMessage("Refresh...");
                yield return Coroutines.WaitIfLowFrameRate();
                yield return Coroutines.Start(HeroHandler.RefreshCollections());
                yield return Coroutines.WaitIfLowFrameRate();
                HeroHandler.RefreshPartyCollection();
               
                yield return Coroutines.WaitIfLowFrameRate();
                RefreshPlayerStats();
                MetaClient.currentHeroId = e.HeroId;
                yield return null;
                GameEngine.StartTutorial();
            }
        }

        public IEnumerator HandleEvent(GemMineChangedEvent e)
        {
            if (ScreenHandler.IsScreenInitialized(ScreenType.MainMenu))
            {
                MetaClient.RefreshGemMine();
            }
            yield break;
        }

        public IEnumerator HandleEvent(GemMineCollectedEvent e)
        {
            if (ScreenHandler.IsScreenInitialized(ScreenType.MainMenu))
            {
                MetaClient.CollectGemMine(e.CollectedGems > 0);
            }
            yield break;
        }

        public IEnumerator HandleEvent(AddToPartyEvent e)
        {
            if (e.Success)
            {
                MasterAudio.PlaySoundAndForget("UITap");
                if (e.Index != metagame.PartySize)
                {
                    MetaClient.AddToParty(e.HeroId, e.Index);
                    UIScreen screen = ScreenHandler.GetScreen(ScreenType.BattlePreparation);
                    screen.ClearOneshotCallbacks();
                    screen.AddDisableCallback(new System.Action[] { delegate () { HeroHandler.RefreshCollectionInfo(); } });
                    MetaClient.TutorialClient.NextSlideOnAction();
                }
                else
                {
                    foreach (var friendId in metagame.ReinforcementFriendIds)
                    {
                        HeroId leaderId = metagame.GetFriendLeaderHeroId(friendId);
                        if (leaderId == e.HeroId)
                        {
                            MetaClient.RefreshReinforcementLayout(friendId);
                        }
                    }
                }
            }
            else if (e.ReasonId == "ExceedPartyCost")
            {
                UIScreen battlePrep = ScreenHandler.GetScreen(ScreenType.BattlePreparation);
                battlePrep.transform.FindRecursiveBreadthFirst("PartySize").GetComponent<Animator>().SetTrigger("PartyCostExceeded");
            }
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(RemoveFromPartyEvent e)
        {
            if (e.Success)
            {
                MasterAudio.PlaySoundAndForget("UITap");
                if (e.Index != metagame.PartySize)
                {
                    MetaClient.RemoveFromParty(e.HeroId, e.Index);
                    UIScreen screen = ScreenHandler.GetScreen(ScreenType.BattlePreparation);
                    screen.ClearOneshotCallbacks();
                    screen.AddDisableCallback(new System.Action[] { delegate () { HeroHandler.RefreshCollectionInfo(); } });
                }
                else
                {
                    foreach (var friendId in metagame.ReinforcementFriendIds)
                    {
                        HeroId leaderId = metagame.GetFriendLeaderHeroId(friendId);
                        if (leaderId == e.HeroId)
                        {
                            MetaClient.RefreshReinforcementLayout(friendId);
                        }
                    }
                }
            }
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(SellHeroesEvent e)
        {
            if (e.Success)
            {
                MetaClient.DisableHeroSell();
                HeroHandler.RemoveFromCollection(e.SoldHeroIds);
                HeroHandler.SortCollections();
                yield return null;
                MetaClient.RefreshCollectionCount();
                HeroHandler.RefreshCollectionInfo();
                HeroHandler.RefreshPartyCollection();
                RefreshPlayerStats();
            }
        }

        public IEnumerator HandleEvent(FriendListUpdatedEvent e)
        {
            MetaClient.RefreshReinforcements();
            MarkerManager.RefreshAllMarkers();
            yield break;
        }

        public IEnumerator HandleEvent(FriendInviteSentEvent e)
        {
            MetaClient.DungeonClient.waitingForFriendInvite = false;
            yield break;
        }

        public IEnumerator HandleEvent(FriendRemovedEvent e)
        {
            MetaClient.FriendsClient.RefreshPendingMenu();
            MetaClient.FriendsClient.RefreshFriendsMenu();
            yield break;
        }

        public IEnumerator HandleEvent(InfoEvent e)
        {
            SendNotification(e.HeroId, e.RuneId, e.NotificationId, e.DescriptionVariables, e.Calls, e.AdditionalDescriptions);
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(AddToFusionEvent e)
        {
            MetaClient.FusionClient.AddToFusion(e);
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(RemoveFromFusionEvent e)
        {
            MetaClient.FusionClient.RemoveFromFusion(e);
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(HeroFusionEvent e)
        {
            if (e.Success)
            {
                Analytics.Instance.TrackFTUE("fusion_complete");
                var heroData = metagame.GetHeroData(e.HeroId);
                int heroLevel = metagame.GetHeroLevel(e.HeroId);
                Analytics.Instance.TrackFusion(heroData.Id, e.ConsumeHeroIds.Count(), heroLevel - e.LevelsGained, heroLevel, metagame.Player);
                HeroHandler.RemoveFromCollection(e.ConsumeHeroIds);
                HeroHandler.RefreshCollectionInfo();
                HeroHandler.RefreshPartyCollection();
                MetaClient.RefreshParty();
                RefreshPlayerStats();

                MetaClient.FusionClient.ShowFusionResults(e);
                yield return null;
            }
            else
            {
                Log(e.Reason);
            }
        }

        public IEnumerator HandleEvent(HeroEvolveEvent e)
        {
            if (e.Success)
            {
                var heroData = metagame.GetHeroData(e.HeroId);
                Analytics.Instance.TrackEvolve(heroData.Id, heroData.Stars, metagame.Player);

                MetaClient.EvolveClient.ShowEvolveResults(e.HeroId, e.PreviousFormData);
                yield return new WaitForSeconds(0.2f);
                yield return Coroutines.Start(HeroHandler.RefreshCollections());
                HeroHandler.RefreshCollectionInfo();

                HeroHandler.RefreshPartyCollection();
                MetaClient.RefreshParty();
            }
            else
            {
                Log(e.Reason);
            }
        }

        public IEnumerator HandleEvent(BuyGemPackEvent e)
        {
            if (e.Success)
            {
                RefreshPlayerStats();
            }
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(BuyFullEnergyEvent e)
        {
            if (e.Success)
            {
                RefreshPlayerStats();
            }
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(IncreaseHeroLimitEvent e)
        {
            if (e.Success)
            {
                yield return Coroutines.Start(HeroHandler.RefreshCollections());
                HeroHandler.heroLists["Collection"].ShowItems();
                MetaClient.RefreshCollectionCount();
                HeroHandler.RefreshCollectionInfo();
                HeroHandler.RefreshPartyCollection();
                RefreshPlayerStats();
            }
        }

        public IEnumerator HandleEvent(SummonEvent e)
        {
            if (e.Success)
            {
                HeroHandler.AddToCollection(e.HeroId);
                HeroHandler.RefreshPartyCollection();
                MetaClient.SummonClient.PrepareSummonResults(e.HeroId);
                RefreshPlayerStats();
                yield return null;
            }
            else
            {
                Button button = MetaClient.SummonClient.ObjectCache.GetCachedObject("Summon.SummonButton").GetComponent<Button>();
                button.onClick.AddListener(delegate () { MetaClient.SummonClient.TrySummon(); });
                button = MetaClient.SummonClient.ObjectCache.GetCachedObject("Summon.BackButton").transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
                SetBackListener(button, 100, delegate () { MetaClient.SummonClient.ExitSummonScreen(); ScreenHandler.GoToScreen(ScreenType.Summon, 0.1f); });
            }
        }

        public IEnumerator HandleEvent(EquipRuneEvent e)
        {
            if (e.Success)
            {
                MetaClient.InventoryClient.RemoveRuneFromSelector(e.RuneId);
                MetaClient.InventoryClient.BindRune(e.Slot, e.RuneId, e.RuneSetActivated);
                MetaClient.InventoryClient.OpenRunePanel(e.RuneId);
                MetaClient.InventoryClient.RefreshRuneScreen(false);
            }
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(UnequipRuneEvent e)
        {
            if (e.Success)
            {
                MetaClient.InventoryClient.AddRuneToSelector(e.RuneId, !e.Replace);
                MetaClient.InventoryClient.UnbindRune(e.Slot);
                MetaClient.InventoryClient.OpenRunePanel(e.RuneId);
                RefreshPlayerStats();
                MetaClient.InventoryClient.RefreshRuneScreen(false);
            }
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(UpgradeRuneEvent e)
        {
            var routine = MetaClient.InventoryClient.PlayRuneUpgradeResults(e);
            while (routine.MoveNext())
            {
                yield return routine.Current;
            }
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(DisenchantRuneEvent e)
        {
            if (e.Success)
            {
                NotificationData notificationData = GameEngine.GetNotificationData((NotificationDataId)"Rune.Disenchant");
                Notification notification;
                if (NotificationHandler.TryGetNotification(notificationData.Title, out notification))
                {
                    notification.Hide(false);
                }
                MetaClient.InventoryClient.RemoveRuneFromSelector(e.RuneId);
                MetaClient.InventoryClient.CloseRunePanel();
                RefreshPlayerStats();
                MetaClient.InventoryClient.RefreshRuneScreen(true);
            }
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(EquipItemEvent e)
        {
            MetaClient.InventoryClient.HandleItemEquip(e);
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(UnequipItemEvent e)
        {
            MetaClient.InventoryClient.HandleItemUnequip(e);
            yield return Coroutines.WaitIfLowFrameRate();
        }

        public IEnumerator HandleEvent(DungeonEnteredEvent e)
        {
            SetCanPoll(false);
            MetaClient.DungeonClient.ResetSelectedDungeon();
            ScreenHandler.GoToScreen(ScreenType.Loading);
            Resources.UnloadUnusedAssets();
            UpdateLoadMessage("Entering room...");
            yield return null;
            yield return Coroutines.Start(HeroHandler.ResetCollections());
            // The last battle's actors are cleared only now, when its animations have long ended.
            if (finishedBattleClient != null) finishedBattleClient.Deinit();
            GameEngine.EnterRoom();
            UpdateLoadMessage("Creating Battle Client...");
            BattleClient = new BattleClient(e.Battle);
            yield return Coroutines.Start(BattleClient.Init(this));
            battleRoutine = BattleClient.BattleRoutine();
            isInBattle = true;
        }
        private bool isInBattle = false;
        private System.Collections.IEnumerator battleRoutine;
        private BattleClient finishedBattleClient;

        public IEnumerator HandleEvent(DungeonFinishedEvent e)
        {
            Log("Finish...");
            var routine = BattleClient.HandleEvent(e);
            while (routine.MoveNext())
            {
                yield return routine.Current;
            }
            var bruh = battleRoutine;
            while (bruh.MoveNext())
            {
                yield return bruh.Current;
            }
            if (e.Won)
            {
                if (e.TutorialStage != TutorialStage.SecondDungeon)
                {
                    UIOverlay victoryEffectOverlay = ScreenHandler.GetOverlay(OverlayTypes.Victory);
                    victoryEffectOverlay.gameObject.SetActive(false);
                    victoryEffectOverlay.gameObject.SetActive(true);
                    victoryEffectOverlay.Enable();

                    PlaylistController.InstanceByName("PlaylistController2").FadeToVolume(1f, 0f);
                    PlaylistController.InstanceByName("PlaylistController2").ChangePlaylist("Victory");
                    PlaylistController.InstanceByName("PlaylistController1").FadeToVolume(0f, 0.4f);
                    PlaylistController.InstanceByName("PlaylistController2").TriggerPlaylistClip("WinIntro");

                    Animator anim = victoryEffectOverlay.GetComponentInChildren<Animator>();

                    while (anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 || anim.IsInTransition(0))
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                ScreenHandler.GoToScreen(ScreenType.Loading);
            }
            battleRoutine = null;
            finishedBattleClient = BattleClient;
            BattleClient = null;
            yield return null;
            DungeonMaster.Dungeon.Current.DestroyDungeon();
            yield return null;
            Resources.UnloadUnusedAssets();

            if (e.Restart)
            {
                yield break;
            }

            isInBattle = false;

            if (!e.GiveUp && e.Won)
            {
                switch (e.TutorialStage)
                {
                    case TutorialStage.Finished:
                    case TutorialStage.PlayerCreation:
                    case TutorialStage.InitialHeroSelection:
                    case TutorialStage.TutorialDungeon:
                    default:
                        MetaClient.TutorialClient.UnlockAllButtons();
                        break;

                    // When Dungeon Ends. Change the Music Tracks
                    case TutorialStage.FirstDungeon:
                        PlaylistController.InstanceByName("PlaylistController2").FadeToVolume(1f, 0f);
                        PlaylistController.InstanceByName("PlaylistController2").ChangePlaylist("Victory");
                        PlaylistController.InstanceByName("PlaylistController1").FadeToVolume(0f, 0.4f);
                        PlaylistController.InstanceByName("PlaylistController2").TriggerPlaylistClip("WinIntro");

                        MetaClient.TutorialClient.LockButtons(e.TutorialStage);
                        break;

                    case TutorialStage.SecondDungeon:
                        MetaClient.TutorialClient.LockButtons(e.TutorialStage);

                        var calls = new System.Action[] { 
                            () => { MetaClient.TutorialClient.OpenSlide ((TutorialSlideDataId)"storyslide3"); } 
                        };
                        ScreenHandler.AddEnableCallback(ScreenType.MainMenu, calls);

                        MasterAudio.FireCustomEvent("MenuResume", Camera.main.transform.position);
                        break;
                }

                MetaClient.DungeonClient.ShowDungeonRewards(e.DungeonId, e.DungeonRewards, e.WaitForFriendInvite);
            }
            else
            {
                yield return null;
                switch (e.TutorialStage)
                {
                    case TutorialStage.Finished:
                    case TutorialStage.PlayerCreation:
                    case TutorialStage.InitialHeroSelection:
                    default:
                        ScreenHandler.GoToScreen(e.ExitScreen, 2f);
                     
                        MasterAudio.FireCustomEvent("MenuResume", Camera.main.transform.position);
                        break;

                    case TutorialStage.TutorialDungeon:

                        yield return new WaitForSeconds(2f);
                        GameEngine.StartTutorial();
                        yield break;

                    case TutorialStage.FirstDungeon:
                        MetaClient.TutorialClient.LockButtons(e.TutorialStage);
                        ScreenHandler.GoToScreen(ScreenType.BattlePreparation, 2f);
                        
                        break;

                    case TutorialStage.SecondDungeon:
                        MetaClient.TutorialClient.LockButtons(e.TutorialStage);

                        ScreenHandler.GoToScreen(ScreenType.MainMenu, 2f);

                        MasterAudio.FireCustomEvent("MenuResume", Camera.main.transform.position);
                        break;
                }
                if (!e.GiveUp)
                {
                    MasterAudio.FireCustomEvent("MenuResume", Camera.main.transform.position);
                }
                else
                {
                    MasterAudio.FireCustomEvent("MenuResume", Camera.main.transform.position);
                }
            }

            yield return null;
            var refreshRoutine = HeroHandler.RefreshCollections();
            while (refreshRoutine.MoveNext())
            {
                yield return refreshRoutine.Current;
            }
            var partyRoutine = MetaClient.LoadParty(true);
            while (partyRoutine.MoveNext())
            {
                yield return partyRoutine.Current;
            }
            yield return null;
            HeroHandler.RefreshPartyCollection();
            yield return null;
        }

        public IEnumerator HandleEvent(DungeonUnlockedEvent e)
        {
            MetaClient.DungeonClient.selectedDungeonId = metagame.GetCurrentDungeonId();
            yield break;
        }

        public IEnumerator HandleEvent(AreaUnlockedEvent e)
        {
            MetaClient.DungeonClient.selectedAreaId = metagame.GetCurrentAreaId();
            yield break;
        }



        public IEnumerator HandleEvent(AchievementCollectedEvent e)
        {
            Analytics.Instance.TrackAchievementCollected(e.AchievementDataId, metagame.Player);
            yield return Coroutines.Start(MetaClient.AchievementClient.CollectAchievementRoutine(e));
            MarkerManager.RefreshAllMarkers();
            yield break;
        }

        public IEnumerator HandleEvent(AchievementProgressionEvent e)
        {
            string achievementName = metagame.GetAchievementName(e.AchievementDataId);
            int achievementProgress = metagame.GetAchievementProgression(e.AchievementDataId);
            int achievementGoal = metagame.GetAchievementGoal(e.AchievementDataId);
            object[] descriptionVariables = new object[] { achievementName, Str.Format("{0}/{1}", achievementProgress, achievementGoal) };
            SendNotification((NotificationDataId)"Achievement.Progress", descriptionVariables);
            if (achievementProgress == achievementGoal)
            {
                Analytics.Instance.TrackAchievementReached(e.AchievementDataId, metagame.Player);
            }
            yield break;
        }

        public IEnumerator HandleEvent(DailiesRefreshedEvent e)
        {
            if (e.NewDailies)
            {
                MetaClient.AchievementClient.RefreshAchievementList();
            }
            yield break;
        }
        #endregion

        public void TriggerLevelUp(IPlayer player, int levelsGained)
        {
            Notification notification = SendNotification((NotificationDataId)"LevelUp");
            Transform rewards = notification.transform.FindRecursiveBreadthFirst("Rewards");
            System.Tuple<string, string>[] texts = new System.Tuple<string, string>[4];
            int partyCostGain = player.CurrentPlayerProgressionData.MaxPartyCost - player.GetPlayerLevelProgressionData(player.Level - levelsGained).MaxPartyCost;
            if (partyCostGain > 0)
            {
                texts[0] = new System.Tuple<string, string>("Max Party Cost", Str.Format("+{0}", partyCostGain));
            }
            int energyGain = player.CurrentPlayerProgressionData.MaxEnergy - player.GetPlayerLevelProgressionData(player.Level - levelsGained).MaxEnergy;
            if (energyGain > 0)
            {
                texts[1] = new System.Tuple<string, string>("Max Energy", Str.Format("+{0}", energyGain));
            }
            int friendCountGain = player.CurrentPlayerProgressionData.MaxFriendCount - player.GetPlayerLevelProgressionData(player.Level - levelsGained).MaxFriendCount;
            if (friendCountGain > 0)
            {
                texts[2] = new System.Tuple<string, string>("Max Friends", Str.Format("+{0}", friendCountGain));
            }
            int currentEnergyGain = player.CurrentPlayerProgressionData.LevelUpEnergyGain;
            for (int i = 1; i < levelsGained; i++)
            {
                currentEnergyGain += player.GetPlayerLevelProgressionData(player.Level - i).LevelUpEnergyGain;
            }
            if (currentEnergyGain > 0)
            {
                texts[3] = new System.Tuple<string, string>("Energy Gained", Str.Format("+{0}", currentEnergyGain));
            }
            for (int i = 0; i < 4; i++)
            {
                Transform t = rewards.FindRecursiveBreadthFirst(Str.Format("Reward0{0}", i+1));
                if (texts[i] != null)
                {
                    t.gameObject.SetActive(true);
                    var text = texts[i];
                    t.FindRecursiveBreadthFirst("Description").GetComponent<Text>().text = text.Item1;
                    t.FindRecursiveBreadthFirst("Amount").GetComponent<Text>().text = text.Item2;
                }
                else
                {
                    t.gameObject.SetActive(false);
                }
            }
        }

        public Notification SendNotification(NotificationDataId notificationId, object[] descriptionVariables = null, UnityAction[] calls = null, Dictionary<string, string> additionalDescriptions = null)
        {
            return SendNotification(HeroId.Empty, RuneId.Empty, notificationId, descriptionVariables, calls, additionalDescriptions);
        }

        public Notification SendNotification(HeroId heroId, RuneId runeId, NotificationDataId notificationId, object[] descriptionVariables = null, UnityAction[] calls = null, Dictionary<string, string> additionalDescriptions = null)
        {
            NotificationData notificationData = GameEngine.GetNotificationData(notificationId);
            int parametersLength = (notificationData.HasExplicitCurrencyRequirement ? 1 : 0);
            if (descriptionVariables != null)
            {
                parametersLength += descriptionVariables.Length;
            }
            object[] parameters = new object[parametersLength];
            if (notificationData.NotificationType == NotificationType.GemConfirmation || notificationData.NotificationType == NotificationType.GoldConfirmation)
            {
                if (notificationData.HasExplicitCurrencyRequirement)
                {
                    parameters[0] = notificationData.CurrencyRequirement;
                }
                else if (descriptionVariables != null)
                {
                    notificationData.ImplicitCurrencyRequirement = (int)descriptionVariables[0];
                }
            }
            if (descriptionVariables != null)
            {
                for (int i = 0; i < descriptionVariables.Length; i++)
                {
                    int paramIndex = notificationData.HasExplicitCurrencyRequirement ? i+1 : i;
                    parameters[paramIndex] = descriptionVariables[i];
                }
            }
            if (parameters.Length > 0)
            {
                notificationData.FormatedDescription = Str.Format(notificationData.Description, parameters);
            }
            else
            {
                notificationData.FormatedDescription = notificationData.Description;
            }
            notificationData.Calls = calls;
            if (additionalDescriptions != null)
            {
                notificationData.AdditionalDescriptions = additionalDescriptions;
            }
            notificationData.HeroId = heroId;
            notificationData.RuneId = runeId;
            return NotificationHandler.SendNotification(notificationData);
        }

        IEnumerator Init()
        {
            yield return null;
            Log("Init...");
            InstantiateUI();
            HeroHandler = new HeroHandler();
            ScreenHandler.InitLoading(ui);
            yield return null;
            UpdateLoadMessage("Effect Handler");
            EffectHandler = gameObject.AddComponent<EffectHandler>();
            yield return Coroutines.Start(EffectHandler.Init());
            yield return Coroutines.WaitIfLowFrameRate();
            MarkerManager = new MarkerManager();
            UpdateLoadMessage("Initializing Screen Handler");
            yield return Coroutines.Start(ScreenHandler.InstantiateUI(ui));
            System.GC.Collect();
            yield return Coroutines.WaitIfLowFrameRate();
            UpdateLoadMessage("Adding button listeners");
            AddButtonListeners();
            NotificationHandler = new NotificationHandler();
            yield return Coroutines.WaitIfLowFrameRate();
            UpdateLoadMessage("Initializing Observers");

            yield return Coroutines.WaitIfLowFrameRate();
            InitObservers();
        }

        void AddButtonListeners()
        {
            Transform screens = ui.transform.FindRecursiveBreadthFirst("Screens");
            AddMainButtonListeners();
            AddHeroSellButtonListeners(screens);
            AddOptionsButtonListeners(screens);
            AddShopButtonListeners(screens);
            AddSummonButtonListeners(screens);
        }

        void AddMainButtonListeners()
        {
            Transform mainNavigation = ScreenHandler.GetOverlay(OverlayTypes.MainNavigation).transform;
            Transform navigation = mainNavigation.FindRecursiveBreadthFirst("Navigation");
            Button button;
            button = navigation.FindRecursiveBreadthFirst("Heroes").GetComponent<Button>();
            button.onClick.AddListener(delegate () { MetaClient.TutorialClient.NextSlideOnAction(); ScreenHandler.GoToScreen(ScreenType.HeroCollection, 0.1f); });
            button = navigation.FindRecursiveBreadthFirst("Summon").GetComponent<Button>();
            button.onClick.AddListener(delegate() { MetaClient.TutorialClient.NextSlideOnAction(); ScreenHandler.GoToScreen(ScreenType.Summon, 0.1f); });
            button = navigation.FindRecursiveBreadthFirst("Friends").GetComponent<Button>();
            button.onClick.AddListener(delegate () { ScreenHandler.GoToScreen(ScreenType.Friends, 0.1f); });
            button = navigation.FindRecursiveBreadthFirst("Arena").GetComponent<Button>();
            button.onClick.AddListener(delegate () { });
            Transform playerOverlay = ScreenHandler.GetOverlay(OverlayTypes.PlayerInfo).transform;
            button = playerOverlay.FindRecursiveBreadthFirst("ShopButton").GetComponent<Button>();
            button.onClick.AddListener(delegate () { ScreenHandler.GoToScreen(ScreenType.Shop, 0.1f); });
        }

        void AddHeroSellButtonListeners(Transform screens)
        {
            Transform heroSellScreen = screens.FindChild("HeroSellScreen").FindRecursive("Navigation");
            Button button;
            button = heroSellScreen.FindComponentInChildren<Button>("BackButton");
            SetBackListener(button, 100, delegate () { ScreenHandler.GoToScreen(ScreenType.HeroCollection, 0.1f); });
            button = heroSellScreen.FindComponentInChildren<Button>("SellButton");
            button.onClick.AddListener(delegate () { MetaClient.SellHeroes(); });
        }

        void AddOptionsButtonListeners(Transform screens)
        {
            Transform optionsScreen = screens.FindChild("OptionsScreen");
            Button button;
            button = optionsScreen.FindComponentInChildren<Button>("CloseButton");
            SetBackListener(button, 200, delegate () { ScreenHandler.GoToScreen(ScreenType.MainMenu, 0.1f); });
            button = optionsScreen.FindComponentInChildren<Button>("SkipTimeButton");
            button.onClick.AddListener(delegate () { GameEngine.Cheater.SkipTime(30); });
            button = optionsScreen.FindComponentInChildren<Button>("SkipTimeButton02");
            button.onClick.AddListener(delegate () { GameEngine.Cheater.SkipTime(30 * 60); });
            button = optionsScreen.FindComponentInChildren<Button>("GiveGoldButton");
            button.onClick.AddListener(delegate () { GameEngine.Cheater.GiveGold(10000); RefreshPlayerStats(); });
            button = optionsScreen.FindComponentInChildren<Button>("GiveHonorButton");
            button.onClick.AddListener(delegate () { GameEngine.Cheater.GiveHonor(50); RefreshPlayerStats(); });
            button = optionsScreen.FindComponentInChildren<Button>("SpendEnergyButton");
            button.onClick.AddListener(delegate () { GameEngine.Cheater.SpendEnergy(); RefreshPlayerStats(); });
            button = optionsScreen.FindComponentInChildren<Button>("GiveRuneButton");
            button.onClick.AddListener(delegate () { GameEngine.Cheater.GiveRune(); });
            button = optionsScreen.FindComponentInChildren<Button>("GiveRuneShardsButton");
            button.onClick.AddListener(delegate () { GameEngine.Cheater.GiveRuneShards(); });
            button = optionsScreen.FindComponentInChildren<Button>("UnlockNextDungeonButton");
            button.onClick.AddListener(delegate () { GameEngine.Cheater.UnlockNextDungeon(); });
            button = optionsScreen.FindComponentInChildren<Button>("UnlockDungeonsButton");
            button.onClick.AddListener(delegate () { GameEngine.Cheater.UnlockAllDungeons(); });
            button = optionsScreen.FindComponentInChildren<Button>("ResetAchievementsButton");
            button.onClick.AddListener(delegate () { GameEngine.Cheater.ResetAchievements(); });
            button = optionsScreen.FindComponentInChildren<Button>("CompleteAllAchievementsButton");
            button.onClick.AddListener(delegate () { GameEngine.Cheater.CompleteAllAchievements(); });
            button = optionsScreen.FindComponentInChildren<Button>("GiveHeroButton");
            InputField heroInputField = button.transform.FindRecursiveBreadthFirst("InputField").GetComponent<InputField>();
            button.onClick.AddListener(delegate () { GameEngine.Cheater.GiveHero((HeroDataId)heroInputField.text); });
            button = optionsScreen.FindComponentInChildren<Button>("GiveItemButton");
            InputField itemInputField = button.transform.FindRecursiveBreadthFirst("InputField").GetComponent<InputField>();
            button.onClick.AddListener(delegate () { GameEngine.Cheater.GiveItem((ItemDataId)itemInputField.text); });

        }

        void AddShopButtonListeners(Transform screens)
        {
            var shopScreen = screens.FindChild("ShopScreen");

            var button = shopScreen.FindComponentInChildren<Button>("CloseButton");
            SetBackListener(button, 200, delegate () { ScreenHandler.GoToScreen(ScreenType.MainMenu, 0.1f); });
            var but = shopScreen.FindComponentInChildren<Button>("BuyGemsButton01");
            but.onClick.AddListener(delegate () { GameEngine.BuyGemPack((ShopDataId)"GemPack01");});
            but = shopScreen.FindComponentInChildren<Button>("BuyGemsButton02");
            but.onClick.AddListener(delegate () { GameEngine.BuyGemPack((ShopDataId)"GemPack02");});
        }

        void AddSummonButtonListeners(Transform screens)
        {
            Transform summonScreen = screens.FindChild("SummonScreen");
            Button button;
            button = summonScreen.FindComponentInChildren<Button>("CloseButton");
            SetBackListener(button, 200, delegate () { ScreenHandler.GoToScreen(ScreenType.MainMenu, 0.1f); });
            button = summonScreen.FindComponentInChildren<Button>("SummonSoftButton");
            button.onClick.AddListener(delegate () { MetaClient.SummonClient.OpenSummonScreen(SummonType.Soft); });
            button = summonScreen.FindComponentInChildren<Button>("SummonHardButton");
            button.onClick.AddListener(delegate () { MetaClient.SummonClient.OpenSummonScreen(SummonType.Hard); });
            button = summonScreen.FindComponentInChildren<Button>("SummonMaterialButton");
            button.onClick.AddListener(delegate () { MetaClient.SummonClient.OpenSummonScreen(SummonType.Material); });
        }

        void InstantiateUI()
        {
            GameObject instUI = Instantiate(GetAsset<GameObject>("UI Prefab", "UI/")) as GameObject;
            instUI.transform.SetParent(transform, false);
            ui = instUI;
            ui.name = "UI";
        }

        public T GetAsset<T>(string assetName, string subPath = "", bool isSubAsset = false, bool allowNull = false) where T : Object
        {
            return Assets.GetAsset<T>(assetName, subPath, isSubAsset, allowNull);
        }

        /// <summary>
        /// Creates a copy of prefab under parent, keeping the prefab's local layout, and gives the
        /// copy the name.
        /// </summary>
        public GameObject InstantiateObject(string name, GameObject prefab, Transform parent)
        {
            GameObject instance = Instantiate(prefab);
            instance.name = name;
            instance.transform.SetParent(parent, false);
            return instance;
        }

        /// <summary>
        /// The ability ids of the heroes in the current battle, each once.
        /// </summary>
        public IEnumerable<AbilityDataId> AttackIds
        {
            get
            {
                IBattle battle = BattleClient.BattleEngine;
                return battle.Heroes.Select(heroId => battle.GetHeroAbilityId(heroId)).Distinct();
            }
        }

        public HeroData GetHeroByHeroDataId(HeroDataId heroDataId)
        {
            return metagame.GetHeroData(heroDataId);
        }

        /// <summary>
        /// A load process has ended: the loading overlay is hidden.
        /// </summary>
        public void DeregisterLoadProcess()
        {
            ScreenHandler.DisableOverlay(OverlayTypes.Loading);
        }

        public T[] GetAssets<T>(string path) where T : Object
        {
            return Assets.GetAssets<T>(path);
        }

        public void PreloadAssets<T>(string path) where T : Object
        {
            Assets.PreloadAssets<T>(path);
        }

        public void InstantiateFeedback(GameObject target, FeedbackMessage feedbackMessage, string text, Elements element, bool randomMovement, float offsetY = 0)
        {
            EffectHandler.InstantiateFeedback(target, feedbackMessage, text, element, randomMovement, offsetY, true);
        }

        public void InstantiateFeedback(GameObject target, FeedbackMessage feedbackMessage, string text, Elements element, float offsetY = 0)
        {
            EffectHandler.InstantiateFeedback(target, feedbackMessage, text, element, offsetY, true);
        }

        public void InstantiateFeedback(GameObject target, FeedbackMessage feedbackMessage, string text, float offsetY = 0)
        {
            EffectHandler.InstantiateFeedback(target, feedbackMessage, text, offsetY, true);
        }

        public void InstantiateEffect(GameObject target, Effect effect, string effectId, bool destroyAutomatically, Transform parent = null)
        {
            EffectHandler.InstantiateEffect(target, effect, effectId, destroyAutomatically, parent);
        }

        public void RemoveEffect(GameObject target, string effectId)
        {
            EffectHandler.DestroyEffect(target, effectId);
        }

        public void RemoveEffects(GameObject target)
        {
            EffectHandler.DestroyEffects(target);
        }

        /// <summary>
        /// Update the character UI and wallet UI based on the info from the metagame's
        /// player.  SHOULD NOT CALL THIS OFTEN.  It is not efficient to do so.  This should
        /// be done to refresh the UI when an event updates the player's wallet
        /// (by purchases, rewards etc.).
        /// </summary>
        public void RefreshPlayerStats()
        {
            if (OnPlayerStatRefresh != null)
            {
                OnPlayerStatRefresh(metagame.Player);
            }
            if (OnPlayerWalletRefresh != null)
            {
                OnPlayerWalletRefresh(metagame.Player);
            }
        }

        public void RefreshTimers()
        {
            if (OnRefreshEnergyTimer != null)
            {
                OnRefreshEnergyTimer(metagame.Player);
            }
            if (ScreenHandler.IsScreenInitialized(ScreenType.Achievements))
            {
                MetaClient.AchievementClient.RefreshDailyTimer();
            }
            if (ScreenHandler.IsScreenInitialized(ScreenType.MainMenu))
            {
                MetaClient.RefreshGemMine();
            }
        }

        private IObserverContainer observerContainer;

        /// <summary>
        /// Gets the observer container.  You cannot make changes to the observer container otherwise.
        /// </summary>
        /// <value>The observer container.</value>
        public IObserverContainer ObserverContainer
        {
            get
            {
                if (observerContainer == null)
                {
                    observerContainer = new ObserverContainer();
                }
                return observerContainer;
            }
        }

        /// <summary>
        /// Registers the observer.
        /// </summary>
        /// <param name="observer">Observer.</param>
        public void RegisterObserver(IObserver observer)
        {
            ObserverContainer.RegisterObserver(observer);
        }

        /// <summary>
        /// Instantiates the player observer and registers it.
        /// </summary>
        private void InitObservers()
        {
            Observer observer;

            observer = new PlayerObserver(ScreenHandler.GetOverlay(OverlayTypes.PlayerInfo).transform);
            RegisterObserver(observer);

        }

        public PlayerStatRefresh OnPlayerStatRefresh;
        public PlayerWalletRefresh OnPlayerWalletRefresh;
        public EnergyTimerRefresh OnRefreshEnergyTimer;
        private List<Text> loadingDetailTexts = new List<Text>();

        public void UpdateLoadMessage(string message)
        {
            if (DebugSettings.LoadingMessages)
            {
                Log(Str.Format("Loading... {0}", message));
            }
            if (ScreenHandler != null && Application.isPlaying)
            {
                if (loadingDetailTexts.Count == 0)
                {
                    Transform screenTransform = ScreenHandler.GetScreen(ScreenType.Loading).transform;
                    loadingDetailTexts.Add(screenTransform.FindRecursiveBreadthFirst("LoadingDetailText").GetComponent<Text>());
                    screenTransform = ScreenHandler.GetOverlay(OverlayTypes.Loading).transform;
                    loadingDetailTexts.Add(screenTransform.FindRecursiveBreadthFirst("LoadingDetailText").GetComponent<Text>());
                }
                foreach (var loadingDetailText in loadingDetailTexts)
                {
                    loadingDetailText.text = message;
                }
            }
        }
    }
}
