/*
 * Builds and drives the hero and main-menu screens of the game client. Init creates the feature
 * clients one after another on this GameObject, and PostInit registers a coroutine for each screen
 * with the screen handler. Each routine fills the object cache, either from a serialized cache or
 * by scanning the screen hierarchy, then wires button listeners and enable/disable callbacks.
 * Later code reads widgets back by dotted keys such as "HeroSelection.PartySlots", so several
 * refresh methods first check IsScreenInitialized. Clicks are routed by the current screen to
 * party, sell, hero-info, inventory and reinforcement handling. Party cards, the sell selection,
 * the current hero id and the reinforcement layouts are shared state, and busy flags guard the
 * reinforcement refresh and gem mine collection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DarkTonic.MasterAudio;

using SelviTor.Engine;
using SelviTor.Engine.Config;
using SelviTor.UI;
using SelviTor.Utility;
using SelviTor.Client.UI;
using SelviTor.Client.Tracking;

using Text = UnityEngine.UI.Text;
using Image = UnityEngine.UI.Image;

namespace SelviTor.Client
{
    /// <summary>
    /// Holds the sibling feature clients as public properties. Each one gets this instance in its
    /// Init, so they can reach one another through it.
    /// </summary>
    public class MetaClient : ClientBase
    {
        #region Variables

        /// <summary>
        /// Assigned in Init. The private accessors below get the engine, metagame and handlers
        /// through it, so they can't be used before Init has run.
        /// </summary>
        public ClientHandler ClientHandler {get; set;}

        public DungeonClient DungeonClient {get; set;}
        public FusionClient FusionClient {get; set;}
        public EvolveClient EvolveClient {get; set;}

        public InventoryClient InventoryClient {get; set;}
        public SummonClient SummonClient {get; set;}
        public TutorialClient TutorialClient {get; set;}

        public FriendsClient FriendsClient {get; set;}
        public AchievementClient AchievementClient {get; set;}
        public SettingsClient SettingsClient {get; set;}
        public EventClient EventClient {get; set;}

        /// <summary>
        /// Maps each party hero to the card clone placed in its party slot. It is created in Init
        /// and stays null until then. MoveToPartySlot skips ids already present, so each hero has
        /// at most one slot card.
        /// </summary>
        private Dictionary<HeroId, GameObject> partyObjects;

        /// <summary>
        /// True while sell mode is on. In that mode HandleHeroClick toggles a collection hero's
        /// sell selection instead of opening its info screen.
        /// </summary>
        private bool sellingHeroes;
        /// <summary>
        /// Sell selection in click order. AddSellHero appends without checking, so callers keep ids
        /// unique, as HandleHeroClick does with its Contains test.
        /// </summary>
        private List<HeroId> sellHeroIds = new List<HeroId>();

        /// <summary>
        /// Backing field for currentHeroId. It starts as HeroId.Empty.
        /// </summary>
        private HeroId _currentHeroId = HeroId.Empty;

        /// <summary>
        /// Assigned by HeroInfoInitializationRoutine. The hero info methods that use it need that
        /// routine to have run first.
        /// </summary>
        private ScrollList heroInfoList;
        /// <summary>
        /// Last timer value RefreshGemMine drew. It starts at -1, so the first call redraws unless
        /// the player also reports -1 seconds.
        /// </summary>
        private int prevGemMineTotalSeconds = -1;
        /// <summary>
        /// Set by a successful CollectGemMine and cleared by FinishGemMineCollect. While it is set,
        /// RefreshGemMine returns without drawing.
        /// </summary>
        private bool collectingGemMine;

        /// <summary>
        /// True while RefreshReinforcementsRoutine is rebuilding the list. A newly started routine
        /// waits until this is false again.
        /// </summary>
        private bool refreshingReinforcements;
        /// <summary>
        /// Asks a running reinforcement rebuild to stop before it builds its next entry.
        /// </summary>
        private bool interruptReinforcementsRefresh;
        /// <summary>
        /// Maps each friend to its built reinforcement layout. It is cleared at the start of each
        /// full rebuild, and AutoSelectReinforcement picks from its keys.
        /// </summary>
        private Dictionary<FriendId, RectTransform> reinforcementLayouts = new Dictionary<FriendId, RectTransform>();

        // Engine access
        private IGame gameEngine { get { return ClientHandler.GameEngine; } }
        /// <summary>
        /// Each access goes from ClientHandler to the engine to Metagame, so nothing is cached here
        /// and the value always follows the current engine.
        /// </summary>
        private IMetagame metagame { get { return gameEngine.Metagame; } }

        // Handlers
        private HeroHandler heroHandler { get { return ClientHandler.HeroHandler; } }
        /// <summary>
        /// Falls back to the static ClientHandler.Instance while the ClientHandler property is
        /// still unset. Screen lookups therefore work even before Init assigns it.
        /// </summary>
        private ScreenHandler screenHandler
        {
            get
            {
                if(ClientHandler == null)
                    return ClientHandler.Instance.ScreenHandler;

                return ClientHandler.ScreenHandler;
            }
        }

        // Exts
        IPlayer player { get { return metagame.Player; } }

        /// <summary>
        /// Id of the hero the menus are focused on. It is set by scrolling the hero menu, by
        /// snapping or opening hero info, and at the end of HeroMenuInitializationRoutine.
        /// </summary>
        internal HeroId currentHeroId
        {
            get { return _currentHeroId; }
            set 
            {
                // The value is stored first, so the refresh calls below already read the new hero.
                _currentHeroId = value;

                var currentScreen = screenHandler.CurrentScreen;

                // Both checks are needed because the refresh methods read cached widgets. Setting
                // the id before either screen has run its routine only stores the value.
                if(screenHandler.IsScreenInitialized(currentScreen) && screenHandler.IsScreenInitialized(ScreenType.HeroMenu))
                {
                    // Only the evolve and rune screens redraw on a hero change. On every other
                    // screen the new id is just remembered for later use.
                    switch(currentScreen)
                    {
                        case ScreenType.HeroEvolve:
                            EvolveClient.RefreshEvolveInfo();
                            break;
                        case ScreenType.HeroRune:
                            InventoryClient.RefreshRuneScreen(true);
                            break;
                    }
                }
            }
        }
        #endregion Variables

        #region Initialisation
        /// <summary>
        /// Loads the client step by step. The base class runs first, then each feature client is
        /// added or reused and its Init coroutine is awaited before the next starts, and PostInit
        /// runs last. The WaitIfLowFrameRate yields spread the work over frames so the load screen
        /// can update its message.
        /// </summary>
        public IEnumerator Init(ClientHandler clientHandler)
        {
            // Base initialisation finishes before ClientHandler is assigned or any feature client
            // exists.
            yield return Coroutines.Start(base.Init());
     
            // Assigned before any client Init runs, because those clients receive this instance
            // and reach the handler through it.
            ClientHandler = clientHandler;
            partyObjects = new Dictionary<HeroId, GameObject>();

            // INIT CLIENTS
            yield return Coroutines.WaitIfLowFrameRate();
            ClientHandler.UpdateLoadMessage("Initializing Settings Client");
            // GetOrAddComponent reuses an existing component, so a second Init does not add
            // duplicate clients.
            SettingsClient = gameObject.GetOrAddComponent<SettingsClient>();
            yield return Coroutines.Start(SettingsClient.Init(this));

            ClientHandler.UpdateLoadMessage("Preloading hero portraits...");
            // Asset folders are preloaded between client inits, before the hero screens that show
            // portraits and abilities are set up.
            ClientHandler.PreloadAssets<GameObject>("Heroes/UILayouts/HeroPortraits");

            yield return Coroutines.WaitIfLowFrameRate();
            ClientHandler.UpdateLoadMessage("Preloading large hero portraits...");
            ClientHandler.PreloadAssets<GameObject>("Heroes/UILayouts/LargeHeroPortraits");

            yield return Coroutines.WaitIfLowFrameRate();
            ClientHandler.UpdateLoadMessage("Preloading special abilities...");
            ClientHandler.PreloadAssets<GameObject>("Effects/Abilities/SpecialAbilities");

            yield return Coroutines.WaitIfLowFrameRate();
            ClientHandler.UpdateLoadMessage("Initializing Tutorial Client");
            TutorialClient = gameObject.GetOrAddComponent<TutorialClient>();
            yield return Coroutines.Start(TutorialClient.Init(this));

            // INIT CLIENTS
            yield return Coroutines.WaitIfLowFrameRate();
            ClientHandler.UpdateLoadMessage("Initializing Dungeon Client");
            DungeonClient = gameObject.GetOrAddComponent<DungeonClient>();
            yield return Coroutines.Start(DungeonClient.Init(this));

            yield return Coroutines.WaitIfLowFrameRate();
            ClientHandler.UpdateLoadMessage("Initializing Fusion Client");
            FusionClient = gameObject.GetOrAddComponent<FusionClient>();
            yield return Coroutines.Start(FusionClient.Init(this));

            yield return Coroutines.WaitIfLowFrameRate();
            ClientHandler.UpdateLoadMessage("Initializing Evolve Client");
            EvolveClient = gameObject.GetOrAddComponent<EvolveClient>();
            yield return Coroutines.Start(EvolveClient.Init(this));

            // Forces a full garbage collection partway through loading, before the remaining
            // clients are created.
            GC.Collect();

            yield return Coroutines.WaitIfLowFrameRate();
            ClientHandler.UpdateLoadMessage("Initializing Summon Client");
            SummonClient = gameObject.GetOrAddComponent<SummonClient>();
            yield return Coroutines.Start(SummonClient.Init(this));

            yield return Coroutines.WaitIfLowFrameRate();
            ClientHandler.UpdateLoadMessage("Initializing Inventory Client");
            InventoryClient = gameObject.GetOrAddComponent<InventoryClient>();
            yield return Coroutines.Start(InventoryClient.Init(this));

            yield return Coroutines.WaitIfLowFrameRate();
            ClientHandler.UpdateLoadMessage("Initializing Friends Client");
            FriendsClient = gameObject.GetOrAddComponent<FriendsClient>();
            yield return Coroutines.Start(FriendsClient.Init(this));

            yield return Coroutines.WaitIfLowFrameRate();
            ClientHandler.UpdateLoadMessage("Initializing Achivement Client");
            AchievementClient = gameObject.GetOrAddComponent<AchievementClient>();
            yield return Coroutines.Start(AchievementClient.Init(this));

            yield return Coroutines.WaitIfLowFrameRate();
            ClientHandler.UpdateLoadMessage("Initializing Event Client");
            EventClient = gameObject.GetOrAddComponent<EventClient>();
            yield return Coroutines.Start(EventClient.Init(this));

            // Adds an EventProxy to the evolve result screen's GameObject and points it at this
            // client.
            var evolveResultScreen = screenHandler.GetScreen(ScreenType.HeroEvolveResult).gameObject;
            var eventProxy = evolveResultScreen.AddComponent<EventProxy>();

            eventProxy.TargetComponent = this;

            // finish init
            yield return Coroutines.WaitIfLowFrameRate();
            // Runs after every client property is set, because the screen routines registered in
            // PostInit call into those clients.
            yield return Coroutines.Start(PostInit());
        }

        /// <summary>
        /// Registers the screen routines and then initialises the hero handler. Calling the
        /// iterator methods here only creates their enumerators; their bodies run when the screen
        /// handler iterates them.
        /// </summary>
        protected override IEnumerator PostInit()
        {
            yield return Coroutines.Start(base.PostInit());

            yield return Coroutines.WaitIfLowFrameRate();
            screenHandler.AddInitializationRoutine(ScreenType.HeroCollection, HeroCollectionInitializationRoutine());
            screenHandler.AddInitializationRoutine(ScreenType.HeroMenu, HeroMenuInitializationRoutine());
            screenHandler.AddInitializationRoutine(ScreenType.HeroInfo, HeroInfoInitializationRoutine());
            screenHandler.AddInitializationRoutine(ScreenType.Reinforcements, ReinforcementsInitializationRoutine());
            screenHandler.AddInitializationRoutine(ScreenType.BattlePreparation, BattlePreparationInitializationRoutine());
            // A second BattlePreparation routine. LoadParty reads the "HeroSelection.PartySlots"
            // cache entry and the "PartyCollection" hero list, which
            // BattlePreparationInitializationRoutine sets up, so it depends on running after it.
            // The false argument skips the wait for the screen to report itself initialized.
            screenHandler.AddInitializationRoutine(ScreenType.BattlePreparation, LoadParty(false));

            ClientHandler.UpdateLoadMessage("Initializing Hero Handler");
            // Hero handler initialisation comes after the screen routines are registered. The
            // hero-list routines rely on it through InitHeroCollection.
            yield return Coroutines.Start(heroHandler.Init());

            yield return null;

            yield return Coroutines.WaitIfLowFrameRate();
        }

        /// <summary>
        /// The main menu is set up here rather than through AddInitializationRoutine, so its cache
        /// and buttons are built whenever the object cache is refreshed.
        /// </summary>
        protected override IEnumerator RefreshObjectCache()
        {
            ClientHandler.UpdateLoadMessage("Refreshing MetaClient...".Format());
            yield return Coroutines.Start(base.RefreshObjectCache());

            yield return Coroutines.WaitIfLowFrameRate();
            yield return Coroutines.Start(MainMenuInitializationRoutine());

            yield return null;
        }

        /// <summary>
        /// Empty on purpose here: buttons are wired inside each screen's initialization routine
        /// once its cache entries exist.
        /// </summary>
        protected override void AddButtonListeners() {}
        #endregion Initialisation

        #region Hero Collection
        /// <summary>
        /// Sets up the hero collection screen. It registers enable/disable callbacks, fills the
        /// cache, wires the sell and navigation buttons, and finally registers and fills the
        /// "Collection" hero list.
        /// </summary>
        IEnumerator HeroCollectionInitializationRoutine()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.HeroCollection);

            // Each time the screen is shown, the list is re-sorted, the count label is redrawn and
            // any sell mode left from before is cleared.
            screen.AddEnableCallback(() => {
                objectCache.GetCachedObject("HeroCollection.HeroList").GetComponent<ScrollList>().Sort();

                RefreshCollectionCount();

                DisableHeroSell();
            });

            // Leaving the screen drops sell mode and clears the "new" flag on every collected
            // hero, so those heroes are no longer marked new on the next visit.
            screen.AddDisableCallback(() => {
                DisableHeroSell();

                SetAllHeroesIsNew();
            });

            ObjectCacheInstance oCI = screen.GetComponent<ObjectCacheInstance>();

            // The stored serialized cache is used when present. The hierarchy is scanned when the
            // stored cache is missing, or in play mode when it is empty.
            if(oCI == null || (Application.isPlaying && oCI.IsCacheEmpty))
                yield return Coroutines.Start(RefreshHeroCollectionCache());
            else
                DeserializeCache(oCI.SerializedCache);

            // Reports 100% whichever cache path ran, including the deserialized one that gives no
            // progress of its own.
            ClientHandler.UpdateLoadMessage("Refreshing HeroCollection Object Cache... 100%".Format());

            yield return null;
            // The clickable Button is a child named "Button" of the cached SellButton object. The
            // first press enters sell mode, and the next press sells the selection (see
            // TrySellHeroes).
            Button button = objectCache.GetCachedObject("HeroCollection.SellButton").transform.FindChild("Button").GetComponent<Button>();

            button.onClick.AddListener(() => { TrySellHeroes(); });

            button = objectCache.GetCachedObject("HeroCollection.CancelSellButton").GetComponent<Button>();

            button.onClick.AddListener(() => { DisableHeroSell(); });

            button = objectCache.GetCachedObject("HeroCollection.BackButton").GetComponent<Button>();
            // The back button is registered through SetBackListener, not onClick, so ClientHandler
            // owns how this listener is registered; it returns to the main menu.
            ClientHandler.SetBackListener(button, 100, () => { screenHandler.GoToScreen(ScreenType.MainMenu, 0.1f); });

            button = objectCache.GetCachedObject("HeroCollection.Pack").GetComponent<Button>();
            // Pack targets HeroCollection itself, the screen this button is on.
            button.onClick.AddListener(() => { screenHandler.GoToScreen(ScreenType.HeroCollection, 0.1f); });

            button = objectCache.GetCachedObject("HeroCollection.Party").GetComponent<Button>();
            button.onClick.AddListener(() => { screenHandler.GoToScreen(ScreenType.BattlePreparation, 0.1f); });

            button = objectCache.GetCachedObject("HeroCollection.Fuse").GetComponent<Button>();
            // Fuse first advances the tutorial slide and then opens the fusion screen.
            button.onClick.AddListener(() => {
                TutorialClient.NextSlideOnAction("");

                screenHandler.GoToScreen(ScreenType.HeroFusion, 0.1f);
            });

            button = objectCache.GetCachedObject("HeroCollection.Evolve").GetComponent<Button>();
            button.onClick.AddListener(() => {screenHandler.GoToScreen(ScreenType.HeroEvolve, 0.1f); });

            button = objectCache.GetCachedObject("HeroCollection.Runes").GetComponent<Button>();
            button.onClick.AddListener(() => { screenHandler.GoToScreen(ScreenType.HeroRune, 0.1f); });

            // Registered under "Collection" before InitHeroCollection("Collection") runs, which
            // looks the list up by that same key.
            heroHandler.heroLists.Add("Collection", screen.transform.FindComponentInChildren<ScrollList>("Heroes"));

            yield return Coroutines.Start(heroHandler.InitHeroCollection("Collection"));
        }

        /// <summary>
        /// Scans every transform under the hero collection screen, including inactive ones because
        /// of the true argument, and offers each to the cache for the listed names. Where two names
        /// are given, the entry is read back elsewhere in this class under the prefix plus the
        /// second name, as with "HeroCollection.HeroList" for the "Heroes" object.
        /// </summary>
        public IEnumerator RefreshHeroCollectionCache()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.HeroCollection);

            Transform[] transforms = screen.GetComponentsInChildren<Transform>(true);

            int index = 0;
            int count = transforms.Length;

            yield return Coroutines.WaitIfLowFrameRate();

            foreach(Transform transform in transforms)
            {
                string transformName = transform.name;
                GameObject gameObject = transform.gameObject;

                // Stored under the "HeroList" name, which is the key the enable callback and
                // SetCollectionHeroState use.
                cache.TryAddToCache(transformName, gameObject, "Heroes", "HeroList", "HeroCollection.");
                cache.TryAddToCache(transformName, gameObject, "HeroCount", "HeroCollection.");

                cache.TryAddToCache(transformName, gameObject, "SellButton", "HeroCollection.");
                cache.TryAddToCache(transformName, gameObject, "CancelSellButton", "HeroCollection.");
                cache.TryAddToCache(transformName, gameObject, "SellInfo", "HeroCollection.");
                cache.TryAddToCache(transformName, gameObject, "SellHint", "HeroCollection.");
                cache.TryAddToCache(transformName, gameObject, "SellGain", "HeroCollection.");
                cache.TryAddToCache(transformName, gameObject, "SellHeroCount", "HeroCollection.");

                cache.TryAddToCache(transformName, gameObject, "BackButton", "HeroCollection.");
                cache.TryAddToCache(transformName, gameObject, "Pack", "HeroCollection.");
                cache.TryAddToCache(transformName, gameObject, "Party", "HeroCollection.");
                cache.TryAddToCache(transformName, gameObject, "Fuse", "HeroCollection.");
                cache.TryAddToCache(transformName, gameObject, "Evolve", "HeroCollection.");
                cache.TryAddToCache(transformName, gameObject, "Runes", "HeroCollection.");

                index++;

                // Progress and frame-rate yields happen only in play mode. Outside play mode the
                // whole scan runs without yielding.
                if(Application.isPlaying == true)
                {
                    // Progress is index/count formatted as a whole percent. For example, 50 of 200
                    // transforms gives 0.25, shown as 25%.
                    ClientHandler.UpdateLoadMessage("Refreshing HeroCollection Object Cache... {0:P0}".Format(((float)index/(float)count)));
                    yield return Coroutines.WaitIfLowFrameRate();
                }
            }
        }
        #endregion Hero Collection

        #region MainMenu
        /// <summary>
        /// Sets up the main menu. It registers show/hide callbacks, fills the cache, wires the
        /// buttons, caches the navigation overlay entries, and draws the gem mine once at the end.
        /// </summary>
        IEnumerator MainMenuInitializationRoutine()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.MainMenu);

            screen.AddEnableCallback(() => {
                // Each time the main menu is shown, the tutorial's initial hero selection list,
                // read from the TutorialClient cache, is reset.
                ScrollList oldHeroList = TutorialClient.ObjectCache.GetCachedObject("InitialHeroSelection.HeroList").GetComponent<ScrollList>();

                oldHeroList.Reset();

                RefreshLeaderHero();

                // Events
                objectCache.GetCachedObject("MainMenu.EventButton").SetActive(EventClient.EventsAvailable);
                // The live and locked event buttons are always toggled in opposite states from the
                // same EventsAvailable flag.
                objectCache.GetCachedObject("MainMenu.EventButtonLocked").SetActive(!EventClient.EventsAvailable);
                objectCache.GetCachedObject("MainMenu.EventGateActive").SetActive(EventClient.EventsAvailable);

                // Gem Mine
                var gemMineActive = player.Level >= metagame.GetGemMineUnlockRank();

                // The gem mine UI is shown only when the player level has reached the unlock rank.
                // For example, a level 4 player with unlock rank 5 sees the locked label "Rank 5".
                objectCache.GetCachedObject("MainMenu.GemMine.UI").SetActive(gemMineActive);
                objectCache.GetCachedObject("MainMenu.GemMine.Locked").SetActive(!gemMineActive);

                if(!gemMineActive)
                    objectCache.GetCachedObject("MainMenu.GemMine.Locked").GetComponent<TextProxy>().Text = "Rank {0}".Format(metagame.GetGemMineUnlockRank());

                // Runs last in the callback, after the event and gem mine objects have been
                // toggled.
                ClientHandler.MarkerManager.RefreshAllMarkers();
            });

            screen.AddDisableCallback(() => {
                // Hiding the menu despawns the leader portrait, and RefreshLeaderHero rebuilds it
                // on the next show.
                ResetLeaderHero();
            });

            ObjectCacheInstance oCI = screen.GetComponent<ObjectCacheInstance>();

            if(oCI == null || (Application.isPlaying && oCI.IsCacheEmpty))
                yield return Coroutines.Start(RefreshMainMenuCache());
            else
                DeserializeCache(oCI.SerializedCache);

            Button button = objectCache.GetCachedObject("MainMenu.EventButton").GetComponent<Button>();
            button.onClick.AddListener(() => { screenHandler.GoToScreen(ScreenType.Events, 0.1f); });

            button = objectCache.GetCachedObject("MainMenu.QuestButton").GetComponent<Button>();
            button.onClick.AddListener(() => { 
                TutorialClient.NextSlideOnAction("");

                ClientHandler.ScreenHandler.GoToScreen(ScreenType.Map, 0.1f); 
            });

            button = objectCache.GetCachedObject("MainMenu.ContinueButton").GetComponent<Button>();
            // Continue reopens the last selected dungeon in DungeonClient before moving to the
            // map, so the map opens with that dungeon selected.
            button.onClick.AddListener(() => { 
                var dungeonClient = DungeonClient;
                dungeonClient.OpenLastSelected();

                TutorialClient.NextSlideOnAction("");

                ClientHandler.ScreenHandler.GoToScreen(ScreenType.Map, 0.1f); 
            });
            
            button = objectCache.GetCachedObject("MainMenu.AchievementButton").GetComponent<Button>();
            button.onClick.AddListener(() => { ClientHandler.ScreenHandler.GoToScreen(ScreenType.Achievements, 0.1f); });
            
            button = objectCache.GetCachedObject("MainMenu.SettingsButton").GetComponent<Button>();
            // RemoveAllListeners drops earlier runtime close handlers. Without it, repeated opens
            // would stack listeners and fire the Close trigger several times.
            ClientHandler.SetBackListener(button, 50, () => {
                SettingsClient.ObjectCache.GetCachedObject("DungeonPanel").SetActive(false);

                var hasDungeonProgress = true;
                var exitPanel = SettingsClient.ObjectCache.GetCachedObject("ExitPanel");
                exitPanel.SetActive(hasDungeonProgress);

                var closeButton = SettingsClient.ObjectCache.GetCachedObject("CloseButton").GetComponent<Button>();
                closeButton.onClick.RemoveAllListeners();

                closeButton.onClick.AddListener(() => { SettingsClient.ObjectCache.GetCachedObject("Content").GetComponent<Animator>().SetTrigger("Close"); });

                ClientHandler.ScreenHandler.GoToScreen(ScreenType.Settings, 0.1f);
            });

            button = objectCache.GetCachedObject("MainMenu.DebugButton").GetComponent<Button>();
            button.onClick.AddListener(() => { ClientHandler.ScreenHandler.GoToScreen(ScreenType.Options, 0.1f); });

            button = objectCache.GetCachedObject("MainMenu.GemMine").GetComponent<Button>();
            // Only asks the engine to collect. The animation and sound for a successful collection
            // are in CollectGemMine(bool).
            button.onClick.AddListener(() => { gameEngine.CollectGemMine(); });

            // The navigation overlay is a separate object from the menu screen, so it is scanned
            // on its own and cached under the "MainMenuNavigation." prefix.
            UIOverlay overlay = screenHandler.GetOverlay(OverlayTypes.MainNavigation);

            Transform[] transforms = overlay.GetComponentsInChildren<Transform>(true);
            int index = 0;
            int count = transforms.Length;

            yield return Coroutines.WaitIfLowFrameRate();

            foreach(Transform transform in transforms)
            {
                string transformName = transform.name;
                GameObject gameObject = transform.gameObject;

                cache.TryAddToCache(transformName, gameObject, "Heroes", "MainMenuNavigation.");
                cache.TryAddToCache(transformName, gameObject, "Summon", "MainMenuNavigation.");
                cache.TryAddToCache(transformName, gameObject, "Friends", "MainMenuNavigation.");
                cache.TryAddToCache(transformName, gameObject, "Arena", "MainMenuNavigation.");

                index++;

                // Unlike the other scans, this one reports progress and may yield on every
                // transform, even outside play mode.
                ClientHandler.UpdateLoadMessage("Refreshing Main Menu Object Cache... {0:P0}".Format(((float)index/(float)count)));
                yield return Coroutines.WaitIfLowFrameRate();
            }

            // Drawn after the cache is filled, because RefreshGemMine reads the
            // "MainMenu.GemMine.*" entries.
            RefreshGemMine();

            yield return null;
        }

        /// <summary>
        /// Fills the main menu cache by name. The gem mine parts are stored under short names, for
        /// example "MineUI" becomes "MainMenu.GemMine.UI" and "MineTimer" becomes
        /// "MainMenu.GemMine.Timer".
        /// </summary>
        public IEnumerator RefreshMainMenuCache()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.MainMenu);

            Transform[] transforms = screen.GetComponentsInChildren<Transform>(true);

            int index = 0;
            int count = transforms.Length;

            yield return Coroutines.WaitIfLowFrameRate();

            foreach(Transform transform in transforms)
            {
                string transformName = transform.name;
                GameObject gameObject = transform.gameObject;

                cache.TryAddToCache(transformName, gameObject, "LeaderHero", "MainMenu.");

                cache.TryAddToCache(transformName, gameObject, "EventGateActive", "MainMenu.");
                cache.TryAddToCache(transformName, gameObject, "EventButton", "MainMenu.");
                cache.TryAddToCache(transformName, gameObject, "EventButtonLocked", "MainMenu.");
                cache.TryAddToCache(transformName, gameObject, "EventInfoText", "MainMenu.");
                cache.TryAddToCache(transformName, gameObject, "QuestButton", "MainMenu.");
                cache.TryAddToCache(transformName, gameObject, "ContinueButton", "MainMenu.");

                cache.TryAddToCache(transformName, gameObject, "Heroes", "MainMenu.");
                cache.TryAddToCache(transformName, gameObject, "Summon", "MainMenu.");
                cache.TryAddToCache(transformName, gameObject, "Friends", "MainMenu.");
                cache.TryAddToCache(transformName, gameObject, "Arena", "MainMenu.");
                cache.TryAddToCache(transformName, gameObject, "AchievementButton", "MainMenu.");
                cache.TryAddToCache(transformName, gameObject, "SettingsButton", "MainMenu.");
                cache.TryAddToCache(transformName, gameObject, "DebugButton", "MainMenu.");

                // Gem Mine
                cache.TryAddToCache(transformName, gameObject, "GemMine", "MainMenu.");

                cache.TryAddToCache(transformName, gameObject, "MineUI", "UI", "MainMenu.GemMine.");
                cache.TryAddToCache(transformName, gameObject, "MineLocked", "Locked", "MainMenu.GemMine.");

                cache.TryAddToCache(transformName, gameObject, "MineGems", "Gems", "MainMenu.GemMine.");
                cache.TryAddToCache(transformName, gameObject, "MineTimer", "Timer", "MainMenu.GemMine.");
                cache.TryAddToCache(transformName, gameObject, "CollectIndicator", "MainMenu.GemMine.");

                index++;

                if(Application.isPlaying == true)
                {
                    ClientHandler.UpdateLoadMessage("Refreshing Main Menu Object Cache... {0:P0}".Format(((float)index/(float)count)));
                    yield return Coroutines.WaitIfLowFrameRate();
                }
            }
        }
        #endregion

        #region Hero Selection
        /// <summary>
        /// Sets up the party selection screen. It registers the show callback, fills the cache,
        /// wires the back, OK and stats toggle buttons, then registers and fills the
        /// "PartyCollection" hero list used by all party placement code.
        /// </summary>
        IEnumerator BattlePreparationInitializationRoutine()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.BattlePreparation);

            // Each time the screen is shown, the stats and the party collection are redrawn and
            // the "HeroSelection" tutorial slide is requested.
            screen.AddEnableCallback(() => {
                RefreshPartyStats();

                heroHandler.RefreshPartyCollection();

                TutorialClient.OpenSlide((TutorialSlideDataId)"HeroSelection");

                // During the FirstDungeon tutorial stage the back button is hidden, so the player
                // can only continue forward. Every other stage shows it.
                switch(ClientHandler.GameEngine.GetTutorialStage)
                {
                    case TutorialStage.FirstDungeon:
                        objectCache.GetCachedObject("HeroSelection.BackButton").SetActive(false);
                        break;
                    default:
                        objectCache.GetCachedObject("HeroSelection.BackButton").SetActive(true);
                        break;
                }
            });

            ObjectCacheInstance oCI = screen.GetComponent<ObjectCacheInstance>();

            if(oCI == null || (Application.isPlaying && oCI.IsCacheEmpty))
                yield return Coroutines.Start(RefreshHeroSelectionCache());
            else
                DeserializeCache(oCI.SerializedCache);

            yield return null;
           
            Button button = objectCache.GetCachedObject("HeroSelection.BackButton").transform.FindChild("Button").GetComponent<Button>();

            ClientHandler.SetBackListener(button, 100, () => {
                screenHandler.GoToScreen(ScreenType.Map, 0.1f);
            });

            // OK leads to the Reinforcements screen, the next step before entering a dungeon.
            button = objectCache.GetCachedObject("HeroSelection.OKButton").transform.FindChild("Button").GetComponent<Button>();
            button.onClick.AddListener(() => { screenHandler.GoToScreen(ScreenType.Reinforcements, 0.1f); });

            button = objectCache.GetCachedObject("HeroSelection.HideStatsButton").GetComponent<Button>();
            // Hide and Show are Animator triggers on the shared Content object. The animator
            // controller decides what each trigger does.
            button.onClick.AddListener(() => { objectCache.GetCachedObject("HeroSelection.Content").GetComponent<Animator>().SetTrigger("Hide"); });

            button = objectCache.GetCachedObject("HeroSelection.ShowStatsButton").GetComponent<Button>();
            button.onClick.AddListener(() => { objectCache.GetCachedObject("HeroSelection.Content").GetComponent<Animator>().SetTrigger("Show"); });

            // The "PartyCollection" key is read by AddToParty, RemoveFromParty and MoveToPartySlot
            // through heroObjectLists.
            heroHandler.heroLists.Add("PartyCollection", screen.transform.FindComponentInChildren<ScrollList>("Heroes"));

            yield return Coroutines.Start(heroHandler.InitHeroCollection("PartyCollection"));
        }

        /// <summary>
        /// Caches the party selection widgets, including the five element meters, the health meter,
        /// PartySlots and the stats labels read by RefreshPartyStats and MoveToPartySlot.
        /// </summary>
        public IEnumerator RefreshHeroSelectionCache()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.BattlePreparation);

            Transform[] transforms = screen.GetComponentsInChildren<Transform>(true);

            int index = 0;
            int count = transforms.Length;

            foreach(Transform transform in transforms)
            {
                string transformName = transform.name;
                GameObject gameObject = transform.gameObject;

                cache.TryAddToCache(transformName, gameObject, "BackButton", "HeroSelection.");
                cache.TryAddToCache(transformName, gameObject, "OKButton", "HeroSelection.");
                cache.TryAddToCache(transformName, gameObject, "HideStatsButton", "HeroSelection.");
                cache.TryAddToCache(transformName, gameObject, "ShowStatsButton", "HeroSelection.");
                cache.TryAddToCache(transformName, gameObject, "Content", "HeroSelection.");
                cache.TryAddToCache(transformName, gameObject, "FireDamageMeter", "HeroSelection.");
                cache.TryAddToCache(transformName, gameObject, "WaterDamageMeter", "HeroSelection.");
                cache.TryAddToCache(transformName, gameObject, "NatureDamageMeter", "HeroSelection.");
                cache.TryAddToCache(transformName, gameObject, "LightDamageMeter", "HeroSelection.");
                cache.TryAddToCache(transformName, gameObject, "DarkDamageMeter", "HeroSelection.");
                cache.TryAddToCache(transformName, gameObject, "HealthMeter", "HeroSelection.");
                cache.TryAddToCache(transformName, gameObject, "PartySize", "HeroSelection.");
                cache.TryAddToCache(transformName, gameObject, "PartySlots", "HeroSelection.");
                cache.TryAddToCache(transformName, gameObject, "LeaderSkill", "HeroSelection.");
        
                index++;

                if(Application.isPlaying == true)
                {
                    ClientHandler.UpdateLoadMessage("Refreshing Hero Selection Object Cache... {0:P0}".Format(((float)index/(float)count)));
                    yield return Coroutines.WaitIfLowFrameRate();
                }
            }
        }
        #endregion

        #region Reinforcements
        /// <summary>
        /// Sets up the reinforcements screen. Its cache is filled before the callbacks are
        /// registered, then the back and quest buttons are wired, and the inventory widgets on this
        /// screen are handed to InventoryClient.
        /// </summary>
        IEnumerator ReinforcementsInitializationRoutine()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.Reinforcements);

            ObjectCacheInstance oCI = screen.GetComponent<ObjectCacheInstance>();

            if(oCI == null || (Application.isPlaying && oCI.IsCacheEmpty))
                yield return Coroutines.Start(RefreshReinforcementsCache());
            else
                DeserializeCache(oCI.SerializedCache);

            screen.AddEnableCallback(() => {
                // setup energy cost text
                if( ClientHandler.GameEngine.GetTutorialStage == TutorialStage.FirstDungeon ||
                    ClientHandler.GameEngine.GetTutorialStage == TutorialStage.TutorialDungeon)
                    DungeonClient.selectedDungeonId = ClientHandler.GameEngine.GetTutorialDungeonId;
                else if(DungeonClient.selectedDungeonId.IsEmpty())
                    DungeonClient.selectedDungeonId = metagame.GetCurrentDungeonId();

                // The dungeon is looked up after the id has been settled above, so its energy cost
                // matches the dungeon the quest button will enter.
                IDungeon dungeon = metagame.GetDungeon(DungeonClient.selectedDungeonId);

                objectCache.GetCachedObject("Reinforcements.EnergyCost").GetComponent<TextProxy>().Text = "{0}".Format(dungeon.DungeonData.EnergyCost);

                // Starts the list rebuild as a coroutine. The list is still being built when the
                // next lines run.
                RefreshReinforcements();

                // Auto-selection runs only when OpenSlide returns false, so a tutorial slide on
                // this screen leaves the choice to the player.
                if(!TutorialClient.OpenSlide((TutorialSlideDataId)"Reinforcements"))
                    AutoSelectReinforcement();

                InventoryClient.RefreshEquipSlots();
            });

            // Leaving the screen closes both the equip UI and the inventory.
            screen.AddDisableCallback(() => {
                InventoryClient.CloseEquipUI();
                InventoryClient.CloseInventory();
            });

            Button button = objectCache.GetCachedObject("Reinforcements.BackButton").transform.FindChild("Button").GetComponent<Button>();

            ClientHandler.SetBackListener(button, 100, () => {
                screenHandler.GoToScreen(ScreenType.BattlePreparation, 0.1f);
            });
            
            button = objectCache.GetCachedObject("Reinforcements.QuestButton").transform.FindChild("Button").GetComponent<Button>();

            // Enters whatever dungeon is selected at click time, normally the one the enable
            // callback settled.
            button.onClick.AddListener(() =>{
                gameEngine.EnterDungeon(DungeonClient.selectedDungeonId);
            });

            // inventory listeners
            InventoryClient.AddInventoryButtonListeners();
            // Listener setup runs once here. CloseInventory then makes the inventory start closed.
            InventoryClient.AddInventoryEventListeners();

            InventoryClient.CloseInventory();
        }

        /// <summary>
        /// Besides the reinforcement widgets, this also caches the inventory, equip UI and three
        /// equip slots, which live on this screen under the "Inventory." prefix.
        /// </summary>
        public IEnumerator RefreshReinforcementsCache()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.Reinforcements);

            Transform[] transforms = screen.GetComponentsInChildren<Transform>(true);

            int index = 0;
            int count = transforms.Length;

            foreach(Transform transform in transforms)
            {
                string transformName = transform.name;
                GameObject gameObject = transform.gameObject;

                cache.TryAddToCache(transformName, gameObject, "BackButton", "Reinforcements.");
                cache.TryAddToCache(transformName, gameObject, "QuestButton", "Reinforcements.");
                cache.TryAddToCache(transformName, gameObject, "EnergyCost", "Reinforcements.");
                cache.TryAddToCache(transformName, gameObject, "Content", "Reinforcements.");
                cache.TryAddToCache(transformName, gameObject, "Friends", "Reinforcements.");
                cache.TryAddToCache(transformName, gameObject, "FriendContent", "Reinforcements.");
                // Read back as "Reinforcements.Loading" by RefreshReinforcementsRoutine.
                cache.TryAddToCache(transformName, gameObject, "LoadingReinforcements", "Loading", "Reinforcements.");
                cache.TryAddToCache(transformName, gameObject, "NoReinforcementsFound", "Reinforcements.");

                // inventory related
                cache.TryAddToCache(transformName, gameObject, "Inventory", "Inventory.");

                cache.TryAddToCache(transformName, gameObject, "Items", "Inventory.");
                cache.TryAddToCache(transformName, gameObject, "ItemsPanel", "Inventory.");
                cache.TryAddToCache(transformName, gameObject, "InventoryButton", "Inventory.");
                cache.TryAddToCache(transformName, gameObject, "CloseButton", "Inventory.");

                // equip items ui
                cache.TryAddToCache(transformName, gameObject, "EquipItemsUI", "Inventory.");

                // Nested prefix: "ItemAmount" becomes "Inventory.EquipItemsUI.ItemAmount".
                cache.TryAddToCache(transformName, gameObject, "EquipItemAmount", "ItemAmount", "Inventory.EquipItemsUI.");
                cache.TryAddToCache(transformName, gameObject, "EquipItemSlider", "Slider", "Inventory.EquipItemsUI.");
                cache.TryAddToCache(transformName, gameObject, "EquipButton", "Inventory.EquipItemsUI.");
                cache.TryAddToCache(transformName, gameObject, "EquipItemIcon", "ItemIcon", "Inventory.EquipItemsUI.");

                // equip slots
                cache.TryAddToCache(transformName, gameObject, "EquipSlot1", "Inventory.");
                cache.TryAddToCache(transformName, gameObject, "EquipSlot2", "Inventory.");
                cache.TryAddToCache(transformName, gameObject, "EquipSlot3", "Inventory.");

                index++;

                if(Application.isPlaying == true)
                {
                    ClientHandler.UpdateLoadMessage("Refreshing Inventory Object Cache... {0:P0}".Format(((float)index/(float)count)));
                    yield return Coroutines.WaitIfLowFrameRate();
                }
            }
        }
        #endregion Reinforcements

        #region Hero Menu
        /// <summary>
        /// Sets up the hero menu. Its scroll list picks the current hero by position, and the
        /// feature buttons keep the list centered on that hero before changing screens. After the
        /// list is filled, the first item becomes the current hero.
        /// </summary>
        IEnumerator HeroMenuInitializationRoutine()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.HeroMenu);

            // Each time the menu is shown, the list is re-sorted, every card is reset to Normal,
            // and the list is centered on the current hero before the scale refresh.
            screen.AddEnableCallback(() => {
                ScrollList heroList = ObjectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<ScrollList>();

                heroList.Sort();

                ResetHeroListStates();
                CenterHeroList();
                heroList.RefreshScale(true);
            });

            ObjectCacheInstance oCI = screen.GetComponent<ObjectCacheInstance>();

            if(oCI == null || (Application.isPlaying && oCI.IsCacheEmpty))
                yield return Coroutines.Start(RefreshHeroMenuCache());
            else
                DeserializeCache(oCI.SerializedCache);

            Button button = objectCache.GetCachedObject("HeroMenu.BackButton").GetComponent<Button>();
            ClientHandler.SetBackListener(button, 100, () => {screenHandler.GoToScreen(ScreenType.MainMenu, 0.1f); });

            button = objectCache.GetCachedObject("HeroMenu.Pack").GetComponent<Button>();
            button.onClick.AddListener(() => { screenHandler.GoToScreen(ScreenType.HeroCollection, 0.1f); });

            button = objectCache.GetCachedObject("HeroMenu.Party").GetComponent<Button>();
            button.onClick.AddListener(() => { screenHandler.GoToScreen(ScreenType.BattlePreparation, 0.1f); });
            
            button = objectCache.GetCachedObject("HeroMenu.Fuse").GetComponent<Button>();
            button.onClick.AddListener(() => { 
                TutorialClient.NextSlideOnAction("");

                // Centers the hero menu list on the current hero before the fusion screen opens.
                CenterHeroList(currentHeroId);
                
                screenHandler.GoToScreen(ScreenType.HeroFusion, 0.1f);
            });

            button = objectCache.GetCachedObject("HeroMenu.Evolve").GetComponent<Button>();
            button.onClick.AddListener(() => { 
                CenterHeroList(currentHeroId);

                screenHandler.GoToScreen(ScreenType.HeroEvolve, 0.1f);
            });
            
            button = objectCache.GetCachedObject("HeroMenu.Runes").GetComponent<Button>();
            button.onClick.AddListener(() => {
                CenterHeroList(currentHeroId);

                screenHandler.GoToScreen(ScreenType.HeroRune, 0.1f);
            });

            yield return null;

            ScrollList heroList = objectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<ScrollList>();

            // Each scroll change runs RefreshSelectedHero. That sets currentHeroId, whose setter
            // may redraw the evolve or rune screen.
            heroList.scrollRect.onValueChanged.AddListener((Vector2 pos) => { RefreshSelectedHero(); });

            heroHandler.heroLists.Add("HeroMenu", heroList);
            // The list is disabled while InitHeroCollection fills it and enabled again once it has
            // finished.
            heroList.enabled = false;

            yield return StartCoroutine(heroHandler.InitHeroCollection("HeroMenu"));

            heroList.enabled = true;

            // With an empty list, currentHeroId keeps its previous value.
            RectTransform firstHero = heroList.GetAddedItems.FirstOrDefault();
            if(firstHero != null)
                currentHeroId = firstHero.GetComponent<HeroElement>().HeroId;
        }
      
        /// <summary>
        /// Caches the hero menu widgets. "Heroes" is stored as "HeroMenu.HeroList", and HeroName is
        /// the label that RefreshSelectedHero writes.
        /// </summary>
        public IEnumerator RefreshHeroMenuCache()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.HeroMenu);

            Transform[] transforms = screen.GetComponentsInChildren<Transform>(true);

            int index = 0;
            int count = transforms.Length;

            yield return Coroutines.WaitIfLowFrameRate();

            foreach(var transform in transforms)
            {
                string transformName = transform.name;
                GameObject gameObject = transform.gameObject;

                cache.TryAddToCache(transformName, gameObject, "BackButton", "HeroMenu.");

                cache.TryAddToCache(transformName, gameObject, "Heroes", "HeroList", "HeroMenu.");
                cache.TryAddToCache(transformName, gameObject, "HeroName", "HeroMenu.");
                cache.TryAddToCache(transformName, gameObject, "Title", "HeroMenu.");

                cache.TryAddToCache(transformName, gameObject, "Pack", "HeroMenu.");
                cache.TryAddToCache(transformName, gameObject, "Party", "HeroMenu.");
                cache.TryAddToCache(transformName, gameObject, "Fuse", "HeroMenu.");
                cache.TryAddToCache(transformName, gameObject, "Evolve", "HeroMenu.");
                cache.TryAddToCache(transformName, gameObject, "Runes", "HeroMenu.");

                index++;

                if(Application.isPlaying == true)
                {
                    ClientHandler.UpdateLoadMessage("Refreshing HeroMenu Object Cache... {0:P0}".Format(((float)index/(float)count)));
                    yield return Coroutines.WaitIfLowFrameRate();
                }
            }
        }
        #endregion Hero Menu

        #region Hero Info
        /// <summary>
        /// Sets up the hero info screen. It fills the cache, wires close and rune buttons, keeps
        /// the list in heroInfoList and subscribes HandleOnSnap, so snapping the list to a hero
        /// redraws the info for that hero.
        /// </summary>
        IEnumerator HeroInfoInitializationRoutine()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.HeroInfo);

            ObjectCacheInstance oCI = screen.GetComponent<ObjectCacheInstance>();

            if(oCI == null || (Application.isPlaying && oCI.IsCacheEmpty))
                yield return Coroutines.Start(RefreshHeroInfoCache());
            else
                DeserializeCache(oCI.SerializedCache);

            Button button = objectCache.GetCachedObject("HeroInfo.CloseButton").transform.FindChild("Button").GetComponent<Button>();
            // Before returning to the collection, the collection info is refreshed so the screen
            // shows up-to-date data.
            ClientHandler.SetBackListener(button, 200, () => {
                heroHandler.RefreshCollectionInfo();
                screenHandler.GoToScreen(ScreenType.HeroCollection, 0.1f); 
            });

            button = objectCache.GetCachedObject("HeroInfo.RuneButton").transform.FindChild("Button").GetComponent<Button>();
            button.onClick.AddListener(() => {
                CenterHeroList(currentHeroId);

                screenHandler.GoToScreen(ScreenType.HeroRune, 0.1f);
            });

            yield return null;

            ClientHandler.UpdateLoadMessage("Init Hero Info...");
            yield return Coroutines.WaitIfLowFrameRate();

            heroInfoList = objectCache.GetCachedObject("HeroInfo.HeroList").GetComponent<ScrollList>();
            // The handler is added with +=, so it is added again each time this routine runs.
            heroInfoList.OnSnapItem += HandleOnSnap;

            yield return null;
        }
      
        /// <summary>
        /// Caches the hero info widgets. The five rune slots "Slot01".."Slot05" are stored as
        /// "HeroInfo.RuneSlot01".."HeroInfo.RuneSlot05", the keys RefreshRunePreview builds from
        /// the "HeroInfo" screen id.
        /// </summary>
        public IEnumerator RefreshHeroInfoCache()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.HeroInfo);

            Transform[] transforms = screen.GetComponentsInChildren<Transform>(true);

            int index = 0;
            int count = transforms.Length;

            foreach(Transform transform in transforms)
            {
                string transformName = transform.name;
                GameObject gameObject = transform.gameObject;

                cache.TryAddToCache(transformName, gameObject, "HeroPortraits", "HeroList", "HeroInfo.");

                cache.TryAddToCache(transformName, gameObject, "HeroName", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "HeroDescription", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "HeroLevel", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "ExperienceMeter", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "HeroElement", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "Health", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "Attack", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "Defence", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "Recovery", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "PartyCost", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "LeaderSkill", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "LeaderSkillDescription", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "LeaderSkillIcon", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "Ability", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "AbilityDescription", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "AbilitySkillIcon", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "Background", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "HeroType", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "HeroTypeIcon", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "Stars", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "TraitIcons", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "CloseButton", "HeroInfo.");
                cache.TryAddToCache(transformName, gameObject, "RuneButton", "HeroInfo.");

                cache.TryAddToCache(transformName, gameObject, "ComboName", "Name", "HeroInfo.ComboAbility.");
                cache.TryAddToCache(transformName, gameObject, "ComboDescription", "Description", "HeroInfo.ComboAbility.");
                cache.TryAddToCache(transformName, gameObject, "ComboSkillIcon", "Icon", "HeroInfo.ComboAbility.");
                cache.TryAddToCache(transformName, gameObject, "SelectedComboHero", "SelectedHero", "HeroInfo.ComboAbility.");
                cache.TryAddToCache(transformName, gameObject, "ComboHeroField", "HeroField", "HeroInfo.ComboAbility.");
                cache.TryAddToCache(transformName, gameObject, "ComboHeroPreview", "Preview", "HeroInfo.ComboAbility.");

                cache.TryAddToCache(transformName, gameObject, "RunePreview", "HeroInfo.");

                // j runs 1 to 5, giving the names Slot01 to Slot05. The "0" in the format limits
                // this to single-digit slot numbers.
                for(int j=1; j<=5; ++j)
                    cache.TryAddToCache(transformName, gameObject, "Slot0{0}".Format(j), "RuneSlot0{0}".Format(j), "HeroInfo.");

                index++;

                if(Application.isPlaying == true)
                {
                    ClientHandler.UpdateLoadMessage("Refreshing HeroInfo Object Cache... {0:P0}".Format(((float)index/(float)count)));
                    yield return Coroutines.WaitIfLowFrameRate();
                }
            }
        }
        #endregion Hero Info


        #region Input
        /// <summary>
        /// Routes a click by the current screen. Screens not listed here ignore the click.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            switch(screenHandler.CurrentScreen)
            {
                case ScreenType.HeroCollection:
                {
                    HeroElement heroElement;

                    // Hit-tests the pointer position for a HeroElement. If it finds one, the click
                    // is handled and the tap sound plays.
                    if(ClientUtils.TryGetElementAtPosition(eventData, out heroElement) == true)
                    {
                        HandleHeroClick(heroElement.HeroId);
                        MasterAudio.PlaySoundAndForget("UITap");
                    }
                    break;
                }
                case ScreenType.HeroRune:
                {
                    InventoryClient.OnPointerClick(eventData);
                    break;
                }
                case ScreenType.BattlePreparation:
                {
                    HeroElement heroElement;
          
                    if(ClientUtils.TryGetElementAtPosition(eventData, out heroElement) == true)
                    {
                        switch(heroElement.ElementFunction)
                        {
                            case HeroElementFunctions.FriendCollection:
                            case HeroElementFunctions.PartyCollection:
                            {
                                // A Highlighted collection card is already in the party, because
                                // MoveToPartySlot sets that state, so the click removes it. Any
                                // other state adds it.
                                if(heroElement.ElementState != ElementStates.Highlighted)
                                    gameEngine.AddToParty(heroElement.HeroId);
                                else                                    
                                    gameEngine.RemoveFromParty(heroElement.HeroId);

                                break;
                            }
                            // Cards in party slots carry the Party function, set by
                            // MoveToPartySlot, so clicking one always removes that hero.
                            case HeroElementFunctions.Party:
                            {
                                gameEngine.RemoveFromParty(heroElement.HeroId);
                                break;
                            }
                        }
                    }

                    break;
                }
                case ScreenType.Reinforcements:
                {
                    // While the inventory is open it takes every click, and reinforcement cards
                    // under it are not hit-tested.
                    if(InventoryClient.InventoryOpen)
                    {
                        InventoryClient.HandleInventoryClick(eventData);
                    }
                    else if(ClientUtils.TryGetElementAtPosition<ReinforcementElement>(eventData, out ReinforcementElement re))
                    {
                        HandleReinforcementClick(re);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Only the DungeonReward screen reacts to pointer-down. Every other screen ignores it.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if(screenHandler.CurrentScreen == ScreenType.DungeonReward)
                DungeonClient.OnPointerDown(eventData);
        }

        /// <summary>
        /// Handles a click on a collection card. Placeholder entries use the ids "Empty" and
        /// "IncreaseLimit". Otherwise the click toggles the sell selection in sell mode, or opens
        /// hero info outside it.
        /// </summary>
        private void HandleHeroClick(HeroId heroId)
        {
            if((string)heroId == "Empty") return;

            if((string)heroId == "IncreaseLimit")
            {
                // The engine call is passed as the notification's action, so the limit is only
                // raised if that action is invoked.
                ClientHandler.SendNotification((NotificationDataId)"IncreaseHeroLimit", null, new UnityEngine.Events.UnityAction[]{
                    () => gameEngine.IncreaseHeroLimit()
                });
            }
            else if(sellingHeroes == true)
            {
                if(!(sellHeroIds.Contains(heroId)))
                    AddSellHero(heroId);
                else
                    RemoveSellHero(heroId);

                // The sell summary is redrawn after every toggle, so its count and gain match the
                // selection.
                RefreshSellInfo();
            }
            else
                OpenHeroInfo(heroId);
        }

        /// <summary>
        /// Places the hero's card in the party slot for the zero-based index, then redraws its
        /// collection card. The stats and party collection are redrawn unless refreshParty is
        /// false.
        /// </summary>
        public void AddToParty(HeroId heroId, int index, bool refreshParty = true)
        {
            MoveToPartySlot(heroId, index);

            // Refresh heroes
            RectTransform heroLayout;

            // TryGetValue leaves heroes that are missing from the party collection list untouched.
            if(heroHandler.heroObjectLists["PartyCollection"].TryGetValue(heroId, out heroLayout))
                heroHandler.RefreshLayout(heroLayout);

            if(refreshParty)
            {
                RefreshPartyStats();
                heroHandler.RefreshPartyCollection();
            }
        }

        /// <summary>
        /// Destroys the hero's slot card, if one exists, and returns its collection card to Normal
        /// so a later click adds it again.
        /// </summary>
        public void RemoveFromParty(HeroId heroId, int index)
        {
            if(index == metagame.PartySize)
            {
            }
            else
            {
                GameObject partyObject;

                if(partyObjects.TryGetValue(heroId, out partyObject))
                {
                    Destroy(partyObject);
                    // The entry is removed right after Destroy, so MoveToPartySlot can place this
                    // hero again.
                    partyObjects.Remove(heroId);
                    
                    // Refresh heroes
                    RectTransform heroLayout;
                    
                    if(heroHandler.heroObjectLists["PartyCollection"].TryGetValue(heroId, out heroLayout))
                    {
                        HeroElement he = heroLayout.GetComponent<HeroElement>();

                        heroHandler.RefreshLayout(heroLayout);
                        he.SetState(ElementStates.Normal);
                    }
                }
            }

            // Runs on every call, including when no card was removed.
            RefreshPartyStats();
            heroHandler.RefreshPartyCollection();
        }

        /// <summary>
        /// Clones the hero's card from the party collection list into the slot's "HeroCard" child,
        /// stretches it to fill that child and records it in partyObjects. It returns without
        /// change for an empty id, a hero already placed, a missing slot, or a hero missing from
        /// the list.
        /// </summary>
        public void MoveToPartySlot(HeroId heroId, int index)
        {
            // Slot objects are named from 1, so a zero-based index of 0 looks up "Slot1" and index
            // 4 looks up "Slot5".
            ++index;

            if(heroId.IsEmpty() || partyObjects.ContainsKey(heroId)) return;

            Transform partySlots = objectCache.GetCachedObject("HeroSelection.PartySlots").transform;
            Transform slotTransform = partySlots.FindChild("Slot{0}".Format(index));

            if(slotTransform == null) return;

            GameObject heroObject;

            RectTransform heroesPrefab;

            if(!heroHandler.heroObjectLists["PartyCollection"].TryGetValue(heroId, out heroesPrefab))
                return;
            
            heroObject = heroesPrefab.gameObject;
            
            // The clone is made from the collection card, so it starts with that card's look. It
            // is switched on because the source may be inactive.
            RectTransform instance = Instantiate(heroObject).GetComponent<RectTransform>();
            
            instance.gameObject.SetActive(true);

            instance.GetComponent<HeroElement>().InitElement(heroId, HeroElementFunctions.Party);

            // SetParent with false keeps the local values. The zero-to-one anchors, zero position
            // and zero sizeDelta then make the card fill its HeroCard parent.
            instance.SetParent(slotTransform.FindChild("HeroCard"), false);

            instance.anchoredPosition = Vector2.zero;
            instance.anchorMax = Vector2.one;
            instance.anchorMin = Vector2.zero;
            instance.sizeDelta = Vector2.zero;

            instance.localScale = Vector3.one;
            
            // Add throws on a duplicate key, which the ContainsKey check at the top rules out.
            partyObjects.Add(heroId, instance.gameObject);
            
            // The source card turns Highlighted, which OnPointerClick reads as "already in party".
            heroObject.GetComponent<HeroElement>().SetState(ElementStates.Highlighted);
            heroObject.GetComponent<HeroElement>().RefreshLayout();
        }

        /// <summary>
        /// Redraws every placed party card. Entries whose object has been destroyed compare equal
        /// to null and are skipped.
        /// </summary>
        public void RefreshParty()
        {
            foreach(var partyObject in partyObjects.Values)
            {
                if(partyObject != null)
                    heroHandler.RefreshLayout(partyObject.GetComponent<RectTransform>());
            }
        }

        /// <summary>
        /// Returns until the BattlePreparation screen is initialized, because every widget below is
        /// a cache lookup. The leader skill description goes to the "LeaderSkill" object and
        /// "cost/max" goes to "PartySize", for example "12/30".
        /// </summary>
        private void RefreshPartyStats()
        {
            if(!screenHandler.IsScreenInitialized(ScreenType.BattlePreparation)) return;

            IPlayer player = metagame.Player;

            TextProxy partySizeText = objectCache.GetCachedObject("HeroSelection.LeaderSkill").GetComponent<TextProxy>();
            var skillId = metagame.LeaderSkill;
            partySizeText.Text = "{0}".Format(gameEngine.GetSkill(skillId).Description);

            TextProxy leaderSkillText = objectCache.GetCachedObject("HeroSelection.PartySize").GetComponent<TextProxy>();
            leaderSkillText.Text = "{0}/{1}".Format(metagame.CurrentPartyCost, player.CurrentPlayerProgressionData.MaxPartyCost);
            
            // All five element meters and the health meter use a 10000 scale. The last argument is
            // the minimum bar length.
            RefreshMeter("FireDamage", metagame.GetTotalAttack(Elements.Fire), 10000, 0.15f);
            RefreshMeter("WaterDamage", metagame.GetTotalAttack(Elements.Water), 10000, 0.15f);
            RefreshMeter("NatureDamage", metagame.GetTotalAttack(Elements.Nature), 10000, 0.15f);
            RefreshMeter("LightDamage", metagame.GetTotalAttack(Elements.Light), 10000, 0.15f);
            RefreshMeter("DarkDamage", metagame.GetTotalAttack(Elements.Dark), 10000, 0.15f);

            RefreshMeter("Health", metagame.TotalHealth, 10000, 0.2f);
        }

        /// <summary>
        /// Sets the meter label to value and stretches its "Meter" child. Any positive value gets
        /// at least minLength of the bar, and a value of zero or below collapses it to 0.
        /// </summary>
        private void RefreshMeter(string meterName, int value, int maxValue, float minLength = 0)
        {
            float percentage = (float) value / maxValue;
            float totalLength = 1f - minLength;

            // Builds keys such as "HeroSelection.FireDamageMeter", which match the names cached in
            // RefreshHeroSelectionCache.
            GameObject meterObj = objectCache.GetCachedObject(string.Format("HeroSelection.{0}Meter", meterName));
            meterObj.GetComponent<TextProxy>().Text = "{0}".Format(value);

            RectTransform rectTransform = meterObj.transform.FindChild("Meter").GetComponent<RectTransform>();
            // For example, value 5000, max 10000 and minLength 0.15 give 0.15 + 0.85 × 0.5 =
            // 0.575. Value 1 gives about 0.15, and values above max give more than 1.
            float actualLength = value > 0 ? minLength + totalLength * percentage : 0;
            rectTransform.anchorMax = new Vector2(actualLength, rectTransform.anchorMax.y);
        }

        /// <summary>
        /// Rebuilds all party slot cards from the engine's full party. The old cards are destroyed
        /// and partyObjects is cleared, so no stale card remains. With requireScreenInitialized
        /// true, it waits frame by frame until BattlePreparation is initialized.
        /// </summary>
        public IEnumerator LoadParty(bool requireScreenInitialized)
        {
            // The party is copied before any waiting, so a change made while waiting is not picked
            // up by this run.
            HeroId[] partyArray = metagame.FullParty.ToArray();

            int index = 0;

            while (requireScreenInitialized && !screenHandler.IsScreenInitialized(ScreenType.BattlePreparation))
            {
                yield return null;
            }

            foreach(var partyObject in partyObjects.Values)
            {
                if(partyObject != null)
                    Destroy(partyObject);
            }

            partyObjects.Clear();

            // The index advances for every entry, including empty ids that MoveToPartySlot skips.
            // Each hero therefore lands in the slot matching its party position.
            foreach(HeroId heroId in partyArray)
            {
                AddToParty(heroId, index);

                ++index;
            }
        }

        /// <summary>
        /// Hands the party straight to the engine. No cards are redrawn here.
        /// </summary>
        public void SetParty(HeroId[] party, HeroId partyFriend)
        {
            gameEngine.SetParty(party, partyFriend);
        }
        #endregion

        #region HeroMenu Refresh
        /// <summary>
        /// Sets every card in the hero menu list back to Normal, so no card keeps a highlighted or
        /// selected state when the menu is shown.
        /// </summary>
        public void ResetHeroListStates()
        {
            ScrollList heroList = ObjectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<ScrollList>();
            List<RectTransform> collectedHeroes = heroList.GetAddedItems;
            
            foreach(RectTransform heroLayout in collectedHeroes)
            {
                HeroElement he = heroLayout.GetComponent<HeroElement>();

                he.SetState(ElementStates.Normal);
            }
        }
        #endregion HeroMenu Refresh

        #region HeroCollection Refresh
        /// <summary>
        /// Returns a new array on each read, so callers cannot change the selection through it.
        /// </summary>
        public HeroId[] GetSellHeroIds { get { return sellHeroIds.ToArray(); } }

        /// <summary>
        /// Sets every selected card back to Normal before clearing, while the ids are still
        /// available for the lookup.
        /// </summary>
        public void ClearSellHeroes()
        {
            foreach(HeroId id in sellHeroIds)
                SetCollectionHeroState(id, ElementStates.Normal);

            sellHeroIds.Clear();
        }

        public void AddSellHero(HeroId heroId)
        {
            sellHeroIds.Add(heroId);
            SetCollectionHeroState(heroId, ElementStates.Selected);
        }

        public void RemoveSellHero(HeroId heroId)
        {
            sellHeroIds.Remove(heroId);
            SetCollectionHeroState(heroId, ElementStates.Normal);
        }

        /// <summary>
        /// Passes a copy, so the confirm action sells the selection as it was at click time.
        /// </summary>
        public void SellHeroes()
        {
            SellHeroes(sellHeroIds.ToArray());
        }

        public void SellHero(HeroId heroId)
        {
            SellHeroes(new HeroId[]{ heroId });
        }

        /// <summary>
        /// Counts how many of the heroes are party members. If any are, a confirmation notification
        /// carrying that count is sent and the sale is handed over as its action. Otherwise the
        /// heroes are sold at once. For example, three heroes with one in the party produce a
        /// notification with count 1.
        /// </summary>
        public void SellHeroes(HeroId[] heroIds)
        {
            int partyCount = 0;

            foreach(var id in heroIds)
            {
                if(metagame.IsPartyMember(id))
                    partyCount++;
            }

            if(partyCount > 0)
            {
                // The lambda captures the heroIds array, so confirming sells exactly the ids
                // passed in here.
                ClientHandler.SendNotification((NotificationDataId)"SellHeroes.ContainsPartyHeroes", new object[]{partyCount}, new UnityEngine.Events.UnityAction[]{() => 
                    gameEngine.SellHeroes(heroIds)
                });
            }
            else
            {
                gameEngine.SellHeroes(heroIds);
            }
        }

        /// <summary>
        /// The first press turns on sell mode, and a press while already in sell mode sells the
        /// current selection.
        /// </summary>
        public void TrySellHeroes()
        {
            if(sellingHeroes == true)
                SellHeroes();
            else
                EnableHeroSell();
        }

        public void EnableHeroSell()
        {
            objectCache.GetCachedObject("HeroCollection.SellInfo").SetActive(true);
            sellingHeroes = true;
            
            RefreshSellInfo();
        }

        /// <summary>
        /// The selection is cleared before RefreshSellInfo, so the hidden info is reset to the
        /// empty state. The flag is lowered last.
        /// </summary>
        public void DisableHeroSell()
        {
            objectCache.GetCachedObject("HeroCollection.SellInfo").SetActive(false);
            
            ClearSellHeroes();
            
            RefreshSellInfo();
            
            sellingHeroes = false;
        }

        /// <summary>
        /// Shows the hint with an empty selection, or the gain and count otherwise. For example,
        /// heroes worth 100 and 250 show a gain of 350, "Sell 2 Heroes", and a button labelled
        /// "Sell 2". With none selected the button reads "Sell".
        /// </summary>
        public void RefreshSellInfo()
        {
            int heroCount = sellHeroIds.Count;
            bool canSell = heroCount > 0;

            objectCache.GetCachedObject("HeroCollection.SellHint").SetActive(!canSell);
            objectCache.GetCachedObject("HeroCollection.SellGain").SetActive(canSell);
            objectCache.GetCachedObject("HeroCollection.SellHeroCount").SetActive(canSell);

            int sellGain = 0;

            foreach(HeroId id in sellHeroIds)
                sellGain += metagame.GetHeroSellPrice(id);

            objectCache.GetCachedObject("HeroCollection.SellGain").GetComponent<TextProxy>().Text = "{0}".Format(sellGain);
            objectCache.GetCachedObject("HeroCollection.SellHeroCount").GetComponent<Text>().text = "Sell {0} Heroes".Format(heroCount);
          
            objectCache.GetCachedObject("HeroCollection.SellButton").GetComponent<TextProxy>().Text = heroCount > 0 ? "Sell {0}".Format(heroCount) : "Sell";
        }

        /// <summary>
        /// Scans every card in the collection grid and sets the state on each one whose id matches.
        /// The cost is linear in the size of the collection.
        /// </summary>
        public void SetCollectionHeroState(HeroId heroId, ElementStates state)
        {
            List<RectTransform> objs = objectCache.GetCachedObject("HeroCollection.HeroList").GetComponent<GridList>().GetAddedItems;
            
            foreach(RectTransform heroLayout in objs)
            {
                HeroElement he = heroLayout.GetComponent<HeroElement>();

                if(he.HeroId == heroId)
                    he.SetState(state);
            }
        }
        #endregion HeroCollection Refresh

        #region Hero Info Refresh
        /// <summary>
        /// Runs when the hero info list snaps to an item, and redraws the info for the hero on that
        /// card.
        /// </summary>
        void HandleOnSnap(RectTransform item)
        {
            HeroId heroId = item.GetComponent<HeroElement>().HeroId;
            
            RefreshHeroInfo(heroId);
        }

        /// <summary>
        /// Queues the refresh with HeroId.Empty. The queued routine then returns at once without
        /// touching the list.
        /// </summary>
        public void RefreshHeroInfoList(bool hide = true)
        {
            RefreshHeroInfoList(HeroId.Empty, hide);
        }

        public void RefreshHeroInfoList(HeroId centerId, bool hide)
        {
            // Queued as an enable routine of the HeroInfo screen, not run immediately.
            screenHandler.AddEnableRoutine(ScreenType.HeroInfo, RefreshHeroInfoListRoutine(centerId, hide));
        }

        /// <summary>
        /// Rebuilds the hero info list with just the given hero, reveals or hides the items, then
        /// draws and centers on that hero. An empty id ends the routine before anything changes.
        /// </summary>
        public IEnumerator RefreshHeroInfoListRoutine(HeroId centerId, bool hide = true)
        {
            if(centerId.IsEmpty()) yield break;

            // The list is reset and hidden before the new card is added.
            heroInfoList.Reset();
            heroInfoList.HideItems();
            
            AddHeroInfoHero(centerId);

            // May yield a frame before the items are revealed, when the frame rate is low.
            yield return Coroutines.WaitIfLowFrameRate();

            if(hide) heroInfoList.HideItems();
            else     heroInfoList.ShowItems();

            if(!centerId.IsEmpty()) RefreshAndCenterHeroInfo(centerId);
        }

        /// <summary>
        /// Creates the large layout for the hero and adds it to the hero info list inactive. Its
        /// Animator is disabled and the card is anchored bottom-center at the origin with unit
        /// scale.
        /// </summary>
        private void AddHeroInfoHero(HeroId heroId)
        {
            RectTransform item = heroHandler.InstantiateHeroLayoutLarge(heroId, metagame.GetHeroData(heroId).Id);

            Animator animator = item.GetComponent<Animator>();

            if(animator != null)
            {
                animator.enabled = false;
            }

            item.anchorMin = new Vector2(.5f, 0);
            item.anchorMax = new Vector2(.5f, 0);
            item.anchoredPosition = Vector2.zero;
            item.localScale = Vector3.one;
            heroInfoList.AddItem(item);

            item.gameObject.SetActive(false);
        }

        /// <summary>
        /// The enable callback is registered before GoToScreen, so it exists when the screen is
        /// shown. It then queues the list rebuild with this id and items shown.
        /// </summary>
        public void OpenHeroInfo(HeroId id)
        {
            screenHandler.AddEnableCallback(ScreenType.HeroInfo, () => { RefreshHeroInfoList(id, false); });
            screenHandler.GoToScreen(ScreenType.HeroInfo, 0.1f);
        }

        /// <summary>
        /// Draws the info and centers the list on every card with this id. With a single card, as
        /// RefreshHeroInfoListRoutine builds, that is one center call.
        /// </summary>
        private void RefreshAndCenterHeroInfo(HeroId id)
        {
            RefreshHeroInfo(id);

            foreach(RectTransform heroLayout in heroInfoList.GetAddedItems)
            {
                if(heroLayout.GetComponent<HeroElement>().HeroId == id)
                    heroInfoList.CenterToItem(heroLayout);
            }
        }
        
        public void SnapHeroInfo()
        {
            heroInfoList.Snap();
        }

        /// <summary>
        /// Fills every hero info widget for one hero, marks the hero as no longer new, and redraws
        /// the combo and rune previews. currentHeroId is set first, even for an empty id, so its
        /// setter can redraw the evolve or rune screen before the empty-id return.
        /// </summary>
        private void RefreshHeroInfo(HeroId heroId)
        {
            currentHeroId = heroId;

            if(heroId.IsEmpty()) return;

            // Name
            TextProxy textProxy = objectCache.GetCachedObject("HeroInfo.HeroName").GetComponent<TextProxy>();
            textProxy.Text = metagame.GetHeroName(heroId);

            // Description
            Text text = objectCache.GetCachedObject("HeroInfo.HeroDescription").GetComponent<Text>();
            text.text = metagame.GetHeroDescription(heroId);

            // Element
            Image image = objectCache.GetCachedObject("HeroInfo.HeroElement").transform.FindRecursiveBreadthFirst("Icon").GetComponent<Image>();
            // The icon is looked up by the hero's element value through the hero handler's icon
            // cache.
            image.sprite = heroHandler.ElementIconCache.GetElementIcon(metagame.GetHeroElements(heroId));

            // Level
            textProxy = objectCache.GetCachedObject("HeroInfo.HeroLevel").GetComponent<TextProxy>();
            string textValue = "{0}/{1}".Format(metagame.GetHeroLevel(heroId), metagame.GetHeroMaxLevel(heroId));
            // At max level the "level/max" text is wrapped in yellow rich-text color. For example,
            // level 50 of 50 shows "Level 50/50" in yellow.
            if (metagame.IsHeroMaxLevel(heroId))
                textValue = string.Format("<color=#ffff00ff>{0}</color>", textValue);

            textProxy.Text = string.Format("Level {0}", textValue);

            // XP
            var heroXpMeter = objectCache.GetCachedObject("HeroInfo.ExperienceMeter").GetComponent<ProgressBar>();

            // At max level the bar is set to 1 of 1 (full), instead of showing experience against
            // a requirement.
            if(metagame.IsHeroMaxLevel(heroId))
            {
                heroXpMeter.SetInstant(1, 1);
            }
            else
            {
                heroXpMeter.SetInstant((float)metagame.GetHeroExperience(heroId), metagame.GetCurrentHeroProgressionData(heroId).ExperienceRequired);
            }

            // Stars
            Transform starsTransf = objectCache.GetCachedObject("HeroInfo.Stars").transform;
            RefreshStars(starsTransf, heroId);

            // Type
            textProxy = objectCache.GetCachedObject("HeroInfo.HeroType").GetComponent<TextProxy>();
            textProxy.Text = "{0}".Format(metagame.GetHeroAlignmentData(heroId).Name);

            // TypeIcon
            image = objectCache.GetCachedObject("HeroInfo.HeroTypeIcon").GetComponent<Image>();
            // The type icon sprite is looked up by the alignment's Type value as the asset name,
            // with an empty folder.
            image.sprite = ClientHandler.GetAsset<Sprite>("{0}".Format(metagame.GetHeroAlignmentData(heroId).Type), "");

            // Health
            textProxy = objectCache.GetCachedObject("HeroInfo.Health").GetComponent<TextProxy>();
            
            textValue = "{0}".Format(metagame.GetHeroHealth(heroId));

            // A stat shows in green when either a rune bonus or a full rune set of that type is
            // active. Attack, defence and recovery use the same rule below.
            if(metagame.IsHeroRuneBonusActive(heroId, RuneType.Health) || metagame.IsHeroRuneSetActive(heroId, RuneType.Health))
                textValue = string.Format("<color=green>{0}</color>", textValue);

            textProxy.Text = textValue;

            // Attack
            textProxy = objectCache.GetCachedObject("HeroInfo.Attack").GetComponent<TextProxy>();
            
            textValue = "{0}".Format(metagame.GetHeroAttack(heroId));

            if(metagame.IsHeroRuneBonusActive(heroId, RuneType.Attack) || metagame.IsHeroRuneSetActive(heroId, RuneType.Attack))
                textValue = string.Format("<color=green>{0}</color>", textValue);

            textProxy.Text = textValue;
        
            // Defence
            textProxy = objectCache.GetCachedObject("HeroInfo.Defence").GetComponent<TextProxy>();

            // The second value is 100 minus the defence percentage, shown as a percent. For
            // example, a defence percentage of 30 gives 0.7, shown as 70%.
            textValue = "{0} ({1:P0})".Format(metagame.GetHeroDefence(heroId), (100-metagame.GetHeroDefencePercentage(heroId))/100f);

            if(metagame.IsHeroRuneBonusActive(heroId, RuneType.Defence) || metagame.IsHeroRuneSetActive(heroId, RuneType.Defence))
                textValue = string.Format("<color=green>{0}</color>", textValue);

            textProxy.Text = textValue;
            
            // Recovery
            textProxy = objectCache.GetCachedObject("HeroInfo.Recovery").GetComponent<TextProxy>();

            textValue = "{0}".Format(metagame.GetHeroRecovery(heroId));

            if(metagame.IsHeroRuneBonusActive(heroId, RuneType.Recovery) || metagame.IsHeroRuneSetActive(heroId, RuneType.Recovery))
                textValue = string.Format("<color=green>{0}</color>", textValue);

            textProxy.Text = textValue;

            // Party Cost
            textProxy = objectCache.GetCachedObject("HeroInfo.PartyCost").GetComponent<TextProxy>();
            textProxy.Text = "{0}".Format(metagame.GetHeroCost(heroId));

            // Leader Skill Name
            text = objectCache.GetCachedObject("HeroInfo.LeaderSkill").GetComponent<Text>();
            text.text = "Leader Skill: {0}".Format(metagame.GetLeaderSkill(heroId).Name);

            // Leader Skill Description
            text = objectCache.GetCachedObject("HeroInfo.LeaderSkillDescription").GetComponent<Text>();
            text.text = metagame.GetLeaderSkill(heroId).Description;

            // Leader Skill Icon
            var leaderSkillIcon = objectCache.GetCachedObject("HeroInfo.LeaderSkillIcon").transform.FindRecursiveBreadthFirst("Icon");
            // The old icons are despawned before the new one is added, so repeated refreshes do
            // not pile up icons.
            leaderSkillIcon.DespawnChildren();
            var icon = ClientUtils.InstantiateSkillIcon(metagame.GetLeaderSkill(heroId).IconId);
            icon.SetParent(leaderSkillIcon);
            icon.localScale = Vector3.one;
            icon.localPosition = Vector3.zero;

            // Ability Name
            text = objectCache.GetCachedObject("HeroInfo.Ability").GetComponent<Text>();
            text.text = "Skill: {0}".Format(metagame.GetHeroAbility(heroId).Name);

            // Ability Description
            text = objectCache.GetCachedObject("HeroInfo.AbilityDescription").GetComponent<Text>();
            text.text = metagame.GetHeroAbility(heroId).Description;

            // Ability Skill Icon
            var abilitySkillIcon = objectCache.GetCachedObject("HeroInfo.AbilitySkillIcon").transform.FindRecursiveBreadthFirst("Icon");
            abilitySkillIcon.DespawnChildren();
            icon = ClientUtils.InstantiateSkillIcon(metagame.GetHeroAbility(heroId).IconId);
            icon.SetParent(abilitySkillIcon);
            icon.localScale = Vector3.one;
            icon.localPosition = Vector3.zero;
            
            // Background
            Fader fader = objectCache.GetCachedObject("HeroInfo.Background").GetComponent<Fader>();
            // The background fades to the state named after the hero's element value.
            fader.FadeTo(metagame.GetHeroElements(heroId).ToString());

            // Traits
            Transform traitsRoot = this.ObjectCache.GetCachedObject("HeroInfo.TraitIcons").transform;
            // The old trait icons are despawned so that only the current hero's traits remain.
            traitsRoot.DespawnChildren();

            GameObject traitPrefab = this.ClientHandler.GetAsset<GameObject>("TraitIconPrefab", "Traits/");

            Traits traits = metagame.GetHeroTraits(heroId);

            // One icon per trait from Enumerate. The sprite name is "{trait}TraitIcon", and the
            // info id is "Traits.{trait}".
            foreach(Traits t in traits.Enumerate())
            {
                Transform traitInstance = Instantiate(traitPrefab).transform;
                string traitName = t.ToString();
                Sprite sprite = this.ClientHandler.GetAsset<Sprite>(string.Format("{0}TraitIcon", traitName), "Traits/");
                traitInstance.FindRecursiveBreadthFirst("Icon").GetComponent<Image>().sprite = sprite;
                traitInstance.SetParent(traitsRoot, false);
                traitInstance.localScale = Vector3.one;
                traitInstance.GetComponent<InfoButton>().InfoId = string.Format("Traits.{0}", traitName);
            }

            // Refresh combo ability preview
            RefreshComboPreview(heroId);

            // Refresh hero's runes preview
            RefreshRunePreview(heroId, "HeroInfo");

            // Viewing a hero clears its new flag. This is the same flag SetAllHeroesIsNew clears
            // in bulk.
            metagame.SetHeroIsNew(heroId, false);
        }

        /// <summary>
        /// Draws the combo skill and its hero preview: the viewed hero's card, then one card for
        /// each other combo set. With no combo ability the labels read "None" and "No Combo Skill",
        /// the previous icons and cards are cleared, and the preview is hidden.
        /// </summary>
        private void RefreshComboPreview(HeroId heroId)
        {
            var comboAbility = metagame.GetHeroComboAbility(heroId);

            string abilityName = comboAbility != null ? comboAbility.Name : "None";
            
            objectCache.GetCachedObject("HeroInfo.ComboAbility.Name").GetComponent<Text>().text = string.Format("Combo Skill: {0}", abilityName);
            objectCache.GetCachedObject("HeroInfo.ComboAbility.Description").GetComponent<Text>().text = comboAbility != null ? comboAbility.Description : "No Combo Skill";
            
            var skillIconParent = objectCache.GetCachedObject("HeroInfo.ComboAbility.Icon").transform.FindRecursiveBreadthFirst("Icon");
            // Cleared before the null check, so no icon from the previously viewed hero survives.
            skillIconParent.DespawnChildren();

            if(comboAbility != null && !string.IsNullOrEmpty(comboAbility.IconId))
            {
                var icon = ClientUtils.InstantiateSkillIcon(comboAbility.IconId);
                icon.SetParent(skillIconParent);
                icon.localScale = Vector3.one;
                icon.localPosition = Vector3.zero;
            }
          
            var selectedHeroParent = objectCache.GetCachedObject("HeroInfo.ComboAbility.SelectedHero");
            var heroFieldParent = objectCache.GetCachedObject("HeroInfo.ComboAbility.HeroField");

            heroFieldParent.transform.DespawnChildren();
            selectedHeroParent.transform.DespawnChildren();

            // The preview is shown only when a combo ability exists. The early return below comes
            // after the clearing, so old cards are already gone.
            objectCache.GetCachedObject("HeroInfo.ComboAbility.Preview").SetActive(comboAbility != null);

            if(comboAbility == null) return;

            // rearrange hero field based on preview size
            heroFieldParent.GetComponent<HorizontalLayoutGroup>().enabled = comboAbility.ComboHeroes4.Length == 0;
            // This first layout choice depends only on set four. The final toggle after the loop
            // overrides it.
            heroFieldParent.GetComponent<GridLayoutGroup>().enabled = comboAbility.ComboHeroes4.Length > 0;

            HeroDataId heroDataId = metagame.GetHeroDataId(heroId);

            // combo hero preview
            var previewClone = heroHandler.InstantiateHeroLayoutSmall(HeroId.Empty, heroDataId);

            // The viewed hero's card is built from its data id with an empty hero id and the
            // ComboPreview function. It goes in the "SelectedHero" area, apart from the other
            // sets.
            var le = previewClone.GetComponent<LayoutElement>();
            var heroElement = previewClone.GetComponent<HeroElement>();
            
            heroElement.ElementFunction = HeroElementFunctions.ComboPreview;
            heroElement.RefreshLayout();

            // Combo preview cards use the same sizes: at least 20×30, and 60×90 preferred.
            le.minWidth = 20f;
            le.minHeight = 30f;

            le.preferredWidth = 60f;
            le.preferredHeight = 90f;

            previewClone.SetParent(selectedHeroParent.transform);
            previewClone.localScale = Vector3.one;   
            previewClone.localPosition = new Vector3(previewClone.localPosition.x, previewClone.localPosition.y, 0);
         
            var comboHeroSets = new List<List<HeroDataId>>();

            // Starts at 2 for the two sets that are always read. Sets three and four each add one.
            int heroSetCount = 2;

            // LINQ ToList throws ArgumentNullException for a null source. A missing first or
            // second set is therefore logged here, and the sets read before it stay in the list.
            try
            {
                List<HeroDataId> heroDataIdSet = comboAbility.ComboHeroes.ToList();
                comboHeroSets.Add(heroDataIdSet);
                
                heroDataIdSet = comboAbility.ComboHeroes2.ToList();
                comboHeroSets.Add(heroDataIdSet);
            }
            catch(ArgumentNullException e)
            {
                ClientHandler.LogWarning("Hero {0} is marked to have combo ability '{1}', but the ability has less than 2 combo heroes!", heroDataId, comboAbility.Id);
                ClientHandler.LogException(e);
            }

            // Sets three and four are added only when they hold at least one id.
            if(comboAbility.ComboHeroes3.Count() > 0)
            {
                comboHeroSets.Add(comboAbility.ComboHeroes3.ToList());
                heroSetCount++;
            }

            if(comboAbility.ComboHeroes4.Count() > 0)
            {
                comboHeroSets.Add(comboAbility.ComboHeroes4.ToList());
                heroSetCount++;
            }

            int skipped = 0;

            // Each set that contains the viewed hero's data id is skipped, because that hero is
            // already shown in the selected area.
            for(int i=0; i<comboHeroSets.Count; ++i)
            {
                List<HeroDataId> heroSet = comboHeroSets[i];

                // skip the set that contains our hero, we already added that 
                if(heroSet.Contains(heroDataId))
                {
                    skipped++;
                    continue;
                }

                // set base hero data id to the first available id
                HeroDataId baseId = heroSet[0];

                // for each hero in this set..
                for(int j=0; j<heroSet.Count; ++j)
                {
                    // The collected-hero search below does not depend on j. The result is the
                    // first collected hero, in CollectedHeroes order, whose data id is in the set,
                    // or the last id of the set when none is collected. For example, with set [A,
                    // B, C], owning B gives B and owning none gives C.
                    baseId = heroSet[j];

                    // ... find any collected heroes that are part of this set
                    foreach(HeroId hId in metagame.CollectedHeroes)
                    {
                        HeroDataId currentHeroDataId = metagame.GetHeroDataId(hId);

                        // if found, change base data id to collected hero's data id
                        if(heroSet.Contains(currentHeroDataId))
                        {
                            baseId = currentHeroDataId;
                            break;
                        }
                    }
                }
                
                // The card is built with an empty hero id, so it shows the hero type only, not a
                // specific owned hero.
                var clone = heroHandler.InstantiateHeroLayoutSmall(HeroId.Empty, baseId);
                
                heroElement = clone.GetComponent<HeroElement>();
                
                heroElement.ElementFunction = HeroElementFunctions.ComboPreview;
                heroElement.RefreshLayout();
                
                le = clone.GetComponent<LayoutElement>();
                le.minWidth = 20f;
                le.minHeight = 30f;

                le.preferredWidth = 60f;
                le.preferredHeight = 90f;
                
                clone.SetParent(heroFieldParent.transform);
                clone.localScale = Vector3.one;   
                clone.localPosition = new Vector3(clone.localPosition.x, clone.localPosition.y, 0);
            }

            // The final layout depends on the number of sets. With two sets the cards line up
            // horizontally, and with three or four they use the grid. For example, sets three and
            // four both filled give a count of 4 and the grid.
            heroFieldParent.GetComponent<HorizontalLayoutGroup>().enabled = heroSetCount <= 2;
            heroFieldParent.GetComponent<GridLayoutGroup>().enabled = heroSetCount > 2;
        }

        /// <summary>
        /// Draws five rune slots from cache keys built as "{screenId}.RuneSlot0{n}", for example
        /// "HeroInfo.RuneSlot03" for the third slot. GetHeroRunes must yield at least five entries,
        /// with null for an empty slot.
        /// </summary>
        private void RefreshRunePreview(HeroId heroId, string screenId)
        {
            IRune[] heroRunes = metagame.GetHeroRunes(heroId).ToArray();

            for(int i = 0; i < 5; i++)
            {
                Transform slotTransform = this.objectCache.GetCachedObject("{1}.RuneSlot0{0}".Format(i + 1, screenId)).transform;
                IRune rune = heroRunes[i];

                RefreshRunePreview(rune, slotTransform);
            }
        }

        /// <summary>
        /// The same five-slot drawing as above, but the slots are found by searching below
        /// runeParent for "Slot01".."Slot05". Reinforcement cards use this form.
        /// </summary>
        private void RefreshRunePreview(HeroId heroId, Transform runeParent)
        {
            IRune[] heroRunes = metagame.GetHeroRunes(heroId).ToArray();

            for(int i = 0; i < 5; i++)
            {
                Transform slotTransform = runeParent.transform.FindRecursiveBreadthFirst("Slot0{0}".Format(i + 1)).transform;
                IRune rune = heroRunes[i];

                RefreshRunePreview(rune, slotTransform);
            }
        }

        /// <summary>
        /// Always hides the slot's Locked child. A null rune hides the Rarity group. Otherwise only
        /// the Rarity child whose name equals the rune's rarity name is switched on.
        /// </summary>
        private void RefreshRunePreview(IRune rune, Transform runeSlot)
        {
            var lockedTransf = runeSlot.FindRecursiveBreadthFirst("Locked");
            var runeTransf = runeSlot.FindRecursiveBreadthFirst("Rarity");
            lockedTransf.gameObject.SetActive(false);

            if(rune == null)
            {
                // show empty slot
                runeTransf.gameObject.SetActive(false);
            }
            else
            {
                // show the rune's rarity
                runeTransf.gameObject.SetActive(true);

                var runeType = rune.Rarity.ToString();

                // All children of Rarity are visited, so the child for a previous rune's rarity is
                // switched off.
                foreach(Transform t in runeTransf)
                    t.gameObject.SetActive(t.name == runeType);
            }
        }

        #endregion Hero Info Refresh

        #region HeroMenu Display
        /// <summary>
        /// Centers the hero menu list on the current hero.
        /// </summary>
        public void CenterHeroList()
        {
            CenterHeroList(currentHeroId);
        }

        public void CenterHeroList(HeroId heroId)
        {
            // Returns until the hero menu is initialized, because the list is a cache lookup.
            if(!screenHandler.IsScreenInitialized(ScreenType.HeroMenu)) return;

            ScrollList heroList = objectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<ScrollList>();

            // Every card with a matching id is centered in turn, so the last match decides the
            // final position.
            foreach(RectTransform heroLayout in heroList.GetAddedItems)
            {
                if(heroLayout.GetComponent<HeroElement>().HeroId == heroId)
                    heroList.CenterToItem(heroLayout);
            }
        }

        /// <summary>
        /// Reads the star count from the hero's data and draws it.
        /// </summary>
        public void RefreshStars(Transform starsParent, HeroId heroId)
        {
            RefreshStars(starsParent, metagame.GetHeroData(heroId).Stars);
        }

        public void RefreshStars(Transform starsParent, int stars)
        {
            // Star01 to Star05 are shown up to the count and hidden after it. For example, 3 stars
            // show Star01–Star03 and hide Star04 and Star05. SetActive is called only when the
            // state actually changes.
            for(int i=1; i<=5; ++i)
            {
                Transform star = starsParent.FindChild("Star0{0}".Format(i));
                
                if(i <= stars)
                {
                    if(!star.gameObject.activeSelf)
                        star.gameObject.SetActive(true);
                }
                else
                {
                    if(star.gameObject.activeSelf)
                        star.gameObject.SetActive(false);
                }
            }
        }
        #endregion HeroMenu Display

        #region HeroMenu Refresh
        /// <summary>
        /// Takes the card nearest the list's snap point and makes its hero the current hero. That
        /// redraws the name and may, through the setter, redraw the evolve or rune screen. With no
        /// nearest item nothing changes.
        /// </summary>
        public void RefreshSelectedHero()
        {
            RectTransform nearestItem = objectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<ScrollList>().NearestItem;
        
            if(nearestItem == null) return;

            HeroElement he = nearestItem.GetComponent<HeroElement>();
            currentHeroId = he.HeroId;

            HeroData heroData = metagame.GetHeroData(currentHeroId);

            objectCache.GetCachedObject("HeroMenu.HeroName").GetComponent<Text>().text = heroData.Name;
        }
        #endregion HeroMenu Refresh

        #region HeroCollection Refresh
        /// <summary>
        /// Shows the collected count against the collection limit, for example "48/50".
        /// </summary>
        public void RefreshCollectionCount()
        {
            TextProxy tp = ObjectCache.GetCachedObject("HeroCollection.HeroCount").GetComponent<TextProxy>();
            tp.Text = "{0}/{1}".Format(metagame.Player.HeroCollection.CollectedHeroCount, metagame.Player.HeroCollection.CollectionLimit);    
        }
        
        /// <summary>
        /// Rebuilds the main menu leader portrait from the first party entry. The party must have
        /// at least one entry. An empty first id leaves the field cleared.
        /// </summary>
        public void RefreshLeaderHero()
        {
            Transform parent = objectCache.GetCachedObject("MainMenu.LeaderHero").transform;
            ElementField ef = parent.GetComponent<ElementField>();
            // The ElementField is initialised and its children despawned first, so a portrait from
            // the previous show is removed before a new one is added.
            ef.Init();

            parent.DespawnChildren();

            HeroId[] heroes = metagame.Party.ToArray();
            HeroId firstHero = heroes[0];

            if(firstHero.IsEmpty()) return;

            RectTransform lo = ClientUtils.InstantiatePortrait(firstHero, metagame.GetHeroDataId(firstHero), parent, PortraitSize.Medium, "Default");
            ef.AddElement(lo.GetComponent<LayoutElement>());
        }
        
        /// <summary>
        /// Clears the leader portrait in the same way as the first step of RefreshLeaderHero,
        /// without adding a new one.
        /// </summary>
        public void ResetLeaderHero()
        {
            Transform parent = objectCache.GetCachedObject("MainMenu.LeaderHero").transform;
            ElementField ef = parent.GetComponent<ElementField>();
            ef.Init();

            parent.DespawnChildren();
        }

        /// <summary>
        /// Redraws the gem mine only when the timer value has changed since the last draw. It does
        /// nothing while a collection animation is running or while the mine is still locked.
        /// </summary>
        public void RefreshGemMine()
        {
            if(collectingGemMine || player.Level < metagame.GetGemMineUnlockRank()) return;
          
            int totalSeconds = player.SecondsToNextGemMineGain;

            if(totalSeconds == prevGemMineTotalSeconds) return;
            
            // The value is stored before drawing. Later calls with the same seconds are skipped,
            // including the call from FinishGemMineCollect.
            prevGemMineTotalSeconds = totalSeconds;

            // At or above the maximum, the timer is hidden and the collect indicator shown. Below
            // it, the timer shows the time to the next gem.
            bool maxReached = player.GemMineCount >= player.GemMineMax;
            int passedSeconds = 0;

            GameObject timerObj = ObjectCache.GetCachedObject("MainMenu.GemMine.Timer");
            GameObject readyObj = ObjectCache.GetCachedObject("MainMenu.GemMine.CollectIndicator");

            timerObj.SetActive(!maxReached);
            readyObj.SetActive(maxReached);

            if(!maxReached)
                timerObj.GetComponent<TextProxy>().Text = Str.FormatToTime(totalSeconds + passedSeconds);

            Transform gemsParent = ObjectCache.GetCachedObject("MainMenu.GemMine.Gems").transform;
            // Gem i is ready when the count is above i. For example, a count of 2 with a maximum
            // of 3 marks gems 0 and 1 Ready and gem 2 Loading. The Gems object needs at least
            // GemMineMax children.
            for(int i=0; i<player.GemMineMax; ++i)
            {
                Transform gemTransform = gemsParent.GetChild(i);
                bool gemReady = player.GemMineCount > i;

                gemTransform.FindRecursiveBreadthFirst("Loading").gameObject.SetActive(!gemReady);
                gemTransform.FindRecursiveBreadthFirst("Ready").gameObject.SetActive(gemReady);
            }
        }

        /// <summary>
        /// A successful collection plays the Collect trigger and sound and sets collectingGemMine,
        /// which pauses RefreshGemMine until FinishGemMineCollect. A failed one shows the "GemMine"
        /// info popup anchored to the gem mine button and refreshes the player stats.
        /// </summary>
        public void CollectGemMine(bool success)
        {
            if(success)
            {
                var animator = ObjectCache.GetCachedObject("MainMenu.GemMine.UI").GetComponent<Animator>();

                animator.SetTrigger("Collect");
                collectingGemMine = true;

                MasterAudio.PlaySoundAndForget("CollectGem");
            }
            else
            {
                InfoClient.Instance.InstantiateInfo((InfoDataId)"GemMine", ObjectCache.GetCachedObject("MainMenu.GemMine"), null);
                ClientHandler.RefreshPlayerStats();
            }
        }

        /// <summary>
        /// Clears the collecting flag before RefreshGemMine, since that method returns at once
        /// while the flag is set.
        /// </summary>
        public void FinishGemMineCollect()
        {
            collectingGemMine = false;
            RefreshGemMine();
            ClientHandler.RefreshPlayerStats();
        }
        #endregion MainMenu Refresh

        #region Reinforcements

        /// <summary>
        /// Ignores friends that are not available. Otherwise it toggles the friend's leader hero as
        /// reinforcement through the engine. Selecting also records an FTUE analytics event and
        /// advances the "SelectReinforcement" tutorial step.
        /// </summary>
        private void HandleReinforcementClick(ReinforcementElement reinforcementElement)
        {
            FriendId friendId = reinforcementElement.FriendId;

            if(!metagame.GetFriendAvailability(friendId)) return;

            HeroId leaderHeroId = metagame.GetFriendLeaderHeroId(friendId);
            
            if(!reinforcementElement.IsSelected)
            {             
                Analytics.Instance.TrackFTUE("reinforcement_selected");

                gameEngine.AddReinforcement(friendId, leaderHeroId);
                TutorialClient.NextSlideOnAction("SelectReinforcement");
            }
            else
            {
                gameEngine.RemoveReinforcement(friendId, leaderHeroId); 
            }
        }

        /// <summary>
        /// Starts a full rebuild of the reinforcement list, but only after the screen is
        /// initialized. If a rebuild is already running, it is asked to stop, and the new routine
        /// waits for it to finish.
        /// </summary>
        public void RefreshReinforcements()
        {
            if(!screenHandler.IsScreenInitialized(ScreenType.Reinforcements)) return;

            if(refreshingReinforcements)
                interruptReinforcementsRefresh = true;

            Coroutines.Start(RefreshReinforcementsRoutine());
        }

        /// <summary>
        /// Rebuilds the list one friend per frame while a loading indicator is shown and the list
        /// content is hidden. Both are restored when the list is complete.
        /// </summary>
        private IEnumerator RefreshReinforcementsRoutine()
        {
            // Waits until any earlier rebuild has cleared its flag. The flag is set again below
            // before the first yield, so only one rebuild builds at a time.
            while(refreshingReinforcements)
                yield return null;

            GameObject loading = ObjectCache.GetCachedObject("Reinforcements.Loading");

            loading.gameObject.SetActive(true);

            ScrollList friendList = objectCache.GetCachedObject("Reinforcements.Friends").GetComponent<ScrollList>();
            friendList.ScrollContent.gameObject.SetActive(false);

            refreshingReinforcements = true;
            // The interrupt flag is reset as this rebuild takes over, so a request aimed at the
            // previous rebuild does not stop this one.
            interruptReinforcementsRefresh = false;

            yield return null;

            // The list and dictionary are cleared together, so the dictionary only holds layouts
            // in the current list.
            friendList.Reset();
            reinforcementLayouts.Clear();

            yield return null;

            GameObject noReinforcementsFound = ObjectCache.GetCachedObject("Reinforcements.NoReinforcementsFound").gameObject;
            
            // With no reinforcement friends, the "none found" label is shown, loading is hidden
            // and the rebuild ends. The list content stays hidden in that case.
            if(metagame.ReinforcementFriendIds.Count() == 0)
            {
                noReinforcementsFound.SetActive(true);
                loading.gameObject.SetActive(false);
                refreshingReinforcements = false;

                yield break;
            }
            else
            {
                noReinforcementsFound.SetActive(false);
            }   
            
            GameObject reinforcementPrefab = ClientHandler.GetAsset<GameObject>("ReinforcementLayout", "Menu/", false, false);

            foreach(FriendId friendId in metagame.ReinforcementFriendIds)
            {
                // A friend id seen twice is logged and skipped, since Add on the dictionary would
                // throw.
                if(reinforcementLayouts.ContainsKey(friendId))
                    ClientHandler.LogWarning("Trying to add friend {0} as a reinforcement twice! This shouldn't be happening!", friendId);
                else
                {
                    // Checked before each new entry. On interrupt the rebuild stops and clears
                    // both flags, and the waiting rebuild then takes over the loading and list
                    // display.
                    if(interruptReinforcementsRefresh)
                    {
                        refreshingReinforcements = false;
                        interruptReinforcementsRefresh = false;
                        yield break;
                    }

                    RectTransform reinforcementLayout = Instantiate(reinforcementPrefab).GetComponent<RectTransform>();

                    // Fills the name, rank, selection, skill, cooldown and runes before the hero
                    // card is added.
                    RefreshReinforcementLayout(friendId, reinforcementLayout);
                
                    Transform heroParent = reinforcementLayout.FindRecursiveBreadthFirst("HeroCard").transform;
                    heroParent.DespawnChildren();

                    HeroId leaderHeroId = metagame.GetFriendLeaderHeroId(friendId);
                    RectTransform heroLayout = heroHandler.InstantiateHeroLayoutSmall(leaderHeroId, metagame.GetHeroDataId(leaderHeroId));
                    heroHandler.RefreshLayout(heroLayout);
                    heroLayout.SetParent(heroParent);
                    // The zero-to-one anchors with zero position and sizeDelta stretch the hero
                    // card to fill HeroCard.
                    heroLayout.anchorMin = Vector2.zero;
                    heroLayout.anchorMax = Vector2.one;
                    heroLayout.anchoredPosition = Vector2.zero;
                    heroLayout.sizeDelta = Vector2.zero;
                    heroLayout.localScale = Vector3.one;
                
                    friendList.AddItem(reinforcementLayout);
                    reinforcementLayouts.Add(friendId, reinforcementLayout);

                    // Yields after each entry, so a long friend list builds over several frames.
                    yield return null;
                }
            }

            loading.gameObject.SetActive(false);
            friendList.ScrollContent.gameObject.SetActive(true);
            friendList.ResetScrollPosition(Vector2.one);

            refreshingReinforcements = false;
        }

        /// <summary>
        /// Redraws one friend's layout. If none exists yet, it first builds one the same way the
        /// rebuild does, adds it to the list and records it.
        /// </summary>
        public void RefreshReinforcementLayout(FriendId friendId)
        {
            RectTransform reinforcementLayout;

            if(!reinforcementLayouts.TryGetValue(friendId, out reinforcementLayout))
            {
                GameObject reinforcementPrefab = ClientHandler.GetAsset<GameObject>("ReinforcementLayout", "Menu/", false, false);
                reinforcementLayout = Instantiate(reinforcementPrefab).GetComponent<RectTransform>();
                
                Transform heroParent = reinforcementLayout.FindRecursiveBreadthFirst("HeroCard").transform;
                heroParent.DespawnChildren();
                
                HeroId leaderHeroId = metagame.GetFriendLeaderHeroId(friendId);
                RectTransform heroLayout = heroHandler.InstantiateHeroLayoutSmall(leaderHeroId, metagame.GetHeroDataId(leaderHeroId));
                heroHandler.RefreshLayout(heroLayout);
                heroLayout.SetParent(heroParent);
                heroLayout.anchorMin = Vector2.zero;
                heroLayout.anchorMax = Vector2.one;
                heroLayout.anchoredPosition = Vector2.zero;
                heroLayout.sizeDelta = Vector2.zero;
                heroLayout.localScale = Vector3.one;
                
                ScrollList friendList = objectCache.GetCachedObject("Reinforcements.Friends").GetComponent<ScrollList>();
                friendList.AddItem(reinforcementLayout);

                reinforcementLayouts.Add(friendId, reinforcementLayout);
            }

            RefreshReinforcementLayout(friendId, reinforcementLayout);
        }

        /// <summary>
        /// Writes one friend's data into a layout: name and "Rank N", the selected look, the leader
        /// skill and an active or inactive icon, the cooldown, the rune preview, and the
        /// ReinforcementElement state.
        /// </summary>
        public void RefreshReinforcementLayout(FriendId friendId, RectTransform reinforcementLayout)
        {
            Transform playerInfo = reinforcementLayout.FindRecursiveBreadthFirst("PlayerInfo");

            playerInfo.FindRecursiveBreadthFirst("PlayerName").GetComponent<Text>().text = metagame.GetFriendName(friendId);
            playerInfo.FindRecursiveBreadthFirst("Rank").GetComponent<Text>().text = "Rank {0}".Format(metagame.GetFriendRank(friendId));
            
            HeroId leaderHeroId = metagame.GetFriendLeaderHeroId(friendId);

            // background
            bool selected = metagame.PartyFriend == leaderHeroId;
            // The layout counts as selected when the engine's party friend equals this friend's
            // leader hero id.
            var background = reinforcementLayout.FindRecursiveBreadthFirst("Background");
            background.FindRecursiveBreadthFirst("Normal").gameObject.SetActive(!selected);
            background.FindRecursiveBreadthFirst("Selected").gameObject.SetActive(selected);
            reinforcementLayout.FindRecursiveBreadthFirst("SelectedMark").gameObject.SetActive(selected);

            // skill
            Transform leaderSkillIcon = reinforcementLayout.FindRecursiveBreadthFirst("FriendSkill");
            SkillData leaderSkillData = metagame.GetLeaderSkill(leaderHeroId);

            TextProxy leaderSkillText = leaderSkillIcon.GetComponent<TextProxy>();
            leaderSkillText.Text = leaderSkillData.Description;

            Transform activeIcon = leaderSkillIcon.FindRecursiveBreadthFirst("Active");
            Transform deactiveIcon = leaderSkillIcon.FindRecursiveBreadthFirst("Deactive");

            // The skill icon shows as active and the friend icon is shown only when the status is
            // Friend.
            bool isActive = metagame.GetFriendStatus(friendId) == FriendStatus.Friend; 

            activeIcon.gameObject.SetActive(isActive);
            deactiveIcon.gameObject.SetActive(!isActive);

            // friend icon
            Transform friendIcon = playerInfo.FindRecursiveBreadthFirst("Friend");
            friendIcon.gameObject.SetActive(isActive);

            // cooldown
            TextProxy cooldown = reinforcementLayout.FindRecursiveBreadthFirst("Cooldown").GetComponent<TextProxy>();

            // An unavailable friend shows its cooldown as "Available in:" followed by the
            // formatted time. The label is hidden otherwise.
            bool available = metagame.GetFriendAvailability(friendId);

            cooldown.gameObject.SetActive(!available);
            if(!available) cooldown.Text = "Available in:{0}".Format(metagame.GetFriendCoolDownSeconds(friendId).FormatToTime());

            // runes
            Transform runeParent = reinforcementLayout.FindRecursiveBreadthFirst("Runes").FindRecursiveBreadthFirst("RuneStack");
            RefreshRunePreview(leaderHeroId, runeParent);
            
            // GetOrAddComponent reuses the element on later redraws. Select and Deselect follow
            // the engine's party friend, which is the IsSelected value HandleReinforcementClick
            // reads.
            ReinforcementElement re = reinforcementLayout.gameObject.GetOrAddComponent<ReinforcementElement>();
            re.Id = (string)friendId;

            if(selected)
                re.Select();
            else
                re.Deselect();
        }

        /// <summary>
        /// Picks the first built entry whose friend is available as the reinforcement only when no
        /// party friend is set yet, so an existing choice is never replaced. Dictionary key order is
        /// not guaranteed, so "first" is not a defined friend. If the list is still being built, only
        /// entries built so far can be chosen.
        /// </summary>
        public void AutoSelectReinforcement()
        {
            if(metagame.PartyFriend.IsEmpty())
            {
                FriendId[] keys = reinforcementLayouts.Keys.Where(metagame.GetFriendAvailability).ToArray();

                if(keys.Length > 0)
                {
                    FriendId friendId = keys[0];
                    HeroId leaderHeroId = metagame.GetFriendLeaderHeroId(friendId);

                    gameEngine.AddReinforcement(friendId, leaderHeroId);
                }
            }
        }
      
        /// <summary>
        /// Sets the new flag of every collected hero to isNew. The default false clears all of
        /// them, which is how the collection screen's disable callback uses it.
        /// </summary>
        public void SetAllHeroesIsNew(bool isNew = false)
        {
            IEnumerable<HeroId> heroIds = metagame.CollectedHeroes;

            foreach(HeroId id in heroIds)
            {
                metagame.SetHeroIsNew(id, isNew);
            }
        }   
        #endregion Reinforcements Refresh
    }
}
