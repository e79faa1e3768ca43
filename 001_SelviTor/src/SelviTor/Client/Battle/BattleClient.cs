/*
 * Drives the visual side of one battle: it loads the dungeon scene additively, caches the battle
 * screen's UI objects, spawns hero, monster and item objects, and then drains a queue of
 * BattleEvents posted by the engine. Each event goes through Utils.TryDispatch to the HandleEvent
 * overload for its type, and the IEnumerator that overload returns joins a list of RoutinePairs.
 * BattleRoutine steps every pair once per pass, so the animations of many events overlap.
 * TryPollEvent holds back any event whose prerequisite types or ids are still queued or running.
 * Init must finish before BattleRoutine runs, and Deinit then Reset tear the spawned objects down.
 * Around the events it also handles field rewards and chests, damage previews on monster health
 * bars, the item menus, and player input that it forwards to the game engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using PathologicalGames;


using SelviTor.UI;
using SelviTor.Utility;
using SelviTor.Engine;
using SelviTor.Client.UI;
using SelviTor.Engine.Impl;
using SelviTor.Engine.Config;
using SelviTor.Engine.Messages;

namespace SelviTor.Client.Battle
{
    /// <summary>
    /// Not a component itself: its routines run either through Coroutines.Start or by being stepped
    /// with MoveNext from BattleRoutine, and that difference decides whether yielded Unity wait
    /// objects take effect.
    /// </summary>
    public class BattleClient
    {
        // Members
        protected ObjectCache objectCache;

        /// <summary>
        /// The engine-side battle state, set once by the constructor and queried for heroes,
        /// monsters, abilities, health and damage. The client reads it and never replaces it.
        /// </summary>
        private readonly IBattle battleEngine;

        /// <summary>
        /// Maps each battle hero to its spawned layout object. InstantiateHeroesRoutine fills it
        /// and Reset swaps in a new empty dictionary. GetHeroObject indexes it directly, so an id
        /// that was never added throws KeyNotFoundException.
        /// </summary>
        private Dictionary<BattleHeroId, GameObject> heroObjects;

        /// <summary>
        /// Each live monster has two objects under the same key: the real one in OpponentField and
        /// a "fake" copy in OpponentFieldUI, which InstantiateMonster puts on the "Offscreen" layer
        /// with its health bar raycaster turned off.
        /// </summary>
        private Dictionary<BattleMonsterId, GameObject> monsterObjects;
        /// <summary>
        /// Damage and heal feedback is spawned on these copies, and MonsterDiedEvent destroys the
        /// copy together with the real monster object.
        /// </summary>
        private Dictionary<BattleMonsterId, GameObject> fakeMonsterObjects;

        /// <summary>
        /// One object per distinct equipped item id, parented to a numbered item slot.
        /// DecreaseStackCount removes the entry when the equipped count drops to zero.
        /// </summary>
        private Dictionary<ItemDataId, GameObject> itemObjects;

        /// <summary>
        /// Set at the start of Init. BattleBoard, gameEngine and most handlers go through it, so
        /// nothing that touches the board may run before Init.
        /// </summary>
        private ClientHandler clientHandler;
        /// <summary>
        /// Filled lazily by the BattleBoard property. SkipTurn, OverchargeEvent, RoomFinishedEvent
        /// and HeroPostStrengthUpdateEvent read this field directly, so they expect the property to
        /// have been read already, which Init's Reset call does.
        /// </summary>
        private Board battleBoard;
        /// <summary>
        /// Filled lazily by the Deck property from the board's "Deck" child.
        /// </summary>
        private Deck deck;

        // internal Members
        internal ObjectCache ObjectCache { get { return objectCache; } }

        // Public Members
        public bool IsInited;

        /// <summary>
        /// Kept so LoadLevel can hold scene activation back until the load has reached its ready
        /// point.
        /// </summary>
        private AsyncOperation loadLevel;

        /// <summary>
        /// Pending engine events, in order. Init replaces it with a new empty queue, so anything
        /// posted before Init reaches that step is dropped. GroupEvent and TryPollEvent also
        /// rebuild it.
        /// </summary>
        private Queue<BattleEvent> battleEvents;
        /// <summary>
        /// Set just before the dungeon is asked to move to the next room and cleared by
        /// OnMovedToRoom. The PreRoomEnteredEvent routine spins while it is true.
        /// </summary>
        private bool movingToNextRoom;
        /// <summary>
        /// The room transform handed over by the dungeon's move callback.
        /// </summary>
        private Transform currentRoomTransform;

        /// <summary>
        /// ActivateSpecialAbility sets it and waits for FinishSpecialAbility to clear it.
        /// </summary>
        internal bool usingSpecialAbility;

        /// Overlay effect when monsters are attacking the player.
        private GameObject attackFlashOverlay;

        /// <summary>
        /// Rewards lying on the field in the current room. PreRoomEnteredEvent creates the list,
        /// the Add*Reward methods append to it, and RemoveFieldReward takes entries out.
        /// CollectFieldRewards waits for it to empty.
        /// </summary>
        private List<FieldReward> fieldRewards;
        /// <summary>
        /// Chests still waiting to be opened. CollectRewardChestRoutine removes each one once its
        /// drops have moved to the effect panel.
        /// </summary>
        private List<BattleChest> fieldChests;

        /// <summary>
        /// Gate for TryCollectRewardChest. It is false from PreRoomEnteredEvent until
        /// CollectFieldRewards starts.
        /// </summary>
        public bool CanCollectRewards;

        /// <summary>
        /// Set by CollectFieldRewards when rewards are left after the chests. RoomFinishedEvent
        /// then plays the "CollectLoot" sound.
        /// </summary>
        public bool GotRewards;

        /// <summary>
        /// Marker over the targeted monster. ShowMonsterInfo creates it on demand and
        /// RoomFinishedEvent destroys it, so the next room gets a new one.
        /// </summary>
        public RectTransform TargetIndicator;

        /// <summary>
        /// Handler routines still running. ConcurrentRoutines steps them and PrequisitesRunning
        /// reads their events.
        /// </summary>
        private List<RoutinePair> concurrentRoutines = new List<RoutinePair>();

        /// <summary>
        /// Tracks the item field's show/hide animation state so the Show and Hide methods don't
        /// replay the same animation.
        /// </summary>
        private bool itemFieldVisible;
        private bool itemButtonVisible;

        /// <summary>
        /// True while the item use menu is shown. TryUseItem refuses to act unless it is set.
        /// </summary>
        private bool itemUseMenuVisible;
        /// <summary>
        /// Item whose menu is open. ShowItemUseMenu compares against it to close the menu on a
        /// second tap of the same item.
        /// </summary>
        private ItemDataId selectedItemId;

        /// <summary>
        /// Time.time at which each monster's pre-turn finished waiting. OpponentTurnEvent clears
        /// it, and MonsterPreTurnEvent uses it to space out monster turns.
        /// </summary>
        private Dictionary<BattleMonsterId, float> monsterTurnStarts = new Dictionary<BattleMonsterId, float>();

        /// <summary>
        /// Monster currently shown in the MonsterInfo panel, or Empty when the panel is hidden. The
        /// parameterless PreviewDamage uses it as the preferred preview target.
        /// </summary>
        internal BattleMonsterId monsterInfoId = BattleMonsterId.Empty;

        public BattleClient(IBattle battle) { battleEngine = battle; }

        public IBattle BattleEngine { get { return battleEngine; } }

        #region Object Getters

        // Heroes
        public GameObject GetHeroObject(BattleHeroId id) { return heroObjects[id]; }

        // Monsters
        public GameObject GetMonsterObject(BattleMonsterId id)
        {
            // TryGetValue keeps unknown ids from throwing: callers such as RefreshMonster and
            // ResetDamagePreview check for null instead.
            GameObject monsterObj;

            if (monsterObjects.TryGetValue(id, out monsterObj))
            {
                return monsterObj;
            }
            else return null;
        }
        /// <summary>
        /// Same lookup as GetMonsterObject but over the offscreen copies.
        /// </summary>
        public GameObject GetFakeMonsterObject(BattleMonsterId id)
        {
            GameObject monsterObj;

            if (fakeMonsterObjects.TryGetValue(id, out monsterObj))
            {
                return monsterObj;
            }
            else return null;
        }

        // Items
        public Dictionary<ItemDataId, GameObject> ItemObjects { get { return itemObjects; } }
        #endregion

        /// <summary>
        /// Read through clientHandler each time, so it follows whatever game engine the handler
        /// holds.
        /// </summary>
        private IGame gameEngine { get { return clientHandler.GameEngine; } }
        private IMetagame metagame { get { return gameEngine.Metagame; } }
        private ClientHandler.DebugSetting DebugSettings { get { return clientHandler.DebugSettings; } }

        /// <summary>
        /// Lazily resolved board component. The first read searches the UI hierarchy, so it needs
        /// clientHandler to be set.
        /// </summary>
        public Board BattleBoard
        {
            get
            {
                // Found by the child name "BattleScreen" anywhere under the client UI.
                // FindRecursive returning nothing would make GetComponent throw here.
                if (battleBoard == null) battleBoard = clientHandler.UI.transform.FindRecursive("BattleScreen").GetComponent<Board>();

                return battleBoard;
            }
        }
        public Deck Deck
        {
            get
            {
                // Resolved through BattleBoard, so reading Deck also resolves the board.
                if (deck == null) deck = BattleBoard.transform.FindComponentInChildren<Deck>("Deck");

                return deck;
            }
        }

        public List<BattleHeroId> HeroesAttacking = new List<BattleHeroId>();

        private BattleMonsterId currentMonsterId = BattleMonsterId.Empty;
        /// <summary>
        /// The player's target. Assigning it always calls ShowMonsterInfo, which toggles: assigning
        /// the monster already shown, or a dead or Empty id, hides the info and leaves the target
        /// Empty.
        /// </summary>
        public BattleMonsterId CurrentMonsterId
        {
            get { return currentMonsterId; }
            // OverchargeEvent and SkipTurn write currentMonsterId directly to change the target
            // briefly without this side effect.
            set { currentMonsterId = value; ShowMonsterInfo(currentMonsterId); }
        }

        public BattleHeroId CurrentHeroId { get; set; }

        /// <summary>
        /// Stays at -1 until the first PreRoomEnteredEvent. ShowPauseMenu prints it with
        /// CurrentTotalRooms, for example "Battle 2/5".
        /// </summary>
        public int CurrentRoomIndex = -1;
        public int CurrentTotalRooms = -1;

        /// <summary>
        /// Ends BattleRoutine's loop. DungeonFinishedEvent sets it and Init clears it.
        /// </summary>
        public bool IsFinished { get; private set; }

        /// <summary>
        /// Pairs an event with the routine its handler returned. The pair's id goes back into
        /// Event.RoutinePairId so code holding the event can call MarkRoutinePairAsDone.
        /// </summary>
        private class RoutinePair
        {
            /// <summary>
            /// Shared by every instance, so ids keep counting across battles: "rp0", "rp1", "rp2"
            /// and so on.
            /// </summary>
            private static int nextid = 0;

            internal readonly string Id;
            internal BattleEvent Event;
            internal IEnumerator Routine;
            /// <summary>
            /// Can be set before the routine ends. PrequisitesRunning then ignores the pair for
            /// events with AllowRoutinePairSkip, letting dependants start early.
            /// </summary>
            internal bool IsDone = false;

            /// <summary>
            /// Takes the next counter value, so no two pairs in one run share an id and none is
            /// empty.
            /// </summary>
            public RoutinePair() { Id = Str.Format("rp{0}", nextid++); }
            public RoutinePair(BattleEvent e, IEnumerator routine) : this() { Event = e; Routine = routine; }

            public override string ToString()
            {
                return Str.Format("{0} [Event: {1}, Routine: {2}]",Id,Event,Routine);
            }
        }

        #region Init

        /// <summary>
        /// Order matters: clientHandler is stored first because Reset reads BattleBoard, which
        /// searches clientHandler.UI. The scene loads before the cache is built, and the listeners
        /// need the cached "Player.ItemUseMenu". The board and deck init before the event queue is
        /// replaced.
        /// </summary>
        public IEnumerator Init(ClientHandler clientHandler)
        {
            this.clientHandler = clientHandler;

            // Gives every object dictionary a fresh empty instance and clears the mana bar's
            // events before anything is spawned.
            this.Reset();

            DungeonData dungeonData = this.metagame.CurrentDungeonData;
            // Waits for the additive load to activate before any scene object is searched for.
            yield return Coroutines.Start(this.LoadLevel(dungeonData.DungeonSceneId));

            // Yields only when the frame rate is low, spreading setup over frames.
            yield return Coroutines.WaitIfLowFrameRate();

            // The cache is built only on the first Init. Later battles reuse the same lookups into
            // the battle screen.
            if (objectCache == null)
            {
                objectCache = new ObjectCache();

                // Fills the cache under prefixed keys such as "Player.ItemField", which later
                // lookups use.
                yield return Coroutines.Start(this.RefreshObjectCache());
            }

            // Runs on every Init, and relies on the cached item use menu.
            this.AddEventListeners();

            yield return Coroutines.WaitIfLowFrameRate();

            this.BattleBoard.Init();
            // Does nothing on the first Init because the reward lists are still null. On later
            // ones it removes rewards left from the previous battle.
            ClearFieldRewardsImmediate();

            yield return Coroutines.WaitIfLowFrameRate();

            this.Deck.Init();

            yield return Coroutines.WaitIfLowFrameRate();

            // A new queue, so events posted before this point are not handled.
            this.battleEvents = new Queue<BattleEvent>();

            this.IsFinished = false;

            // Set last, so IsInited true means every step above has finished.
            this.IsInited = true;
        }

        /// <summary>
        /// Loads the scene with activation held back. Unity reports progress up to 0.9 and stops
        /// there until allowSceneActivation is set, so the loop waits for 0.9 rather than 1.
        /// </summary>
        private IEnumerator LoadLevel(string name)
        {
            ClientHandler clientHandler = ClientHandler.Instance;

            this.loadLevel = Application.LoadLevelAdditiveAsync(name);
            this.loadLevel.allowSceneActivation = false;

            // Progress is shown as a whole percentage, so a progress of 0.45 reads as 45 percent.
            clientHandler.UpdateLoadMessage(Str.Format("Loading Level... {0:P0}", loadLevel.progress));

            // Polls once per frame. With activation off, progress never passes 0.9, so the loop
            // ends exactly at that ready point.
            while (this.loadLevel.progress < 0.9f)
            {
                clientHandler.UpdateLoadMessage(Str.Format("Loading Level... {0:P0}", loadLevel.progress));

                yield return null;
            }

            clientHandler.UpdateLoadMessage(Str.Format("Level Loaded!"));

            // Lets the scene activate. The final yield then waits until the operation completes.
            this.loadLevel.allowSceneActivation = true;

            yield return this.loadLevel;
        }

        #endregion

        #region Deinit

        /// <summary>
        /// Despawns everything this battle put on heroes, monsters and the board, then Reset swaps
        /// the dictionaries and the board deinitialises. It expects each monster layout to hold
        /// both a "BossHealthBar" and a "HealthBar", each with a "StatusIcons" child, because the
        /// results are dereferenced directly.
        /// </summary>
        public void Deinit()
        {
            // Remove effects.
            if (heroObjects != null)
            {
                foreach (GameObject heroObj in heroObjects.Values)
                {
                    // Destroyed objects compare equal to null under Unity's overloaded ==, so
                    // entries left for dead actors are skipped.
                    if (heroObj == null) continue;

                    clientHandler.RemoveEffects(heroObj);

                    Transform statusIcons = heroObj.transform.FindRecursiveBreadthFirst("StatusIcons");
                    // Returns the status icons to their pool so the next battle's heroes start
                    // with none.
                    statusIcons.DespawnChildren();
                }
            }

            if (monsterObjects != null)
            {
                foreach (GameObject monsterObj in monsterObjects.Values)
                {
                    // Monsters killed earlier were destroyed in MonsterDiedEvent but keep their
                    // keys, so they show up here as null.
                    if(monsterObj == null) continue;

                    clientHandler.RemoveEffects(monsterObj);

                    // Remove Skeleton effects.
                    PooledInstance[] pooledObjects = monsterObj.GetComponentsInChildren<PooledInstance>();
                    foreach (PooledInstance pooledObj in pooledObjects)
                    {
                        // GetComponentsInChildren includes the root, and only the child effects
                        // are despawned; the monster object itself stays.
                        if(pooledObj.gameObject == monsterObj) continue;

                        pooledObj.Despawn();
                    }

                    // Remove mob specific effects.
                    monsterObj.transform.FindRecursiveBreadthFirst("Effects").DespawnChildren();

                    // StatusIcons
                    Transform progressBar = monsterObj.transform.FindRecursiveBreadthFirst("BossHealthBar");
                    // Monster layouts carry both bar variants, and the icons are cleared under
                    // each whichever one is active.
                    Transform statusIcons = progressBar.FindRecursiveBreadthFirst("StatusIcons");
                    statusIcons.DespawnChildren();

                    progressBar = monsterObj.transform.FindRecursiveBreadthFirst("HealthBar");
                    statusIcons = progressBar.FindRecursiveBreadthFirst("StatusIcons");
                    statusIcons.DespawnChildren();
                }
            }

            if (fakeMonsterObjects != null)
            {
                foreach (GameObject monsterObj in fakeMonsterObjects.Values)
                {
                    // The fake copies carry the same pooled effects and icon bars as the real
                    // monsters, so they get the same cleanup.
                    if(monsterObj == null) continue;

                    clientHandler.RemoveEffects(monsterObj);

                    // Remove Skeleton effects.
                    PooledInstance[] pooledObjects = monsterObj.GetComponentsInChildren<PooledInstance>();
                    foreach (PooledInstance pooledObj in pooledObjects)
                    {
                        if(pooledObj.gameObject == monsterObj) continue;

                        pooledObj.Despawn();
                    }

                    // Remove mob specific effects.
                    monsterObj.transform.FindRecursiveBreadthFirst("Effects").DespawnChildren();

                    // StatusIcons
                    Transform progressBar = monsterObj.transform.FindRecursiveBreadthFirst("BossHealthBar");
                    Transform statusIcons = progressBar.FindRecursiveBreadthFirst("StatusIcons");
                    statusIcons.DespawnChildren();

                    progressBar = monsterObj.transform.FindRecursiveBreadthFirst("HealthBar");
                    statusIcons = progressBar.FindRecursiveBreadthFirst("StatusIcons");
                    statusIcons.DespawnChildren();
                }
            }

            // Remove Skill Effects.
            foreach (KeyValuePair<string, GameObject> entry in this.BattleBoard.specialAttackObjects)
            {
                // Despawns pooled children first, then destroys the special-attack object itself.
                entry.Value.DespawnChildren();
                UnityEngine.Object.Destroy(entry.Value);
            }

            // Remove Status Icons and tooltips
            ResetPlayerStatusIcons();

            // The dictionary is emptied only after the loop, because removing entries while
            // enumerating a Dictionary throws InvalidOperationException.
            this.BattleBoard.specialAttackObjects.Clear();

            this.BattleBoard.InitActors(true,true);

            // Empties the UI item slots. itemObjects itself is replaced by Reset below.
            InitItems();

            // Reset must come after the loops above, which still enumerate the old dictionaries.
            this.Reset();

            this.BattleBoard.Deinit();

            this.BattleBoard.ResetComboPreview();
        }

        /// <summary>
        /// Replaces each dictionary instead of clearing it, so a dictionary already handed out,
        /// such as through ItemObjects, keeps its old entries.
        /// </summary>
        public void Reset()
        {
            this.heroObjects = new Dictionary<BattleHeroId, GameObject>();
            this.monsterObjects = new Dictionary<BattleMonsterId, GameObject>();
            this.fakeMonsterObjects = new Dictionary<BattleMonsterId, GameObject>();
            this.itemObjects = new Dictionary<ItemDataId, GameObject>();

            EventProgressBar manaBar = this.BattleBoard.GetPlayerManaBar as EventProgressBar;
            // A new empty events list drops the OnManabarFull hook. InstantiateHeroesRoutine adds
            // it again when heroes are spawned.
            if (manaBar != null) manaBar.Events = new List<EventProgressBar.ProgressBarEvent>();
        }
        #endregion

        #region Cache / Events
        /// <summary>
        /// Walks every transform under the battle screen, inactive ones included, offering each to
        /// the cache under a set of wanted names. Keys carry a prefix, so "ItemUseMenu" is later
        /// found as "Player.ItemUseMenu".
        /// </summary>
        private IEnumerator RefreshObjectCache()
        {
            // Reset to clear out old cache
            this.objectCache.Reset();

            // Yields after the reset when frames are slow, because the hierarchy walk below is
            // expensive.
            yield return Coroutines.WaitIfLowFrameRate();

            ScreenHandler screenHandler = clientHandler.ScreenHandler;
            UIScreen screen = screenHandler.GetScreen(ScreenType.Battle);
            Transform screenTransform = screen.transform;
            // The true argument includes inactive children, so panels hidden at load time still
            // get cached.
            Transform[] transforms = screenTransform.GetComponentsInChildren<Transform>(true);

            foreach (Transform transform in transforms)
            {
                this.objectCache.TryAddToCache(transform, "BattleProgression", "Player.");
                this.objectCache.TryAddToCache(transform, "SpecialAbilityMenu", "Player.");
                this.objectCache.TryAddToCache(transform, "ItemUseMenu", "Player.");

                // This overload registers a differently named object under a new key: the later
                // lookups of "Player.ItemField" depend on the entry made here.
                this.objectCache.TryAddToCache(transform.name, transform.gameObject, "ItemFieldBottom", "ItemField", "Player.");
                this.objectCache.TryAddToCache(transform, "StatusIcons", "Player.");
                this.objectCache.TryAddToCache(transform, "MonsterInfo", string.Empty);
                this.objectCache.TryAddToCache(transform, "NoTargetInfo", string.Empty);
                this.objectCache.TryAddToCache(transform, "TopMenu", string.Empty);
                this.objectCache.TryAddToCache(transform, "OpponentField", string.Empty);
                this.objectCache.TryAddToCache(transform, "ActionField", string.Empty);
                this.objectCache.TryAddToCache(transform, "EffectPanel", string.Empty);
                this.objectCache.TryAddToCache(transform, "CardField", string.Empty);

                // Feeds the "MonsterInfo.SkillIcons" and "MonsterInfo.ResistanceIcons" lookups
                // used when the monster panel refreshes.
                this.objectCache.TryAddToCache(transform.name, transform.gameObject, "MonsterSkillIcons", "SkillIcons", "MonsterInfo.");
                this.objectCache.TryAddToCache(transform.name, transform.gameObject, "MonsterResistanceIcons", "ResistanceIcons", "MonsterInfo.");
            }
        }
        /// <summary>
        /// Hooks the cancel buttons of both the single-target and the area button sets to
        /// HideItemUseMenu, each registered with priority 200.
        /// </summary>
        public void AddEventListeners()
        {
            // Hide at the appropriate time
            GameObject itemUseMenu = ObjectCache.GetCachedObject("Player.ItemUseMenu");

            Transform singleButtons = itemUseMenu.transform.FindRecursiveBreadthFirst("SingleButtons");
            // The single-target menu's cancel button.
            clientHandler.SetBackListener(singleButtons.FindComponentInChildren<Button>("CancelButton"), 200, () => HideItemUseMenu());

            Transform areaButtons = itemUseMenu.transform.FindRecursiveBreadthFirst("AreaButtons");
            // The area menu's cancel button, found by the same child name under its own parent.
            clientHandler.SetBackListener(areaButtons.FindComponentInChildren<Button>("CancelButton"), 200, () => HideItemUseMenu());
        }
        #endregion
        #region Field
        /// <summary>
        /// Despawns whatever sits in each child of "ItemSlots". The itemObjects dictionary is left
        /// as it is.
        /// </summary>
        public void InitItems()
        {
            // Reset Field Items.
            Transform itemSlots = this.ObjectCache.GetCachedObject("Player.ItemField").transform.FindRecursive("ItemSlots");
            foreach (Transform itemSlot in itemSlots)
            {
                itemSlot.DespawnChildren();
            }
        }
        #endregion

        #region Handle Events

        /// <summary>
        /// Can be called before Init, but Init replaces the queue, so only events posted after Init
        /// are kept.
        /// </summary>
        public void Post(BattleEvent e)
        {
            if (DebugSettings.EventsEvenMore) ClientHandler.Log("Posted BattleEvent {0}", e);
            if (battleEvents == null) battleEvents = new Queue<BattleEvent>();

            this.battleEvents.Enqueue(e);
        }
        /// <summary>
        /// Returns the first queued event that is ready and removes it, keeping the rest in order.
        /// Events skipped because their prerequisites still run go back to the front. For example,
        /// with [A waiting, B ready, C], B is returned and the queue becomes [A, C].
        /// </summary>
        public bool TryPollEvent(out BattleEvent e)
        {
            e = null;
            // On an empty queue it returns false and e stays null.
            if (battleEvents.Count == 0) return false;
            // Works on a copy so the real queue can be rebuilt in its new order afterwards.
            Queue<BattleEvent> tempQueue = new Queue<BattleEvent>(battleEvents);
            Queue<BattleEvent> waitQueue = new Queue<BattleEvent>();

            do
            {
                e = tempQueue.Dequeue();
                // Events without AutoPrequisiteHandling are returned at once, whatever is running.
                if (e.AutoPrequisiteHandling && PrequisitesRunning(e))
                {
                    waitQueue.Enqueue(e);
                    e = null;
                }
            }
            while (e == null && tempQueue.Count > 0);

            // Rearrange queue, so that prequisites are first.
            battleEvents.Clear();

            // Re-add all waiting events to the top of the queue.
            while (waitQueue.Count > 0)
            {
                // The held-back events keep their relative order at the head of the queue.
                BattleEvent waitingEvent = waitQueue.Dequeue();
                battleEvents.Enqueue(waitingEvent);
            }

            // Re-add all remaining events;
            while (tempQueue.Count > 0)
            {
                // Anything not yet examined follows the held-back events.
                BattleEvent remEvent = tempQueue.Dequeue();
                battleEvents.Enqueue(remEvent);
            }

            // If every event was held back, e ends null and the queue holds the same events in the
            // same order.
            return e != null;
        }
        /// <summary>
        /// An event waits while any queued event, or the event of any running pair, matches its
        /// PrerequisiteEvents types or its PrerequisiteEventIds. Called from inside a handler, the
        /// handler's own pair is in the list, so an event must not name its own type or id or it
        /// waits forever.
        /// </summary>
        public bool PrequisitesRunning(BattleEvent e)
        {
            // Queued events count whether they sit before or after e. With AllowRoutinePairSkip,
            // pairs already marked done drop out.
            IEnumerable<BattleEvent> eventsInProgress = battleEvents
                .Concat(concurrentRoutines
                    .Where(cr => !e.AllowRoutinePairSkip || !cr.IsDone)
                    .Select(cr => cr.Event)
                );

            return eventsInProgress.Any(re => e.PrerequisiteEvents.Contains(re.GetType()) || e.PrerequisiteEventIds.Contains(re.EventId));
        }

        public BattleEvent PeekEvent()
        {
            // Queue.Peek throws InvalidOperationException when the queue is empty.
            return battleEvents.Peek();
        }
        /// <summary>
        /// Marks a running pair done before its routine ends. An unknown id, such as the empty
        /// string CardAutoDrawnEvent passes or an id whose pair already finished, is ignored.
        /// </summary>
        public void MarkRoutinePairAsDone(string id)
        {
            RoutinePair cr = concurrentRoutines.Find(routinePair => routinePair.Id == id);
            if (cr == null) return;

            cr.IsDone = true;
        }
        /// <summary>
        /// Each pass steps every running handler once, then dispatches at most one new event, so a
        /// burst of queued events starts over several passes. Values the handlers yield,
        /// WaitForSeconds included, are dropped by that stepping. A handler that needs a real delay
        /// loops on Time.time instead, as PostOpponentTurnEvent does.
        /// </summary>
        public IEnumerator BattleRoutine()
        {
            // Once IsFinished is set, pairs still in the list are no longer stepped.
            while (!this.IsFinished)
            {
                // Handle concurrency
                yield return Coroutines.Start(ConcurrentRoutines());

                // Dispatch the next event appropriately.
                BattleEvent e;
                // The new routine is only added here and first stepped on the next pass.
                if (TryPollEvent(out e)) DispatchEvent(e);
            }
        }

#region Debug
private string DumpState()
{
    // The engine's state dump is only built when the State debug flag is on.
    return DebugSettings.State ? BattleEngine.DumpState() : string.Empty;
}
#endregion

        /// <summary>
        /// Looks up the HandleEvent overload for the event through Utils.TryDispatch. Only a
        /// handler that returns an IEnumerator gets a RoutinePair. Otherwise a warning is logged
        /// when event logging is on, and nothing runs.
        /// </summary>
        public void DispatchEvent(BattleEvent e)
        {
            object operation;

            if (Utils.TryDispatch(this, "HandleEvent", out operation, e))
            {
                if(DebugSettings.Events) ClientHandler.Log("BattleEvent: {0}{1}", e, DumpState());

                IEnumerator operationRoutine = operation as IEnumerator;
                if (operationRoutine != null)
                {
                    // An iterator body does not run until its first MoveNext, so writing the pair
                    // id into the event now is seen by handlers that read e.RoutinePairId.
                    RoutinePair concurrentRoutine = new RoutinePair(e, operationRoutine);
                    concurrentRoutine.Event.RoutinePairId = concurrentRoutine.Id;

                    if(DebugSettings.EventsEvenMore) ClientHandler.Log("Starting Routine {0}", concurrentRoutine);
                    concurrentRoutines.Add(concurrentRoutine);
                }
                else if(DebugSettings.Events) ClientHandler.LogWarning("BattleEvent {0} did not have a corresponding IEnumerator handler!", e);
            }
            else if(DebugSettings.Events) ClientHandler.LogWarning("BattleEvent {0} did not have a corresponding handler!{1}", e, DumpState());
        }

        /// <summary>
        /// Steps each running routine once. Pairs whose MoveNext returns false are gathered first
        /// and removed after the loop, because removing during the indexed walk would skip the next
        /// entry.
        /// </summary>
        public IEnumerator ConcurrentRoutines()
        {
            List<RoutinePair> finishedRoutines = new List<RoutinePair>();
            // Count is read on every iteration, so a pair added during the walk would also be
            // stepped.
            for (int concurrentIndex = 0; concurrentIndex < concurrentRoutines.Count; concurrentIndex++)
            {
                RoutinePair curRoutine = concurrentRoutines[concurrentIndex];

                if(curRoutine == null) continue;
                // A routine that is still running stays. The value it yielded is not looked at.
                if(curRoutine.Routine.MoveNext()) continue;

                finishedRoutines.Add(curRoutine);
            }

            foreach(RoutinePair finRoutine in finishedRoutines)
            {
                if(DebugSettings.EventsEvenMore) ClientHandler.Log("Finished Routine {0}", finRoutine);
                concurrentRoutines.Remove(finRoutine);
            }

            // The work is done synchronously inside the first MoveNext. The routine exists only so
            // BattleRoutine can start it with Coroutines.Start.
            yield break;
        }
        #endregion

        #region Handle BattleEvents

        #region Generic
        public IEnumerator HandleEvent(BattleInfoEvent e)
        {
            // Forwards the notification id, description values, callbacks and extra descriptions
            // to the client handler, then ends at once.
            clientHandler.SendNotification(e.NotificationId, e.DescriptionVariables, e.Calls, e.AdditionalDescriptions);

            yield break;
        }

        /// <summary>
        /// Once the group's prerequisites are done, its events go to the front of the queue in
        /// the engine's order and are dispatched one by one like any other.
        /// </summary>
        public IEnumerator HandleEvent(GroupEvent e)
        {
            // A group is dispatched after the stepping of its pass and first stepped on the next
            // one, before that pass polls. So with queue [X, Y] and group [G1, G2], the queue
            // becomes [G1, G2, X, Y] and G1 is the next event dispatched.
            this.battleEvents = new Queue<BattleEvent>(e.GroupedEvents.Concat(this.battleEvents));

            yield break;
        }
        #endregion

        #region Dungeon
        /// <summary>
        /// First setup of a dungeon: resets the panels and bars, spawns heroes and items, warms the
        /// attack effect pools, lays out the progression meter, turns polling on and starts the
        /// intro audio.
        /// </summary>
        public IEnumerator HandleEvent(DungeonEnteredEvent e)
        { 
            // Analytics for the first-time flow are only sent while the tutorial is unfinished.
            if(this.gameEngine.GetTutorialStage != TutorialStage.Finished)
            {
                Tracking.Analytics.Instance.TrackFTUE("dungeon_entered_" + e.DungeonId);
            }

            // "NoTargetInfo" stays hidden until a dealing phase has ended without a target.
            this.ObjectCache.GetCachedObject("NoTargetInfo").SetActive(false);

            // Start of Dungeon...
            this.HideMonsterInfo();
            // The top menu is reset with the dungeon's display name.
            this.BattleBoard.ResetTopMenuStats(this.metagame.GetDungeon(e.DungeonId).DungeonData.Name);
            this.BattleBoard.RefreshHealth();
            this.BattleBoard.ResetMana();

            // Hero Setup
            clientHandler.UpdateLoadMessage("Instantiating Heroes...");

            yield return Coroutines.WaitIfLowFrameRate();

            // Stepping a nested routine and yielding its Current runs it inside this handler's own
            // pair, so the setup stays in order.
            IEnumerator routine = this.InstantiateHeroesRoutine();
            while (routine.MoveNext()) yield return routine.Current;

            // Item Setup
            this.InstantiateItems();

            // Yields only when frames are slow, between spawning items and building the effect
            // pools.
            yield return Coroutines.WaitIfLowFrameRate();

            // Effect Pooling
            this.CreateAttackEffectPool("MeleeAttackEffect");
            // Pools for the three regular attack kinds are created once. CreateAttackEffectPool
            // skips any that already exist.
            this.CreateAttackEffectPool("RangedAttackEffect");
            this.CreateAttackEffectPool("SpellAttackEffect");

            // Needs the dungeon id to count its rooms.
            this.InitializeBattleProgressionMeter(e.DungeonId);

            // Misc Setup
            this.CurrentHeroId = BattleHeroId.Empty;
            // Turned on only after the heroes and items exist.
            clientHandler.SetCanPoll(true);

            // Play Intro Music
            DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController2").FadeToVolume(0, 0.1f);
            // Both battle layers start muted. RoomEnteredEvent and PreRoomEnteredEvent fade them
            // in later.
            DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController3").FadeToVolume(0, 0.1f);

            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("BattleIntroHit");
            // The riser group is dropped to zero at once before it starts, then faded to full
            // volume over three seconds.
            DarkTonic.MasterAudio.MasterAudio.FadeSoundGroupToVolume("BattleIntroRiser", 0f, 0f);
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("BattleIntroRiser");

            DarkTonic.MasterAudio.MasterAudio.FadeSoundGroupToVolume("BattleIntroRiser", 1f, 3f);
        }

        /// <summary>
        /// Creates a pool in the "Effects" pool group for one attack effect prefab, loaded from
        /// "Effects/AttackEffects/".
        /// </summary>
        private void CreateAttackEffectPool(string effectName)
        {
            PrefabPool pool;
            // Returns early when a pool with this name already exists, so entering another dungeon
            // doesn't create it again.
            if (PoolManager.Pools["Effects"].prefabPools.TryGetValue(effectName, out pool)) return;

            GameObject prefab = clientHandler.GetAsset<GameObject>(effectName, "Effects/AttackEffects/");
            // Preloads six instances spread over three frames, so the first attacks don't
            // instantiate on the spot.
            PoolManager.Pools["Effects"].CreatePrefabPool(new PrefabPool(prefab.transform) {preloadAmount = 6, preloadFrames = 3});
        }
        #endregion

        #region Monsters
        /// <summary>
        /// Fresh dictionaries for the new room's monsters. Ids from the previous room then return
        /// null through GetMonsterObject.
        /// </summary>
        public IEnumerator HandleEvent(MonstersReadyEvent e)
        {
            this.monsterObjects = new Dictionary<BattleMonsterId, GameObject>();
            this.fakeMonsterObjects = new Dictionary<BattleMonsterId, GameObject>();

            // Spawns the real and fake objects of every live monster inside this handler's pair.
            IEnumerator monsterSetup = this.InstantiateMonstersRoutine();
            while (monsterSetup.MoveNext()) yield return monsterSetup.Current;
        }
        #endregion

        #region Rooms
        /// <summary>
        /// Prepares a room: clears the last room's combos, cards and abilities, resets the reward
        /// lists, and moves the camera to the room. The progression meter tracks the move until the
        /// dungeon's callback ends it.
        /// </summary>
        public IEnumerator HandleEvent(PreRoomEnteredEvent e)
        {
            // Combos are keyed by hand index, so keys left from the last room would collide with
            // Dictionary.Add in the combo handlers.
            this.comboEvents.Clear();

            this.BattleBoard.ClearGameCards();
            this.BattleBoard.EndSupercharge();
            // Resets ability info with exhaust set.
            this.ResetAbilities(true);

            // New Setup
            this.fieldRewards = new List<FieldReward>();
            // A new list per room. CollectFieldRewards and ClearFieldRewardsImmediate only look at
            // this room's rewards.
            this.fieldChests = new List<BattleChest>();
            // No chest can be opened until the room is won and CollectFieldRewards starts.
            this.CanCollectRewards = false;

            this.CurrentRoomIndex = e.RoomIndex;
            this.CurrentTotalRooms = e.MaxRooms;

            // Only the first room resets health, mana and tokens, hides the card buttons and item
            // field, and switches to the battle screen.
            if (e.RoomIndex == 1)
            {
                this.BattleBoard.RefreshHealth();
                this.BattleBoard.ResetMana();
                this.ResetHeroTokens();

                // The card buttons stay hidden until PlayerActionEvent shows the ones that apply.
                this.BattleBoard.ListenedButtons["CardButtons/DealButton"].gameObject.SetActive(false);
                this.BattleBoard.ListenedButtons["CardButtons/StandButton"].gameObject.SetActive(false);
                this.BattleBoard.ListenedButtons["CardButtons/HitButton"].gameObject.SetActive(false);

                this.HideItemField();
                clientHandler.ScreenHandler.GoToScreen(ScreenType.Battle, 0f);
            }

            RoomData roomData = this.battleEngine.GetRoom(this.battleEngine.RoomId);
            // Boss rooms play a transition named after the room type plus "Warning", for example
            // "MidBossWarning".
            if (roomData.Type == RoomType.EarlyBoss ||
                roomData.Type == RoomType.Boss ||
                roomData.Type == RoomType.MidBoss ||
                roomData.Type == RoomType.FinalBoss ||
                roomData.Type == RoomType.TutorialBoss)
            {
                this.BattleBoard.PlayBattleTransition(Str.Format("{0}Warning", roomData.Type));
            }
            else if (e.RoomIndex == 3)
            {
                // Gradually increase Music Speed
                DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController2").FadeToVolume(1f, 3f);
            }

            // Movement
            this.movingToNextRoom = true;
            // OnMovedToRoom clears movingToNextRoom. If the dungeon never calls it back, the loop
            // below never ends.
            DungeonMaster.Dungeon.Current.MoveToNextRoom(this.OnMovedToRoom);

            // Notify progression UI
            SelviTor.Client.UI.ProgressionMeter battleProgression = this.ObjectCache.GetCachedObject("Player.BattleProgression").GetComponent<SelviTor.Client.UI.ProgressionMeter>();

            // The meter's animator is shown for the move and hidden again when it ends.
            Animator progressionMeter = battleProgression.GetComponent<Animator>();
            // A Hide trigger still pending from the last room would otherwise override this Show.
            progressionMeter.ResetTrigger("Hide");

            progressionMeter.SetTrigger("Show");

            bool musicTriggered = false;
            // Once per frame while the camera moves, the indicator follows the camera's clamped
            // progress along its path.
            while (this.movingToNextRoom)
            {
                float progress = DungeonMaster.Dungeon.Camera.currentBezierDistanceClamped;
                // From room 2 on, the indicator moves along segment RoomIndex - 2. Entering room 3
                // halfway along gives SetIndicatorPosition(1, 0.5). In the first room it stays at
                // the start.
                if (this.CurrentRoomIndex > 1) battleProgression.SetIndicatorPosition(this.CurrentRoomIndex - 2, progress);
                else battleProgression.SetIndicatorPosition(0, 0f);

                if (!musicTriggered && progress >= 0.9f && e.RoomIndex == 1)
                {
                    musicTriggered = true;
                }

                yield return null;
            }

            // Runs once the move callback has fired.
            progressionMeter.SetTrigger("Hide");
        }
        /// <summary>
        /// Passed to the dungeon as the move callback. It ends PreRoomEnteredEvent's wait and gives
        /// the room's canvas the dungeon camera.
        /// </summary>
        private void OnMovedToRoom(Transform room)
        {
            this.movingToNextRoom = false;
            this.currentRoomTransform = room;
            // The room's canvas needs this camera to render and to take input in world space.
            room.GetComponent<Canvas>().worldCamera = DungeonMaster.Dungeon.Camera.GetComponent<Camera>();
        }

        /// <summary>
        /// Starts a room: analytics, refreshed bars and actors, monster entrance animations, boss
        /// or battle music, and any tutorial slide.
        /// </summary>
        public IEnumerator HandleEvent(RoomEnteredEvent e)
        {
            if (this.gameEngine.GetTutorialStage != TutorialStage.Finished)
            {
                Tracking.Analytics.Instance.TrackFTUE("room_entered_" + e.DungeonId + "_" + e.RoomIndex);
            }

            // Battle start is tracked for every room, not only during the tutorial.
            Tracking.Analytics.Instance.TrackBattleStart(e.DungeonId, e.RoomIndex, this.metagame.Player);

            this.BattleBoard.RefreshHealth();
            this.BattleBoard.ResetMana();
            this.RefreshHeroTokens();
            // Refreshes heroes' ability info and every live monster.
            this.RefreshActors();

            foreach (BattleMonsterId monsterId in this.battleEngine.LiveMonsters)
            {
                // Expects MonstersReadyEvent to have spawned every live monster, because a missing
                // object here makes GetComponent throw.
                this.GetMonsterObject(monsterId).GetComponent<Animator>().SetTrigger("Appear");
            }

            RoomData roomData = this.battleEngine.GetRoom(this.battleEngine.RoomId);
            if (roomData.Type == RoomType.EarlyBoss ||
                roomData.Type == RoomType.Boss ||
                roomData.Type == RoomType.MidBoss ||
                roomData.Type == RoomType.FinalBoss ||
                roomData.Type == RoomType.TutorialBoss)
            {
                // Boss rooms switch the main playlist to "Boss battle", set it to full volume at
                // once and restart it.
                DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController1").ChangePlaylist("Boss battle", false);
                DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController1").FadeToVolume(1f, 0f);

                DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController1").RestartPlaylist();
            }

            // Only the first room picks a battle music set. Drums and melody use the same number,
            // so they stay matched.
            if(e.RoomIndex == 1)
            {
                // Play Battle Music
                IRandomState random = this.clientHandler.Random;
                // The pick is kept on the client handler.
                this.clientHandler.PlaylistSelect = random.Next().Between(1, 4);

                DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController2").ChangePlaylist(Str.Format("Battle drums {0}", this.clientHandler.PlaylistSelect), false);
                DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController3").ChangePlaylist(Str.Format("Battle melody {0}", this.clientHandler.PlaylistSelect), false);
                // One step passes between changing the playlists and restarting them.
                yield return null;

                // The intro riser fades out over half a second as the start hit plays.
                DarkTonic.MasterAudio.MasterAudio.FadeSoundGroupToVolume("BattleIntroRiser", 0f, 0.5f);
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("BattleStartHit");

                DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController2").RestartPlaylist();
                DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController3").RestartPlaylist();
                // The drums restart at their current volume, while the melody fades to full over
                // 0.2 seconds.
                DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController3").FadeToVolume(1f, 0.2f);
            }

            // Opens a slide only when the event names one.
            if(!e.TutorialSlideId.IsEmpty()) clientHandler.MetaClient.TutorialClient.OpenSlide(e.TutorialSlideId);

            yield break;
        }
        /// <summary>
        /// The player continues after dying: the death notification is hidden if it is still open
        /// and all three playlists fade back to full over two seconds.
        /// </summary>
        public IEnumerator HandleEvent(ContinueDungeonEvent e)
        {
            NotificationHandler notificationHandler = clientHandler.NotificationHandler;
            // The notification is found by the title stored for the "Dungeon.Death" notification
            // data.
            NotificationData notificationData = this.gameEngine.GetNotificationData((NotificationDataId)"Dungeon.Death");
            Notification notification;
            if (notificationHandler.TryGetNotification(notificationData.Title, out notification))
            {
                notification.Hide(false);
            }

            DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController1").FadeToVolume(1f, 2f);
            DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController2").FadeToVolume(1f, 2f);
            DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController3").FadeToVolume(1f, 2f);

            yield break;
        }

        /// <summary>
        /// Ends the battle loop and sets the exit music. On a restart, music is left alone.
        /// </summary>
        public IEnumerator HandleEvent(DungeonFinishedEvent e)
        {
            if (this.gameEngine.GetTutorialStage != TutorialStage.Finished)
            {
                if (e.Won)
                {
                    Tracking.Analytics.Instance.TrackFTUE("dungeon_finished_" + e.DungeonId);
                }
            }

            this.BattleBoard.ClearGameCards();

            // BattleRoutine checks this at the top of its next pass, so at most one more event can
            // be dispatched in this pass and no pair is stepped afterwards.
            this.IsFinished = true;

            if (!e.Restart)
            {
                if (!e.GiveUp)
                {
                    // A loss stops the main playlist at once and switches it to "Title".
                    if (e.Won)
                    {
                    }
                    else
                    {
                        DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController1").FadeToVolume(0f, 0f);
                        DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController1").ChangePlaylist("Title", false);
                        DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController1").ResumePlaylist();
                    }
                }
                else
                {
                    // Giving up mutes all three layers at once before the switch to "Title".
                    DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController1").FadeToVolume(0f, 0f);
                    DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController2").FadeToVolume(0f, 0f);
                    DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController3").FadeToVolume(0f, 0f);

                    DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController1").ChangePlaylist("Title", false);
                    DarkTonic.MasterAudio.PlaylistController.InstanceByName("PlaylistController1").ResumePlaylist();
                }
            }

            yield break;
        }


        /// <summary>
        /// Ends a room: tracks the result, clears cards, the target marker and any shield preview,
        /// gathers or drops the field rewards, updates the top menu, and asks the engine for the
        /// next room unless the dungeon is over.
        /// </summary>
        public IEnumerator HandleEvent(RoomFinishedEvent e)
        {
            Tracking.Analytics.Instance.TrackBattleEnd(e.DungeonId, e.RoomIndex, e.Won, this.metagame.Player);

            this.ObjectCache.GetCachedObject("NoTargetInfo").SetActive(false);

            this.BattleBoard.ClearGameCards();

            // Abilities are reset without exhaust only when another room follows.
            if (!e.Final && !e.GiveUp && !e.Restart) this.ResetAbilities(false);
            this.battleBoard.EndSupercharge();

            // Destroying the marker lets ShowMonsterInfo create a new one, because a destroyed
            // object compares equal to null.
            if (TargetIndicator != null) UnityEngine.Object.Destroy(TargetIndicator.gameObject);

            if (e.Won)
            {
                // Stepped inline, so this handler doesn't end until the player has opened every
                // chest and every reward has been collected.
                IEnumerator rewards = this.CollectFieldRewards();
                while (rewards.MoveNext()) yield return rewards.Current;
            }
            else this.ClearFieldRewardsImmediate();

            // Found rewards and collect them
            if (this.GotRewards) DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("CollectLoot");
            // Shows the dungeon reward totals in the top menu.
            this.BattleBoard.RefreshTopMenuStats(e.DungeonRewards,true);

            // Proceed to next room...
            if (!e.Final && !e.GiveUp && !e.Restart)
            {
                // The actors are re-initialised before the engine enters the next room.
                this.BattleBoard.InitActors(false,true);
                this.gameEngine.EnterRoom();
            }
        }

        #endregion

        /// <summary>
        /// Starts a turn: advances the tutorial, clears and resets the bars and cards, hides the
        /// deal button and item field, then deals the initial hand.
        /// </summary>
        public IEnumerator HandleEvent(PreTurnEvent e)
        {
            clientHandler.MetaClient.TutorialClient.NextSlideOnAction();

            this.BattleBoard.RefreshHealth();
            this.BattleBoard.ClearGameCards();
            this.BattleBoard.ResetMana();

            // A skip flag left from an earlier turn would otherwise carry into this deal.
            this.Deck.IsSkipping = false;

            this.BattleBoard.ListenedButtons["CardButtons/DealButton"].gameObject.SetActive(false);
            this.HideItemField();

            // One step passes between clearing the board and dealing.
            yield return null;

            // The deck gets this pair's id, the id MarkRoutinePairAsDone accepts.
            IEnumerator deal = this.Deck.AutoDraw(e.InitialHand, e.RoutinePairId);
            while (deal.MoveNext()) yield return deal.Current;
        }

        public IEnumerator HandleEvent(PlayerTurnEvent e)
        {
            // Resets ability info without exhaust at the start of the player's turn.
            this.ResetAbilities(false);

            // Despawns pooled effects under each monster's "Skeleton" before the monsters refresh.
            this.ClearMonsterEffects();
            this.RefreshMonsters();

            yield break;
        }

        /// <summary>
        /// The opponent's turn: all card buttons and the item field are hidden, the board is
        /// cleared and every hero's abilities are reset with exhaust.
        /// </summary>
        public IEnumerator HandleEvent(OpponentTurnEvent e)
        {
            this.BattleBoard.ListenedButtons["CardButtons/DealButton"].gameObject.SetActive(false);
            this.BattleBoard.ListenedButtons["CardButtons/StandButton"].gameObject.SetActive(false);
            this.BattleBoard.ListenedButtons["CardButtons/HitButton"].gameObject.SetActive(false);
            this.HideItemField();

            this.BattleBoard.ClearGameCards();
            this.BattleBoard.EndSupercharge();

            this.RefreshHeroes();
            this.ResetAbilities(true);

            // The spacing in MonsterPreTurnEvent starts fresh each opponent turn.
            this.monsterTurnStarts.Clear();

            yield break;
        }

        /// <summary>
        /// After the monsters act: waits 0.2 seconds, fills the player's bar to the combined
        /// health, and shows the low-health sub-bar at 20 percent or less. On death it waits
        /// another half second before ending.
        /// </summary>
        public IEnumerator HandleEvent(PostOpponentTurnEvent e)
        {
            const float MaxWaitTime = 0.2f;
            float startTime = Time.time;
            // A Time.time loop, because BattleRoutine drops yielded wait objects.
            while(Time.time < startTime + MaxWaitTime) { yield return null; }

            ProgressBar healthBar = this.BattleBoard.PlayerHealthBar;
            // The fill routine is stepped inline, so this handler ends only when the bar has
            // finished filling.
            IEnumerator fillRoutine = healthBar.FillProgressBarRoutine(
                e.CombinedHealth,
                this.BattleEngine.CombinedMaxHealth,
                false);
            while(fillRoutine.MoveNext()) yield return fillRoutine.Current;

            // With a combined maximum of 500 the cutoff is 100: at 90 health sub-bar 2 shows, at
            // 120 it is hidden.
            if(e.CombinedHealth <= this.battleEngine.CombinedMaxHealth * 0.2f) healthBar.SetSubBarFill(2, e.CombinedHealth, this.battleEngine.CombinedMaxHealth);
            else healthBar.HideSubBar(2);
            
            if(e.CombinedHealth <= 0)
            {
                // Adds up deltaTime until half a second has passed, the same wait done frame by
                // frame.
                float time = 0f;
                while(time < 0.5f)
                {
                    time += Time.deltaTime;
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Sets up the player's choices. While dealing is allowed, the deal button shows, Stand is
        /// disabled and the previews reset. Otherwise the item field is hidden and Stand becomes
        /// active. Hit is enabled only when the engine says the player can hit.
        /// </summary>
        public IEnumerator HandleEvent(PlayerActionEvent e)
        {
            GameObject buttonObj;

            this.BattleBoard.ListenedButtons["CardButtons/DealButton"].gameObject.SetActive(e.CanDeal);

            buttonObj = this.BattleBoard.ListenedButtons["CardButtons/StandButton"].gameObject;
            buttonObj.SetActive(true);
            // Stand can't be pressed while the deal button is offered.
            buttonObj.GetComponentInChildren<Button>().interactable = !e.CanDeal;

            buttonObj = this.BattleBoard.ListenedButtons["CardButtons/HitButton"].gameObject;
            buttonObj.SetActive(true);
            buttonObj.GetComponentInChildren<Button>().interactable = e.CanHit;

            if (e.CanDeal)
            {
                // A new hand starts, so combos and the initial-hand flag from the last one are
                // cleared.
                this.comboEvents.Clear();
                this.Deck.HasInitialHand = false;

                this.ShowItemField();
                this.RefreshAbilities();
                this.RefreshMonsters();
                // Passing true also resets the preview on the current target.
                this.ResetDamagePreviews(true);

                this.ObjectCache.GetCachedObject("NoTargetInfo").SetActive(false);

                // A snapshot of the hero ids, taken before the heroes are changed.
                foreach (BattleHeroId heroId in this.battleEngine.Heroes.ToArray())
                {
                    this.GetHeroObject(heroId).GetComponent<BattleHero>().Activate(BattleHero.ActiveState.PreDeal, true);
                }
            }
            else
            {
                this.HideItemField();

                // The hint that no monster is targeted shows only after dealing and only when no
                // target is set.
                if (this.CurrentMonsterId.IsEmpty()) this.ObjectCache.GetCachedObject("NoTargetInfo").SetActive(true);

                if (e.CanHit)
                {
                    // Opens the "SkillReady" slide once if any hero has enough tokens, then stops
                    // looking.
                    foreach (BattleHeroId heroId in this.BattleEngine.Heroes)
                    {
                        if (this.BattleEngine.HasHeroEnoughTokens(heroId))
                        {
                            clientHandler.MetaClient.TutorialClient.OpenSlide((TutorialSlideDataId)"SkillReady");
                            break;
                        }
                    }
                }
            }

            // Runs in both branches, after the status has been updated.
            this.RefreshPlayerStatusIcons();

            yield return null;
        }

        public IEnumerator HandleEvent(BattleSlideEvent e)
        {
            // If the slide doesn't open, its enable and disable calls are made right away so their
            // effects still apply. Enable calls run before disable calls.
            if(!clientHandler.MetaClient.TutorialClient.OpenSlide(e.SlideId, e.EnableCalls, e.DisableCalls))
            {
                if(e.EnableCalls != null) foreach(Action call in e.EnableCalls) call();
                if(e.DisableCalls != null) foreach(Action call in e.DisableCalls) call();
            }

            yield break;
        }
        #endregion

        #region Draw Hit
        public IEnumerator HandleEvent(HitCardEvent e)
        {
            // A hit only advances the tutorial. The card itself arrives through CardDrawnEvent.
            clientHandler.MetaClient.TutorialClient.NextSlideOnAction();

            yield break;
        }
        #endregion
        #region Stand
        /// <summary>
        /// Standing ends the hand: mana and tokens refresh, the cards go, and the deck drops its
        /// initial-hand flag.
        /// </summary>
        public IEnumerator HandleEvent(StandEvent e)
        {
            clientHandler.MetaClient.TutorialClient.NextSlideOnAction();

            this.BattleBoard.ResetMana();
            this.RefreshHeroTokens();

            this.BattleBoard.ClearGameCards();

            this.Deck.HasInitialHand = false;

            yield break;
        }
        #endregion
        #region Use Item
        /// <summary>
        /// The equipped count is re-read from the metagame, and the item disappears when it reaches
        /// zero.
        /// </summary>
        public IEnumerator HandleEvent(ItemUsedEvent e)
        {
            DecreaseStackCount(e.ItemId);
            RefreshHeroTokens();
            // Closes the menu even when the item still has stacks left.
            HideItemUseMenu();

            yield return null;
        }
        #endregion

        #region AutoDraw
        public IEnumerator HandleEvent(CardDrawnEvent e)
        {
            // The pair id lets the deck mark this draw done before its animation ends.
            IEnumerator hit = this.Deck.HitRoutine(e.Card, e.HandIndex, e.RoutinePairId);
            while (hit.MoveNext()) yield return hit.Current;
        }
        public IEnumerator HandleEvent(CardAutoDrawnEvent e)
        {
            // An empty pair id matches no RoutinePair, so any attempt to mark this draw done is
            // ignored.
            IEnumerator autoDraw = this.Deck.AutoDraw(new Card[] { e.Card }, string.Empty);
            while (autoDraw.MoveNext()) yield return autoDraw.Current;
        }
        #endregion

        #region Supercharge & Overcharge
        /// <summary>
        /// Starts the board's supercharge state, refreshes the damage preview and opens the
        /// "supercharge1" slide.
        /// </summary>
        public IEnumerator HandleEvent(SuperchargeEvent e)
        {
            this.BattleBoard.StartSupercharge();
            this.PreviewDamage();

            clientHandler.MetaClient.TutorialClient.OpenSlide((TutorialSlideDataId)"supercharge1");

            yield return null;
        }

        /// <summary>
        /// Turns polling off, waits a step and then for its prerequisites, overcharges the cards,
        /// refreshes health, turns polling back on, and resets previews on every live monster.
        /// </summary>
        public IEnumerator HandleEvent(OverchargeEvent e)
        {
            clientHandler.SetCanPoll(false);

            // wait for status icons
            yield return null;
            // The handler's own pair is running, so this only works while the event doesn't name
            // its own type or id.
            while(PrequisitesRunning(e)) { yield return null; }

            IEnumerator routine = this.BattleBoard.OverchargeGameCards();
            while (routine.MoveNext()) yield return routine.Current;

            this.battleBoard.RefreshHealth();

            clientHandler.SetCanPoll(true);

            // With currentMonsterId blanked, every live monster differs from it and gets reset.
            // The backing field is used so the setter doesn't hide the monster info.
            BattleMonsterId temp = this.currentMonsterId;
            this.currentMonsterId = BattleMonsterId.Empty;
            this.ResetDamagePreviews(false);
            this.currentMonsterId = temp;
        }
        #endregion

        #region HandChanged
        /// <summary>
        /// A changed hand: every hero returns to the pre-deal state, the cards are cleared, and the
        /// new hand is dealt without a pair id.
        /// </summary>
        public IEnumerator HandleEvent(HandChangedEvent e)
        {
            IEnumerable<BattleHeroId> heroIds = this.battleEngine.Heroes;
            foreach (BattleHeroId id in heroIds)
            {
                GameObject heroObj = this.GetHeroObject(id);
                BattleHero hero = heroObj.GetComponent<BattleHero>();

                hero.Activate(BattleHero.ActiveState.PreDeal, true);
            }

            this.Deck.HasInitialHand = false;

            this.BattleBoard.ClearGameCards();

            IEnumerator newHand = this.Deck.AutoDraw(e.Hand, string.Empty);
            while (newHand.MoveNext()) yield return newHand.Current;
        }
        #endregion

        #region Regular Attacks
        /// <summary>
        /// A melee attack uses the hero's ability without exhaust, refreshes tokens and clears the
        /// hand.
        /// </summary>
        public IEnumerator HandleEvent(UseMeleeEvent e)
        {
            this.ResetAbilities(e.HeroId, false);
            this.RefreshHeroTokens();

            this.BattleBoard.ClearGameCards();
            this.Deck.HasInitialHand = false;

            yield break;
        }
        #endregion
        #region Special Attacks
        public IEnumerator HandleEvent(SuperCastEvent e)
        {
            // Advances the tutorial before the ability animation plays.
            clientHandler.MetaClient.TutorialClient.NextSlideOnAction();

            // A single caster is wrapped in an array to share the combo path.
            IEnumerator routine = this.ActivateSpecialAbility(new BattleHeroId[] { e.HeroId }, e.AbilityId);
            while (routine.MoveNext()) yield return routine.Current;

            this.ResetAbilities(e.HeroId, false);
        }

        public IEnumerator HandleEvent(ComboCastEvent e)
        {
            IEnumerator routine = this.ActivateSpecialAbility(e.CasterIds, e.AbilityId);
            while (routine.MoveNext()) yield return routine.Current;

            // Every caster of the combo has its abilities reset once the animation ends.
            foreach (BattleHeroId hero in e.CasterIds) this.ResetAbilities(hero, false);
        }

        /// <summary>
        /// The health bar name depends on the monster type: "HealthBar" for normal monsters and
        /// "BossHealthBar" for every other type. The same choice recurs wherever a monster bar is
        /// looked up.
        /// </summary>
        private void HideMonsterSubBars(BattleMonsterId monsterId, bool immediate = false)
        {
            GameObject monsterObj = this.GetMonsterObject(monsterId);
            if (monsterObj != null)
            {
                MonsterType monsterType = this.battleEngine.GetMonsterType(monsterId);
                ProgressBar healthBar = monsterObj.transform.FindRecursiveBreadthFirst(monsterType == MonsterType.Normal ? "HealthBar" : "BossHealthBar").GetComponent<ProgressBar>();
                healthBar.HideSubBars(immediate);
            }
        }

        // Special Hero Abilities
        public IEnumerator ActivateSpecialAbility(BattleHeroId[] casterIds, AbilityDataId abilityId)
        {
            // Plays a special ability's full-screen effect. The action field and effect panel are
            // hidden, the casters are placed in the effect object, and the routine waits until
            // FinishSpecialAbility is called before restoring the panels.
            this.ObjectCache.GetCachedObject("ActionField").GetComponent<Canvas>().enabled = false;
            this.ObjectCache.GetCachedObject("EffectPanel").SetActive(false);
            this.usingSpecialAbility = true;

            // Effect objects are keyed by the ability's effect id as text.
            string effectKey = Str.Format("{0}", this.battleEngine.GetAbility(abilityId).EffectId);

            GameObject abilityObj;
            if (this.BattleBoard.specialAttackObjects.TryGetValue(effectKey, out abilityObj))
            {
                // Puts each caster's copy into its "Character" slot before the object shows.
                this.AddSpecialAbilityHeroes(abilityObj, casterIds);

                Text skillName = abilityObj.transform.FindRecursiveBreadthFirst("SkillName").GetComponentInChildren<Text>(true);
                skillName.text = this.battleEngine.GetAbility(abilityId).Name;
                
                // A missing effect object is only logged. The wait below still needs
                // FinishSpecialAbility to be called.
                abilityObj.SetActive(true);
            }
            else ClientHandler.LogError("Couldn't find ability effect obj for hero's {0} effectid {1}!", this.BattleEngine.GetHeroDataId(casterIds[0]), this.battleEngine.GetAbility(abilityId).EffectId);

            // Display animation
            foreach (BattleHeroId casterId in casterIds) this.GetHeroObject(casterId).GetComponent<BattleHero>().ActivateSpecial();
            // The buttons are turned off while the effect plays.
            this.BattleBoard.DeactivateSpecialAbilityButtons();

            while (this.usingSpecialAbility) yield return null;

            this.ObjectCache.GetCachedObject("EffectPanel").SetActive(true);
            this.ObjectCache.GetCachedObject("ActionField").GetComponent<Canvas>().enabled = true;

            // TryGetValue sets abilityObj to null on a miss, which this check covers.
            if (abilityObj != null) abilityObj.SetActive(false);
        }
        
        /// <summary>
        /// Places caster copies into numbered slots of the effect object: the first caster goes to
        /// "Character", the second to "Character2", the third to "Character3".
        /// </summary>
        private void AddSpecialAbilityHeroes(GameObject abilityObj, BattleHeroId[] casterIds)
        {
            Transform abilityTr = abilityObj.transform;

            int index = 1;

            foreach (BattleHeroId casterId in casterIds)
            {
                HeroDataId heroDataId = this.battleEngine.GetHeroDataId(casterId);

                RectTransform parent;
                string objId = index > 1 ? Str.Format("Character{0}", index) : "Character";
                if (abilityTr.TryFindComponentInChildren<RectTransform>(objId, out parent))
                {
                    // Clears the slot of the hero shown there last time before adding the new one.
                    parent.DetachChildren();

                    GameObject heroObj;
                    if (this.BattleBoard.specialAttackHeroObjects.TryGetValue(casterId, out heroObj))
                    {
                        // With worldPositionStays false the copy keeps its local values, which are
                        // then reset to the slot's origin and unit scale.
                        heroObj.transform.SetParent(parent, false);
                        heroObj.transform.localPosition = Vector3.zero;
                        heroObj.transform.localScale = Vector3.one;

                        // Move sorting layer up
                        SkeletonAnimator skeleton;
                        if (heroObj.transform.TryFindComponentInChildren<SkeletonAnimator>("Skeleton", out skeleton))
                        {
                            Renderer heroRen = skeleton.GetComponent<Renderer>();
                            heroRen.sortingLayerID = LayerMask.NameToLayer("Default");
                            // Sorting order 41 lifts the hero's skeleton renderer above the
                            // effect's other drawn layers.
                            heroRen.sortingOrder = 41;
                        }

                        heroObj.SetActive(true);
                    }
                    else ClientHandler.LogWarning(abilityTr, "Couldn't find a character {0} prefab for ability '{1}' prefab!", casterId, abilityObj);
                }
                else ClientHandler.LogWarning(abilityTr, "Couldn't find a character parent for slot '{0}' in a special ability prefab", index);

                // The slot index advances even when a slot or hero is missing, so the casters
                // after it keep their numbered slots.
                index++;
            }
        }
        public void FinishSpecialAbility()
        {
            // Ends ActivateSpecialAbility's wait.
            this.usingSpecialAbility = false;
        }

        #endregion

        #region Damage
        /// <summary>
        /// Runs the hero's melee animation against the target monsters inline, so the pair ends
        /// when the animation does.
        /// </summary>
        public IEnumerator HandleEvent(MeleeAttackEvent e)
        {
            IEnumerable<BattleMonsterId> monsterIds = e.MonsterIds;
            BattleHero hero = this.GetHeroObject(e.HeroId).GetComponent<BattleHero>();
            IEnumerator routine = hero.MeleeAttackRoutine(monsterIds);
            
            while (routine.MoveNext()) yield return routine.Current;
        }

        public IEnumerator HandleEvent(DeactivateEvent e)
        {
            BattleHero hero = this.GetHeroObject(e.HeroId).GetComponent<BattleHero>();
            hero.Activate(BattleHero.ActiveState.Deactive);

            yield return null;
        }

        /// <summary>
        /// Spawns the ability's hit effect on every hero and monster it targets, or on the card
        /// field when it targets none. When asked, it then plays all the heroes' strength
        /// animations together.
        /// </summary>
        public IEnumerator HandleEvent(SpellCastEvent e)
        {
            foreach (BattleHeroId id in e.HeroIds)
            {
                GameObject heroObj = this.GetHeroObject(id);
                // The ability's HitEffectId gets the suffix "HitEffect" added in
                // InstantiateAbilityHitEffect.
                this.InstantiateAbilityHitEffect(heroObj, battleEngine.GetAbility(e.AbilityId).HitEffectId);
            }

            foreach (BattleMonsterId id in e.MonsterIds)
            {
                GameObject monsterObj = this.GetMonsterObject(id);
                this.InstantiateAbilityHitEffect(monsterObj, battleEngine.GetAbility(e.AbilityId).HitEffectId);
            }

            if (e.HeroIds.Length == 0 && e.MonsterIds.Length == 0)
            {
                InstantiateAbilityHitEffect(this.ObjectCache.GetCachedObject("CardField"), this.battleEngine.GetAbility(e.AbilityId).HitEffectId);
            }

            this.BattleBoard.RefreshHealth();
            this.RefreshAbilities();
            this.RefreshHeroTokens();

            if(e.RefreshStats)
            {
                List<IEnumerator> routines = new List<IEnumerator>();
                foreach(BattleHeroId id in e.HeroIds)
                {
                    routines.Add(this.HeroGatherStrength(id, this.BattleEngine.GetHeroMeleeAttackStrength(id)));
                }

                // All the strength animations advance together, and the handler waits until every
                // one has finished.
                IEnumerator routine = Coroutines.YieldAllConcurrent(routines);
                while(routine.MoveNext()) yield return routine.Current;
            }

            yield return null;
        }

        public IEnumerator HandleEvent(CastEndEvent e)
        {
            // When the cast ends the turn, the board and abilities are reset as they are after a
            // stand.
            if (e.EndTurn)
            {
                this.BattleBoard.ClearGameCards();
                this.BattleBoard.ResetMana();
                this.ResetAbilities(false);
            }

            this.RefreshHeroTokens();

            yield break;
        }

        public IEnumerator HandleEvent(DefendEvent e)
        {
            // Defending ends the turn like a cast; otherwise the other heroes' abilities are only
            // refreshed.
            if (e.EndTurn)
            {
                this.BattleBoard.ClearGameCards();
                this.BattleBoard.ResetMana();

                this.ResetAbilities(false);
            }
            else
            {
                this.RefreshAbilities();
            }

            this.RefreshHeroTokens();

            this.RefreshActors();

            // The defending hero is switched off for the rest of the turn.
            this.GetHeroObject(e.HeroId).GetComponent<BattleHero>().Activate(BattleHero.ActiveState.Deactive);

            yield return null;
        }


        public IEnumerator HandleEvent(HeroStatusChangeEvent e)
        {
            // Change icons after animations and wait a tiny bit for the next event (if there is one).
            while (PrequisitesRunning(e)) yield return null;

            // Adds or removes the hero's effect objects once prerequisites are done, then rebuilds
            // the player's combined icons.
            ClientHandler.Log("Hero Status Change");

            // Indexes heroObjects directly, so an unknown hero throws.
            GameObject heroObj = this.heroObjects[e.HeroId];
            if (e.Added != ActorStatus.None) this.AddStatusEffect(heroObj, e.Added);

            if (e.Removed != ActorStatus.None) this.RemoveStatusEffect(heroObj, e.Removed);

            this.RefreshPlayerStatusIcons();

            yield return null;
        }

        /// <summary>
        /// An empty routine still counts as a handler, so DispatchEvent logs no warning for this
        /// event.
        /// </summary>
        public IEnumerator HandleEvent(TokensAddedEvent e)
        {
            yield break;
        }

        /// <summary>
        /// An empty routine still counts as a handler, so DispatchEvent logs no warning for this
        /// event.
        /// </summary>
        public IEnumerator HandleEvent(HeroDamagedEvent e)
        {
            yield break;
        }

        public IEnumerator HandleEvent(HeroHealedEvent e)
        {
            // Heal Feedback
            GameObject heroObj = this.heroObjects[e.HeroId];

            // Shows the heal amount only when it is positive, with an offset of 10.
            if (e.Heal > 0) clientHandler.InstantiateFeedback(heroObj, FeedbackMessage.Heal, Str.Format("{0}", e.Heal), 10f);
            if (e.RefreshCombinedHealth) this.BattleBoard.RefreshHealth();

            yield return null;
        }

        public IEnumerator HandleEvent(HeroDiedEvent e)
        {
            GameObject heroObj = this.GetHeroObject(e.HeroId);
            heroObj.GetComponent<BattleHero>().Kill();
            // The dead hero's abilities are reset with exhaust set.
            this.ResetAbilities(e.HeroId, true);

            // Clears the chosen hero only when it is the one that died.
            if (this.CurrentHeroId.Equals((SelvitorId)e.HeroId)) this.CurrentHeroId = BattleHeroId.Empty;

            yield return null;
        }

        /// <summary>
        /// Only a crossing of zero changes the icons. A shield going from 0 to 4 adds the shielded
        /// icon, 4 to 0 removes it, and 5 to 3 changes nothing.
        /// </summary>
        public IEnumerator HandleEvent(HeroShieldChangedEvent e)
        {
            GameObject heroObj = this.heroObjects[e.HeroId];
            // The parent is resolved before waiting, and the icons change after the wait.
            Transform statusIconParent = heroObj.transform.FindRecursiveBreadthFirst("StatusIcons");

            // Change icons after animations and wait a tiny bit for the next event (if there is one).
            while (PrequisitesRunning(e)) yield return null;

            if(e.Shield > 0 && e.PrevShield <= 0)
            {
                this.AddStatusEffect(heroObj, ActorStatus.Shielded);

                // Clears all the hero's status icons before adding the shield icon, so the shield
                // icon is left alone there.
                statusIconParent.DespawnChildren();
                Transform skillIcon = ClientUtils.InstantiateStatusIcon(ActorStatus.Shielded);
                skillIcon.SetParent(statusIconParent);
                skillIcon.localScale = Vector3.one;
                skillIcon.localPosition = Vector3.zero;
            }
            else if(e.Shield <= 0 && e.PrevShield > 0)
            {
                this.RemoveStatusEffect(heroObj, ActorStatus.Shielded);
                statusIconParent.DespawnChildren();
            }
        }

        /// <summary>
        /// Checks the hand value against 21 before playing the strength animation.
        /// </summary>
        public IEnumerator HandleEvent(HeroBaseStrengthGivenEvent e)
        {
            // A hand of 18 gives about 0.86 and the animation plays. A hand of 22 gives about 1.05
            // and is only logged.
            float valueRatio = e.HandBestValue / 21f;
            if (valueRatio > 1 || valueRatio < 0)
            {
                ClientHandler.Log("Value out of range. Overcharge? ValueRatio: {0}", valueRatio);
                // An out-of-range value ends the handler without any animation.
                yield break;
            }

            IEnumerator routine = this.HeroGatherStrength(e);
            while (routine.MoveNext()) yield return routine.Current;
        }
        public IEnumerator HandleEvent(HeroStrengthComboBonusGivenEvent e)
        {
            // The strength animation and any stored card combo play together.
            List<IEnumerator> routines = new List<IEnumerator>();
            routines.Add(this.HeroGatherStrength(e));

            // Matches the key HandleEvent(CardComboEvent) stored for this hand index.
            string key = Str.Format("CardCombo.{0}", e.HandIndex);
            ComboEvent comboEvent;
            if (comboEvents.TryGetValue(key, out comboEvent))
            {
                CardComboEvent cardComboEvent = comboEvent as CardComboEvent;
                routines.Add(this.PlayComboEffects(cardComboEvent));
            }

            IEnumerator routine = Coroutines.YieldAllConcurrent(routines);
            while (routine.MoveNext()) yield return routine.Current;
        }

        public IEnumerator HandleEvent(HeroStrengthElementBonusGivenEvent e)
        {
            // Preview (Light Combines with Dark into Elements.Light | Elements.Dark)
            Elements finalElements = e.Elements;

            // Light alone or Dark alone is looked up as the combined Light | Dark value. So a
            // matching ElementComboEvent must have been stored with both flags set.
            if (finalElements == Elements.Light || finalElements == Elements.Dark) finalElements = Elements.Light | Elements.Dark;
            // Spawns the combo text first, unless it is already prepared or no combo is stored.
            this.PrepareElementCombo(finalElements, e.HandIndex);

            List<IEnumerator> routines = new List<IEnumerator>();
            routines.Add(this.HeroGatherStrength(e));

            // Built the same way PrepareElementCombo builds its key, so both reach the same stored
            // event.
            string key = Str.Format("ElementCombo.{0}.{1}", finalElements, e.HandIndex);
            ComboEvent comboEvent;
            if (comboEvents.TryGetValue(key, out comboEvent))
            {
                ElementComboEvent elementEvent = comboEvent as ElementComboEvent;
                routines.Add(this.PlayElementComboEffects(elementEvent));
            }

            IEnumerator routine = Coroutines.YieldAllConcurrent(routines);
            while (routine.MoveNext()) yield return routine.Current;
        }

        /// <summary>
        /// Plays the strength change carried by the event.
        /// </summary>
        public IEnumerator HeroGatherStrength(HeroStrengthChangedEvent e)
        {
            IEnumerator routine = this.HeroGatherStrength(e.HeroId, e.NewStrength);
            while (routine.MoveNext()) yield return routine.Current;
        }
        public IEnumerator HeroGatherStrength(BattleHeroId heroId, int newStrength)
        {
            // The preview refreshes first, then the hero's number rolls to the new strength.
            this.PreviewDamage();

            //Run gather strength
            RollingNumberData rollingData = new RollingNumberData(newStrength);
            BattleHero battleHero = this.GetHeroObject(heroId).GetComponent<BattleHero>();
            IEnumerator routine = battleHero.GatherStrength(rollingData);
            while (routine.MoveNext()) yield return routine.Current;
        }
        public IEnumerator HandleEvent(HeroForceComboBonusEvent e)
        {
            // Plays only the stored card combo's effects, with no strength change.
            string key = Str.Format("CardCombo.{0}", e.HandIndex);
            ComboEvent comboEvent;
            if (comboEvents.TryGetValue(key, out comboEvent))
            {
                CardComboEvent cardCombo = comboEvent as CardComboEvent;
                IEnumerator routine = this.PlayComboEffects(cardCombo);
                while (routine.MoveNext()) yield return routine.Current;
            }
        }
        /// <summary>
        /// Shows the strength multiplier over the card field. Total 30 over plain 20 reads "x1.5",
        /// and 20 over 20 reads "x1". A plain strength of zero or less, or a non-positive result,
        /// shows the no-activation text instead.
        /// </summary>
        public IEnumerator HandleEvent(HeroPostStrengthUpdateEvent e)
        {
            // The division comes before the check, and a zero plain strength gives a float
            // infinity or NaN. The check below catches that case through TotalPlainStrength.
            float totalMultiplier = ((float)e.TotalStrength / (float)e.TotalPlainStrength);
            if (e.TotalPlainStrength <= 0 || totalMultiplier <= 0)
            {
                // The feedback object is instantiated from the prefab, not taken from a pool.
                GameObject prefab = clientHandler.GetAsset<GameObject>("NoActivationFeedbackText", "Effects/FeedbackEffects/FeedbackMessages/");
                RectTransform feedback = UnityEngine.Object.Instantiate(prefab).GetComponent<RectTransform>();
                feedback.SetParent(battleBoard.EffectPanel.FindRecursiveBreadthFirst("TopEffects"), false);
                feedback.position = battleBoard.CardField.position;
            }
            else
            {
                GameObject multiplierFeedbackPrefab = clientHandler.GetAsset<GameObject>("MultiplierFeedbackText", "Effects/FeedbackEffects/FeedbackMessages/");
                RectTransform multiplierFeedback = UnityEngine.Object.Instantiate(multiplierFeedbackPrefab).GetComponent<RectTransform>();
                // One optional decimal: a ratio of 1.5 prints as "x1.5".
                multiplierFeedback.GetComponent<TextProxy>().Text = Str.Format("x{0:0.#}", totalMultiplier);
                multiplierFeedback.SetParent(battleBoard.EffectPanel.FindRecursiveBreadthFirst("TopEffects"), false);
                multiplierFeedback.position = battleBoard.CardField.position;
            }

            yield break;
        }
        #endregion

        #region Combinations
        /// <summary>
        /// Spawns the "n Card Combo!" text over the card field for a combo already stored under
        /// this hand index, for example "5 Card Combo!".
        /// </summary>
        public void PrepareCombo(Card card, int handIndex)
        {
            var board = this.BattleBoard;

            string key = Str.Format("CardCombo.{0}", handIndex);
            ComboEvent comboEvent;
            // Nothing is spawned until HandleEvent(CardComboEvent) has stored the combo.
            if (!this.comboEvents.TryGetValue(key, out comboEvent)) return;

            // Spawn clone
            Transform effectObj = PoolManager.Pools["GameCardEffects"].Spawn("ComboFeedbackText01");
            RectTransform effect = effectObj.GetComponent<RectTransform>();
            effect.SetParent(board.CardField, false);
            effect.localScale = Vector3.one;

            Animator effectAnimator = effect.GetComponent<Animator>();
            effect.GetComponent<TextProxy>().Text = Str.Format("{0}", handIndex) + " Card Combo!";

            // Dictionary.Add throws on a second entry, so each combo may be prepared only once
            // before PlayComboEffects or ClearCombos removes it.
            this.comboAnimators.Add(comboEvent, effectAnimator);
        }
        public void PrepareElementCombo(Elements elements, int handIndex)
        {
            var board = this.BattleBoard;

            // The elements given here must already be merged the way
            // HeroStrengthElementBonusGivenEvent merges them.
            string key = Str.Format("ElementCombo.{0}.{1}", elements, handIndex);
            ComboEvent comboEvent;
            if (!this.comboEvents.TryGetValue(key, out comboEvent))
            {
                return;
            }

            // Prevents the duplicate-key throw when the same element combo is prepared twice.
            if (this.comboAnimators.ContainsKey(comboEvent)) return;

            ElementComboEvent elementCombo = comboEvent as ElementComboEvent;

            // Spawn clone
            Transform effectObj = PoolManager.Pools["GameCardEffects"].Spawn("ElementComboFeedbackText01");
            RectTransform effect = effectObj.GetComponent<RectTransform>();
            effect.SetParent(board.CardField, false);
            effect.localScale = Vector3.one;

            Animator effectAnimator = effect.GetComponent<Animator>();
            TextProxy effectText = effect.GetComponent<TextProxy>();
            // Reads, for example, "3 Element Combo!", tinted with the combo's element colour.
            effectText.Text = Str.Format("{0}", elementCombo.ElementCount) + " Element Combo!";
            effectText.Color = ClientUtils.GetElementColor(elementCombo.Elements);

            this.comboAnimators.Add(comboEvent, effectAnimator);
        }

        /// <summary>
        /// Combo text animators, keyed by the combo event that spawned them. PlayComboEffects and
        /// PlayElementComboEffects remove entries, and ClearCombos empties it.
        /// </summary>
        private Dictionary<ComboEvent, Animator> comboAnimators = new Dictionary<ComboEvent, Animator>();
        /// <summary>
        /// The card's combo effect plays even when no text was prepared. Sound and text only play
        /// when PrepareCombo spawned a text for this event.
        /// </summary>
        public IEnumerator PlayComboEffects(CardComboEvent e)
        {
            // Card Animations
            int index = e.HandIndex;
            Deck deck = this.Deck;

            GameCard gameCard = deck.GetCurrentCard(index);
            // An empty hand slot ends the routine before any effect plays.
            if (gameCard == null) yield break;

            gameCard.PlayComboEffect();

            Animator effectAnimator;
            // No prepared text means no sound or text animation.
            if (!this.comboAnimators.TryGetValue(e, out effectAnimator)) yield break;

            // Sound
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("CardCombo", 1f, null, 0f, Str.Format("CardCombo{0}", Mathf.Min(e.HandIndex - 3, 6)));

            // Animation
            effectAnimator.SetTrigger("Disappear");

            // Destroying after one second gives the "Disappear" animation time to play.
            UnityEngine.Object.Destroy(effectAnimator.gameObject, 1f);

            // The animator is removed at once, so ClearCombos won't destroy it a second time.
            this.comboAnimators.Remove(e);
        }

        public IEnumerator PlayElementComboEffects(ElementComboEvent e)
        {
            Animator effectAnimator;
            // Only a prepared text gets its disappear animation.
            if (!this.comboAnimators.TryGetValue(e, out effectAnimator)) yield break;

            // Animation
            effectAnimator.SetTrigger("Disappear");
            UnityEngine.Object.Destroy(effectAnimator.gameObject, 1f);

            this.comboAnimators.Remove(e);
        }

        // Clear Combos from previous hand.
        public void ClearCombos()
        {
            // Destroys every combo text still showing, without waiting for its animation.
            foreach (Animator animator in this.comboAnimators.Values) UnityEngine.Object.Destroy(animator.gameObject);

            comboAnimators.Clear();
        }

        /// <summary>
        /// Combo events stored by hand index until a strength event plays them. Keys look like
        /// "CardCombo.5". Entries are read but not removed, and the dictionary is cleared at room
        /// start and when a new hand can be dealt.
        /// </summary>
        private Dictionary<string, ComboEvent> comboEvents = new Dictionary<string, ComboEvent>();
        public IEnumerator HandleEvent(CardComboEvent e)
        {
            // Add as a future event, to be played when the HeroStrenghtEvent entails
            this.comboEvents.Add(Str.Format("CardCombo.{0}", e.HandIndex), e);

            // Uses Dictionary.Add, so a second combo for the same hand index before the next clear
            // throws ArgumentException.
            yield break;
        }

        public IEnumerator HandleEvent(ElementComboEvent e)
        {
            // Add as a future event, to be played when the HeroStrenghtEvent entails
            this.comboEvents.Add(Str.Format("ElementCombo.{0}.{1}", e.Elements, e.HandIndex), e);

            // Uses Dictionary.Add, so a second combo for the same elements and hand index before
            // the next clear throws ArgumentException.
            yield break;
        }
        #endregion

        #region Monster Attacks

        /// <summary>
        /// Spaces out monster turns: waits until MonsterTurnDelay has passed since the previous
        /// monster's start. monsterTurnStarts is cleared on each opponent turn; a monster's later
        /// start replaces its earlier one, as the next opponent turn may be handled before it.
        /// </summary>
        public IEnumerator HandleEvent(MonsterPreTurnEvent e)
        {
            // Hides this monster's damage preview before its turn.
            this.ResetDamagePreview(e.MonsterId);

            float previousMonsterStartTime;
            // The first monster has no previous entry and starts at once. With a delay of 0.5 and
            // the previous monster started at 10.0, this one waits until 10.5.
            if(monsterTurnStarts.TryGetValue(e.PreviousMonsterId, out previousMonsterStartTime))
            {
                while(Time.time < previousMonsterStartTime + clientHandler.TemporaryVariables.MonsterTurnDelay) yield return null;
            }

            // Records when this monster's turn began, for the monster after it.
            monsterTurnStarts[e.MonsterId] = Time.time;
        }

        // Monster Attacks
        public IEnumerator HandleEvent(MonsterPrepareAttackEvent e)
        {
            // Indexes monsterObjects directly, so the monster must still be present.
            GameObject monsterObj = this.monsterObjects[e.MonsterId];
            BattleMonster battleMonster = monsterObj.GetComponent<BattleMonster>();

            // MonsterAttackEvent waits for this flag to fall back to false, which this class never
            // does itself.
            battleMonster.IsAttacking = true;

            AbilityDataId monsterAbilityId = this.BattleEngine.GetMonsterMeleeAbilityId(e.MonsterId);
            if(this.BattleEngine.GetAbility(monsterAbilityId).AttackType == AttackType.Spell)
            {
            }

            // One step passes before the handler ends.
            yield return null;
        }

        /// <summary>
        /// Plays the monster's attack, waits for the hit moment, then spawns a damage number on
        /// each hero and moves the player bar's preview sub-bars down by the total damage. The main
        /// bar fills later, in PostOpponentTurnEvent.
        /// </summary>
        public IEnumerator HandleEvent(MonsterAttackEvent e)
        {
            GameObject monsterObj = this.monsterObjects[e.MonsterId];
            BattleMonster battleMonster = monsterObj.GetComponent<BattleMonster>();
            Animator animator = monsterObj.GetComponent<Animator>();

            AbilityDataId monsterAbilityId = this.BattleEngine.GetMonsterMeleeAbilityId(e.MonsterId);
            // A spell ability charges and uses the "SpellAttack" trigger and spell sounds. Every
            // other attack type plays the plain "Attack" trigger.
            if(this.BattleEngine.GetAbility(monsterAbilityId).AttackType == AttackType.Spell)
            {
                monsterObj.GetComponent<BattleMonster>().ChargeAttack();
                animator.SetTrigger("SpellAttack");

                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AttackSpell", 1f, 1f, 1f);
                // The element sound variation is named "Elemental" followed by the monster's
                // elements.
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AttackElement", 1f, 1f, 1f, Str.Format("Elemental{0}", this.battleEngine.GetMonsterElements(e.MonsterId)));
            }
            else
            {
                animator.SetTrigger("Attack");

                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("MonsterAttack", 1f, 1f, 1f);
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AttackElement", 1f, 1f, 1f, Str.Format("Elemental{0}", this.battleEngine.GetMonsterElements(e.MonsterId)));
            }

            // Wait to hit
            while (battleMonster.IsAttacking)
            {
                // Waits until the monster clears IsAttacking, the moment its attack lands.
                yield return null;
            }

            // Filter
            string hitEffectId = this.BattleEngine.GetMonsterHitEffectId(e.MonsterId);
            // Adds the suffix only when it is missing: "Fire" becomes "FireHitEffect", and
            // "FireHitEffect" stays as it is.
            if (!hitEffectId.Contains("HitEffect")) hitEffectId = Str.Format("{0}HitEffect", hitEffectId);

            BattleHeroId[] heroIds = e.HeroIds.ToArray();
            int[] damages = e.Damages.ToArray();
            AbilityEffectiveness[] effectivenesses = e.Effectivenesses.ToArray();

            // HeroIds, Damages and Effectivenesses are parallel by index, so the other two must be
            // at least as long as the first.
            for (int i = 0; i < heroIds.Length;i++)
            {
                BattleHeroId heroId = heroIds[i];
                int damage = damages[i];
                AbilityEffectiveness effectiveness = effectivenesses[i];

                GameObject heroObj = this.GetHeroObject(heroId);
                RectTransform hitEffect;
                // A hero whose hit effect can't be spawned gets no damage number.
                if (!clientHandler.EffectHandler.TryInstantiateEffect(out hitEffect, heroObj, Effect.HitEffect, hitEffectId, false)) continue;

                Text damageText           = hitEffect.FindRecursiveBreadthFirst("DamageText").GetComponent<Text>();
                Text elementDamageText    = hitEffect.FindRecursiveBreadthFirst("ElementDamageText").GetComponent<Text>();

                switch (effectiveness)
                {
                    case AbilityEffectiveness.Good:
                    // An effective hit splits the number into base and element parts: 27 damage
                    // shows a base of (int)(27 / 1.35) = 20 and an element part of 7.
                    int baseDamage = (int)(damage / 1.35f);
                    damageText.color = Color.red;

                    damageText.text            = Str.Format("{0}", baseDamage);
                    elementDamageText.text     = Str.Format("{0}", damage - baseDamage);
                    elementDamageText.color = ClientUtils.GetElementColor(this.BattleEngine.GetMonsterElements(e.MonsterId));
                    elementDamageText.gameObject.SetActive(true);
                    break;

                    case AbilityEffectiveness.Neutral:
                    damageText.text     = Str.Format("{0}", damage);
                    damageText.color = Color.red;
                    elementDamageText.gameObject.SetActive(false);
                    break;

                    case AbilityEffectiveness.Bad:
                    // A resisted hit shows the full damage in grey, without an element part.
                    damageText.text     = Str.Format("{0}", damage);
                    damageText.color = Color.grey;
                    elementDamageText.gameObject.SetActive(false);
                    break;
                    default:
                     break;
                }
            }

            // Flash overlay effect
            FlashScreen();

            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("HeroHit");

            int totalDamage = 0;
            foreach (int damage in e.Damages) totalDamage += damage;

            // A preview of how far the player bar will drop before it actually fills.
            ProgressBar healthBar = this.BattleBoard.PlayerHealthBar;
            int maxHealth = this.battleEngine.CombinedMaxHealth;
            // With a combined maximum of 400 and hits of 30 and 50, the ratio is 0.2.
            float ratioDecrease = (float)totalDamage / maxHealth;
            // A visible sub-bar 0 means earlier hits this turn already lowered the preview, so the
            // new drop starts from there instead of from the main fill.
            float prevRatio = healthBar.SubBars[0].IsVisible ? healthBar.SubBars[0].CurrentFill : healthBar.FillAmount;
            healthBar.SetSubBarFill(0,prevRatio-ratioDecrease);
            // From a fill of 0.75, sub-bar 0 goes to 0.55 and sub-bar 1 marks 0.75.
            healthBar.SetSubBarFill(1,healthBar.FillAmount);
        }

        /// <summary>
        /// Flashes the red overlay for monster attacks. The overlay is created on first use and
        /// reused afterwards.
        /// </summary>
        public void FlashScreen()
        {
            if (this.attackFlashOverlay == null)
            {
                GameObject prefab = clientHandler.GetAsset<GameObject>("EnemyAttackScreenOverlayEffect", "Effects/AttackEffects/");
                // Kept in attackFlashOverlay, so later flashes only set the trigger.
                this.attackFlashOverlay = UnityEngine.Object.Instantiate(prefab);

                Transform overlayPanel = this.BattleBoard.transform.FindRecursiveBreadthFirst("OverlayEffects");
                RectTransform overlayRect = this.attackFlashOverlay.GetComponent<RectTransform>();
                overlayRect.SetParent(overlayPanel);
                overlayRect.localScale = Vector3.one;

                overlayRect.anchoredPosition = Vector2.zero;
                overlayRect.localPosition = (Vector3)Vector2.zero;
                // With a zero sizeDelta the overlay matches its anchor rectangle inside
                // "OverlayEffects".
                overlayRect.sizeDelta = Vector2.zero;
            }

            this.attackFlashOverlay.GetComponentInChildren<Animator>().SetTrigger("Flash");
        }

        // Monster Skills
        public IEnumerator HandleEvent(MonsterSpecialAbilityEvent e)
        {
            // Plays a monster skill: charge and "SpecialSkillAttack", a wait for the hit, an
            // optional self effect under the monster's "Effects", then the skill's hit effect on
            // every target hero and monster.
            ClientHandler.Log("Monster {0} used special ability {1}", e.MonsterId, e.SpecialAbility);

            GameObject monsterObj = this.monsterObjects[e.MonsterId];
            BattleMonster battleMonster = monsterObj.GetComponent<BattleMonster>();
            Animator animator = monsterObj.GetComponent<Animator>();

            // Filter
            BattleHeroId[] heroIds = e.TargetHeroIds.ToArray();
            BattleMonsterId[] monsterIds = e.TargetMonsterIds.ToArray();

            // Play Animation.
            battleMonster.IsAttacking = true;

            monsterObj.GetComponent<BattleMonster>().ChargeAttack();
            animator.SetTrigger("SpecialSkillAttack");

            // Skills that hit heroes use attack sounds, and the others the spell sound.
            if (heroIds.Length > 0)
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("MonsterAttack", 1f, 1f, 1f);
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AttackElement", 1f, 1f, 1f, Str.Format("Elemental{0}", this.battleEngine.GetMonsterElements(e.MonsterId)));
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AttackSpell");
            }

            while (battleMonster.IsAttacking) yield return null;

            // Instantiate self hit effect
            string selfHitEffectId = this.BattleEngine.GetMonsterSkillSelfHitEffectId(e.MonsterId);
            // The self effect is optional. A null or empty id spawns nothing.
            if (!string.IsNullOrEmpty(selfHitEffectId))
            {
                if (!selfHitEffectId.Contains("HitEffect")) selfHitEffectId = Str.Format("{0}HitEffect", selfHitEffectId);

                Transform effectParent = monsterObj.transform.FindRecursiveBreadthFirst("Effects");
                this.clientHandler.EffectHandler.InstantiateEffect(monsterObj, Effect.HitEffect, selfHitEffectId, false, effectParent);
            }


            // Instantiate hit effects
            string hitEffectId    = this.BattleEngine.GetMonsterSkillHitEffectId(e.MonsterId);

            // A null id ends the handler with a warning, and no target gets an effect.
            if (hitEffectId == null)
            {
                ClientHandler.LogWarning("Monster {0} used special ability {1} but doesn't have a hit effect for it!", e.MonsterId, e.SpecialAbility);
                yield break;
            }
            if (!hitEffectId.Contains("HitEffect")) hitEffectId = Str.Format("{0}HitEffect", hitEffectId);

            for (int i = 0; i < heroIds.Length;i++)
            {
                BattleHeroId heroId = heroIds[i];
                GameObject heroObj = this.GetHeroObject(heroId);
                this.clientHandler.EffectHandler.InstantiateEffect(heroObj, Effect.HitEffect, hitEffectId, false);
            }

            for(int i = 0;i<monsterIds.Length;i++)
            {
                BattleMonsterId monsterId = monsterIds[i];
                GameObject mObj = this.GetMonsterObject(monsterId);

                Transform effectParent = mObj.transform.FindRecursiveBreadthFirst("Effects");
                this.clientHandler.EffectHandler.InstantiateEffect(mObj, Effect.HitEffect, hitEffectId, false, effectParent);
            }
        }

        /// <summary>
        /// Shows a monster's damage. Its bar updates, feedback appears on its fake copy and the
        /// monster plays its damage reaction. Damage cut by defence hooks the defence animation
        /// onto the bar's fill, and an unshielded skill hit on a survivor refreshes the preview
        /// once the bar has settled.
        /// </summary>
        public IEnumerator HandleEvent(MonsterDamagedEvent e)
        {
            // Skill hits drop the preview sub-bars at once, because they are not a previewed melee
            // hit.
            if(e.WasSkillAttack) this.HideMonsterSubBars(e.MonsterId,true);

            GameObject monsterObj = this.GetMonsterObject(e.MonsterId);
            GameObject fakeMonsterObj = this.GetFakeMonsterObject(e.MonsterId);

            this.RefreshMonster(e.MonsterId, e.NewHealth);

            FeedbackMessage message = FeedbackMessage.Damage;
            switch (e.Effectiveness)
            {
                // Good effectiveness shows a critical hit, Bad shows a resisted hit, and anything
                // else shows plain damage.
                case AbilityEffectiveness.Good:     message = FeedbackMessage.CriticalHit; break;
                case AbilityEffectiveness.Bad:      message = FeedbackMessage.ResistantHit; break;
            }
            // The feedback sits half the copy's height above its centre.
            clientHandler.InstantiateFeedback(fakeMonsterObj, message, Str.Format("{0}", e.TrueDamage), e.Elements,true,fakeMonsterObj.GetComponent<RectTransform>().sizeDelta.y/2f);

            monsterObj.GetComponent<BattleMonster>().Damage();

            // TrueDamage below Damage means defence absorbed part of the hit.
            if (e.TrueDamage < e.Damage)
            {
                // Only shields break.
                EventProgressBar healthBar = monsterObj.transform.FindRecursiveBreadthFirst(this.BattleEngine.GetMonsterType(e.MonsterId) == MonsterType.Normal ? "HealthBar" : "BossHealthBar").GetComponent<EventProgressBar>();

                // Only one pending defence event per bar, so several shielded hits in a row
                // trigger the animation once.
                if (healthBar.Events.Count == 0)
                {
                    EventProgressBar.ProgressBarEvent pE = new EventProgressBar.ProgressBarEvent();
                    // The bar calls OnMonsterDefence by name with these two arguments once it
                    // finishes filling. A skill hit passes false, which refreshes the preview
                    // instead of playing the shield trigger.
                    pE.Init(0f, this, "OnMonsterDefence", new object[] { e.MonsterId, !e.WasSkillAttack }, EventProgressBar.ProgressBarEvent.Trigger.Finish);
                    pE.DestroyOnTrigger = true;
                    healthBar.Events.Add(pE);
                }
            }
            else if(e.WasSkillAttack && e.NewHealth > 0)
            {
                // The preview is refreshed only for the monster the info panel shows. With no
                // panel shown, it refreshes for the first live monster, the same one PreviewDamage
                // defaults to.
                if((SelvitorId)monsterInfoId == (SelvitorId)e.MonsterId || ((SelvitorId)monsterInfoId == (SelvitorId)BattleMonsterId.Empty && this.battleEngine.LiveMonsters.Count() > 0 && (SelvitorId)e.MonsterId == (SelvitorId)this.battleEngine.LiveMonsters.ElementAt(0)))
                {
                    // Update damage previews
                    EventProgressBar healthBar = monsterObj.transform.FindRecursiveBreadthFirst(this.BattleEngine.GetMonsterType(e.MonsterId) == MonsterType.Normal ? "HealthBar" : "BossHealthBar").GetComponent<EventProgressBar>();
                    
                    while(healthBar.Filling) yield return null;

                    // Runs once the bar has stopped filling, so the preview starts from the new
                    // health.
                    this.PreviewDamage(e.MonsterId);
                }
            }
        }

        /// <summary>
        /// The bar event's callback after a shielded hit. With enableShield the defence bar plays
        /// "Trigger"; otherwise the preview is rebuilt a second after the bar stops filling.
        /// </summary>
        public void OnMonsterDefence(BattleMonsterId monsterId, bool enableShield)
        {
            GameObject monsterObj = this.GetMonsterObject(monsterId);
            ProgressBar healthBar = monsterObj.transform.FindRecursiveBreadthFirst(this.BattleEngine.GetMonsterType(monsterId) == MonsterType.Normal ? "HealthBar" : "BossHealthBar").GetComponent<ProgressBar>();
            Transform defenceBar = healthBar.transform.FindRecursiveBreadthFirst("DefenceBar");
            Animator animator = defenceBar.GetComponent<Animator>();
            animator.ResetTrigger("Hide");
            // Clears any pending Hide or Show so they don't override this outcome.
            animator.ResetTrigger("Show");

            if (enableShield)
            {
                animator.SetTrigger("Trigger");
            }
            else
            {
                // Started on the bar's own MonoBehaviour, so Unity runs it and its WaitForSeconds
                // really waits.
                healthBar.StartCoroutine(PreviewAfterFill(healthBar, 1f));
            }
        }
        private IEnumerator PreviewAfterFill(ProgressBar pb, float seconds)
        {
            // Checks again at the end of each frame until the fill animation stops.
            while(pb.Filling) { yield return new WaitForEndOfFrame(); }

            yield return new WaitForSeconds(seconds);

            // Rebuilds the preview for the monster in the info panel, or for the default target.
            this.PreviewDamage();
        }

        /// <summary>
        /// Shows a monster heal on its fake copy once that copy has stopped attacking and the
        /// prerequisites are done.
        /// </summary>
        public IEnumerator HandleEvent(MonsterHealedEvent e)
        {
            GameObject monsterObj = this.GetFakeMonsterObject(e.MonsterId);
            BattleMonster battleMonster = monsterObj.GetComponent<BattleMonster>();
            while (battleMonster.IsAttacking || this.PrequisitesRunning(e)) yield return null;

            // The real monster's bar refreshes from the engine's current health.
            this.RefreshMonster(e.MonsterId);

            // Offset of 60 above the copy.
            if (monsterObj != null) clientHandler.InstantiateFeedback(monsterObj, FeedbackMessage.Heal, Str.Format("{0}", e.Amount), 60f);
        }

        /// <summary>
        /// Kills a monster: it plays its death with the reward info, waits for the death to finish,
        /// despawns the pooled effects on both of its objects and destroys them a tenth of a second
        /// later. Their dictionary keys stay, and from then on those entries compare equal to null.
        /// </summary>
        public IEnumerator HandleEvent(MonsterDiedEvent e)
        {
            BattleClient battleClient = clientHandler.BattleClient;

            // Assigning Empty through the property hides the monster info panel.
            if (CurrentMonsterId.Equals((SelvitorId)e.MonsterId)) CurrentMonsterId = BattleMonsterId.Empty;

            GameObject monsterObj = GetMonsterObject(e.MonsterId);
            GameObject fakeMonsterObj = battleClient.GetFakeMonsterObject(e.MonsterId);
            BattleMonster battleMonster = monsterObj.GetComponent<BattleMonster>();

            // The death animation takes the capture flag, dungeon rewards and reward type.
            battleMonster.Die(e.Captured, e.DungeonRewards, e.RewardType);

            switch (this.battleEngine.GetMonsterType(e.MonsterId))
            {
                case MonsterType.None: break;
                case MonsterType.Normal: break;
                case MonsterType.EarlyBoss: break;
                case MonsterType.MidBoss: break;
                case MonsterType.Boss: break;
            }

            // Wait till dying is finished.
            while (battleMonster.DeathPending) yield return null;

            // The real monster and its fake copy get the same cleanup, each keeping its own root.
            PooledInstance[] pooledObjects;

            pooledObjects = monsterObj.GetComponentsInChildren<PooledInstance>();
            foreach (PooledInstance pooledObj in pooledObjects)
            {
                if (pooledObj.gameObject == monsterObj) continue;

                pooledObj.Despawn();
            }

            pooledObjects = fakeMonsterObj.GetComponentsInChildren<PooledInstance>();
            foreach (PooledInstance pooledObj in pooledObjects)
            {
                if (pooledObj.gameObject == fakeMonsterObj) continue;

                pooledObj.Despawn();
            }

            // Remove mob specific effects.
            monsterObj.transform.FindRecursiveBreadthFirst("Effects").DespawnChildren();
            fakeMonsterObj.transform.FindRecursiveBreadthFirst("Effects").DespawnChildren();

            // The short delay lets the despawns above finish before the objects go.
            UnityEngine.Object.Destroy(monsterObj, .1f);
            UnityEngine.Object.Destroy(fakeMonsterObj, .1f);
        }

        public IEnumerator HandleEvent(MonsterStatusChangeEvent e)
        {
            // Adds or removes effect objects for each changed status flag, then refreshes the
            // monster's icons.
            GameObject monsterObj = this.GetMonsterObject(e.MonsterId);
            if (e.Added != ActorStatus.None)
            {
                this.AddStatusEffect(monsterObj, e.Added);
                // Enraged has its own sound as soon as it is among the added flags.
                if(e.Added.IsFlagSet(ActorStatus.Enraged)) DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("MonsterEnraged");
            }

            if (e.Removed != ActorStatus.None) this.RemoveStatusEffect(monsterObj, e.Removed);

            monsterObj.GetComponent<BattleMonster>().RefreshMonsterStatusIcons();

            yield break;
        }

        /// <summary>
        /// Spawns the "ResistedEffect" under the monster's "Effects", showing the icon of the
        /// status it resisted.
        /// </summary>
        public IEnumerator HandleEvent(MonsterResistedEvent e)
        {
            GameObject monsterObj = this.GetMonsterObject(e.MonsterId);
            Transform parent = monsterObj.transform.FindRecursiveBreadthFirst("Effects");

            GameObject resistedPrefab = clientHandler.GetAsset<GameObject>("ResistedEffect", "Effects/Abilities/");
            Transform resisted = UnityEngine.Object.Instantiate(resistedPrefab).transform;
            Image icon = resisted.FindRecursiveBreadthFirst("SkillIcon").FindRecursiveBreadthFirst("Icon").GetComponent<Image>();

            // The icon sprite is named after the status, for example "ShieldedStatusIcon".
            icon.sprite = clientHandler.GetAsset<Sprite>(Str.Format("{0}StatusIcon", e.ResistedStatus), "Abilities/SkillIcons/");
            resisted.SetParent(parent);
            resisted.position = parent.position;
            resisted.localScale = Vector3.one;

            // Takes the parent's layer so the same camera culling applies as to the monster it
            // sits on.
            resisted.gameObject.layer = parent.gameObject.layer;

            yield break;
        }

        public IEnumerator HandleEvent(DungeonRewardsChangeEvent e)
        {
            // Shows the updated reward totals in the top menu.
            this.BattleBoard.RefreshTopMenuStats(e.DungeonRewards,true);

            yield return null;
        }

        #endregion

        #region Refresh
        public void RefreshActors()
        {
            this.RefreshHeroes();
            this.RefreshMonsters();
        }

        /// <summary>
        /// Refreshes every hero's ability info.
        /// </summary>
        public void RefreshHeroes()
        {
            foreach (BattleHeroId heroId in this.battleEngine.Heroes)
            {
                this.RefreshAbilities(heroId);
            }
        }

        /// <summary>
        /// Refreshes every live monster. Ones without an object are skipped.
        /// </summary>
        public void RefreshMonsters()
        {
            foreach (BattleMonsterId monsterId in battleEngine.LiveMonsters)
            {
                this.RefreshMonster(monsterId);
            }
        }

        /// <summary>
        /// Missing or destroyed objects are skipped, so this is safe to call for dead ids.
        /// </summary>
        public void RefreshMonster(BattleMonsterId monsterId)
        {
            GameObject monsterObj = GetMonsterObject(monsterId);
            if (monsterObj != null) monsterObj.GetComponent<BattleMonster>().RefreshMonster();
        }
        /// <summary>
        /// Like the overload without health, but shows the given health instead of reading it.
        /// </summary>
        public void RefreshMonster(BattleMonsterId monsterId, int health)
        {
            GameObject monsterObj = GetMonsterObject(monsterId);
            if (monsterObj != null) monsterObj.GetComponent<BattleMonster>().RefreshMonster(health);
        }

        /// <summary>
        /// With the default All every hero refreshes. Otherwise only heroes whose elements equal
        /// the filter exactly are refreshed, so a Fire | Water hero is skipped for Fire.
        /// </summary>
        public void RefreshHeroTokens(Elements element = Elements.All)
        {
            // Refresh heroes separately
            BattleHeroId[] heroIds = this.battleEngine.Heroes.ToArray();

            foreach (BattleHeroId heroId in heroIds)
            {
                if (element != Elements.All && this.battleEngine.GetHeroElements(heroId) != element) continue;

                GameObject heroObj = this.GetHeroObject(heroId);
                BattleHero hero = heroObj.GetComponent<BattleHero>();

                hero.RefreshTokens();
            }
        }
        /// <summary>
        /// The same element filter as RefreshHeroTokens, but it resets tokens instead of refreshing
        /// them.
        /// </summary>
        public void ResetHeroTokens(Elements element = Elements.All)
        {
            // Refresh heroes separately
            BattleHeroId[] heroIds = this.battleEngine.Heroes.ToArray();

            foreach (BattleHeroId heroId in heroIds)
            {
                if (element != Elements.All && this.battleEngine.GetHeroElements(heroId) != element) continue;

                GameObject heroObj = this.GetHeroObject(heroId);
                BattleHero hero = heroObj.GetComponent<BattleHero>();

                hero.ResetTokens();
            }
        }

        /// <summary>
        /// Refreshes ability info for every hero.
        /// </summary>
        public void RefreshAbilities()
        {
            BattleHeroId[] heroIds = this.battleEngine.Heroes.ToArray();
            this.RefreshAbilities(heroIds);
        }

        public void RefreshAbilities(BattleHeroId[] heroIds)
        {
            foreach (BattleHeroId heroId in heroIds)
            {
                this.RefreshAbilities(heroId);
            }
        }
        public void RefreshAbilities(BattleHeroId heroId)
        {
            GameObject heroObj = this.GetHeroObject(heroId);
            BattleHero hero = heroObj.GetComponent<BattleHero>();
            hero.RefreshAbilityInfo();
        }

        /// <summary>
        /// exhaust is passed through to each hero's ResetAbilityInfo, and RequireForce is set from
        /// requireForce, which defaults to false.
        /// </summary>
        public void ResetAbilities(BattleHeroId[] heroIds, bool exhaust, bool requireForce = false)
        {
            foreach (BattleHeroId heroId in heroIds)
            {
                this.ResetAbilities(heroId, exhaust, requireForce);
            }
        }
        public void ResetAbilities(BattleHeroId heroId, bool exhaust, bool requireForce = false)
        {
            BattleHero hero = this.GetHeroObject(heroId).GetComponent<BattleHero>();
            
            // The info is reset before the force flag is set.
            hero.ResetAbilityInfo(exhaust);
            hero.RequireForce = requireForce;
        }

        /// <summary>
        /// Resets every hero. OnManabarFull calls it with both flags true.
        /// </summary>
        public void ResetAbilities(bool exhaust, bool requireForce = false)
        {
            BattleHeroId[] heroIds = this.battleEngine.Heroes.ToArray();
            this.ResetAbilities(heroIds, exhaust, requireForce);
        }

        /// <summary>
        /// Rebuilds the player's status icons from the union of all heroes' statuses, one icon per
        /// flag. One hero Shielded and another Shielded | Enraged give two icons.
        /// </summary>
        private void RefreshPlayerStatusIcons()
        {
            Transform statusIconParent = this.ObjectCache.GetCachedObject("Player.StatusIcons").transform;
            // Old icons go back to the pool before the new set is built.
            statusIconParent.DespawnChildren();

            ActorStatus actorActorStatus = ActorStatus.None;
            foreach (BattleHeroId heroId in this.BattleEngine.Heroes)
            {
                // Flags are combined with OR, so a status shared by several heroes shows once.
                actorActorStatus |= this.BattleEngine.GetActorStatus(heroId);
            }

            foreach (ActorStatus actorStatus in actorActorStatus.Enumerate())
            {
                if (actorStatus == ActorStatus.None) continue;

                Transform skillIcon = ClientUtils.InstantiateStatusIcon(actorStatus);
                skillIcon.SetParent(statusIconParent);
                skillIcon.localScale = Vector3.one;
                skillIcon.localPosition = Vector3.zero;
            }
        }

        private void ResetPlayerStatusIcons()
        {
            Transform statusIconParent = this.ObjectCache.GetCachedObject("Player.StatusIcons").transform;
            statusIconParent.DespawnChildren();
        }
        #endregion

        #region Field Reward Functions
        /// <summary>
        /// Drops a monster-soul reward tinted with the monster's elements, half the target's scaled
        /// height above its centre. A height of 200 at a canvas scale of 0.5 places it 50 units up.
        /// </summary>
        public void AddRewardToField(BattleMonsterId id, GameObject targetObj)
        {
            ScreenHandler screenHandler = clientHandler.ScreenHandler;
            GameObject rewardPrefab = clientHandler.GetAsset<GameObject>("BattleHeroSoul", "Items/");
            RectTransform rewardRect = UnityEngine.Object.Instantiate(rewardPrefab).GetComponent<RectTransform>();
            // Parented to the battle screen's "EffectPanel" without keeping world position, then
            // placed.
            rewardRect.SetParent(screenHandler.GetScreen(ScreenType.Battle).transform.FindRecursiveBreadthFirst("EffectPanel"), false);

            // Offset to top.
            var targetRect = targetObj.GetComponent<RectTransform>();
            float height = targetRect.rect.height * clientHandler.CanvasScale;
            rewardRect.position = targetRect.position + new Vector3(0,height/2f);
            rewardRect.localScale = Vector3.one;

            // Make a reward out of it.
            var reward = rewardRect.gameObject.GetOrAddComponent<FieldReward>();
            reward.Tint(battleEngine.GetMonsterElements(id));

            // Monster rewards fly to the captures counter in CollectFieldRewards.
            reward.RewardType = RewardType.Monster;
            this.fieldRewards.Add(reward);
        }
        /// <summary>
        /// Spawns the drops of a dead monster over its fake copy: chests for chest rewards,
        /// otherwise runes, gold and items. A null rewards object spawns nothing.
        /// </summary>
        public void AddRewardToField(GameObject targetObj, GameObject fakeTargetObj, DungeonRewards rewards, RewardType rewardType)
        {
            if (rewards != null)
            {
                if (rewardType == RewardType.Chest)
                {
                    if (rewards.chests != null)
                    {
                        // Each RewardChest becomes its own clickable chest.
                        foreach (RewardChest chest in rewards.chests) this.AddChestReward(fakeTargetObj, chest);
                    }
                }
                else
                {
                    // Each rune and item gets its own reward object; gold is one object, and only
                    // when positive.
                    if (rewards.Runes != null) foreach (IRune rune in rewards.Runes) this.AddRuneReward(fakeTargetObj, rune);
                    if (rewards.Gold > 0) this.AddGoldReward(fakeTargetObj, rewards.Gold);
                    if (rewards.Items != null) foreach (ItemDataId itemId in rewards.Items) this.AddItemReward(fakeTargetObj, itemId);
                }
            }
        }

        /// <summary>
        /// Places a chest above the target and registers it in fieldChests, so CollectFieldRewards
        /// waits for it to be opened.
        /// </summary>
        private void AddChestReward(GameObject targetObj, RewardChest chest)
        {
            ScreenHandler screenHandler = clientHandler.ScreenHandler;
            GameObject chestPrefab = clientHandler.GetAsset<GameObject>("BattleChest", "Items/");
            RectTransform chestRect = UnityEngine.Object.Instantiate(chestPrefab).GetComponent<RectTransform>();
            chestRect.SetParent(screenHandler.GetScreen(ScreenType.Battle).transform.FindRecursiveBreadthFirst("EffectPanel"), false);

            // Offset to top.
            var targetRect = targetObj.GetComponent<RectTransform>();
            // Uses the chest's own height, not the target's, for the upward offset.
            float height = chestRect.rect.height * clientHandler.CanvasScale;
            chestRect.position = targetRect.position + new Vector3(0,height/2f);

            // Offset z for input
            chestRect.localPosition = new Vector3(chestRect.localPosition.x,chestRect.localPosition.y,0f);
            // The local z goes back to 0 first, for input, before the scale is reset.
            chestRect.localScale = Vector3.one;

            // Fill with rewards
            var battleChest = chestRect.GetComponent<BattleChest>();
            // The chest keeps its RewardChest so CollectRewardChestRoutine can read its drops.
            battleChest.Init(chest);

            fieldChests.Add(battleChest);
        }

        /// <summary>
        /// Spawns a rune reward with a preview of the rune inside it. With parentToTarget it sits
        /// at the target's origin, the way chest drops do. Otherwise it goes to the effect panel
        /// above the target. The rect is returned so the caller can animate it.
        /// </summary>
        private RectTransform AddRuneReward(GameObject targetObj, IRune rune, bool parentToTarget = false)
        {
            // Runes
            GameObject rewardPrefab = clientHandler.GetAsset<GameObject>("BattleRune", "Items/");
            RectTransform rewardRect = UnityEngine.Object.Instantiate(rewardPrefab).GetComponent<RectTransform>();
            var rewardPooledInstance = rewardRect.gameObject.GetOrAddComponent<PooledInstance>();
            // Registers the object with the "Runes" pool id.
            rewardPooledInstance.Init("Runes");

            // Get preview obj.
            var rune1 = clientHandler.MetaClient.InventoryClient.InstantiateRune(rune);
            // The preview rune is linked to the reward's pooled instance as its parent instance.
            rune1.gameObject.GetOrAddComponent<PooledInstance>().Init("Runes",rewardPooledInstance);
            rune1.SetParent(rewardRect.FindRecursiveBreadthFirst("Rune"),false);

            rune1.anchorMin = Vector2.zero;
            rune1.anchorMax = Vector2.one;
            // Zero anchors to one with a zero sizeDelta stretch the preview over its "Rune" slot.
            rune1.sizeDelta = Vector2.zero;

            // Spawn rewards one above the monster...
            var parent = parentToTarget ? targetObj.transform : clientHandler.ScreenHandler.GetScreen(ScreenType.Battle).transform.FindRecursiveBreadthFirst("EffectPanel");
            RectTransform battleRune = rewardRect;
            battleRune.SetParent(parent, false);
            var targetRect1 = targetObj.GetComponent<RectTransform>();
            float height1 = battleRune.rect.height * clientHandler.CanvasScale;
            // Positioned in world space when placed on the panel, and at local zero when parented
            // to the target.
            if(!parentToTarget) battleRune.position = targetRect1.position + new Vector3(0,height1/2f);
            else battleRune.localPosition = Vector3.zero;

            battleRune.localScale = Vector3.one;

            FieldReward fieldReward = battleRune.gameObject.GetOrAddComponent<FieldReward>();
            fieldReward.RewardType = RewardType.Rune;
            // Every rune counts as a field reward and flies to the items counter.
            this.fieldRewards.Add(fieldReward);

            return rewardRect;
        }
        private RectTransform AddGoldReward(GameObject targetObj, int gold, bool parentToTarget = false)
        {
            // Coins
            GameObject rewardPrefab = clientHandler.GetAsset<GameObject>("BattleCoins", "Items/");
            // Gold uses the same placement as AddRuneReward, under the "Gold" pool id.
            RectTransform rewardRect = UnityEngine.Object.Instantiate(rewardPrefab).GetComponent<RectTransform>();
            var rewardPooledInstance = rewardRect.gameObject.GetOrAddComponent<PooledInstance>();
            rewardPooledInstance.Init("Gold");

            // Spawn rewards one above the monster...
            var parent = parentToTarget ? targetObj.transform : clientHandler.ScreenHandler.GetScreen(ScreenType.Battle).transform.FindRecursiveBreadthFirst("EffectPanel");
            RectTransform battleCoins = rewardRect;
            battleCoins.SetParent(parent, false);
            var targetRect1 = targetObj.GetComponent<RectTransform>();
            float height1 = battleCoins.rect.height * clientHandler.CanvasScale;
            if(!parentToTarget) battleCoins.position = targetRect1.position + new Vector3(0,height1/2f);
            else battleCoins.localPosition = Vector3.zero;
            battleCoins.localScale = Vector3.one;

            FieldReward fieldReward = battleCoins.gameObject.GetOrAddComponent<FieldReward>();
            fieldReward.RewardType = RewardType.Gold;
            this.fieldRewards.Add(fieldReward);

            return rewardRect;
        }
        private RectTransform AddItemReward(GameObject targetObj, ItemDataId itemId, bool parentToTarget = false)
        {
            // Items
            GameObject rewardPrefab = clientHandler.GetAsset<GameObject>("BattleItem", "Items/");
            // Items use the same placement as AddRuneReward, under the "Items" pool id.
            RectTransform rewardRect = UnityEngine.Object.Instantiate(rewardPrefab).GetComponent<RectTransform>();
            var rewardPooledInstance = rewardRect.gameObject.GetOrAddComponent<PooledInstance>();
            rewardPooledInstance.Init("Items");

            // Spawn rewards one above the monster...
            var parent = parentToTarget ? targetObj.transform : clientHandler.ScreenHandler.GetScreen(ScreenType.Battle).transform.FindRecursiveBreadthFirst("EffectPanel");
            RectTransform chestItem = rewardRect;
            chestItem.SetParent(parent, false);
            var targetRect1 = targetObj.GetComponent<RectTransform>();
            float height1 = chestItem.rect.height * clientHandler.CanvasScale;
            if(!parentToTarget) chestItem.position = targetRect1.position + new Vector3(0,height1/2f);
            else chestItem.localPosition = Vector3.zero;

            chestItem.localScale = Vector3.one;

            FieldReward fieldReward = chestItem.gameObject.GetOrAddComponent<FieldReward>();
            fieldReward.RewardType = RewardType.Item;
            this.fieldRewards.Add(fieldReward);

            return rewardRect;
        }

        public void RemoveFieldReward(FieldReward reward)
        {
            // CollectFieldRewards only ends once every reward has been removed through this.
            this.fieldRewards.Remove(reward);
        }


        public void TryCollectRewardChest(BattleChest battleChest)
        {
            // Taps before the room is won and collection has started are ignored.
            if(!this.CanCollectRewards) return;

            // Runs under Coroutines.Start, so the WaitForSeconds inside it really waits.
            Coroutines.Start(CollectRewardChestRoutine(battleChest));
        }
        /// <summary>
        /// Opens a chest: its drops spawn inside the chest and play "ChestDrop", move to the effect
        /// panel after 0.3 seconds, and the chest leaves fieldChests. Once it stops collecting it
        /// is destroyed.
        /// </summary>
        private IEnumerator CollectRewardChestRoutine(BattleChest battleChest)
        {
            // Call event
            ClientHandler.Log("Opened chest {0}", battleChest.GetRewardChest.ToString());

            // The chest's animation is expected to clear this flag, which the wait at the end
            // depends on.
            battleChest.Collecting = true;
            battleChest.animator.SetTrigger("Collect");

            // Item drop
            RewardChest reward = battleChest.GetRewardChest;
            
            // Drops spawn under the chest's "Rune", "CoinPiles" and "Item" children so they start
            // from inside it.
            Transform drops = battleChest.transform.FindRecursiveBreadthFirst("Drops");
            GameObject runeParent = drops.FindRecursiveBreadthFirst("Rune").gameObject;
            GameObject coinParent = drops.FindRecursiveBreadthFirst("CoinPiles").gameObject;
            GameObject itemParent = drops.FindRecursiveBreadthFirst("Item").gameObject;

            List<RectTransform> drops1 = new List<RectTransform>();

            // Each drop also joins fieldRewards through the Add*Reward methods, so
            // CollectFieldRewards will fly it to the top bar.
            if (reward.Runes != null)
            {
                foreach (IRune rune in reward.Runes)
                {
                    RectTransform runeReward = this.AddRuneReward(runeParent, rune, true);
                    drops1.Add(runeReward);
                }
            }
            
            if (reward.Gold > 0)
            {
                RectTransform coinReward = this.AddGoldReward(coinParent, reward.Gold, true);
                drops1.Add(coinReward);
            }

            if (reward.Items != null)
            {
                foreach (ItemDataId itemId in reward.Items)
                {
                    RectTransform itemReward = this.AddItemReward(itemParent, itemId, true);
                    drops1.Add(itemReward);
                }
            }

            foreach(RectTransform reward1 in drops1)
            {
                Animator animator = reward1.GetComponentInChildren<Animator>();
                if(animator != null) animator.SetTrigger("ChestDrop");
            }

            // Gives the drop animation 0.3 seconds before the drops leave the chest.
            yield return new WaitForSeconds(.3f);

            foreach(RectTransform reward1 in drops1)
            {
                // Keeping world position means the drops stay where they are, and outlive the
                // chest.
                reward1.SetParent(clientHandler.ScreenHandler.GetScreen(ScreenType.Battle).transform.FindRecursiveBreadthFirst("EffectPanel"), true);
            }

            // Removed only after the drops are in fieldRewards, so CollectFieldRewards, once this
            // was the last chest, sees them.
            fieldChests.Remove(battleChest);

            while(battleChest.Collecting) yield return null;
            // The chest object is destroyed once its own animation ends.
            UnityEngine.Object.Destroy(battleChest.gameObject);
        }

        /// <summary>
        /// Destroys every field reward and chest without animation. The lists are null before the
        /// first room, and then this does nothing.
        /// </summary>
        public void ClearFieldRewardsImmediate()
        {
            ClientHandler.Log("Clearing field rewards...");
            if (this.fieldRewards != null)
            {
                // Iterates a snapshot and clears the list once the loop is done.
                FieldReward[] rewards = this.fieldRewards.ToArray();
                foreach (FieldReward reward in rewards)
                {
                    UnityEngine.Object.Destroy(reward.gameObject);
                }

                this.fieldRewards.Clear();
            }

            if (this.fieldChests != null)
            {
                BattleChest[] chests = this.fieldChests.ToArray();
                foreach (BattleChest chest in chests)
                {
                    UnityEngine.Object.Destroy(chest.gameObject);
                }

                this.fieldChests.Clear();
            }
        }

        /// <summary>
        /// Lets the player open chests, waits until all are open, then flies every remaining reward
        /// to its top-bar counter and waits until all have arrived. Run from RoomFinishedEvent it
        /// is stepped once per pass, so its WaitForSeconds only separates passes.
        /// </summary>
        public IEnumerator CollectFieldRewards()
        {
            this.CanCollectRewards = true;
            
            // Released chests can now be tapped, through TryCollectRewardChest.
            foreach (BattleChest chest in this.fieldChests) chest.Release();

            // Recorded before the wait, because opening chests empties the list.
            bool collectedChests = this.fieldChests.Count > 0;

            // Target indicators
            Transform topMenu = this.BattleBoard.transform.FindRecursiveBreadthFirst("TopMenu");
            // Targets for the flying rewards: coin, item and capture counters in the top menu.
            RectTransform goldBar = topMenu.FindRecursiveBreadthFirst("Coins").FindComponentInChildren<RectTransform>("Amount");
            RectTransform itemBar = topMenu.FindRecursiveBreadthFirst("Items").FindComponentInChildren<RectTransform>("Amount");
            RectTransform capturesBar = topMenu.FindRecursiveBreadthFirst("Captures").FindComponentInChildren<RectTransform>("Amount");

            ClientHandler.Log("Wait to collect rewards...");

            // Wait till they are opened...
            while (this.fieldChests.Count > 0) yield return null;

            // Rewards left at this point, from monsters or opened chests, set GotRewards.
            if(this.fieldRewards.Count > 0) this.GotRewards = true;

            // Delay a bit so that the player is removed
            if(this.fieldRewards.Count > 0 && !collectedChests)
            {
                // Without chests, a short pause of 0.8 seconds before the rewards start moving.
                float time = Time.time;
                while(Time.time < time+.8f) yield return null; 
            }

            ClientHandler.Log("Collect Rewards");

            // Move remaining rewards towards top bar.
            foreach (FieldReward reward in this.fieldRewards)
            {
                // Rewards without an animator still move, but play no collect animation.
                Animator animator = reward.GetComponentInChildren<Animator>();
                if(animator != null) animator.SetTrigger("Collect");

                switch (reward.RewardType)
                {
                    // Monster souls go to captures, gold to coins, and runes and items to the
                    // items counter. Other types stay where they are.
                    case RewardType.Monster:    reward.MoveToCollect(capturesBar.position); break;
                    case RewardType.Gold:       reward.MoveToCollect(goldBar.position); break;
                    case RewardType.Rune:
                    case RewardType.Item:       reward.MoveToCollect(itemBar.position); break;
                    default: break;
                }
            }

            while (this.fieldRewards.Count > 0) yield return new WaitForSeconds(.35f);

            // Wait till they are done moving
            ClientHandler.Log("Ready...");
        }
        #endregion

        #region Actor Instantiation

        /// <summary>
        /// Spawns every hero with a progress message, adds custom attack audio for heroes that need
        /// it, builds the special ability objects, and hooks OnManabarFull to the mana bar.
        /// </summary>
        private IEnumerator InstantiateHeroesRoutine()
        {
            this.clientHandler.UpdateLoadMessage("Instantiating Heroes...");

            IBattle battle = this.battleEngine;
            Board battleBoard = this.BattleBoard;

            IEnumerable<BattleHeroId> heroIds = battle.Heroes;
            int index = 0;
            // Counted once for the progress text. With four heroes, the second one reads
            // "Instantiating Heroes... 50%".
            int heroCount = heroIds.Count();

            foreach (BattleHeroId heroId in heroIds)
            {
                GameObject heroObj = this.InstantiateHero(heroId);
                // Dictionary.Add throws if the engine lists a hero twice.
                this.heroObjects.Add(heroId, heroObj);

                // Specifically add hero specific attack audio
                if(this.battleEngine.GetHeroAttackType(heroId) == AttackType.Custom)
                {
                    Transform audioParent = this.BattleBoard.transform.FindRecursiveBreadthFirst("Audio");
                    Transform customAudio = audioParent.FindChild("Custom");

                    // Custom-attack heroes get a prefab named "AttackAudio_Default" followed by
                    // their hero data id.
                    GameObject attackAudioPrefab  = this.clientHandler.GetAsset<GameObject>(Str.Format("AttackAudio_Default{0}", this.battleEngine.GetHeroDataId(heroId)), "Heroes/Audio/Custom/");
                    RectTransform attackAudio = UnityEngine.Object.Instantiate(attackAudioPrefab).GetComponent<RectTransform>();
                    attackAudio.SetParent(customAudio,false);
                }

                yield return Coroutines.WaitIfLowFrameRate();

                index++;
                this.clientHandler.UpdateLoadMessage(Str.Format("Instantiating Heroes... {0:P0}", (float)index / heroCount));
            }

            // Stepped inline, like the other nested routines.
            IEnumerator waitRoutine = Coroutines.WaitIfLowFrameRateRoutine();
            while (waitRoutine.MoveNext()) yield return waitRoutine.Current;

            // Setup special attack abilities.
            IEnumerator specialAbilitySetup = this.BattleBoard.InstantiateSpecialAbilitiesRoutine();
            while (specialAbilitySetup.MoveNext()) yield return specialAbilitySetup.Current;

            // Full mana at fill 1 calls OnManabarFull through reflection; the bar swaps "overfill"
            // for its overfill flag.
            EventProgressBar.ProgressBarEvent e = new EventProgressBar.ProgressBarEvent();
            e.Init(1f, this, "OnManabarFull", new object[] { "overfill" }, EventProgressBar.ProgressBarEvent.Trigger.Finish);
            // The mana bar is expected to be an EventProgressBar, because the result of as is used
            // without a null check.
            EventProgressBar pBar = battleBoard.GetPlayerManaBar as EventProgressBar;
            pBar.Events.Add(e);
        }

        /// <summary>
        /// Spawns a hero's small layout on the hero field and turns it into a BattleHero. It also
        /// prepares the hero's hit effect pool and adds the pressed effect once.
        /// </summary>
        public GameObject InstantiateHero(BattleHeroId id)
        {
            EffectHandler effectHandler = clientHandler.EffectHandler;

            RectTransform rTransform = clientHandler.HeroHandler.InstantiateHeroLayoutSmall(id, this.BattleEngine.GetHeroDataId(id),false);
            rTransform.position     = Vector3.zero;
            rTransform.SetParent(this.BattleBoard.heroField, false);
            rTransform.localScale   = Vector3.one;

            GameObject obj          = rTransform.gameObject;

            // We need to exchange out certain scripts could (Cursor in menu should be HeroElement)
            HeroElement el = rTransform.GetComponent<HeroElement>();
            // Destroy takes effect at the end of the frame, so the menu-side HeroElement is still
            // attached while the rest of this method runs.
            if (el != null && !(el is BattleActor)) UnityEngine.Object.Destroy(el);

            BattleHero bHero = rTransform.GetComponent<BattleHero>();
            if (bHero == null) bHero = obj.AddComponent<BattleHero>();

            // The element is initialised with the hero id's text form, before Init and before Id
            // is set.
            bHero.InitElement((string)(SelvitorId)id, HeroElementFunctions.Battle);
            bHero.Init();
            bHero.Id = id;

            // The hit effect pool name is the hero's ability hit effect id plus "HitEffect".
            effectHandler.InitializeEffectPool(Effect.HitEffect, this.battleEngine.GetHeroAbilityHitEffectId(id) + "HitEffect");

            // Instantiate HeroIconPressedEffect.
            Transform heroContent = rTransform.FindChild("Content");
            // Looked up by the name set below, so a reused layout doesn't get a second effect.
            if (heroContent.FindChild("HeroIconPressedEffect") == null)
            {
                GameObject prefab = clientHandler.GetAsset<GameObject>("HeroIconPressedEffect", "Heroes/");
                GameObject effect = UnityEngine.Object.Instantiate(prefab);
                // TrimEnd removes any trailing run of the characters in "(Clone)", not the exact
                // suffix. "HeroIconPressedEffect(Clone)" ends in t, so only the suffix goes.
                effect.name = effect.name.TrimEnd("(Clone)".ToCharArray());

                var effectTransform = effect.transform;
                effectTransform.SetParent(heroContent, false);
                effectTransform.localPosition = new Vector3(effectTransform.localPosition.x,effectTransform.localPosition.y,0f);
                effectTransform.localScale = Vector3.one;
            }

            return obj;
        }

        /// <summary>
        /// Every live monster gets a real object and an offscreen copy, added under the same id.
        /// </summary>
        private IEnumerator InstantiateMonstersRoutine()
        {
            foreach (BattleMonsterId monsterId in this.battleEngine.LiveMonsters)
            {
                GameObject monsterObj = this.InstantiateMonster(monsterId); 
                this.monsterObjects.Add(monsterId, monsterObj);

                GameObject fakeMonsterObj = this.InstantiateMonster(monsterId, true);
                this.fakeMonsterObjects.Add(monsterId, fakeMonsterObj);

                // Yields only when frames are slow, between monsters.
                yield return Coroutines.WaitIfLowFrameRate();
            }
        }

        /// <summary>
        /// Spawns a monster's large layout and adds it to the monster field. The real object stays
        /// on the field's layer; the copy goes onto "Offscreen" in the UI field, with its bar's
        /// raycaster off so only the real bar takes taps.
        /// </summary>
        public GameObject InstantiateMonster(BattleMonsterId id, bool fake = false)
        {
            MonsterType monsterType = this.battleEngine.GetMonsterType(id);

            RectTransform rTransform = clientHandler.HeroHandler.InstantiateHeroLayoutLarge(id, this.battleEngine.GetMonsterCaptureId(id),false,"Default", 0);
            GameObject healthBarSlider = rTransform.FindRecursiveBreadthFirst(monsterType == MonsterType.Normal ? "HealthBar" : "BossHealthBar").gameObject;
            healthBarSlider.SetActive(true);
            // Only the real monster's bar receives pointer input.
            healthBarSlider.GetComponent<GraphicRaycaster>().enabled = !fake;

            GameObject attackTurns = healthBarSlider.transform.FindRecursiveBreadthFirst("TurnsUntilAttack").gameObject;
            attackTurns.SetActive(true);
            BattleMonster bMonster = rTransform.gameObject.AddComponent<BattleMonster>();

            bMonster.Init();
            bMonster.Id             = id;

            // Statuses the monster already has get their effects at spawn.
            if (this.battleEngine.GetMonsterStatus(id) != ActorStatus.None) this.AddStatusEffect(rTransform.gameObject, this.battleEngine.GetMonsterStatus(id));

            var monsterFieldRoot = fake ? this.BattleBoard.OpponentFieldUI.FindRecursiveBreadthFirst("MonsterField") : this.BattleBoard.OpponentField.FindRecursiveBreadthFirst("MonsterField");
            var monsterFieldRootElementField = monsterFieldRoot.GetComponent<ElementField>();
            // The layout element joins the chosen field's ElementField with the second argument
            // false.
            monsterFieldRootElementField.AddElement(bMonster.GetComponent<LayoutElement>(), false);

            SkeletonAnimator skeletonBg;
            if (rTransform.TryFindComponentInChildren<SkeletonAnimator>("Skeleton", out skeletonBg))
            {
                var skeletonRend = skeletonBg.GetComponent<Renderer>();
                skeletonRend.sortingLayerName = "Default";
                // The skeleton draws in the Default sorting layer at order 0, below the hero
                // copies raised for special abilities.
                skeletonRend.sortingOrder = 0;
            }

            var components = rTransform.GetComponentsInChildren<Transform>();
            int fakeLayer = LayerMask.NameToLayer("Offscreen");

            // Every transform takes the layer, so all of the copy renders only to cameras that see
            // "Offscreen".
            rTransform.gameObject.layer = fake ? fakeLayer : monsterFieldRootElementField.gameObject.layer;
            foreach (var comp in components)
            {
                comp.gameObject.layer = fake ? fakeLayer : monsterFieldRootElementField.gameObject.layer;
            }

            // The real monster's health bar and turn counter move to "WorldUI". The copy's stay
            // offscreen.
            var hud = fake ? fakeLayer : LayerMask.NameToLayer("WorldUI");
            healthBarSlider.layer = hud;
            attackTurns.layer = hud;

            Transform effects = rTransform.FindRecursiveBreadthFirst("Effects");
            // Effects follow the root's layer, so effects spawned under them render with the
            // monster.
            effects.gameObject.layer = rTransform.gameObject.layer;

            return rTransform.gameObject;
        }


        /// <summary>
        /// Places one object per distinct equipped item into slots named "Slot01", "Slot02" and so
        /// on. Empty equipment entries still use up a slot number, so [A, empty, B] puts A in
        /// Slot01 and B in Slot03.
        /// </summary>
        public void InstantiateItems()
        {
            MetaClient metaClient = clientHandler.MetaClient;

            IMetagame metagame = this.metagame;
            IPlayer player = metagame.Player;
            IEnumerable<ItemDataId> itemIds = player.EquippedItems;

            int index = 1;
            // Cleared here, not replaced, so a reference handed out through ItemObjects sees the
            // new contents.
            this.itemObjects.Clear();

            foreach (ItemDataId itemId in itemIds)
            {
                if (itemId.IsEmpty())
                {
                    index++;
                    continue;
                }

                // A repeated item id keeps its first slot, but the slot index still advances.
                if (!this.itemObjects.ContainsKey(itemId))
                {

                    RectTransform rTransform = metaClient.InventoryClient.InstantiateBattleItem(itemId);
                    rTransform.localPosition = Vector3.zero;
                    rTransform.anchoredPosition = Vector2.zero;
                    rTransform.sizeDelta = Vector2.zero;
                    rTransform.localScale = Vector3.one;

                    // Parented after sizing, without keeping world position, so the zero offsets
                    // and unit scale fill the slot.
                    rTransform.SetParent(this.ObjectCache.GetCachedObject("Player.ItemField").transform.FindComponentInChildren<RectTransform>(Str.Format("Slot0{0}", index)), false);

                    this.itemObjects.Add(itemId, rTransform.gameObject);
                }
                // Runs for repeats too. The count text is read from the metagame each time.
                this.RefreshStackCount(itemId);

                index++;
            }
        }

        /// <summary>
        /// Only refreshes the count text from the metagame. The object is not created here.
        /// </summary>
        public void IncreaseStackCount(ItemDataId itemId)
        {
            this.RefreshStackCount(itemId);
        }
        /// <summary>
        /// Refreshes the count, then removes the item once the metagame reports none equipped. It
        /// despawns through its pool when pooled and is destroyed otherwise, and the item menu
        /// closes.
        /// </summary>
        public void DecreaseStackCount(ItemDataId itemId)
        {
            this.RefreshStackCount(itemId);

            int stackCount = metagame.GetEquippedItemCount(itemId);
            if (stackCount <= 0)
            {
                // Indexes itemObjects directly, so the item must still be present.
                PooledInstance pooledInstance = this.itemObjects[itemId].GetComponent<PooledInstance>();
                if (pooledInstance != null) pooledInstance.Despawn();
                else UnityEngine.Object.Destroy(this.itemObjects[itemId]);

                this.itemObjects.Remove(itemId);

                this.HideItemUseMenu();
            }
        }

        public void RefreshItems()
        {
            foreach (GameObject itemObj in this.itemObjects.Values)
            {
                // Moves each item to the end of its parent in dictionary enumeration order, then
                // refreshes every count.
                itemObj.transform.SetAsLastSibling();
            }

            foreach(ItemDataId itemId in this.itemObjects.Keys)
            {
                this.RefreshStackCount(itemId);
            }
        }

        /// <summary>
        /// Writes the equipped count into the item's "Count" text. The item must be in itemObjects
        /// or the indexer throws.
        /// </summary>
        private void RefreshStackCount(ItemDataId itemId)
        {
            int stackCount = metagame.GetEquippedItemCount(itemId);

            Text stackText = this.itemObjects[itemId].transform.FindComponentInChildren<Text>("Count");
            stackText.text = Str.Format("{0}", stackCount);
        }

        public void InstantiateAbilityHitEffect(GameObject targetObj, string abilityId)
        {
            // Adds "HitEffect" to the given id and lets the effect destroy itself automatically.
            clientHandler.InstantiateEffect(targetObj, Effect.Ability, abilityId + "HitEffect", true);
        }
        public void InstantiateAbilityHitEffect(GameObject targetObj, string abilityId, Transform parent)
        {
            clientHandler.InstantiateEffect(targetObj, Effect.Ability, abilityId + "HitEffect", true, parent);
        }
        /// <summary>
        /// The default destroyAutomatically of true matches InstantiateAbilityHitEffect. Status
        /// effects pass false so they stay until removed.
        /// </summary>
        public void InstantiateEffect(GameObject targetObj, Effect effect, string effectId, bool destroyAutomatically = true)
        {
            clientHandler.InstantiateEffect(targetObj, effect, effectId, destroyAutomatically);
        }

        public void RemoveEffect(GameObject targetObj, string effectId)
        {
            clientHandler.RemoveEffect(targetObj, effectId);
        }

        /// <summary>
        /// Spawns one persistent effect per flag. Shielded spawns "ShieldedStatusEffect".
        /// </summary>
        public void AddStatusEffect(GameObject targetObject, ActorStatus added)
        {
            ClientHandler.Log(targetObject, Str.Format("Adding Effect {0}", added));
            IEnumerable<ActorStatus> statusEnum = added.Enumerate();
            foreach (ActorStatus status in statusEnum)
            {
                InstantiateEffect(targetObject, Effect.Status, Str.Format("{0}StatusEffect", status), false);
            }
        }
        /// <summary>
        /// Removes the effects AddStatusEffect named for each of the flags.
        /// </summary>
        public void RemoveStatusEffect(GameObject targetObject, ActorStatus removed)
        {
            ClientHandler.Log(targetObject, Str.Format("Removing Effect {0}", removed));
            IEnumerable<ActorStatus> statusEnum = removed.Enumerate();
            foreach (ActorStatus status in statusEnum)
            {
                RemoveEffect(targetObject, Str.Format("{0}StatusEffect", status));
            }
        }
        #endregion

        // External Methods
        public void SkipTurn()
        {
            // The engine skips first. Mana resets, and the previews are cleared for every monster
            // including the target, without the CurrentMonsterId setter running.
            this.gameEngine.SkipTurn();

            this.battleBoard.ResetMana();

            BattleMonsterId temp = this.currentMonsterId;
            this.currentMonsterId = BattleMonsterId.Empty;
            this.ResetDamagePreviews(false);
            this.currentMonsterId = temp;
        }

        public void Deal()
        {
            // The deal button hides and the item field closes as soon as the engine is told to
            // deal.
            this.gameEngine.Deal();

            this.BattleBoard.ListenedButtons["CardButtons/DealButton"].gameObject.SetActive(false);
            this.HideItemField();

            InfoClient.Instance.CloseCurrentInfo();
        }

        public void Hit()
        {
            // Disable in case application "spams" inputs or skips the default highlight
            this.BattleBoard.ListenedButtons["CardButtons/HitButton"].GetComponent<Button>().interactable = false;
            this.BattleBoard.ListenedButtons["CardButtons/HitButton"].GetComponent<Button>().interactable = false;

            // The button is disabled before the engine call, so a second tap in the meantime has
            // no effect.
            this.gameEngine.HitCard();

            InfoClient.Instance.CloseCurrentInfo();
        }

        public void Stand()
        {
            // Disable in case application "spams" inputs or skips the default highlight
            this.BattleBoard.ListenedButtons["CardButtons/StandButton"].GetComponent<Button>().interactable = false;
            // Both buttons are disabled before the engine call, so a repeated tap can't fire
            // another action.
            this.BattleBoard.ListenedButtons["CardButtons/HitButton"].GetComponent<Button>().interactable = false;

            // Sends the current target, which may be Empty when nothing is selected.
            this.gameEngine.Stand(this.CurrentMonsterId);

            InfoClient.Instance.CloseCurrentInfo();
        }

        /// <summary>
        /// Lays out the progression meter as two groups: all rooms but the last, then one. Six
        /// rooms give {5, 1}.
        /// </summary>
        private void InitializeBattleProgressionMeter(DungeonId dungeonId)
        {
            DungeonData dungeonData = this.metagame.GetDungeon(dungeonId).DungeonData;
            RoomDataId[] roomIds = dungeonData.Rooms;
            int count = roomIds.Length;
            SelviTor.Client.UI.ProgressionMeter battleProgression = this.ObjectCache.GetCachedObject("Player.BattleProgression").GetComponent<SelviTor.Client.UI.ProgressionMeter>();

            int[] progressionPath = {count-1,1};
            battleProgression.Initialize(progressionPath);
        }

        /// <summary>
        /// Toggles the monster info panel, which CurrentMonsterId's setter drives. A live monster
        /// other than the one shown fills the panel, resets the other previews, moves the target
        /// marker above it and advances the tutorial. Otherwise the panel is hidden, the target
        /// cleared and the marker moved off-screen.
        /// </summary>
        public void ShowMonsterInfo(BattleMonsterId monsterId)
        {
            Transform monsterInfoTransform = this.ObjectCache.GetCachedObject("MonsterInfo").transform;
            Text nameText = monsterInfoTransform.FindComponentInChildren<Text>("Name");
            Image elementIcon = monsterInfoTransform.FindComponentInChildren<Image>("ElementIcon");

            // A destroyed marker compares equal to null, so the one removed at room end is created
            // again here.
            if (TargetIndicator == null)
            {
                GameObject indicatorPrefab = clientHandler.GetAsset<GameObject>("TargetIndicatorPrefab", "Monsters/Global/");
                GameObject target = UnityEngine.Object.Instantiate(indicatorPrefab);

                TargetIndicator = target.GetComponent<RectTransform>();
                TargetIndicator.SetParent(this.BattleBoard.OpponentField.transform.parent, false);
                TargetIndicator.localScale = Vector3.one;
                TargetIndicator.gameObject.layer = LayerMask.NameToLayer("WorldUI");
            }

            // Assigning the monster already shown fails the first test and takes the hiding
            // branch, so a second tap on the same monster clears the target.
            if (!monsterInfoId.Equals((SelvitorId)monsterId) && !monsterId.IsEmpty() && this.battleEngine.LiveMonsters.Contains(monsterId))
            {
                monsterInfoTransform.GetComponent<CanvasGroup>().Enable();

                nameText.text = this.battleEngine.GetMonsterName(monsterId);

                // The setter has already stored the new target, so ResetDamagePreviews with its
                // default leaves that monster out. PreviewDamage below resets everything anyway.
                this.ResetDamagePreviews();

                // Stored before the preview so the parameterless PreviewDamage follows this
                // monster.
                monsterInfoId = monsterId;

                Sprite sprite = this.clientHandler.HeroHandler.ElementIconCache.GetElementIcon(this.BattleEngine.GetMonsterElements(monsterId));
                if (sprite != null)
                {
                    // Zero duration changes the icon's alpha at once, showing it when a sprite
                    // exists and hiding it when none does.
                    elementIcon.CrossFadeAlpha(1f, 0f, true);
                    elementIcon.sprite = sprite;
                }
                else
                {
                    elementIcon.CrossFadeAlpha(0f, 0f, true);
                }

                this.RefreshEffectivenessInfo(monsterId);
                this.PreviewDamage(monsterId);

                this.RefreshMonsterSkillIcons(monsterId);
                this.RefreshMonsterResistanceIcons(monsterId);

                GameObject mobGameObject = GetMonsterObject(monsterId);
                RectTransform rect = mobGameObject.GetComponent<RectTransform>();
                // The rect height is scaled by the parent canvas's x scale to get world units, and
                // the marker sits half that above the monster's centre.
                float height = rect.rect.height * rect.GetComponentInParent<Canvas>().GetComponent<RectTransform>().localScale.x;
                this.TargetIndicator.position = new Vector3(rect.position.x, rect.position.y + height/2f, rect.position.z);

                this.ObjectCache.GetCachedObject("NoTargetInfo").SetActive(false);

                clientHandler.MetaClient.TutorialClient.NextSlideOnAction("TargetMonster");
            }
            else
            {
                // The no-target hint is hidden only when no monsters are left.
                if(this.battleEngine.LiveMonsters.Count() == 0) this.ObjectCache.GetCachedObject("NoTargetInfo").SetActive(false);

                HideMonsterInfo();

                // The backing field is cleared directly, so the setter doesn't call back into this
                // method.
                currentMonsterId = BattleMonsterId.Empty;

                this.PreviewDamage();

                this.RefreshEffectivenessInfo(BattleMonsterId.Empty);

                // Moves the marker far off-screen instead of hiding it.
                this.TargetIndicator.position = new Vector3(-1000, -1000);
            }
        }

        /// <summary>
        /// Clears the monster panel and monsterInfoId. The target marker and previews are left as
        /// they are.
        /// </summary>
        public void HideMonsterInfo()
        {
            Transform monsterInfoTransform = this.ObjectCache.GetCachedObject("MonsterInfo").transform;
            Text nameText = monsterInfoTransform.FindComponentInChildren<Text>("Name");
            Image elementIcon = monsterInfoTransform.FindComponentInChildren<Image>("ElementIcon");

            monsterInfoTransform.GetComponent<CanvasGroup>().Enable(false);

            nameText.text = string.Empty;

            monsterInfoId = BattleMonsterId.Empty;

            // Zero duration hides the element icon at once.
            elementIcon.CrossFadeAlpha(0f, 0f, true);
        }

        /// <summary>
        /// Each hero's effectiveness display is set for the monster. Empty resets them.
        /// </summary>
        private void RefreshEffectivenessInfo(BattleMonsterId monsterId)
        {
            IEnumerable<BattleHeroId> heroIds = this.battleEngine.Heroes;

            foreach (BattleHeroId heroId in heroIds)
            {
                BattleHero hero = this.GetHeroObject(heroId).GetComponent<BattleHero>();

                hero.RefreshEffectiveness(monsterId);
            }
        }

        /// <summary>
        /// Rebuilds the monster panel's icons: one trait icon per trait flag, with an info id such
        /// as "Traits.&lt;name&gt;", followed by one skill icon per special skill.
        /// </summary>
        private void RefreshMonsterSkillIcons(BattleMonsterId monsterId)
        {
            Transform skillIconPanel = this.ObjectCache.GetCachedObject("MonsterInfo.SkillIcons").transform;
            // Icons from the previously shown monster are cleared first.
            skillIconPanel.DespawnChildren();

            GameObject prefab = clientHandler.GetAsset<GameObject>("TraitIconPrefab", "Traits/");

            Traits traits = this.BattleEngine.GetMonsterTraits(monsterId);
            foreach (Traits trait in traits.Enumerate())
            {
                Transform obj = UnityEngine.Object.Instantiate(prefab).transform;

                var traitStr = trait.ToString();
                // The sprite is loaded by name: the trait's text plus "TraitIcon".
                Sprite traitIcon = clientHandler.GetAsset<Sprite>(Str.Format("{0}TraitIcon", traitStr), "Traits/");
                obj.FindRecursiveBreadthFirst("Icon").GetComponent<Image>().sprite = traitIcon;

                obj.SetParent(skillIconPanel, false);
                obj.localScale = Vector3.one;

                obj.GetComponent<InfoButton>().InfoId = Str.Format("Traits.{0}", traitStr);
            }

            IEnumerable<SpecialSkills> skills = this.BattleEngine.GetMonsterSpecialSkills(monsterId).Enumerate();
            foreach (SpecialSkills skill in skills)
            {
                // The None flag gets no icon.
                if (skill == SpecialSkills.None) continue;

                Transform skillIcon = ClientUtils.InstantiateSkillIcon(skill);
                skillIcon.SetParent(skillIconPanel);
                skillIcon.localScale = Vector3.one;
                skillIcon.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// Rebuilds the resistance icons, one per resisted status flag, using the icon variant
        /// selected by the true argument.
        /// </summary>
        private void RefreshMonsterResistanceIcons(BattleMonsterId monsterId)
        {
            Transform skillIconPanel = this.ObjectCache.GetCachedObject("MonsterInfo.ResistanceIcons").transform;
            skillIconPanel.DespawnChildren();

            IEnumerable<ActorStatus> resistances = this.BattleEngine.GetMonsterStatusResistance(monsterId).Enumerate();
            foreach (ActorStatus actorStatus in resistances)
            {
                if (actorStatus == ActorStatus.None) continue;

                Transform skillIcon = ClientUtils.InstantiateStatusIcon(actorStatus,true);
                skillIcon.SetParent(skillIconPanel);
                skillIcon.localScale = Vector3.one;
                skillIcon.localPosition = Vector3.zero;
            }
        }

        public void PreviewDamage()
        {
            // Previews against the monster in the info panel, or the default target when none is
            // shown.
            this.PreviewDamage(monsterInfoId);
        }
        /// <summary>
        /// Previews this round's melee damage on one monster: the given one, or the first live
        /// monster when Empty. Heroes with positive strength are taken from highest effective
        /// damage down, adding up raw and after-defence totals. The bar is drawn as soon as the
        /// after-defence total reaches the monster's health, or after the last hero otherwise.
        /// </summary>
        public void PreviewDamage(BattleMonsterId monsterId)
        {
            // With no live monsters there is nothing to preview.
            if (this.BattleEngine.LiveMonsters.Count() <= 0) return;

            // Make sure everything is reset.
            this.ResetDamagePreviews();

            // Bring order into the mix
            List<BattleMonsterId> targetList = new List<BattleMonsterId>(this.battleEngine.LiveMonsters);
            // The given monster is moved to the front, so it becomes the target.
            if(monsterId != BattleMonsterId.Empty)
            {
                targetList.Remove(monsterId);
                targetList.Insert(0,monsterId);
            }

            monsterId = targetList[0];
            targetList.Clear();

            GameObject monsterObj = this.GetMonsterObject(monsterId);

            // Chain each requried damage value into a sequence
            int totalDamage       = 0;
            int trueTotalDamage   = 0;

            List<BattleHeroId> heroIds = this.BattleEngine.Heroes.ToList();
            // Heroes with no melee strength add nothing and are dropped from the start.
            heroIds.RemoveAll(h => this.BattleEngine.GetHeroMeleeAttackStrength(h) <= 0);

            // Take the highest one out of them and calculate the damage
            while (heroIds.Count > 0 && monsterId != BattleMonsterId.Empty)
            {
                // Takes the hero with the highest effectiveness-scaled damage against the current
                // target. The order is computed again each time a hero is taken.
                var heroId = heroIds.OrderByDescending(h => EngineUtils.GetDamage(this.BattleEngine.GetHeroMeleeAttackStrength(h), this.battleEngine.GetHeroAbilityEffectiveness(h, monsterId))).First();
                heroIds.Remove(heroId);

                int damage = this.BattleEngine.GetHeroMeleeAttackStrength(heroId);
                AbilityEffectiveness effectiveness = this.BattleEngine.GetHeroAbilityEffectiveness(heroId, monsterId);

                // The raw total shows how much the attack would take without defence.
                int nonTrueDamage = EngineUtils.GetDamage(damage,effectiveness);
                totalDamage += nonTrueDamage;

                // Apply defence impact using EngineUtils
                nonTrueDamage = EngineUtils.ApplyDefence(nonTrueDamage,this.BattleEngine.GetMonsterDefence(monsterId),this.battleEngine.GetHeroArmorPenetration(heroId));
                // The total after defence and armor penetration is what decides whether the
                // monster dies.
                trueTotalDamage += nonTrueDamage;

                int monsterHealth = this.battleEngine.GetMonsterHealth(monsterId);
                // If ApplyDefence turns 30 into 25 against a monster at 25 health, the preview is
                // drawn at this point with 30 and 25.
                if (monsterHealth <= trueTotalDamage)
                {
                    // Do nothing, update last preview for monster (once it is shown, as below)
                    if (monsterObj != null) this.PreviewDamage(monsterId, totalDamage, trueTotalDamage);

                    totalDamage         = 0;
                    trueTotalDamage     = 0;

                    if (targetList.Count > 0)
                    {
                        monsterId = targetList[0];
                        targetList.RemoveAt(0);

                        monsterObj = this.GetMonsterObject(monsterId);
                        continue;
                    }
                    else
                    {
                        monsterId = BattleMonsterId.Empty;
                        monsterObj = null;

                        break;
                    }
                }
            }

            // Update preview for the next monster..
            if (monsterId != BattleMonsterId.Empty && monsterObj != null) this.PreviewDamage(monsterId, totalDamage, trueTotalDamage);
        }

        /// <summary>
        /// Draws the health bar preview. Sub-bar 0 shows health minus raw damage and sub-bar 1 the
        /// current health. Sub-bar 2 and the shield marker appear only when defence lowered the
        /// damage and the monster survives the lowered amount.
        /// </summary>
        private void PreviewDamage(BattleMonsterId monsterId, int totalDamage, int trueTotalDamage)
        {
            GameObject mobObj = this.GetMonsterObject(monsterId);

            int mobHealth = this.battleEngine.GetMonsterHealth(monsterId);
            int maxMobHealth = this.battleEngine.GetMonsterMaxHealth(monsterId);
            MonsterType monsterType = this.battleEngine.GetMonsterType(monsterId);

            ProgressBar healthBar = mobObj.transform.FindRecursiveBreadthFirst(monsterType == MonsterType.Normal ? "HealthBar" : "BossHealthBar").GetComponent<ProgressBar>();
            
            Transform defenceBar = healthBar.transform.FindRecursiveBreadthFirst("DefenceBar");
            Animator defenceBarAnimator = defenceBar.GetComponent<Animator>();

            // With 80 of 100 health and 50 raw damage, sub-bar 0 sits at 30 of 100.
            healthBar.SetSubBarFill(0, mobHealth - totalDamage, maxMobHealth);
            healthBar.SetSubBarFill(1, mobHealth, maxMobHealth);

            // Shows the shield part only when defence actually lowers the damage and the monster
            // is left above zero after it.
            if (trueTotalDamage < totalDamage && mobHealth - trueTotalDamage > 0)
            {
                healthBar.SetSubBarFill(2, mobHealth - trueTotalDamage, maxMobHealth);

                RectTransform shieldRect = defenceBar.transform.FindRecursiveBreadthFirst("Shield").GetComponent<RectTransform>();

                // The marker's x is the bar width times the remaining fraction. A width of 200
                // with 80 health, 30 true damage and 100 max gives 100.
                float pos = healthBar.GetComponent<RectTransform>().rect.width * ((mobHealth-trueTotalDamage)/(float)maxMobHealth);
                shieldRect.anchoredPosition = new Vector2(pos,shieldRect.anchoredPosition.y);

                // Clears any pending Hide or Trigger so Show is the state the animator takes.
                defenceBarAnimator.ResetTrigger("Hide");
                defenceBarAnimator.ResetTrigger("Trigger");
                defenceBarAnimator.SetTrigger("Show");
            }
            else
            {
                // Without a shield part, sub-bar 2 and the defence bar are hidden.
                healthBar.HideSubBar(2);

                defenceBarAnimator.ResetTrigger("Show");
                defenceBarAnimator.SetTrigger("Hide");
            }
        }

        /// <summary>
        /// Clears previews on every live monster except the current target, unless resetCurrent is
        /// true.
        /// </summary>
        public void ResetDamagePreviews(bool resetCurrent = false)
        {
            foreach (BattleMonsterId monsterId in this.battleEngine.LiveMonsters)
            {
                if (monsterId != currentMonsterId || resetCurrent) this.ResetDamagePreview(monsterId);
            }
        }
        public void ResetDamagePreview(BattleMonsterId monsterId)
        {
            // Called prematurely
            GameObject mobObj = this.GetMonsterObject(monsterId);
            // Monsters without an object, before MonstersReadyEvent or after a lookup miss, are
            // skipped.
            if (mobObj == null) return;

            MonsterType monsterType = this.battleEngine.GetMonsterType(monsterId);

            ProgressBar healthBar = mobObj.transform.FindRecursiveBreadthFirst(monsterType == MonsterType.Normal ? "HealthBar" : "BossHealthBar").GetComponent<ProgressBar>();
            // Hides every sub-bar and the defence bar.
            healthBar.HideSubBars();

            Transform defenceBar = healthBar.transform.FindRecursiveBreadthFirst("DefenceBar");
            Animator defenceBarAnimator = defenceBar.GetComponent<Animator>();
            defenceBarAnimator.ResetTrigger("Show");
            defenceBarAnimator.SetTrigger("Hide");
        }

        public void ToggleItemField()
        {
            // Chooses the animation from the tracked state, not from what is on screen.
            if (this.itemFieldVisible) this.HideItemField();
            else this.ShowItemField();
        }

        public void ShowItemField()
        {
            // prevent shenanigans
            if (this.itemFieldVisible) return;

            // The show animation plays only when the field is marked hidden, so repeated calls
            // don't restart it.
            this.ObjectCache.GetCachedObject("Player.ItemField").GetComponent<Animation>().Play("ShowItemFieldBottom");
            this.itemFieldVisible = true;
        }

        public void HideItemField()
        {
            // prevent shenanigans
            if (!this.itemFieldVisible) return;

            // Hiding the field also closes the item use menu.
            this.ObjectCache.GetCachedObject("Player.ItemField").GetComponent<Animation>().Play("HideItemFieldBottom");
            this.itemFieldVisible = false;

            this.HideItemUseMenu();
        }

        public void ShowItemFieldButton()
        {
            // prevent shenanigans
            if (this.itemButtonVisible) return;

            // For some reason we need to set this to false to show the button in the field.
            this.itemFieldVisible = false;

            // itemFieldVisible is cleared first, so a later ShowItemField plays its show animation
            // again.
            this.ObjectCache.GetCachedObject("Player.ItemField").GetComponent<Animation>().Play("ShowItemFieldButton");
            this.itemButtonVisible = true;
        }

        public void HideItemFieldButton()
        {
            // An open field plays the full hide. A visible button alone plays the button hide.
            // When neither is showing, no animation plays.
            if (this.itemFieldVisible) this.ObjectCache.GetCachedObject("Player.ItemField").GetComponent<Animation>().Play("HideItemFieldCompletely");
            else if (this.itemButtonVisible) this.ObjectCache.GetCachedObject("Player.ItemField").GetComponent<Animation>().Play("HideItemFieldButton");

            // Both flags are cleared either way.
            this.itemButtonVisible = false;
            this.itemFieldVisible = false;
        }

        /// <summary>
        /// Highlights the tapped item and opens the use menu. With the menu already open, tapping
        /// the same item closes it and tapping another switches the selection without another Show.
        /// </summary>
        public void ShowItemUseMenu(ItemDataId itemId)
        {
            // Set info.
            this.RefreshItemUseMenu(itemId);

            // Refresh highlights.
            foreach (KeyValuePair<ItemDataId,GameObject> entry in ItemObjects)
            {
                // Entries whose object has been destroyed are skipped.
                GameObject itemObj = entry.Value;
                if(itemObj == null) continue;

                BattleItem battleItem = itemObj.GetComponent<BattleItem>();
                if (entry.Key == itemId) battleItem.Select();
                else battleItem.Deselect();
            }

            // Set trigger or deselect stuff

            if(this.itemUseMenuVisible)
            {
                // Hide if its the same.
                if (this.selectedItemId == itemId)
                {
                    // Closes the menu; the selection is then cleared.
                    this.HideItemUseMenu();
                    this.selectedItemId = ItemDataId.Empty;
                }
                else
                {
                    this.selectedItemId = itemId;
                }

                // With the menu already open, no Show trigger is needed.
                return;
            }

            this.selectedItemId = itemId;

            Animator itemMenuAnimator = this.ObjectCache.GetCachedObject("Player.ItemUseMenu").GetComponentInChildren<Animator>();
            // Clears a pending Hide so Show takes effect.
            itemMenuAnimator.ResetTrigger("Hide");
            itemMenuAnimator.SetTrigger("Show");
            this.itemUseMenuVisible = true;
        }

        /// <summary>
        /// Fills the menu for an item. Single-target items show the single button set and are used
        /// through TryUseItem when a hero is tapped. Area items show the area set, whose use button
        /// calls the engine directly.
        /// </summary>
        private void RefreshItemUseMenu(ItemDataId itemId)
        {
            GameObject menu = this.ObjectCache.GetCachedObject("Player.ItemUseMenu");

            IGame gameEngine = this.gameEngine;
            ItemData itemData = gameEngine.GetItemData(itemId);

            // Set Buttons
            Transform singleButtons = menu.transform.FindRecursiveBreadthFirst("SingleButtons");
            Transform areaButtons = menu.transform.FindRecursiveBreadthFirst("AreaButtons");

            switch (itemData.Type)
            {
                case ItemType.Single:
                singleButtons.gameObject.SetActive(true);
                areaButtons.gameObject.SetActive(false);
                break;
                case ItemType.Area:
                singleButtons.gameObject.SetActive(false);
                areaButtons.gameObject.SetActive(true);

                Button usedItemOnAreaButton = areaButtons.FindComponentInChildren<Button>("UseButton");
                // Earlier item bindings are removed so the button only uses the item shown now.
                usedItemOnAreaButton.onClick.RemoveAllListeners();
                // itemId is captured now, but CurrentHeroId is read when the button is clicked.
                usedItemOnAreaButton.onClick.AddListener(() => this.gameEngine.UseItem(itemId,this.CurrentHeroId));
                break;
            }

            // Set info
            Transform itemInfo = menu.transform.FindRecursiveBreadthFirst("Info");

            // Name and description come from the item's data.
            itemInfo.FindRecursiveBreadthFirst("ItemName").GetComponent<Text>().text = itemData.Name;
            itemInfo.FindRecursiveBreadthFirst("Description").GetComponent<Text>().text = itemData.Description;
        }

        /// <summary>
        /// The Hide trigger and deselection always run, even when the menu is closed. The selection
        /// and visibility flags reset only when it was open.
        /// </summary>
        public void HideItemUseMenu()
        {
            // The true argument also finds an inactive animator.
            Animator itemMenuAnimator = this.ObjectCache.GetCachedObject("Player.ItemUseMenu").GetComponentInChildren<Animator>(true);
            itemMenuAnimator.ResetTrigger("Show");
            itemMenuAnimator.SetTrigger("Hide");

            foreach (KeyValuePair<ItemDataId, GameObject> entry in ItemObjects)
            {
                GameObject itemObj = entry.Value;
                if (itemObj == null) continue;

                BattleItem battleItem = itemObj.GetComponent<BattleItem>();
                battleItem.Deselect();
            }

            // When the menu is already closed, the flags are left as they are.
            if (!this.itemUseMenuVisible) return;

            this.selectedItemId = ItemDataId.Empty;
            this.itemUseMenuVisible = false;
        }

        public void TryUseItem(BattleHeroId heroId)
        {
            // Works only while the menu is open with an item selected.
            if (!this.itemUseMenuVisible || this.selectedItemId.IsEmpty()) return;

            IGame engine = this.gameEngine;
            // Area items are used through the menu's own button, so a hero tap does nothing for
            // them.
            if (engine.GetItemData(this.selectedItemId).Type == ItemType.Single)
            {
                engine.UseItem(this.selectedItemId, heroId);
            }
        }

        /// <summary>
        /// Opens the settings screen as a pause menu: the dungeon name and "Battle n/m" title, the
        /// dungeon panel instead of the exit panel, and a close button that plays the battle close
        /// animation.
        /// </summary>
        public void ShowPauseMenu()
        {
            // Get dungeon info.
            IGame gameEngine = this.gameEngine;
            SettingsClient settingsClient = clientHandler.MetaClient.SettingsClient;

            DungeonData dungeonData = gameEngine.Metagame.CurrentDungeonData;
            // Reads -1/-1 if no room has been entered yet.
            string title = Str.Format("Battle {0}/{1}", this.CurrentRoomIndex, this.CurrentTotalRooms);

            settingsClient.RefreshDungeonInfo(dungeonData.Name, title);
            settingsClient.ObjectCache.GetCachedObject("DungeonPanel").SetActive(true);
            settingsClient.ObjectCache.GetCachedObject("ExitPanel").SetActive(false);

            // Add delayed back listener ( to execute the close animation).
            Button closeButton = settingsClient.ObjectCache.GetCachedObject("CloseButton").GetComponent<Button>();
            // Old listeners are removed so the close button only plays the close animation.
            closeButton.onClick.RemoveAllListeners();
            // Registered as a back listener with priority 200, the same as the item menu's cancel
            // buttons.
            clientHandler.SetBackListener(closeButton, 200, () =>
            {
                 // Play close animation, callback will dela by close time.
                settingsClient.ObjectCache.GetCachedObject("Content").GetComponent<Animator>().SetTrigger("CloseBattle");
            });

            // Open settings
            clientHandler.ScreenHandler.GoToScreen(ScreenType.Settings, .1f);
        }

        /// <summary>
        /// Despawns every pooled object under each live monster's "Skeleton". Monsters without an
        /// object or a skeleton are skipped.
        /// </summary>
        private void ClearMonsterEffects()
        {
            foreach (BattleMonsterId monsterId in this.battleEngine.LiveMonsters)
            {
                GameObject monsterObj = this.GetMonsterObject(monsterId);
                if(monsterObj == null) continue;

                Transform skeleton;
                if(monsterObj.transform.TryFindRecursive("Skeleton", out skeleton))
                {
                    // GetComponentsInChildren includes the skeleton transform itself, so a pooled
                    // skeleton is despawned too.
                    PooledInstance[] pooledObjects = skeleton.GetComponentsInChildren<PooledInstance>();

                    foreach (PooledInstance pooledObj in pooledObjects)
                    {
                        pooledObj.Despawn();
                    }
                }
            }
        }

        /// <summary>
        /// The mana bar's finish event calls this by name. Only an overfill clears the cards and
        /// resets every hero with exhaust and force required.
        /// </summary>
        public void OnManabarFull(bool overfill)
        {
            if (!overfill) return;

            this.BattleBoard.ClearGameCards();
            this.ResetAbilities(true, true);
        }

        public bool CanCast(BattleHeroId heroId)
        {
            // Before the initial hand has been dealt, no hero can cast, whatever the engine says.
            if (!this.Deck.HasInitialHand) return false;
            // Otherwise the engine decides whether the hero can make a melee attack.
            return this.battleEngine.CanHeroMeleeAttack(heroId);
        }
    }
}
