/*
 * Runs the world-map screen (area buttons, the dungeon selector and the dungeon info panel) and
 * the dungeon-reward screen, including building, refreshing and animating them. Init stores the
 * MetaClient and then calls PostInit, which registers RefreshMapCache and
 * RefreshDungeonRewardsCache as screen initialization routines; these fill the object caches by
 * transform name and attach button listeners. Map state lives in selectedAreaId, selectedDungeonId
 * and lastSelectedAreaId, and OpenMapDefaults reads them to choose which panel to show.
 * FocusToArea and ReleaseFocus share releaseAreaFocus to stop an auto-scroll. On the reward side,
 * PlayDungeonRewards animates experience while dungeonRewardsRunning is true, and skipRewards cuts
 * the animation short.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelviTor.Engine;
using SelviTor.Engine.Config;
using SelviTor.UI;
using SelviTor.Utility;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;
using Math = System.Math;
using Random = UnityEngine.Random;

namespace SelviTor.Client
{
    /// <summary>
    /// Cache members, Init, PostInit and RefreshObjectCache come from ClientBase. Map entries are
    /// added through cache and reward entries through objectCache. Both are read back through
    /// ObjectCache or objectCache, using the key prefixes set in the two refresh routines.
    /// </summary>
    public class DungeonClient : ClientBase
    {
        /// <summary>
        /// Assigned in Init. Every helper property below dereferences it, so none of them can be
        /// used before Init has stored it.
        /// </summary>
        private MetaClient metaClient;

        /// <summary>
        /// Empty means no dungeon info panel should be open. OpenMapDefaults shows the info panel
        /// for this id when it is set, and CloseDungeonInfo always clears it.
        /// </summary>
        internal SelviTor.Engine.DungeonId selectedDungeonId = SelviTor.Engine.DungeonId.Empty;
        /// <summary>
        /// Area whose dungeon selector is open, or should be reopened by OpenMapDefaults.
        /// FocusToArea keeps scrolling only while this is non-empty.
        /// </summary>
        internal SelviTor.Engine.AreaDataId selectedAreaId = SelviTor.Engine.AreaDataId.Empty;
        /// <summary>
        /// Survives closing the selector, unlike selectedAreaId. It decides which area carries the
        /// Active marker, and whether OpenDungeonSelector rebuilds the list or only refreshes it in
        /// place.
        /// </summary>
        internal SelviTor.Engine.AreaDataId lastSelectedAreaId = SelviTor.Engine.AreaDataId.Empty;

        /// <summary>
        /// Set by ReleaseFocus and cleared when FocusToArea starts. A running FocusToArea checks it
        /// every frame and stops scrolling once it is true.
        /// </summary>
        private bool releaseAreaFocus = false;

        /// <summary>
        /// Its integer value doubles as the dropdown index in RefreshDungeonSelector and
        /// SelectDifficulty. The enum order therefore has to match the order of the dropdown
        /// options.
        /// </summary>
        private SelviTor.Engine.DungeonDifficulty selectedDungeonDifficulty = SelviTor.Engine.DungeonDifficulty.Normal;

        /// <summary>
        /// While true, PlayDungeonRewards holds before the experience animation. This class only
        /// assigns it from the argument passed to ShowDungeonRewards.
        /// </summary>
        internal bool waitingForFriendInvite = false;

        /// <summary>
        /// True from the start to the end of PlayDungeonRewards. While it is set, every reward
        /// button and pointer press skips the animation instead of leaving the screen.
        /// </summary>
        private bool dungeonRewardsRunning = false;
        /// <summary>
        /// Set by SkipDungeonRewards and read each step by PlayDungeonRewards and WaitOrSkip. It is
        /// reset to false only at the end of PlayDungeonRewards.
        /// </summary>
        private bool skipRewards = false;

        /// <summary>
        /// Each of these properties walks the chain from metaClient on every access rather than
        /// caching the result.
        /// </summary>
        private ClientHandler clientHandler { get { return metaClient.ClientHandler; } }

        private ScreenHandler screenHandler { get { return clientHandler.ScreenHandler; } }

        private IGame gameEngine { get { return clientHandler.GameEngine; } }

        private IMetagame metagame { get { return gameEngine.Metagame; } }

        /// <summary>
        /// The order matters: base.Init finishes first, then metaClient is stored, then PostInit
        /// runs. PostInit reaches screenHandler through metaClient, so storing it any later would
        /// fail.
        /// </summary>
        public IEnumerator Init(MetaClient metaClient)
        {
            yield return Coroutines.Start(base.Init());
            this.metaClient = metaClient;
            yield return Coroutines.Start(PostInit());
        }

        /// <summary>
        /// Adds nothing to the base refresh. The map's own scan is RefreshMapObjectCache, run from
        /// RefreshMapCache.
        /// </summary>
        protected override IEnumerator RefreshObjectCache()
        {
            yield return Coroutines.Start(base.RefreshObjectCache());
        }

        /// <summary>
        /// RefreshMapCache() and RefreshDungeonRewardsCache() are iterator methods, so calling them
        /// here only creates the enumerators. Their bodies run when the screen handler later
        /// iterates them.
        /// </summary>
        protected override IEnumerator PostInit()
        {
            yield return Coroutines.Start(base.PostInit());

            screenHandler.AddInitializationRoutine(ScreenType.Map, RefreshMapCache());
            screenHandler.AddInitializationRoutine(ScreenType.DungeonReward, RefreshDungeonRewardsCache());
        }

        #region Map

        /// <summary>
        /// Registers a callback that adds InitMap as an enable routine for the map screen, so the
        /// world is rebuilt through it. It then fills the map cache and attaches the fixed button
        /// listeners. The listeners must come after the cache fill, because AddMapButtonListeners
        /// looks every button up by its cache key.
        /// </summary>
        private IEnumerator RefreshMapCache()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.Map);

            screen.AddEnableCallback(new System.Action[]
            {
                () =>
                {
                    screen.AddEnableRoutine(InitMap(), false);
                }
            }, false);

            ObjectCacheInstance oCI = screen.GetComponent<ObjectCacheInstance>();
            // When the component exists and the editor is not playing, the serialized data is used
            // even if the cache is empty.
            if (oCI == null || (Application.isPlaying && oCI.IsCacheEmpty)) // NOTE: Automatic refreshing of object cache basically happens only in editor or when skipping the init stage
            {
                yield return Coroutines.Start(RefreshMapObjectCache());
            }
            else // NOTE: Else we load from serialized data
            {
                DeserializeCache(oCI.SerializedCache);
            }

            // Runs once per routine execution. InitMap clears and re-adds area listeners itself,
            // but these back, close and OK listeners are only added here.
            AddMapButtonListeners();

            yield return null; // NOTE: Wait a frame for cache process. (important if we want to modify something)
        }

        /// <summary>
        /// Scans every transform under the map screen, inactive ones included because
        /// GetComponentsInChildren is passed true, and tries every key against each name. In play
        /// mode it reports progress and may yield after each transform. Outside play mode the loop
        /// runs without the per-item progress messages or yields. The screen is fetched through the
        /// static ClientHandler.Instance rather than the metaClient chain.
        /// </summary>
        public IEnumerator RefreshMapObjectCache()
        {
            UIScreen screen = ClientHandler.Instance.ScreenHandler.GetScreen(ScreenType.Map); // NOTE: This is almost pointless to fetch, but has to be done.
            Transform screenTransform = screen.transform;
            Transform[] transforms = screenTransform.GetComponentsInChildren<Transform>(true);
            int index = 0;
            int count = transforms.Length;
            if (Application.isPlaying)
            {
                clientHandler.UpdateLoadMessage(Str.Format("Refreshing DungeonClient Object Cache... {0:P0}", 0f));
            }
            yield return Coroutines.WaitIfLowFrameRate();
            foreach (Transform transform in transforms)
            {
                string transformName = transform.name;
                GameObject gameObject = transform.gameObject;

                // The three-argument form stores the object under prefix plus name, for example
                // Map.Worlds. The four-argument form stores the transform named by the first
                // string under prefix plus the second string. This is why the transform
                // CloseSelectorButton is read back as Map.DungeonSelector.CloseButton.
                cache.TryAddToCache(transformName, gameObject, "Worlds", "Map.");
                cache.TryAddToCache(transformName, gameObject, "BackButton", "Map.");

                cache.TryAddToCache(transformName, gameObject, "DungeonSelector", "Map.");
                cache.TryAddToCache(transformName, gameObject, "CloseSelectorButton", "CloseButton", "Map.DungeonSelector.");
                cache.TryAddToCache(transformName, gameObject, "AreaName", "Map.DungeonSelector.");
                cache.TryAddToCache(transformName, gameObject, "AvailableRuneSets", "Map.DungeonSelector.");
                cache.TryAddToCache(transformName, gameObject, "RuneIcon", "Map.DungeonSelector.");
                cache.TryAddToCache(transformName, gameObject, "DungeonList", "Map.DungeonSelector.");
                cache.TryAddToCache(transformName, gameObject, "DifficultySelector", "Map.DungeonSelector.");

                cache.TryAddToCache(transformName, gameObject, "DungeonInfo", "Map.");
                cache.TryAddToCache(transformName, gameObject, "OKButton", "Map.DungeonInfo.");
                cache.TryAddToCache(transformName, gameObject, "CloseInfoButton", "CloseButton", "Map.DungeonInfo.");
                cache.TryAddToCache(transformName, gameObject, "DungeonName", "Map.DungeonInfo.");
                cache.TryAddToCache(transformName, gameObject, "DungeonDescription", "Map.DungeonInfo.");
                cache.TryAddToCache(transformName, gameObject, "DungeonIllustration", "Illustration", "Map.DungeonInfo.");
                cache.TryAddToCache(transformName, gameObject, "DungeonDifficulty", "Difficulty", "Map.DungeonInfo.");
                cache.TryAddToCache(transformName, gameObject, "InfoBackground", "Background", "Map.DungeonInfo.");
                cache.TryAddToCache(transformName, gameObject, "DungeonTitleName", "Map.DungeonInfo.");
                cache.TryAddToCache(transformName, gameObject, "DungeonLoot", "Map.DungeonInfo.");
                cache.TryAddToCache(transformName, gameObject, "RareDrops", "Map.DungeonInfo.");
                cache.TryAddToCache(transformName, gameObject, "Enemies", "Map.DungeonInfo.");

                cache.TryAddToCache(transformName, gameObject, "MapOverlay", "Map.");

                // Progress is index over count. With 40 transforms, after the 10th the message
                // shows 0.25 formatted with P0, that is 25 percent.
                index++;
                if (Application.isPlaying)
                {
                    clientHandler.UpdateLoadMessage(Str.Format("Refreshing DungeonClient Object Cache... {0:P0}", ((float)index / count)));
                    yield return Coroutines.WaitIfLowFrameRate();
                }
            }
        }

        /// <summary>
        /// Attaches the map's fixed buttons. The map back button and the two close buttons go
        /// through SetBackListener with the priorities given. The OK button gets a plain onClick
        /// listener.
        /// </summary>
        private void AddMapButtonListeners()
        {
            Button backButton = ObjectCache.GetCachedObject("Map.BackButton").transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
            clientHandler.SetBackListener(backButton, 100, () =>
            {
                screenHandler.GoToScreen(ScreenType.MainMenu, 0.1f);
            });

            // Closing the selector restores the back button, hides the overlay and clears
            // selectedAreaId, so OpenMapDefaults will not reopen it. lastSelectedAreaId is kept,
            // so the Active marker and a later soft refresh still refer to that area.
            Button closeSelectorButton = ObjectCache.GetCachedObject("Map.DungeonSelector.CloseButton").transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
            clientHandler.SetBackListener(closeSelectorButton, 200, () =>
            {
                ObjectCache.GetCachedObject("Map.BackButton").SetActive(true);
                ObjectCache.GetCachedObject("Map.MapOverlay").SetActive(false);
                CloseDungeonSelector();
                selectedAreaId = AreaDataId.Empty;
            });

            // The default openSelector of CloseDungeonInfo reopens the selector for selectedAreaId
            // when one is set.
            Button closeInfoButton = ObjectCache.GetCachedObject("Map.DungeonInfo.CloseButton").transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
            clientHandler.SetBackListener(closeInfoButton, 200, () =>
            {
                CloseDungeonInfo();
            });

            // OK leaves for battle preparation. It rewires the hero-selection back button to
            // return to the map, dropping its runtime listeners first so handlers do not stack.
            // selectedDungeonId stays set, so OpenMapDefaults reopens this dungeon's info on
            // return. ReleaseFocus re-enables map scrolling and clears highlights before leaving.
            Button okButton = ObjectCache.GetCachedObject("Map.DungeonInfo.OKButton").transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
            okButton.onClick.AddListener(() =>
            {
                Button heroSelectionBackButton = metaClient.ObjectCache.GetCachedObject("HeroSelection.BackButton").GetComponentInChildren<Button>(true);
                heroSelectionBackButton.onClick.RemoveAllListeners();
                heroSelectionBackButton.onClick.AddListener(() => { screenHandler.GoToScreen(ScreenType.Map); });

                screenHandler.GoToScreen(ScreenType.BattlePreparation, 0.1f);
                ReleaseFocus();
            });
        }

        /// <summary>
        /// Fills the reward cache under the Dungeon.Reward. prefix and then wires its buttons. It
        /// also adds an EventProxy to the reward screen whose target is this client, whose
        /// OnPointerDown and OnPointerClick are the pointer handlers. Unlike the map scan, it
        /// reports progress and may yield after every transform without checking
        /// Application.isPlaying.
        /// </summary>
        private IEnumerator RefreshDungeonRewardsCache()
        {
            Transform screen = screenHandler.GetScreen(ScreenType.DungeonReward).transform;
            EventProxy eventProxy = screen.gameObject.AddComponent<EventProxy>();
            eventProxy.TargetComponent = this;
            Transform[] transforms = screen.GetComponentsInChildren<Transform>(true);
            int index = 0;
            int count = transforms.Length;
            clientHandler.UpdateLoadMessage(Str.Format("Refreshing Dungeon Rewards Object Cache... {0:P0}", 0f));
            yield return Coroutines.WaitIfLowFrameRate();
            foreach (Transform transform in transforms)
            {
                string transformName = transform.name;
                GameObject gameObject = transform.gameObject;

                objectCache.TryAddToCache(transformName, gameObject, "DungeonName", "Dungeon.Reward.");
                objectCache.TryAddToCache(transformName, gameObject, "Experience", "Dungeon.Reward.");
                objectCache.TryAddToCache(transformName, gameObject, "Gold", "Dungeon.Reward.");
                objectCache.TryAddToCache(transformName, gameObject, "ExperienceRequired", "Dungeon.Reward.");
                objectCache.TryAddToCache(transformName, gameObject, "ExperienceMeter", "Dungeon.Reward.");
                objectCache.TryAddToCache(transformName, gameObject, "Heroes", "Dungeon.Reward.");
                objectCache.TryAddToCache(transformName, gameObject, "Items", "Dungeon.Reward.");
                objectCache.TryAddToCache(transformName, gameObject, "Buttons", "Dungeon.Reward.");
                objectCache.TryAddToCache(transformName, gameObject, "HomeButton", "Dungeon.Reward.");
                objectCache.TryAddToCache(transformName, gameObject, "NextDungeonButton", "Dungeon.Reward.");
                objectCache.TryAddToCache(transformName, gameObject, "ReplayButton", "Dungeon.Reward.");

                index++;
                // Same progress formula as the map scan: index over count, shown as a whole
                // percentage.
                clientHandler.UpdateLoadMessage(Str.Format("Refreshing Dungeon Rewards Object Cache... {0:P0}", ((float)index / count)));
                yield return Coroutines.WaitIfLowFrameRate();
            }

            // Listeners can only be attached once every button key is in the cache.
            AddDungeonRewardsButtonListeners();

            yield return null;
        }

        /// <summary>
        /// Gives all three reward buttons the same rule: skip the animation while it runs,
        /// otherwise leave the screen. InitDungeonRewardsScreen removes all runtime listeners from
        /// the replay and next buttons each time it builds the screen, so only the home button
        /// keeps the listener added here.
        /// </summary>
        private void AddDungeonRewardsButtonListeners()
        {
            Button homeButton = objectCache.GetCachedObject("Dungeon.Reward.HomeButton").GetComponent<Button>();
            clientHandler.SetBackListener(homeButton, 100, () =>
            {
                if (!dungeonRewardsRunning)
                {
                    ExitDungeonRewards();
                }
                else
                {
                    SkipDungeonRewards();
                }
            });

            Button nextDungeonButton = objectCache.GetCachedObject("Dungeon.Reward.NextDungeonButton").GetComponent<Button>();
            nextDungeonButton.onClick.AddListener(() =>
            {
                if (!dungeonRewardsRunning)
                {
                    ExitDungeonRewards();
                }
                else
                {
                    SkipDungeonRewards();
                }
            });

            Button replayButton = objectCache.GetCachedObject("Dungeon.Reward.ReplayButton").GetComponent<Button>();
            replayButton.onClick.AddListener(() =>
            {
                if (!dungeonRewardsRunning)
                {
                    ExitDungeonRewards();
                }
                else
                {
                    SkipDungeonRewards();
                }
            });
        }

        /// <summary>
        /// Any pointer press while the animation runs sets skipRewards; outside the animation it
        /// does nothing.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (dungeonRewardsRunning)
            {
                SkipDungeonRewards();
            }
        }

        /// <summary>
        /// On the map screen a click clears both selections, so OpenMapDefaults takes its fully
        /// empty branch. That branch closes the info panel without reopening the selector, closes
        /// the selector, shows the back button and hides the overlay.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (screenHandler.CurrentScreen == ScreenType.Map)
            {
                selectedDungeonId = DungeonId.Empty;
                selectedAreaId = AreaDataId.Empty;
                OpenMapDefaults();
            }
        }

        /// <summary>
        /// Rebuilds the map from scratch on every run. It removes the previous world instance,
        /// instantiates the prefab named after the initial world id and makes it the scroll
        /// content. Setting verticalNormalizedPosition to 1 puts the view at the top. Each area id
        /// in the world data is matched to a child named Area plus its one-based index. Spare Area
        /// children beyond the data are then shown as locked. Finally the overlay is hidden, the
        /// difficulty dropdown is wired and OpenMapDefaults runs one frame later.
        /// </summary>
        public IEnumerator InitMap()
        {
            // Init the Worlds instance
            Transform worlds = ObjectCache.GetCachedObject("Map.Worlds").transform;
            worlds.DespawnChildren(); // HACK: In case the screen is already entered once before

            GameObject newWorldPrefab = clientHandler.GetAsset<GameObject>((string)(SelvitorId)gameEngine.InitialWorldId, "Menu/World/Worlds");
            RectTransform newWorld = GameObject.Instantiate(newWorldPrefab).GetComponent<RectTransform>();
            newWorld.SetParent(worlds, false);
            ScrollRect scrollRect = worlds.GetComponent<ScrollRect>();
            scrollRect.content = newWorld;
            scrollRect.verticalNormalizedPosition = 1.0f;

            // i is declared outside the loop because the second loop continues from wherever this
            // one stops.
            WorldData world = gameEngine.GetWorld(gameEngine.InitialWorldId);
            AreaDataId currentAreaId = metagame.GetCurrentAreaId();
            int i = 0;
            for (i = 0; i < world.AreaIds.Length; i++)
            {
                int index = i;
                AreaDataId areaId = world.AreaIds[index];
                IArea area = metagame.GetArea(areaId);
                // Naming is one-based: AreaIds[0] maps to Area1 and AreaIds[4] to Area5.
                Transform areaTransform = newWorld.FindRecursiveBreadthFirst(Str.Format("Area{0}", index + 1));
                // A missing child stops the loop with i at that index. The second loop then looks
                // for the same missing name and ends at once.
                if (areaTransform == null)
                {
                    ClientHandler.LogWarning("World {0} doesn't have area with desired index of {1}! Please add it or remove extra area IDs from the world data!", world.Id, index + 1);
                    break;
                }

                AreaState areaState = area.GetAreaState;
                bool enabled = areaState != AreaState.Locked;

                // Only the Locked state shows the lock and disabled overlays; every other state
                // counts as enabled.
                areaTransform.FindRecursiveBreadthFirst("Lock").gameObject.SetActive(!enabled);
                areaTransform.FindRecursiveBreadthFirst("Disabled").gameObject.SetActive(!enabled);

                // Locked areas get no completion marker, so AddMarker returns null and the star
                // setup is skipped.
                Transform completionMarker = AddMarker("Completion", areaTransform, enabled);
                if (completionMarker != null)
                {
                    Transform stars = completionMarker.FindRecursiveBreadthFirst("Stars");
                    int starCount = area.GetStarCount;
                    // Star children are looked up by name from Star1 to StarN, where N is the
                    // number of children. With three children and a star count of 2, Star1 and
                    // Star2 show Completed and Star3 shows NotCompleted.
                    for (int starIndex = 1; starIndex <= stars.childCount; starIndex++)
                    {
                        Transform child = stars.FindRecursiveBreadthFirst(Str.Format("Star{0}", starIndex));
                        bool completed = starIndex <= starCount;
                        child.FindRecursiveBreadthFirst("Completed").gameObject.SetActive(completed);
                        child.FindRecursiveBreadthFirst("NotCompleted").gameObject.SetActive(!completed);
                    }
                }

                // The IsEmpty check stops an empty current area id from marking an area. Ids are
                // compared through the SelvitorId cast.
                AddMarker("Progression", areaTransform, (SelvitorId)areaId == (SelvitorId)currentAreaId && !currentAreaId.IsEmpty());
                // The Active marker follows lastSelectedAreaId, so it survives closing the
                // selector.
                AddMarker("Active", areaTransform, !lastSelectedAreaId.IsEmpty() && (SelvitorId)lastSelectedAreaId == (SelvitorId)areaId);

                AddAreaButtonListener(areaTransform, areaState, areaId);
            }

            // Continues past the last area id and handles every further AreaN child in the prefab
            // until a name is missing. These areas have no data behind them, so they are always
            // drawn locked.
            for (; ; i++)
            {
                Transform areaTransform = newWorld.FindRecursiveBreadthFirst(Str.Format("Area{0}", i + 1));
                if (areaTransform != null)
                {
                    bool locked = true;
                    areaTransform.FindRecursiveBreadthFirst("Lock").gameObject.SetActive(locked);

                    Image image = areaTransform.GetComponent<Image>();
                    // locked is true here, so col is 150/255, roughly 0.59, giving a grey tint.
                    float col = locked ? 150f / 255f : 1f;
                    image.color = new Color(col, col, col);

                    // An empty id with the Locked state makes the button play the Locked
                    // animation.
                    AddAreaButtonListener(areaTransform, AreaState.Locked, AreaDataId.Empty);
                }
                else
                {
                    break;
                }
            }

            // Init button listeners
            ObjectCache.GetCachedObject("Map.MapOverlay").SetActive(false);
            // The back button is shown before OpenMapDefaults, which hides it again if a selector
            // or info panel is reopened.
            ObjectCache.GetCachedObject("Map.BackButton").SetActive(true);

            Dropdown dropdown = ObjectCache.GetCachedObject("Map.DungeonSelector.DifficultySelector").GetComponentInChildren<Dropdown>();
            // The handler forwards the dropdown's new index to SelectDifficulty, which ignores an
            // index equal to the current difficulty.
            dropdown.onValueChanged.AddListener((index) =>
            {
                SelectDifficulty(index);
            });

            // The frame wait puts OpenMapDefaults one frame after the world instance was built and
            // parented.
            yield return null;
            OpenMapDefaults();
            yield return null;
        }

        /// <summary>
        /// Clears earlier runtime listeners first, so rebuilding the map does not stack handlers on
        /// the same button. Only an unlocked area with a real id opens the selector. Anything else
        /// plays the Locked animator trigger. Both paths call ProcessTouch first.
        /// </summary>
        private void AddAreaButtonListener(Transform areaTransform, AreaState areaState, AreaDataId areaId)
        {
            Button button = areaTransform.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            if (areaState != AreaState.Locked && !areaId.IsEmpty())
            {
                button.onClick.AddListener(() =>
                {
                    InfoClient.Instance.ProcessTouch();
                    OpenDungeonSelector(areaId);
                });
            }
            else
            {
                button.onClick.AddListener(() =>
                {
                    InfoClient.Instance.ProcessTouch();
                    areaTransform.GetComponent<Animator>().SetTrigger("Locked");
                });
            }
        }

        /// <summary>
        /// Every call clears the marker slot, so passing add as false removes an earlier marker.
        /// With type Completion, the slot is CompletionMarker and the prefab is MapCompletionMarker
        /// under Menu/. The marker is parented without keeping world position, then reset to zero
        /// position and unit scale. It returns the new marker, or null when nothing was added,
        /// which callers check.
        /// </summary>
        private Transform AddMarker(string type, Transform area, bool add)
        {
            Transform markerField = area.FindRecursiveBreadthFirst(Str.Format("{0}Marker", type));
            markerField.DespawnChildren();

            if (add)
            {
                GameObject markerPrefab = clientHandler.GetAsset<GameObject>(Str.Format("Map{0}Marker", type), "Menu/");
                Transform marker = GameObject.Instantiate(markerPrefab).transform;
                marker.SetParent(markerField, false);
                marker.localPosition = Vector3.zero;
                marker.localScale = Vector3.one;

                return marker;
            }

            return null;
        }

        /// <summary>
        /// Picks the map state from the selection fields. With no dungeon and no area, everything
        /// is closed and the back button shown. With only an area, that area's selector opens. With
        /// a dungeon whose area id is set, its info opens and the view scrolls to the area. A
        /// dungeon with an empty area id clears both fields and calls itself again; the second call
        /// takes the fully empty branch, so it recurses only once.
        /// </summary>
        public void OpenMapDefaults()
        {
            if (selectedDungeonId.IsEmpty())
            {
                CloseDungeonInfo(false);
                if (selectedAreaId.IsEmpty())
                {
                    CloseDungeonSelector();
                    ObjectCache.GetCachedObject("Map.BackButton").SetActive(true);
                    ObjectCache.GetCachedObject("Map.MapOverlay").SetActive(false);
                }
                else
                {
                    OpenDungeonSelector(selectedAreaId);
                    ObjectCache.GetCachedObject("Map.BackButton").SetActive(false);
                    ObjectCache.GetCachedObject("Map.MapOverlay").SetActive(true);
                }
            }
            else
            {
                if (!metagame.GetDungeon(selectedDungeonId).AreaId.IsEmpty())
                {
                    // OpenDungeonInfo fills selectedAreaId from the dungeon when it is empty. That
                    // is why FocusToArea below receives a real area id even if only the dungeon
                    // was selected.
                    OpenDungeonInfo(selectedDungeonId);
                    ObjectCache.GetCachedObject("Map.BackButton").SetActive(false);
                    ObjectCache.GetCachedObject("Map.MapOverlay").SetActive(true);

                    Coroutines.Start(FocusToArea(selectedAreaId));
                }
                else
                {
                    selectedAreaId = AreaDataId.Empty;
                    selectedDungeonId = DungeonId.Empty;
                    OpenMapDefaults();
                }
            }
        }

        /// <summary>
        /// Restores the last opened area as the selection and clears the dungeon. When no area was
        /// opened before, it reads AreaIds[1], so the initial world needs at least two area ids. It
        /// picks the first area only while the second is locked. If the second is unlocked, the
        /// selection stays empty.
        /// </summary>
        public void OpenLastSelected()
        {
            selectedAreaId = lastSelectedAreaId;
            selectedDungeonId = DungeonId.Empty;
            if (lastSelectedAreaId.IsEmpty()) // NOTE: If there's no last selected area, we're gonna find it ourselves
            {
                WorldData world = gameEngine.GetWorld(gameEngine.InitialWorldId);
                IArea currentArea = metagame.GetArea(world.AreaIds[1]);
                if (currentArea.GetAreaState == AreaState.Locked) // NOTE: If the second area is still locked, the first area gets selected
                {
                    lastSelectedAreaId = world.AreaIds[0];
                    selectedAreaId = lastSelectedAreaId;
                }
            }
        }

        /// <summary>
        /// Moves the selection to the dungeon that follows prevDungeonId, together with that
        /// dungeon's area. When there is no next dungeon, both fields end up empty, so
        /// OpenMapDefaults shows the plain map. Otherwise it shows the next dungeon's info.
        /// </summary>
        public void SelectNextDungeon(DungeonId prevDungeonId)
        {
            DungeonId dungeonId = metagame.GetDungeon(prevDungeonId).DungeonData.NextDungeonId;
            if (!dungeonId.IsEmpty())
            {
                selectedAreaId = metagame.GetDungeon(dungeonId).AreaId;
            }
            else
            {
                selectedAreaId = AreaDataId.Empty;
            }
            selectedDungeonId = dungeonId;
        }

        /// <summary>
        /// Clears the current selection but leaves lastSelectedAreaId, so OpenLastSelected can
        /// still restore it.
        /// </summary>
        public void ResetSelectedDungeon()
        {
            selectedDungeonId = SelviTor.Engine.DungeonId.Empty;
            selectedAreaId = AreaDataId.Empty;
        }

        /// <summary>
        /// Scrolls the map toward an area while highlighting it. It disables the ScrollRect so the
        /// player cannot drag during the move; only ReleaseFocus enables it again. The area child
        /// is found by the area id's position in the world's AreaIds. It waits until the area's
        /// animator is initialized before setting Highlighted. It then moves the world a step per
        /// frame toward a y of minus the area's y plus 350.
        /// </summary>
        private IEnumerator FocusToArea(AreaDataId areaId)
        {
            releaseAreaFocus = false;
            
            RectTransform worlds = ObjectCache.GetCachedObject("Map.Worlds").GetComponent<RectTransform>();
            ScrollRect scrollRect = worlds.GetComponent<ScrollRect>();
            scrollRect.StopMovement();
            scrollRect.enabled = false;

            Transform worldObject = worlds.GetChild(0);
            if (worldObject == null)
            {
                yield break;
            }

            RectTransform worldTransform = worldObject.GetComponent<RectTransform>();
            WorldData world = gameEngine.GetWorld(gameEngine.InitialWorldId);
            int index = System.Array.IndexOf(world.AreaIds, areaId);
            RectTransform areaTransform = worldTransform.FindRecursiveBreadthFirst(Str.Format("Area{0}", index + 1)).GetComponent<RectTransform>();
            Animator animator = areaTransform.GetComponent<Animator>();
            while(!animator.isInitialized) {
                yield return null;
            }
            // The wait above can span frames, so a ReleaseFocus call in the meantime is caught
            // here before the highlight is set.
            if(releaseAreaFocus || worldTransform == null || areaTransform == null) {
                yield break;
            }
            animator.SetBool("Highlighted", true);
            float offset = 350.0f;
            float distance = Mathf.Abs(worldTransform.anchoredPosition.y) - Mathf.Abs(areaTransform.anchoredPosition.y + offset);
            distance = Mathf.Abs(distance);
            // Scrolling stops when the distance measure falls to 0.1 or below, when selectedAreaId
            // becomes empty, when the scroll rect reports any velocity, or when releaseAreaFocus
            // is set.
            while (distance > 0.1f && !selectedAreaId.IsEmpty() && scrollRect.velocity == Vector2.zero)
            {
                if (releaseAreaFocus || worldTransform == null || areaTransform == null)
                {
                    yield break;
                }
                worldTransform.MoveTowardsAnchored(new Vector2(worldTransform.anchoredPosition.x, -areaTransform.anchoredPosition.y + offset), Vector2.zero);
                distance = Mathf.Abs(worldTransform.anchoredPosition.y) - Mathf.Abs(areaTransform.anchoredPosition.y + offset);
                distance = Mathf.Abs(distance);

                yield return null;
            }

            yield break;
        }

        /// <summary>
        /// Ends any running FocusToArea through the shared flag and gives scrolling back to the
        /// player. It then clears Highlighted on each area in data order, stopping at the first
        /// missing Area child.
        /// </summary>
        private void ReleaseFocus()
        {
            releaseAreaFocus = true;
            
            RectTransform worlds = ObjectCache.GetCachedObject("Map.Worlds").GetComponent<RectTransform>();
            ScrollRect scrollRect = worlds.GetComponent<ScrollRect>();
            scrollRect.enabled = true;

            Transform worldObject = worlds.GetChild(0);
            WorldData world = gameEngine.GetWorld(gameEngine.InitialWorldId);
            for (int i = 0; i < world.AreaIds.Length; i++)
            {
                int index = i;
                Transform areaTransform = worldObject.FindRecursiveBreadthFirst(Str.Format("Area{0}", index + 1));
                if (areaTransform == null)
                {
                    ClientHandler.LogWarning("World {0} doesn't have area with desired index of {1}! Please add it or remove extra area IDs from the world data!", world.Id, index + 1);
                    break;
                }
                areaTransform.GetComponent<Animator>().SetBool("Highlighted", false);
            }
        }

        /// <summary>
        /// Shows the selector for an area. A different area from last time gets a full rebuild, and
        /// the difficulty drops back to Normal when the area has no Nightmare dungeons or its first
        /// one is locked. The same area gets a soft refresh that keeps the list and difficulty. It
        /// then records the area as both current and last selected, redraws the Active marker on
        /// every area so only this one carries it, and starts scrolling to it.
        /// </summary>
        public void OpenDungeonSelector(AreaDataId areaDataId)
        {
            AreaData areaData = gameEngine.GetAreaData(areaDataId);

            Transform dungeonSelectorContent = ObjectCache.GetCachedObject("Map.DungeonSelector").transform.FindRecursiveBreadthFirst("Content");
            CanvasGroup dungeonSelectorCanvasGroup = dungeonSelectorContent.GetComponent<CanvasGroup>();
            dungeonSelectorCanvasGroup.Enable();

            // Keeps ids are compared through the SelvitorId cast, as elsewhere in this file.
            if ((SelvitorId)lastSelectedAreaId != (SelvitorId)areaDataId)
            {
                // Only the first Nightmare dungeon's state is checked. SelectDifficulty uses the
                // same test to decide whether Nightmare is available.
                if (areaData.NightmareDungeonIds.Length > 0)
                {
                    if (metagame.GetDungeon(areaData.NightmareDungeonIds[0]).DungeonState == DungeonState.Locked) // NOTE: If Nightmare is locked
                    {
                        selectedDungeonDifficulty = DungeonDifficulty.Normal;
                    }
                }
                else
                {
                    selectedDungeonDifficulty = DungeonDifficulty.Normal;
                }
                RefreshDungeonSelector(areaData);
            }
            else
            {
                SoftRefreshDungeonSelector(areaData);
            }
            // Both fields are set after the refresh, so the comparison above still saw the
            // previous last area.
            selectedAreaId = areaDataId;
            lastSelectedAreaId = selectedAreaId;

            ObjectCache.GetCachedObject("Map.BackButton").SetActive(false);
            ObjectCache.GetCachedObject("Map.MapOverlay").SetActive(true);

            Transform worlds = ObjectCache.GetCachedObject("Map.Worlds").transform;
            Transform worldObject = worlds.GetChild(0);
            WorldData world = gameEngine.GetWorld(gameEngine.InitialWorldId);
            for (int i = 0; i < world.AreaIds.Length; i++)
            {
                int index = i;
                AreaDataId currentAreaId = world.AreaIds[index];
                Transform areaTransform = worldObject.FindRecursiveBreadthFirst(Str.Format("Area{0}", index + 1));
                if (areaTransform == null)
                {
                    ClientHandler.LogWarning("World {0} doesn't have area with desired index of {1}! Please add it or remove extra area IDs from the world data!", world.Id, index + 1);
                    break;
                }

                AddMarker("Active", areaTransform, !lastSelectedAreaId.IsEmpty() && (SelvitorId)lastSelectedAreaId == (SelvitorId)currentAreaId);
            }

            Coroutines.Start(FocusToArea(areaDataId));
        }

        /// <summary>
        /// Hides the selector content and collapses the difficulty dropdown. OpenDungeonInfo passes
        /// false so the scroll focus and area highlight stay while the info panel is shown. Other
        /// callers use the default, which also releases the focus.
        /// </summary>
        public void CloseDungeonSelector(bool releaseFocus = true)
        {
            Transform content = ObjectCache.GetCachedObject("Map.DungeonSelector").transform.FindRecursiveBreadthFirst("Content");
            CanvasGroup dungeonSelectorCanvasGroup = content.GetComponent<CanvasGroup>();
            dungeonSelectorCanvasGroup.Enable(false);

            if (releaseFocus)
            {
                ReleaseFocus();
            }

            Dropdown dropdown = ObjectCache.GetCachedObject("Map.DungeonSelector.DifficultySelector").GetComponentInChildren<Dropdown>();
            dropdown.Hide();
            InfoClient.Instance.ProcessTouch();
        }

        /// <summary>
        /// Rebuilds the selector for the current difficulty: the area name, one list item per
        /// dungeon, and a summary of rune sets. Setting dropdown.value raises onValueChanged when
        /// the value changes. SelectDifficulty then returns at once because the index equals
        /// selectedDungeonDifficulty.
        /// </summary>
        public void RefreshDungeonSelector(AreaData areaData)
        {
            ObjectCache.GetCachedObject("Map.DungeonSelector.AreaName").GetComponent<TextProxy>().Text = areaData.Name;

            ScrollList dungeonList = ObjectCache.GetCachedObject("Map.DungeonSelector.DungeonList").GetComponent<ScrollList>();
            dungeonList.Reset();

            Dropdown dropdown = ObjectCache.GetCachedObject("Map.DungeonSelector.DifficultySelector").GetComponentInChildren<Dropdown>();
            dropdown.value = (int)selectedDungeonDifficulty;
            DungeonId[] dungeonIds;
            // Normal and any unlisted value use the normal dungeon list. Hell always yields an
            // empty list, which leaves the selector with no items and the text "No Rune Sets
            // Available".
            switch (selectedDungeonDifficulty)
            {
                case DungeonDifficulty.Normal:
                default:
                    dungeonIds = areaData.DungeonIds;
                    break;

                case DungeonDifficulty.Nightmare:
                    dungeonIds = areaData.NightmareDungeonIds;
                    break;

                case DungeonDifficulty.Hell:
                    dungeonIds = new DungeonId[] { };
                    break;
            }

            string usableRuneSets = string.Empty;
            List<RuneSetDataId> runeSetIds = new List<RuneSetDataId>();
            List<Color> runeSetColors = new List<Color>();
            foreach (DungeonId dungeonId in dungeonIds)
            {
                IDungeon dungeon = metagame.GetDungeon(dungeonId);
                RectTransform dungeonLayout = InstantiateDungeonLayout(dungeon, selectedDungeonDifficulty);
                dungeonList.AddItem(dungeonLayout);
                Button layoutButton = dungeonLayout.GetComponent<Button>();
                layoutButton.onClick.RemoveAllListeners();
                // The lambda captures the loop's dungeon, so each item selects its own dungeon.
                layoutButton.onClick.AddListener(() =>
                {
                    InfoClient.Instance.ProcessTouch();
                    SelectDungeon(dungeon.DungeonData.Id);
                });

                int index = 0;
                // Collects rune sets in first-seen order across all dungeons, skipping ids already
                // listed. Each name is wrapped in a color tag with the set's hex color. The first
                // name stands alone and later ones are appended after a comma.
                foreach (RuneSetDataId runeSetId in dungeon.DungeonData.RuneSetIds)
                {
                    if (runeSetIds.Contains(runeSetId)) continue;

                    RuneSetData runeSetData = metagame.GetRuneSetData(runeSetId);
                    string runeSet = Str.Format("<color={1}>{0}</color>", runeSetData.Name, runeSetData.Color.ConvertToHexString());
                    usableRuneSets = runeSetIds.Count == 0 ? runeSet : Str.Format("{0}, {1}", usableRuneSets, runeSet);
                    runeSetIds.Add(runeSetId);
                    runeSetColors.Add(runeSetData.Color);
                    index++;
                }
            }
            dungeonList.ResetScrollPosition(Vector2.one);

            // The suffix is empty only for exactly one set: one set reads "A Rune Set", and two
            // read "A, B Rune Sets".
            usableRuneSets = Str.Format("{0} Rune Set{1}", usableRuneSets, runeSetIds.Count() == 1 ? string.Empty : "s");
            ObjectCache.GetCachedObject("Map.DungeonSelector.AvailableRuneSets").GetComponent<TextProxy>().Text = runeSetIds.Count > 0 ? usableRuneSets : "No Rune Sets Available";

            CycleImageColors runeSetCycle = ObjectCache.GetCachedObject("Map.DungeonSelector.RuneIcon").GetComponent<CycleImageColors>();
            // With colors, the rune icon cycles through them from the start. With none, cycling is
            // cleared and the icon is left plain white.
            if (runeSetColors.Count > 0)
            {
                runeSetCycle.SetColors(runeSetColors);
                runeSetCycle.Reset();
            }
            else
            {
                runeSetCycle.Clear();
                ObjectCache.GetCachedObject("Map.DungeonSelector.RuneIcon").GetComponent<Image>().color = Color.white;
            }
        }

        /// <summary>
        /// Updates the existing list items in place instead of rebuilding, falling back to a full
        /// rebuild when the list is empty. Each item finds its dungeon through the DungeonElement
        /// id set in InstantiateDungeonLayout, so the set of dungeons shown stays as it was built.
        /// </summary>
        private void SoftRefreshDungeonSelector(AreaData areaData)
        {
            ScrollList dungeonList = ObjectCache.GetCachedObject("Map.DungeonSelector.DungeonList").GetComponent<ScrollList>();
            if (dungeonList.GetAddedItems.Count == 0)
            {
                RefreshDungeonSelector(areaData);
            }
            else
            {
                for (int i = 0; i < dungeonList.GetAddedItems.Count; i++)
                {
                    int index = i;
                    RectTransform dungeonLayout = dungeonList.GetAddedItems[index];
                    DungeonElement element = dungeonLayout.GetComponent<DungeonElement>();
                    DungeonId dungeonId = element.DungeonId;
                    IDungeon dungeon = metagame.GetDungeon(dungeonId);
                    RefreshDungeonLayout(dungeonLayout, dungeon, selectedDungeonDifficulty);
                }
            }
        }

        /// <summary>
        /// Creates one selector item from the DungeonListItem prefab and tags it with a
        /// DungeonElement holding the dungeon id as a string. SoftRefreshDungeonSelector reads that
        /// id back later. The visible fields are filled by RefreshDungeonLayout.
        /// </summary>
        public RectTransform InstantiateDungeonLayout(IDungeon dungeon, DungeonDifficulty difficulty = DungeonDifficulty.Normal)
        {
            GameObject dungeonListItemPrefab = clientHandler.GetAsset<GameObject>("DungeonListItem", "Menu/");
            GameObject dungeonListInstance = GameObject.Instantiate(dungeonListItemPrefab);
            dungeonListInstance.transform.localScale = Vector3.one;

            DungeonElement element = dungeonListInstance.AddComponent<DungeonElement>();
            element.SetId((string)(SelvitorId)dungeon.DungeonData.Id);

            Transform dungeonLayoutTransform = dungeonListInstance.transform;
            RefreshDungeonLayout(dungeonLayoutTransform, dungeon, difficulty);

            return dungeonListInstance.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Fills a selector item from dungeon data. It sets the name, energy cost, element-named
        /// background fade, illustration and the child of Difficulty named after the given
        /// difficulty, such as Nightmare. RankUnlock is always hidden. Locked and Completed follow
        /// the dungeon state; a state not listed leaves both as they were.
        /// </summary>
        private void RefreshDungeonLayout(Transform dungeonLayout, IDungeon dungeon, DungeonDifficulty dungeonDifficulty)
        {
            Text dungeonName = dungeonLayout.FindRecursiveBreadthFirst("Name").GetComponent<Text>();
            dungeonName.text = dungeon.DungeonData.Name;

            TextProxy energyCost = dungeonLayout.FindRecursiveBreadthFirst("EnergyCost").GetComponent<TextProxy>();
            energyCost.Text = Str.Format("{0}", dungeon.DungeonData.EnergyCost);

            Fader[] backgrounds = dungeonLayout.FindRecursiveBreadthFirst("Backgrounds").GetComponentsInChildren<Fader>();
            foreach (Fader background in backgrounds)
            {
                background.FadeTo(Str.Format("{0}", dungeon.DungeonData.Element));
            }

            Image image = dungeonLayout.FindRecursiveBreadthFirst("Illustration").FindRecursiveBreadthFirst("Image").GetComponent<Image>();
            Sprite sprite = clientHandler.GetAsset<Sprite>(dungeon.DungeonData.IllustrationId, "Menu/World/Dungeons/DungeonIllustrations");
            image.sprite = sprite;

            Transform locked = dungeonLayout.FindRecursiveBreadthFirst("Locked");
            locked.FindRecursiveBreadthFirst("RankUnlock").gameObject.SetActive(false);

            Transform completed = dungeonLayout.FindRecursiveBreadthFirst("Completed");

            string difficultyString = dungeonDifficulty.ToString();
            Transform difficulties = dungeonLayout.FindRecursiveBreadthFirst("Difficulty");
            foreach (Transform child in difficulties)
            {
                child.gameObject.SetActive(child.name == difficultyString);
            }

            switch (dungeon.DungeonState)
            {
                case DungeonState.Locked:
                    locked.gameObject.SetActive(true);
                    completed.gameObject.SetActive(false);
                    break;

                case DungeonState.Open:
                    locked.gameObject.SetActive(false);
                    completed.gameObject.SetActive(false);
                    break;

                case DungeonState.Completed:
                    locked.gameObject.SetActive(false);
                    completed.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Locked dungeons ignore the tap. Otherwise the info panel opens, which also closes the
        /// selector, and the dungeon becomes the current selection.
        /// </summary>
        public void SelectDungeon(DungeonId dungeonId)
        {
            IDungeon dungeon = metagame.GetDungeon(dungeonId);
            if (dungeon.DungeonState == DungeonState.Locked) return;

            OpenDungeonInfo(dungeonId);
            selectedDungeonId = dungeonId;
        }

        /// <summary>
        /// Handles a dropdown change. The index is cast straight to the difficulty enum, and an
        /// unchanged value returns at once. Hell is always refused. Nightmare is refused when the
        /// area has no Nightmare dungeons or the first one is locked. A refusal puts the dropdown
        /// back to the current difficulty and shows an info popup above it. Resetting
        /// dropdown.value re-enters this method with the old index, which the early return ends. An
        /// accepted value is stored and the selector is rebuilt.
        /// </summary>
        public void SelectDifficulty(int index)
        {
            DungeonDifficulty difficulty = (DungeonDifficulty)index;
            if (difficulty == selectedDungeonDifficulty) return;

            InfoClient.Instance.ProcessTouch();

            Dropdown dropdown = ObjectCache.GetCachedObject("Map.DungeonSelector.DifficultySelector").GetComponentInChildren<Dropdown>();
            // Uses selectedAreaId, so a selector for some area has to be open when the dropdown
            // changes.
            AreaData areaData = gameEngine.GetAreaData(selectedAreaId);
            switch (difficulty)
            {
                case DungeonDifficulty.Hell:
                    if (difficulty == DungeonDifficulty.Hell)
                    {
                        dropdown.value = (int)selectedDungeonDifficulty;
                        InfoClient.Instance.InstantiateInfo((InfoDataId)"Difficulty.Hell", dropdown.gameObject, new Vector2(0, 30));
                        return;
                    }
                    return;

                case DungeonDifficulty.Nightmare:
                    if (areaData.NightmareDungeonIds.Length > 0)
                    {
                        if (metagame.GetDungeon(areaData.NightmareDungeonIds[0]).DungeonState == DungeonState.Locked)
                        {
                            dropdown.value = (int)selectedDungeonDifficulty;
                            InfoClient.Instance.InstantiateInfo((InfoDataId)"Difficulty.Nightmare", dropdown.gameObject, new Vector2(0, 30));
                            return;
                        }
                    }
                    else
                    {
                        dropdown.value = (int)selectedDungeonDifficulty;
                        InfoClient.Instance.InstantiateInfo((InfoDataId)"Difficulty.Nightmare.ComingSoon", dropdown.gameObject, new Vector2(0, 30));
                        return;
                    }
                    break;
            }
            selectedDungeonDifficulty = difficulty;
            RefreshDungeonSelector(areaData);
        }

        /// <summary>
        /// Shows the info panel for a dungeon and fills its contents through a coroutine. When no
        /// area is selected, it takes the dungeon's area. This lets CloseDungeonInfo reopen the
        /// right selector and OpenMapDefaults focus the right area. The selector is closed without
        /// releasing focus, so the area stays highlighted behind the panel.
        /// </summary>
        public void OpenDungeonInfo(DungeonId dungeonId)
        {
            GameObject dungeonInfo = ObjectCache.GetCachedObject("Map.DungeonInfo");
            dungeonInfo.SetActive(true);
            Transform dungeonInfoContent = dungeonInfo.transform.FindRecursiveBreadthFirst("Content");
            CanvasGroup dungeonInfoCanvasGroup = dungeonInfoContent.GetComponent<CanvasGroup>();
            dungeonInfoCanvasGroup.Enable();

            IDungeon dungeon = metagame.GetDungeon(dungeonId);
            if (selectedAreaId.IsEmpty())
            {
                selectedAreaId = dungeon.AreaId;
            }
            RefreshDungeonInfo(dungeon);

            CloseDungeonSelector(false);

            ObjectCache.GetCachedObject("Map.MapOverlay").SetActive(true);
        }

        /// <summary>
        /// Hides the info content through its canvas group; the GameObject itself stays active. By
        /// default it reopens the selector for the selected area. OpenMapDefaults passes false when
        /// it only wants the panel closed. selectedDungeonId is cleared in every case.
        /// </summary>
        public void CloseDungeonInfo(bool openSelector = true)
        {
            GameObject dungeonInfo = ObjectCache.GetCachedObject("Map.DungeonInfo");
            Transform dungeonInfoContent = dungeonInfo.transform.FindRecursiveBreadthFirst("Content");
            CanvasGroup dungeonInfoCanvasGroup = dungeonInfoContent.GetComponent<CanvasGroup>();
            dungeonInfoCanvasGroup.Enable(false);

            if (openSelector && !selectedAreaId.IsEmpty())
            {
                OpenDungeonSelector(selectedAreaId);
            }

            selectedDungeonId = DungeonId.Empty;
        }

        /// <summary>
        /// Starts the fill coroutine without keeping a handle and returns at once, before the lists
        /// are populated.
        /// </summary>
        public void RefreshDungeonInfo(IDungeon dungeonData)
        {
            Coroutines.Start(RefreshDungeonInfoRoutine(dungeonData));
        }

        /// <summary>
        /// Fills the info panel in two phases. The loading group is shown and the text,
        /// illustration, difficulty marker and lists are reset first. After one frame, the rare
        /// drops are added: rare monsters followed by rune rarities, which may be null. Then the
        /// enemy list is built from every room's defined monsters and monster pool. Only when all
        /// of this is done does the content replace the loading group.
        /// </summary>
        private IEnumerator RefreshDungeonInfoRoutine(IDungeon dungeon)
        {
            HeroHandler heroHandler = clientHandler.HeroHandler;

            GameObject dungeonLoot = ObjectCache.GetCachedObject("Map.DungeonInfo.DungeonLoot");
            CanvasGroup content = dungeonLoot.transform.FindRecursiveBreadthFirst("Content").GetComponent<CanvasGroup>();
            CanvasGroup contentLoading = dungeonLoot.transform.FindRecursiveBreadthFirst("LoadingContent").GetComponent<CanvasGroup>();
            content.Enable(false);
            contentLoading.Enable();

            if (selectedAreaId.IsEmpty())
            {
                selectedAreaId = dungeon.AreaId;
            }
            AreaData areaData = gameEngine.GetAreaData(selectedAreaId);

            ObjectCache.GetCachedObject("Map.DungeonInfo.DungeonTitleName").GetComponent<TextProxy>().Text = dungeon.DungeonData.Name;
            ObjectCache.GetCachedObject("Map.DungeonInfo.DungeonName").GetComponent<Text>().text = dungeon.DungeonData.Name;
            ObjectCache.GetCachedObject("Map.DungeonInfo.DungeonDescription").GetComponent<Text>().text = dungeon.DungeonData.Description;
            ObjectCache.GetCachedObject("Map.DungeonInfo.Background").GetComponent<Fader>().FadeTo(Str.Format("{0}", dungeon.DungeonData.Element));

            Image illustration = ObjectCache.GetCachedObject("Map.DungeonInfo.Illustration").transform.FindRecursiveBreadthFirst("Image").GetComponent<Image>();
            Sprite sprite = clientHandler.GetAsset<Sprite>(dungeon.DungeonData.IllustrationId, "Menu/World/Dungeons/DungeonIllustrations");
            illustration.sprite = sprite;

            string difficultyString = selectedDungeonDifficulty.ToString();
            Transform difficulties = ObjectCache.GetCachedObject("Map.DungeonInfo.Difficulty").transform;
            foreach (Transform child in difficulties)
            {
                child.gameObject.SetActive(child.name == difficultyString);
            }

            GridList dropList = ObjectCache.GetCachedObject("Map.DungeonInfo.RareDrops").GetComponent<GridList>();
            dropList.Reset();
            GridList enemyList = ObjectCache.GetCachedObject("Map.DungeonInfo.Enemies").GetComponent<GridList>();
            enemyList.Reset();
            Transform enemyBackgroundParent = ObjectCache.GetCachedObject("Map.DungeonInfo.Enemies").transform.FindRecursiveBreadthFirst("ContentBackgrounds");
            enemyBackgroundParent.DespawnChildren();

            yield return null;

            MonsterDataId[] rareMonsters = dungeon.DungeonData.RareMonsters;
            RuneRarity[] runeRarities = dungeon.DungeonData.RuneRarities;
            foreach (MonsterDataId monsterId in rareMonsters)
            {
                HeroDataId portraitId = metagame.GetMonsterPortraitId(monsterId);
                RectTransform layout = heroHandler.InstantiateHeroLayoutSmall(monsterId, portraitId);
                HeroElement element = layout.GetComponent<HeroElement>();
                element.InitElement((string)(SelvitorId)monsterId, HeroElementFunctions.MonsterPreview);
                heroHandler.RefreshLayout(layout);
                dropList.AddItem(layout);
            }

            if (runeRarities != null)
            {
                foreach (RuneRarity rarity in runeRarities)
                {
                    RectTransform rune = metaClient.InventoryClient.InstantiateRune(rarity, Color.white);
                    dropList.AddItem(rune);
                }
            }

            RoomDataId[] rooms = dungeon.DungeonData.Rooms;
            List<MonsterDataId> monsterIds = new List<MonsterDataId>();
            foreach (RoomDataId roomId in rooms)
            {
                RoomData room = gameEngine.GetRoom(roomId);

                monsterIds.AddRange(room.DefinedMonsters);
                monsterIds.AddRange(room.MonsterPool);
            }

            // Distinct keeps the first occurrence of each id, and OrderByDescending is a stable
            // sort. Monsters with the same type therefore keep their first-seen room order. The
            // query is lazy, so each foreach below runs Distinct and the sort again.
            IEnumerable<MonsterDataId> uniqueMonsterIds = monsterIds.Distinct();
            uniqueMonsterIds = uniqueMonsterIds.OrderByDescending(mId => metagame.GetMonsterType(mId));

            var monsterLayouts = new Dictionary<MonsterDataId, RectTransform>();
            foreach (MonsterDataId monsterId in uniqueMonsterIds)
            {
                HeroDataId portraitId = metagame.GetMonsterPortraitId(monsterId);
                RectTransform layout = heroHandler.InstantiateHeroLayoutSmall(monsterId, portraitId);
                HeroElement element = layout.GetComponent<HeroElement>();
                element.InitElement((string)(SelvitorId)monsterId, HeroElementFunctions.MonsterPreview);
                heroHandler.RefreshLayout(layout);
                enemyList.AddItem(layout);
                monsterLayouts.Add(monsterId, layout);
            }
            // Background placement copies each layout's current position. Backgrounds are
            // therefore added only after every item is in the list and the scroll area has been
            // sized.
            enemyList.SetScrollAreaSize();

            foreach(MonsterDataId monsterId in uniqueMonsterIds)
            {
                RectTransform layout = monsterLayouts[monsterId];
                MonsterType type = metagame.GetMonsterType(monsterId);
                // Every type other than Normal gets the Boss background, whatever its own type is.
                switch (type)
                {
                    case MonsterType.Normal:
                        break;

                    default:
                        AddMonsterTypeBackground(MonsterType.Boss, layout, enemyBackgroundParent);
                        break;
                }
            }
            
            contentLoading.Enable(false);
            content.Enable();
        }

        /// <summary>
        /// Loads the prefab named after the type plus Background, for example BossBackground, from
        /// Monsters/TypeBackgrounds/. SetParent without a second argument keeps the world position.
        /// The size, world position and local scale are then copied from the monster layout so the
        /// background sits behind it.
        /// </summary>
        private void AddMonsterTypeBackground(MonsterType monsterType, RectTransform monsterLayout, Transform backgroundParent)
        {
            GameObject backgroundPrefab = clientHandler.GetAsset<GameObject>(Str.Format("{0}Background", monsterType), "Monsters/TypeBackgrounds/");
            RectTransform background = GameObject.Instantiate(backgroundPrefab).GetComponent<RectTransform>();
            background.SetParent(backgroundParent);
            background.sizeDelta = monsterLayout.sizeDelta;
            background.position = monsterLayout.position;
            background.localScale = monsterLayout.localScale;
        }

        #endregion

        #region Dungeon Rewards

        public void ShowDungeonRewards(DungeonId dungeonId, DungeonRewards rewards, bool waitForFriendInvite)
        {
            // The enable callback is registered before the screen switch, which may enable a screen
            // already built at once; it fills and animates the screen once it is actually enabled,
            // so cached objects are active when they are touched.
            screenHandler.AddEnableCallback(ScreenType.DungeonReward, new System.Action[]
            {
                () =>
                {
                    // Fills the screen first and stores the invite flag before PlayDungeonRewards
                    // starts. This way the wait loop in that coroutine sees the right value on its
                    // first check.
                    InitDungeonRewardsScreen(dungeonId, rewards);
                    this.waitingForFriendInvite = waitForFriendInvite;
                    Coroutines.Start(PlayDungeonRewards(dungeonId, rewards));
                }
            });
            screenHandler.GoToScreen(ScreenType.DungeonReward, false, 0);
        }

        /// <summary>
        /// Leaves the reward screen after advancing the tutorial with an empty action name. After
        /// the first tutorial dungeon it goes to battle preparation; otherwise it goes to the main
        /// menu.
        /// </summary>
        public void ExitDungeonRewards()
        {
            metaClient.TutorialClient.NextSlideOnAction(string.Empty);
            if (clientHandler.GameEngine.GetTutorialStage == TutorialStage.FirstDungeon) // NOTE: This is the case after the first dungeon
            {
                screenHandler.GoToScreen(ScreenType.BattlePreparation);
            }
            else
            {
                screenHandler.GoToScreen(ScreenType.MainMenu);
            }
        }

        /// <summary>
        /// Only raises the flag; PlayDungeonRewards and WaitOrSkip check it and jump to the final
        /// state.
        /// </summary>
        public void SkipDungeonRewards()
        {
            skipRewards = true;
        }

        /// <summary>
        /// Builds the reward screen in its starting state: dungeon name, experience and gold, the
        /// experience bar before the gain, hero, rune and item lists, and the buttons for the
        /// current tutorial stage. The buttons stay hidden until PlayDungeonRewards finishes.
        /// </summary>
        private void InitDungeonRewardsScreen(DungeonId dungeonId, DungeonRewards rewards)
        {
            HeroHandler heroHandler = clientHandler.HeroHandler;
            IPlayer player = metagame.Player;

            ScrollList heroesList = objectCache.GetCachedObject("Dungeon.Reward.Heroes").GetComponent<ScrollList>();
            heroesList.Reset();
            ScrollList itemsList = objectCache.GetCachedObject("Dungeon.Reward.Items").GetComponent<ScrollList>();
            itemsList.Reset();
            objectCache.GetCachedObject("Dungeon.Reward.DungeonName").GetComponent<Text>().text = rewards.DungeonName;
            objectCache.GetCachedObject("Dungeon.Reward.Experience").GetComponent<TextProxy>().Text = Str.Format("{0}", rewards.Experience);
            objectCache.GetCachedObject("Dungeon.Reward.Gold").GetComponent<TextProxy>().Text = Str.Format("{0}", rewards.Gold);

            // Works back to the experience before the reward. With no level gained, it is the
            // current experience minus the gain, so 300 with 100 gained starts at 200. When levels
            // were gained, the requirements of the passed levels are added first. For example, at
            // level 6 with 50 experience after gaining 150 and one level, with 200 required for
            // level 5: the start is level 5 with 50 + 200 - 150 = 100.
            int initialLevel = player.Level - rewards.LevelsGained;
            int initialExp = player.Experience - rewards.Experience;
            if(rewards.LevelsGained > 0)
            {
                initialExp = player.Experience;
                var newInitialExp = initialExp;
                for (int i = 0; i < rewards.LevelsGained; i++)
                {
                    newInitialExp += player.GetPlayerLevelProgressionData(initialLevel + i).ExperienceRequired;
                }
                newInitialExp -= rewards.Experience;
                initialExp = newInitialExp;
            }
            PlayerLevelProgressionData progressData = player.GetPlayerLevelProgressionData(initialLevel);
            int initialReqExp = progressData.ExperienceRequired;
            ProgressBar experienceBar = objectCache.GetCachedObject("Dungeon.Reward.ExperienceMeter").GetComponent<ProgressBar>();
            RollingNumber experienceText = objectCache.GetCachedObject("Dungeon.Reward.ExperienceRequired").GetComponent<RollingNumber>();
            experienceBar.SetInstant(initialExp, initialReqExp);
            // The rolling text shows the experience still missing, so the example above starts at
            // 200 - 100 = 100.
            int instantExp = initialReqExp - initialExp;
            experienceText.Reset(instantExp);

            foreach(HeroId heroId in rewards.Heroes)
            {
                RectTransform layout = heroHandler.InstantiateHeroLayoutSmall(heroId, metagame.GetHeroData(heroId).Id);
                layout.GetComponent<HeroElement>().InitElement((string)(SelvitorId)heroId, HeroElementFunctions.Collection);
                heroHandler.RefreshLayout(layout);
                heroesList.AddItem(layout);
            }

            for (int i = 0; i < rewards.Runes.Count; i++)
            {
                IRune rune = rewards.Runes[i];
                RectTransform runeLayout = metaClient.InventoryClient.InstantiateRune(rune, false, true);
                itemsList.AddItem(runeLayout);
            }

            Dictionary<ItemDataId, RectTransform> itemsDict = new Dictionary<ItemDataId, RectTransform>();
            Dictionary<ItemDataId, int> itemCount = new Dictionary<ItemDataId, int>();
            // Groups repeated item ids into one layout with a count. Rewards A, B, A give two
            // layouts, with A showing 2 and B showing 1.
            foreach (ItemDataId itemDataId in rewards.Items)
            {
                RectTransform itemLayout;
                if (itemsDict.TryGetValue(itemDataId, out itemLayout))
                {
                    int count = itemCount[itemDataId] + 1;
                    itemLayout.FindRecursiveBreadthFirst("ItemCount").GetComponent<TextProxy>().Text = Str.Format("{0}", count);
                    itemCount[itemDataId] = count;
                }
                else
                {
                    itemLayout = metaClient.InventoryClient.InstantiateBattleItem(itemDataId);
                    itemLayout.localPosition = Vector3.zero;
                    itemLayout.anchorMin = new Vector2(0.5f, 0.5f);
                    itemLayout.anchorMax = new Vector2(0.5f, 0.5f);
                    itemLayout.sizeDelta = new Vector2(100, 100);
                    itemLayout.localScale = Vector3.one;
                    itemsList.AddItem(itemLayout);
                    itemsDict.Add(itemDataId, itemLayout);
                    itemCount.Add(itemDataId, 1);
                    itemLayout.FindRecursiveBreadthFirst("ItemCount").GetComponent<TextProxy>().Text = Str.Format("{0}", 1);
                }
            }

            // Hidden until PlayDungeonRewards ends, so the buttons cannot be used to leave
            // mid-animation; pointer presses still skip.
            ObjectCache.GetCachedObject("Dungeon.Reward.Buttons").SetActive(false);

            Button homeButton = objectCache.GetCachedObject("Dungeon.Reward.HomeButton").GetComponent<Button>();
            Button replayButton = ObjectCache.GetCachedObject("Dungeon.Reward.ReplayButton").GetComponent<Button>();
            // Replay and next lose their earlier runtime listeners here and get the stage-specific
            // ones below. The home button keeps the listener from
            // AddDungeonRewardsButtonListeners.
            replayButton.onClick.RemoveAllListeners();
            Button nextDungeonButton = ObjectCache.GetCachedObject("Dungeon.Reward.NextDungeonButton").GetComponent<Button>();
            nextDungeonButton.onClick.RemoveAllListeners();
            var tutorialStage = clientHandler.GameEngine.GetTutorialStage;
            switch (tutorialStage)
            {
                // After the first tutorial dungeon, only "next" is shown. It selects the following
                // dungeon and goes straight to battle preparation.
                case TutorialStage.FirstDungeon:
                    homeButton.gameObject.SetActive(false);
                    replayButton.gameObject.SetActive(false);
                    nextDungeonButton.gameObject.SetActive(true);
                    nextDungeonButton.onClick.AddListener(() =>
                    {
                        if(!dungeonRewardsRunning)
                        {
                            SelectNextDungeon(dungeonId);
                            screenHandler.GoToScreen(ScreenType.BattlePreparation, 0.1f);
                        }
                        else
                        {
                            SkipDungeonRewards();
                        }
                    });
                    break;

                // After the second tutorial dungeon, "next" simply leaves the reward screen the
                // same way the home button does.
                case TutorialStage.SecondDungeon:
                    homeButton.gameObject.SetActive(false);
                    replayButton.gameObject.SetActive(false);
                    nextDungeonButton.gameObject.SetActive(true);
                    nextDungeonButton.onClick.AddListener(() =>
                    {
                        if (!dungeonRewardsRunning)
                        {
                            ExitDungeonRewards();
                        }
                        else
                        {
                            SkipDungeonRewards();
                        }
                    });
                    break;

                // Normally, replay selects the same dungeon and its area again before going to
                // battle preparation. Next is shown only when a following dungeon exists; it
                // selects that dungeon and returns to the map, where OpenMapDefaults opens its
                // info.
                default:
                    homeButton.gameObject.SetActive(true);
                    replayButton.gameObject.SetActive(true);
                    replayButton.onClick.AddListener(() =>
                    {
                        if (!dungeonRewardsRunning)
                        {
                            metaClient.DungeonClient.selectedAreaId = metagame.GetDungeon(dungeonId).AreaId;
                            metaClient.DungeonClient.selectedDungeonId = dungeonId;
                            screenHandler.GoToScreen(ScreenType.BattlePreparation, 0.1f);
                        }
                        else
                        {
                            SkipDungeonRewards();
                        }
                    });
                    DungeonId nextDungeonId = metagame.GetDungeon(dungeonId).DungeonData.NextDungeonId;
                    nextDungeonButton.gameObject.SetActive(!nextDungeonId.IsEmpty());
                    nextDungeonButton.onClick.AddListener(() =>
                    {
                        if (!dungeonRewardsRunning)
                        {
                            SelectNextDungeon(dungeonId);
                            screenHandler.GoToScreen(ScreenType.Map, 0.1f);
                        }
                        else
                        {
                            SkipDungeonRewards();
                        }
                    });
                    break;
            }
        }

        /// <summary>
        /// Disables the victory overlay one frame-end later, after the reward screen has started.
        /// </summary>
        private IEnumerator HideVictoryEffect()
        {
            yield return new WaitForEndOfFrame(); // HACK: To last the victory effect for some short moment longer
            clientHandler.ScreenHandler.GetOverlay(OverlayTypes.Victory).Disable();
        }

        /// <summary>
        /// Animates the experience bar one level at a time, with levelsGained + 1 passes. Every
        /// pass but the last fills the bar for a level that was completed; the last shows progress
        /// in the new level. Each pass waits 0.51 seconds unless skipped. A skip jumps the loop to
        /// the final pass and sets values instantly. Afterwards it reports level-ups, refreshes
        /// player stats, shows the buttons and clears both flags.
        /// </summary>
        private IEnumerator PlayDungeonRewards(DungeonId dungeonId, DungeonRewards rewards)
        {
            dungeonRewardsRunning = true;

            yield return StartCoroutine( HideVictoryEffect() );

            IPlayer player = metagame.Player;
            int experienceGained = rewards.Experience;
            int levelsGained = rewards.LevelsGained;
            int initialLevel = player.Level - levelsGained;

            RollingNumber experienceText = objectCache.GetCachedObject("Dungeon.Reward.ExperienceRequired").GetComponent<RollingNumber>();
            ProgressBar experienceBar = objectCache.GetCachedObject("Dungeon.Reward.ExperienceMeter").GetComponent<ProgressBar>();
            // Holds here for as long as waitingForFriendInvite stays true.
            while (waitingForFriendInvite)
            {
                yield return null;
            }
            for (int i = 0; i <= levelsGained; i++)
            {
                if(skipRewards)
                {
                    // Jumping to the last index makes this the final pass, so only the end state
                    // is drawn.
                    i = levelsGained;
                }
                int currentLevel = initialLevel + i;
                int reqExperience = player.GetPlayerLevelProgressionData(currentLevel).ExperienceRequired;

                int currentExperience = player.Experience;
                // For a completed level it rebuilds a total from the current experience plus the
                // requirements of every level from the start to the new one, minus the gain. The
                // clamp below then caps it at this level's requirement. With 50 experience now,
                // 150 gained, and requirements 200 and 300, the total is 50 + 300 + 200 - 150 =
                // 400. That caps to 200, a full bar.
                if (i < levelsGained)
                {
                    int tempCurrentExperience = 0;
                    string debugLog = string.Empty;
                    for (int j = levelsGained; j >= 0; j--)
                    {
                        if (j == levelsGained)
                        {
                            tempCurrentExperience += currentExperience;
                        }
                        tempCurrentExperience += player.GetPlayerLevelProgressionData(initialLevel + j).ExperienceRequired;
                        debugLog = Str.Format("{0}, j: {1}, t: {2}{3}", debugLog, j, tempCurrentExperience, System.Environment.NewLine);
                    }
                    tempCurrentExperience -= experienceGained;
                    currentExperience = tempCurrentExperience;

                    // A negative result means the level data and reward numbers do not add up; the
                    // per-level sums are logged before the error.
                    if(currentExperience < 0)
                    {
                        ClientHandler.Log("{0}", debugLog);
                        ClientHandler.LogError("CurrentExp shouldn't be under 0! CurrentExp: " + currentExperience + ", gainedExp: " + experienceGained + ", currentLevel: " + initialLevel + "+" + i + ", levelsGained: " + levelsGained + ", PlayerExp: " + player.Experience);
                    }
                }

                // Keeps the bar from going past full. On the last pass of the example, 50 of 300
                // stays as it is.
                if (currentExperience > reqExperience) currentExperience = reqExperience;

                if (!skipRewards)
                {
                    // From the second pass on, the bar is emptied and the text reset to the full
                    // requirement before filling, so each level animates from zero.
                    if (i > 0)
                    {
                        experienceBar.SetInstant(0f, 1f);
                        experienceText.Reset(reqExperience);
                        yield return null;
                    }
                    experienceBar.SetFillAmount(currentExperience, reqExperience);
                    // The roll is started without waiting; the pacing between passes comes only
                    // from WaitOrSkip below.
                    Coroutines.Start(experienceText.Roll(new RollingNumberData(reqExperience - currentExperience)));
                }
                else
                {
                    experienceBar.SetInstant(currentExperience, reqExperience);
                    experienceText.Reset(reqExperience - currentExperience);
                }

                if (!skipRewards)
                {
                    yield return Coroutines.Start(WaitOrSkip(0.51f));
                }
            }

            // Level-ups are reported once, after the whole animation, with the total number of
            // levels gained.
            if (levelsGained > 0)
            {
                clientHandler.TriggerLevelUp(player, rewards.LevelsGained);
            }

            clientHandler.RefreshPlayerStats();

            TutorialStage tutStage = gameEngine.GetTutorialStage;
            if(tutStage == TutorialStage.TutorialDungeon)
            {
                // Only the tutorial-dungeon stage opens a tutorial slide at this point.
                metaClient.TutorialClient.OpenSlide((TutorialSlideDataId)"storyslide6.2");
            }
            ObjectCache.GetCachedObject("Dungeon.Reward.Buttons").SetActive(true);
            // The home button is also shown for these two tutorial stages. This runs after the
            // per-stage setup in InitDungeonRewardsScreen and otherwise keeps its visibility choice.
            GameObject homeButtonObject = ObjectCache.GetCachedObject("Dungeon.Reward.HomeButton");
            homeButtonObject.SetActive(homeButtonObject.activeSelf || tutStage == TutorialStage.TutorialDungeon || tutStage == TutorialStage.SecondDungeon);
            // Both flags are cleared last. From here on, the reward buttons leave the screen
            // instead of skipping.
            dungeonRewardsRunning = false;
            skipRewards = false;
        }

        /// <summary>
        /// Waits for the given seconds by adding the frame delta after each frame. A skip is
        /// checked after every frame and ends the wait at once. At 60 frames per second, 0.51
        /// seconds takes about 31 frames.
        /// </summary>
        private IEnumerator WaitOrSkip(float time)
        {
            float delta = 0;
            while (delta < time)
            {
                yield return null;
                if (skipRewards)
                {
                    yield break;
                }
                delta += Time.deltaTime;
            }
        }

        #endregion
    }
}
