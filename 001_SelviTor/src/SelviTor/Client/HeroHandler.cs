/*
 * Builds and maintains the hero scroll lists shown in the hero collection overlay, along with
 * pooled small hero cards and one-off large ones. Each list is found by name under the overlay's
 * Content object, cached in heroLists and filled by InitHeroCollection. heroObjectLists maps each
 * hero to its card in every list, so AddToCollection and RemoveFromCollection can keep all lists
 * in step. The "Collection" list ends in an Empty slot and a limit-increase item, and heroes added
 * to it or removed from it take or give back a slot instead of changing the count. RefreshLayout
 * and the RefreshElement family then redraw stars, level, party badges and element art from
 * metagame data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.UI;
using PathologicalGames;
using SelviTor.Engine;
using SelviTor.UI;
using SelviTor.Utility;

namespace SelviTor.Client
{
    public class HeroHandler
    {
        public ElementIconCache ElementIconCache = new ElementIconCache();
        /// <summary>
        /// Caches each Elements value's ToString result, so repeated layout refreshes reuse one
        /// string per element instead of formatting it again.
        /// </summary>
        private Dictionary<Elements, string> elementStrings = new Dictionary<Elements, string>();
        /// <summary>
        /// Keyed by list id, which is also the name of the list's object under the overlay's
        /// Content; a key is added the first time InitHeroCollection runs for that id.
        /// </summary>
        internal Dictionary<string, ScrollList> heroLists;
        /// <summary>
        /// Per list id, each hero's card in that list; AddToCollection and RemoveFromCollection add
        /// and remove entries so it mirrors the list contents, and Add throws if a hero already has
        /// an entry.
        /// </summary>
        public Dictionary<string, Dictionary<HeroId, RectTransform>> heroObjectLists;

        public HeroHandler()
        {
        }

        /// <summary>
        /// These are resolved through the singleton on every access rather than stored, so they
        /// follow the current ClientHandler instance.
        /// </summary>
        private ClientHandler clientHandler => ClientHandler.Instance;
        private SelviTor.Engine.IGame gameEngine => clientHandler.GameEngine;
        private SelviTor.Engine.IMetagame metagame => gameEngine.Metagame;

        /// <summary>
        /// Loading coroutine whose WaitIfLowFrameRate yields spread the steps over frames. Both
        /// dictionaries start empty here, so the RefreshCollections pass builds no list yet; lists
        /// appear once InitHeroCollection is called with their ids.
        /// </summary>
        public IEnumerator Init()
        {
            ElementIconCache.Init();

            clientHandler.UpdateLoadMessage("Collecting hero lists...");
            yield return Coroutines.WaitIfLowFrameRate();

            heroLists = new Dictionary<string, ScrollList>();
            heroObjectLists = new Dictionary<string, Dictionary<HeroId, RectTransform>>();

            clientHandler.UpdateLoadMessage("Refresh Collections...");
            yield return Coroutines.WaitIfLowFrameRate();
            yield return Coroutines.Start(RefreshCollections());

            yield return null;
        }

        /// <summary>
        /// Rebuilds one named hero list with a small card for each collected hero, and for the
        /// "Collection" list also updates the capacity label and appends the Empty slot and
        /// limit-increase item. The hero map for this id must have no entries yet, because they are
        /// added with Add; RefreshCollections clears all maps before calling this.
        /// </summary>
        public IEnumerator InitHeroCollection(string heroListId)
        {
            var screenHandler = clientHandler.ScreenHandler;
            var capsuleScreen = (CapsuleScreen)screenHandler.GetScreen(
                ScreenType.Capsule);
            var dynOverlay = screenHandler.GetOverlay(OverlayTypes.HeroCollectionTitle);
            var dynOverlayRT = dynOverlay.GetComponent<RectTransform>();
            var heroCollectionScope = dynOverlayRT.FindRecursive("Content");
            // The ScrollList is searched for in the overlay only on first use for an id, and the
            // cached one is reused afterwards.
            var scrollList = heroLists.ContainsKey(heroListId) ? heroLists[heroListId] : heroCollectionScope.FindRecursive(heroListId)
                .GetComponentInChildren<ScrollList>();
            scrollList.Reset();

            if (!heroLists.ContainsKey(heroListId))
            {
                heroLists.Add(heroListId, scrollList);
            }

            if (!heroObjectLists.ContainsKey(heroListId))
            {
                heroObjectLists.Add(heroListId, new Dictionary<HeroId, RectTransform>());
            }

            clientHandler.UpdateLoadMessage("Collecting heroes...");
            yield return Coroutines.WaitIfLowFrameRate();

            foreach (HeroId heroId in metagame.Player.HeroCollection.CollectedHeroes)
            {
                // The hero's base data id selects which portrait prefab the card uses.
                var heroLayout = InstantiateHeroLayoutSmall(heroId, metagame.GetHeroData(heroId).Id);
                heroLayout.localScale = Vector3.one;
                heroObjectLists[heroListId].Add(heroId, heroLayout);

                var heroElement = heroLayout.GetComponent<HeroElement>();
                // The card's function follows the list id: "Collection" and "PartyCollection" map
                // to their own functions, and any other id gets Selected.
                heroElement.InitElement((string)heroId, heroListId == "Collection" ? HeroElementFunctions.Collection : heroListId == "PartyCollection" ? HeroElementFunctions.PartyCollection : HeroElementFunctions.Selected);
                heroElement.ElementFunction = heroListId == "Collection" ? HeroElementFunctions.Collection : heroListId == "PartyCollection" ? HeroElementFunctions.PartyCollection : HeroElementFunctions.Selected;

                scrollList.AddItem(heroLayout);
                // Size is recomputed after every item so the list's extent keeps up with its
                // content as it grows.
                scrollList.ResetSize();
            }

            if (heroListId == "Collection")
            {
                Transform heroCollectionContent = clientHandler.ScreenHandler
                    .GetOverlay(OverlayTypes.HeroCollectionTitle).GetComponent<RectTransform>()
                    .FindRecursive("Content");
                Text heroCapacity = heroCollectionContent.FindComponentInChildren<Text>("HeroCapacity");
                heroCapacity.text =
                    $"{metagame.Player.HeroCollection.CollectedHeroCount}/{metagame.Player.HeroCollection.CollectionLimit}";
                // didSpawnAllEmpty is true only when the collection is full, for example 30 of 30
                // heroes; then the slot info icon is shown both on the limit-increase screen and
                // on the trailing Empty slot.
                bool didSpawnAllEmpty = false;
                if (metagame.Player.HeroCollection.CollectionLimit == metagame.Player.HeroCollection.CollectedHeroCount)
                {
                    didSpawnAllEmpty = true;
                }

                // Capacity is recalculated after the full check and the label, so both of those
                // use the counts read before it.
                metagame.Player.HeroCollection.RecalculateCapacity();

                screenHandler.GetScreen(ScreenType.HeroLimitUp_NEW).GetComponent<HeroLimitAnimation>().SpawnIcons(false);
                if (didSpawnAllEmpty)
                {
                    var hlAnimation =
                        screenHandler.GetScreen(ScreenType.HeroLimitUp_NEW).GetComponent<HeroLimitAnimation>();
                    var infoButton = hlAnimation.HeroLimitUpgradeScreen.GetDescendant("HeroSlotInfoIcon");
                    infoButton.gameObject.SetActive(true);
                }
                
                // This trailing Empty slot is what GetFirstFreeIndex finds when AddToCollection
                // places the next hero.
                var emptyObject = InstantiateEmpty();
                if (didSpawnAllEmpty)
                {
                    var infoButton = emptyObject.GetDescendant("HeroSlotInfoIcon");
                    infoButton.gameObject.SetActive(true);
                }

                scrollList.AddItem(emptyObject);
                
                
                
                // The limit-increase item goes last, after the Empty slot, so the Collection list
                // reads heroes, Empty, IncreaseLimit.
                scrollList.AddItem(InstantiateLimitIncrease());
                scrollList.ResetSize();
            }

            clientHandler.UpdateLoadMessage("Hero collection loaded");
            yield return Coroutines.WaitIfLowFrameRate(); 
            clientHandler.DeregisterLoadProcess();
        }

        /// <summary>
        /// Frees the pooled portraits of one base hero after a two-minute wait. Despawned instances
        /// are destroyed one per frame, and each is checked again first because it may have been
        /// spawned during an earlier yield. When nothing is spawned or despawned the prefab pool is
        /// removed from HeroPortraits, so the next InstantiateHeroLayoutSmall creates it again;
        /// otherwise the coroutine starts itself over for another wait.
        /// </summary>
        private IEnumerator UnloadPortraitPool(HeroDataId heroDataId)
        {
            yield return new WaitForSeconds(120);

            string portraitKey = $"{heroDataId}_Portrait";
            var portraitPool = PoolManager.Pools["HeroPortraits"];
            PrefabPool prefabPool;
            if (!portraitPool.prefabPools.TryGetValue(portraitKey, out prefabPool))
            {
                yield break;
            }

            // Copied to an array because destroying entries changes the despawned collection while
            // it is being walked.
            var toDestroy = prefabPool.despawned.ToArray();

            foreach (var despawned in toDestroy)
            {
                if (!prefabPool.despawned.Contains(despawned))
                {
                    continue;
                }

                prefabPool.DestroyDespawned(despawned);
                yield return null;
            }

            if (prefabPool.spawned.Count == 0 && prefabPool.despawned.Count == 0)
            {
                portraitPool.prefabPools.Remove(portraitKey);
            }
            else
            {
                Coroutines.Start(UnloadPortraitPool(heroDataId));
            }
        }

        /// <summary>
        /// Spawns a 110 by 150 small hero card from the HeroUILayout pool and fills its
        /// HeroPortrait holder with a portrait spawned from a per-hero pool in HeroPortraits.
        /// Because cards are reused, the animator is rebound and the star, level, state, progress,
        /// new and party overlays are switched off here; RefreshLayout turns the needed ones back
        /// on. Every call also schedules UnloadPortraitPool for the base hero, so several can be
        /// pending for one hero.
        /// </summary>
        public RectTransform InstantiateHeroLayoutSmall(SelvitorId heroId, HeroDataId baseHeroId, bool addHeroElement = true)
        {
            var layoutRT = PoolManager.Pools["HeroUILayout"].Spawn("HeroUILayoutPrefab").GetComponent<RectTransform>();

            // Default Scale (1.0f) 
            layoutRT.localScale = Vector3.one;
            var layoutLE = layoutRT.GetComponent<LayoutElement>();
            layoutLE.minWidth = 110;
            layoutLE.minHeight = 150;
            layoutLE.preferredWidth = 110;
            layoutLE.preferredHeight = 150;
            var pooledInstance = layoutRT.gameObject.GetOrAddComponent<PooledInstance>();
            pooledInstance.Init("HeroUILayout");

            string portraitKey = $"{baseHeroId}_Portrait";
            var portraitPool = PoolManager.Pools["HeroPortraits"];
            // The portrait pool for a base hero is created lazily from the asset bundle prefab,
            // preloading 2 instances spread over 5 frames.
            if (!portraitPool.prefabPools.ContainsKey(portraitKey))
            {
                var assetBundlePrefab =
                    clientHandler.GetAsset<GameObject>($"{baseHeroId}_Portrait", "Heroes/UILayouts/HeroPortraits");

                if (assetBundlePrefab == null)
                {
                    ClientHandler.LogError($"Unable to find HeroPortrait for Id: {baseHeroId}");
                }

                var prefabPool = new PrefabPool(assetBundlePrefab.transform);
                prefabPool.preloadAmount = 2;
                prefabPool.preloadFrames = 5;
                portraitPool.CreatePrefabPool(prefabPool);
            }

            var portraitRT = portraitPool.Spawn(portraitKey).GetComponent<RectTransform>();
            portraitRT.gameObject.GetOrAddComponent<PooledInstance>().Init("HeroPortraits", pooledInstance);
            portraitRT.name = "SmallHeroPortrait";
            portraitRT.SetParent(layoutRT.FindRecursive("HeroPortrait"));
            portraitRT.localScale = Vector3.one;
            // After reparenting, zero position and size delta reset the rect relative to its
            // anchors inside the HeroPortrait holder.
            portraitRT.anchoredPosition = Vector2.zero;
            portraitRT.sizeDelta = Vector2.zero;


            layoutRT.anchorMin = new Vector2(.5f, .5f);
            layoutRT.anchorMax = new Vector2(.5f, .5f);
            layoutRT.sizeDelta = new Vector2(110, 150);

            // Rebind returns the animator to its default state, and disabling it keeps it from
            // animating the reused card.
            layoutRT.GetComponent<Animator>().Rebind();
            layoutRT.GetComponent<Animator>().enabled = false;

            layoutRT.FindRecursiveBreadthFirst("SuperOverlayeffect").gameObject.SetActive(false);
            layoutRT.FindRecursiveBreadthFirst("Stars").gameObject.SetActive(false);
            layoutRT.FindRecursiveBreadthFirst("Level").gameObject.SetActive(false);
            layoutRT.FindRecursiveBreadthFirst("Stars").gameObject.SetActive(false);
            foreach (Transform child in layoutRT.FindRecursiveBreadthFirst("States"))
            {
                child.gameObject.SetActive(false);
            }

            layoutRT.FindRecursiveBreadthFirst("SpecialProgressBar").gameObject.SetActive(false);
            layoutRT.FindRecursiveBreadthFirst("IsNew").gameObject.SetActive(false);
            layoutRT.FindRecursiveBreadthFirst("PartyMember").gameObject.SetActive(false);
            layoutRT.FindRecursiveBreadthFirst("PartyLeader").gameObject.SetActive(false);

            HeroElement heroElement = null;
            // With addHeroElement false no HeroElement is added, but one already on the card is
            // still reset the same way.
            if (addHeroElement)
            {
                heroElement = layoutRT.gameObject.GetOrAddComponent<HeroElement>();
                // The element id is the instance id, or the base hero id when the instance id is
                // empty.
                heroElement.SetId(heroId.IsEmpty() ? baseHeroId.ToString() : heroId.ToString());
                heroElement.SetState(ElementStates.Normal);
                heroElement.ElementFunction = HeroElementFunctions.None;
                heroElement.RefreshLayout();
            }
            else
            {
                heroElement = layoutRT.gameObject.GetComponent<HeroElement>();
                if (heroElement != null)
                {
                    heroElement.SetId(heroId.IsEmpty() ? baseHeroId.ToString() : heroId.ToString());
                    heroElement.SetState(ElementStates.Normal);
                    heroElement.ElementFunction = HeroElementFunctions.None;
                    heroElement.RefreshLayout();
                }
            }

            var heroMarker = layoutRT.GetComponent<HeroMarker>();
            // The marker holds a hero only when a HeroElement exists and heroId is a non-empty
            // HeroId different from the base id; in every other case it is set to Empty so a
            // reused card does not keep an earlier hero.
            if (heroElement != null && heroId is HeroId && !heroId.IsEmpty() && heroId != baseHeroId)
            {
                heroMarker.HeroId = heroId as HeroId;
            }
            else
            {
                heroMarker.HeroId = HeroId.Empty;
            }
            
            Coroutines.Start(UnloadPortraitPool(baseHeroId));

            return layoutRT;
        }

        /// <summary>
        /// Builds a large hero card from fresh copies of the layout and large portrait prefabs;
        /// unlike the small card, nothing here comes from or returns to a pool, and no unload is
        /// scheduled.
        /// </summary>
        public RectTransform InstantiateHeroLayoutLarge(
            SelvitorId heroId,
            HeroDataId baseHeroId,
            bool addHeroElement = true,
            string sortingLayerName = "Default",
            int sortingOrder = 0)
        {
            var layoutPrefab = clientHandler.GetAsset<GameObject>("HeroLargeUILayoutPrefab", "Heroes/UILayouts");
            var largePortraitPrefab =
                clientHandler.GetAsset<GameObject>($"{baseHeroId}_LargePortrait",
                    "Heroes/UILayouts/HeroLargePortraits");

            var layoutRT = GameObject.Instantiate(layoutPrefab).GetComponent<RectTransform>();
            layoutRT.localScale = Vector3.one;

            var portraitRT = GameObject.Instantiate(largePortraitPrefab).GetComponent<RectTransform>();
            portraitRT.SetParent(layoutRT.FindRecursive("HeroPortrait"));
            portraitRT.localScale = Vector3.one;
            portraitRT.anchoredPosition = Vector2.zero;
            portraitRT.sizeDelta = Vector2.zero;
            portraitRT.name = "LargePortrait";

            layoutRT.GetComponent<Animator>().Rebind();

            if (addHeroElement)
            {
                HeroElement heroElement = layoutRT.gameObject.GetOrAddComponent<HeroElement>();
                heroElement.SetId(heroId.IsEmpty() ? (string)baseHeroId : (string)heroId);
            }

            SkeletonAnimator skeletonAnimator;
            // The Skeleton renderer takes the given sorting layer and order, which decide its draw
            // order against other renderers.
            if (layoutRT.TryFindComponentInChildren<SkeletonAnimator>("Skeleton", out skeletonAnimator))
            {
                var renderer = skeletonAnimator.GetComponent<Renderer>();
                renderer.sortingLayerName = sortingLayerName;
                renderer.sortingOrder = sortingOrder;
            }

            return layoutRT;
        }

        /// <summary>
        /// Placeholder slot whose id "Empty" is what GetFirstFreeIndex looks for and what
        /// RefreshLayout skips.
        /// </summary>
        private RectTransform InstantiateEmpty()
        {
            var prefab = clientHandler.GetAsset<GameObject>("HeroCollectionItem", "Heroes/UILayouts");
            var go = GameObject.Instantiate(prefab);
            var heroLayout = go.GetComponent<RectTransform>();
            var heroElement = heroLayout.GetComponent<HeroElement>();
            heroElement.SetId("Empty");
            return heroLayout;
        }

        /// <summary>
        /// Limit-increase item with id "IncreaseLimit" and function Other; RefreshLayout skips it
        /// just like the Empty slot.
        /// </summary>
        private RectTransform InstantiateLimitIncrease()
        {
            var prefab = clientHandler.GetAsset<GameObject>("HeroCollectionLimitIncrease", "Heroes/UILayouts");
            var go = GameObject.Instantiate(prefab);
            var heroLayout = go.GetComponent<RectTransform>();
            var heroElement = heroLayout.GetComponent<HeroElement>();
            heroElement.SetId("IncreaseLimit");
            heroElement.ElementFunction = HeroElementFunctions.Other;
            return heroLayout;
        }

        /// <summary>
        /// Returns the index of the first "Empty" slot in the "Collection" list, or, if there is no
        /// such list, in whichever list the dictionary yields first. It returns -1 when no lists
        /// exist or no slot is empty. Example: items hero A, hero B, Empty, IncreaseLimit give 2.
        /// </summary>
        private int GetFirstFreeIndex()
        {
            ScrollList heroCollectionlist;
            if (!heroLists.TryGetValue("Collection", out heroCollectionlist))
            {
                var scrollLists = heroLists.Values.ToArray();
                if (scrollLists.Length > 0)
                {
                    heroCollectionlist = scrollLists[0];
                }
                else
                {
                    return -1;
                }
            }

            List<RectTransform> itemsAdded = heroCollectionlist.GetAddedItems;
            var i = 0;
            foreach (var item in itemsAdded)
            {
                var id = item.GetComponent<IInteractableElement>().Id;
                if (id == "Empty")
                {
                    return i;
                }

                i++;
            }

            return -1;
        }

        /// <summary>
        /// Returns the index of the item whose id equals the hero's string id in the named list, or
        /// -1 when absent; the list id must be a key of heroLists, since the indexer throws
        /// otherwise.
        /// </summary>
        private int GetIndexInCollection(HeroId heroId, string heroListKey)
        {
            ScrollList heroCollectionlist = heroLists[heroListKey];

            List<RectTransform> itemsAdded = heroCollectionlist.GetAddedItems;
            var i = 0;
            foreach (var item in itemsAdded)
            {
                var id = item.GetComponent<IInteractableElement>().Id;
                if (id == (string)(SelvitorId)heroId)
                {
                    return i;
                }

                i++;
            }

            return -1;
        }

        /// <summary>
        /// Adds a newly obtained hero to every registered list, building a separate card for each
        /// because one object can sit in only one list. Other lists copy the ElementFunction of
        /// their last item, while "Collection" fills its first Empty slot. The hero is then
        /// recorded in each list's map, and the hero info list is refreshed at the end.
        /// </summary>
        public void AddToCollection(HeroId heroId)
        {
            var metaClient = clientHandler.MetaClient;

            // Before any list has been built there is nothing to update.
            if (heroLists.Keys.Count == 0)
            {
                return;
            }

            var firstFreeIndex = GetFirstFreeIndex();
            foreach (var pair in heroLists)
            {
                RectTransform heroLayout = null;

                heroLayout = InstantiateHeroLayoutSmall(heroId, metagame.GetHeroData(heroId).Id);
                var heroElement = heroLayout.GetComponent<HeroElement>();

                heroLayout.localScale = Vector3.one;
                if (pair.Key != "Collection")
                {
                    var heroesAdded = pair.Value.GetAddedItems;
                    var firstItem = heroesAdded.Last().GetComponent<HeroElement>();
                    heroElement.InitElement((string)(SelvitorId)heroId, firstItem.ElementFunction);
                    pair.Value.AddItem(heroLayout);
                }
                else
                {
                    heroElement.InitElement((string)(SelvitorId)heroId, HeroElementFunctions.Collection);
                    // firstFreeIndex is computed once before the loop. With no empty slot left
                    // (the one shown was taken), the hero takes the last item's place, the
                    // limit increase, which is added again after it.
                    if (firstFreeIndex < 0)
                    {
                        // Example: with items A, IncreaseLimit, the hero replaces index 1 and a
                        // new IncreaseLimit is appended, giving A, hero, IncreaseLimit.
                        pair.Value.ReplaceItemAt(pair.Value.GetAddedItems.Count - 1, heroLayout);
                        pair.Value.AddItem(InstantiateLimitIncrease());
                    }
                    else pair.Value.ReplaceItemAt(firstFreeIndex, heroLayout);
                }

                pair.Value.ResetSize();
                var heroObjectList = heroObjectLists[pair.Key];
                // Add throws if this hero already has a card in the list's map.
                heroObjectList.Add(heroId, heroLayout);
            }

            metaClient.RefreshHeroInfoList(true);
        }

        /// <summary>
        /// Removes each hero in turn; a list that lacks a hero is skipped for that hero.
        /// </summary>
        public void RemoveFromCollection(HeroId [] heroIds)
        {
            foreach (HeroId heroId in heroIds)
            {
                RemoveFromCollection(heroId);
            }
        }
        
        /// <summary>
        /// Removes the hero's card from every list holding it. The "Collection" list swaps it for a
        /// new Empty slot, so its slot count and the position of the limit-increase item stay the
        /// same, while other lists drop the item. Lists without the hero are skipped.
        /// </summary>
        public void RemoveFromCollection(HeroId heroId)
        {
            foreach (var pair in heroLists)
            {
                var indexOfHeroLayout = GetIndexInCollection(heroId, pair.Key);
                if (indexOfHeroLayout < 0)
                {
                    continue;
                }

                if (pair.Key != "Collection")
                {
                    pair.Value.RemoveItem(indexOfHeroLayout);
                }
                else
                {
                    var heroLayout = InstantiateEmpty();
                    pair.Value.ReplaceItemAt(indexOfHeroLayout, heroLayout);
                }

                var heroObjectList = heroObjectLists[pair.Key];
                heroObjectList.Remove(heroId);
            }
        }

        /// <summary>
        /// Rebuilds every registered list in turn, waiting for each InitHeroCollection to finish.
        /// All hero maps are cleared first, because InitHeroCollection adds entries with Add, which
        /// would throw on heroes already recorded. At the end, assets no longer referenced are
        /// unloaded.
        /// </summary>
        public IEnumerator RefreshCollections()
        {
            heroObjectLists.Clear();
            foreach (var heroListId in heroLists.Keys)
            {
                yield return Coroutines.Start(InitHeroCollection(heroListId));
                yield return Coroutines.WaitIfLowFrameRate();
            }

            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Resets every list and clears its hero map but keeps the ids in heroLists, so a later
        /// RefreshCollections rebuilds the same lists.
        /// </summary>
        public IEnumerator ResetCollections()
        {
            foreach (var heroListId in heroLists.Keys)
            {
                ScrollList heroList;
                if (heroLists.TryGetValue(heroListId, out heroList))
                {
                    heroList.Reset();
                }

                Dictionary<HeroId, RectTransform> objectList;
                if (heroObjectLists.TryGetValue(heroListId, out objectList))
                {
                    objectList.Clear();
                }

                yield return Coroutines.WaitIfLowFrameRate();
            }

            Resources.UnloadUnusedAssets();
        }

        public void SortCollections()
        {
            foreach (var heroId in heroLists.Keys)
            {
                SortCollection(heroId);
            }
        }

        /// <summary>
        /// Throws for an id that InitHeroCollection has not registered.
        /// </summary>
        public void SortCollection(string heroListId)
        {
            heroLists[heroListId].Sort();
        }

        /// <summary>
        /// Updates the capacity label, for example "12/30" for 12 collected heroes and a limit of
        /// 30, redraws every card in every list, then refreshes the hero info list.
        /// </summary>
        public void RefreshCollectionInfo()
        {
            var metaClient = clientHandler.MetaClient;
            var screenHandler = clientHandler.ScreenHandler;
            var overlay = screenHandler.GetOverlay(OverlayTypes.HeroCollectionTitle);

            var heroCollectionRect = overlay.GetComponent<RectTransform>().FindRecursive("Content");
            var heroCapacity = heroCollectionRect.FindComponentInChildren<Text>("HeroCapacity");

            var player = metagame.Player;
            heroCapacity.text = $"{player.HeroCollection.CollectedHeroCount}/{player.HeroCollection.CollectionLimit}";

            foreach (var scrollList in heroLists.Values)
            {
                foreach (var heroLayout in scrollList.GetAddedItems)
                {
                    RefreshLayout(heroLayout);
                }
            }

            metaClient.RefreshHeroInfoList(true);
        }

        /// <summary>
        /// Does the same card redraw as RefreshCollectionInfo, without touching the capacity label
        /// or the hero info list.
        /// </summary>
        public void RefreshLayouts()
        {
            foreach (var scrollList in heroLists.Values)
            {
                foreach (var heroLayout in scrollList.GetAddedItems)
                {
                    RefreshLayout(heroLayout);
                }
            }
        }

        /// <summary>
        /// Redraws stars, level, party cost, party badges and element art for one card. Cards with
        /// function MonsterPreview read monster data through MonsterId, and all others read hero
        /// data through HeroId. Placeholder cards, an empty hero id, or a monster preview without a
        /// monster id return early with nothing changed.
        /// </summary>
        public void RefreshLayout(RectTransform layout)
        {
            var metaClient = clientHandler.MetaClient;
            var heroElement = layout.GetComponent<HeroElement>();
            var heroId = heroElement.HeroId;
            var monsterId = heroElement.MonsterId;

            var isHeroLayout = heroElement.ElementFunction != HeroElementFunctions.MonsterPreview;


            if (isHeroLayout && (heroId.IsEmpty() || (SelvitorId)heroId == (HeroId)"Empty" ||
                                 (SelvitorId)heroId == (HeroId)"IncreaseLimit") ||
                (!isHeroLayout && monsterId.IsEmpty()))
            {
                return;
            }

            var starsRT = layout.FindRecursive("Stars");
            if (isHeroLayout)
            {
                metaClient.RefreshStars(starsRT, heroId);
            }
            else
            {
                metaClient.RefreshStars(starsRT, metagame.GetMonsterStars(monsterId));
            }

            // Example: a hero at level 40 that is at max level shows
            // "<color=#ffff00ff>40</color>", which Unity rich text draws in yellow.
            var heroLevel = $"{(isHeroLayout ? metagame.GetHeroLevel(heroId): metagame.GetMonsterLevel(monsterId))}";

            if (isHeroLayout && metagame.IsHeroMaxLevel(heroId))
            {
                heroLevel = $"<color=#ffff00ff>{heroLevel}</color>";
            }

            layout.FindComponentInChildren<Text>("Level").text = heroLevel;

            if (isHeroLayout)
            {
                // Party cost is shown as, for example, "Size: 3", and is set only for hero cards.
                layout.FindComponentInChildren<Text>("PartyCost").text =
                    $"Size: {metagame.GetHeroCost(heroId)}";

                var partyMemberObj = layout.FindRecursive("PartyMember").gameObject;
                if (IsPartyMember(heroId))
                {
                    partyMemberObj.SetActive(true);
                }
                else
                {
                    partyMemberObj.SetActive(false);
                }

                var partyLeaderObj = layout.FindRecursive("PartyLeader").gameObject;
                if (IsPartyLeader(heroId))
                {
                    partyLeaderObj.SetActive(true);
                }
                else
                {
                    partyLeaderObj.SetActive(false);
                }
            }

            if (isHeroLayout)
            {
                // Each branch picks the RefreshLayoutElement overload that matches the id's type.
                RefreshLayoutElement(layout, heroId);
            }
            else
            {
                RefreshLayoutElement(layout, monsterId);
            }
        }

        /// <summary>
        /// True when the hero fills any non-empty party slot.
        /// </summary>
        private bool IsPartyMember(HeroId heroId)
        {
            var partyHeroes = metagame.Party;
            foreach (var heroIdAdd in partyHeroes)
            {
                if (heroIdAdd.IsEmpty())
                {
                    continue;
                }

                if ((SelvitorId)heroIdAdd == (SelvitorId)heroId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The leader is the hero in party slot 0; if slot 0 is empty, no hero is leader.
        /// </summary>
        private bool IsPartyLeader(HeroId heroId)
        {
            var partyHeroes = metagame.Party.ToArray();


            var heroIdAdd = partyHeroes[0];
            if (!heroIdAdd.IsEmpty())
            {
                if ((SelvitorId)heroIdAdd == (SelvitorId)heroId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the hero's element and shows only the matching child under the card's Background,
        /// Frame and Element objects. The element name comes from elementStrings, so each Elements
        /// value is formatted once. The next two overloads differ only in how the element is looked
        /// up.
        /// </summary>
        public void RefreshLayoutElement(RectTransform heroLayout, HeroId heroId)
        {
            Elements element = metagame.GetHeroElements(heroId);

            string elementString;
            if (!elementStrings.TryGetValue(element, out elementString))
            {
                elementString = element.ToString();
                elementStrings.Add(element, elementString);
            }

            RefreshElement(heroLayout.FindRecursive("Background"), elementString);
            RefreshElement(heroLayout.FindRecursive("Frame"), elementString);
            RefreshElement(heroLayout.FindRecursive("Element"), elementString);
        }

        public void RefreshLayoutElement(RectTransform heroLayout, HeroDataId heroDataId)
        {
            Elements element = metagame.GetHeroElements(heroDataId);

            string elementString;
            if (!elementStrings.TryGetValue(element, out elementString))
            {
                elementString = element.ToString();
                elementStrings.Add(element, elementString);
            }

            RefreshElement(heroLayout.FindRecursive("Background"), elementString);
            RefreshElement(heroLayout.FindRecursive("Frame"), elementString);
            RefreshElement(heroLayout.FindRecursive("Element"), elementString);
        }

        /// <summary>
        /// The monster version reads the element from monster data and needs the same Background,
        /// Frame and Element children on the card.
        /// </summary>
        public void RefreshLayoutElement(RectTransform monsterLayout, MonsterDataId monsterDataId)
        {
            Elements element = metagame.GetMonsterElements(monsterDataId);

            string elementString;
            if (!elementStrings.TryGetValue(element, out elementString))
            {
                elementString = element.ToString();
                elementStrings.Add(element, elementString);
            }

            RefreshElement(monsterLayout.FindRecursive("Background"), elementString);
            RefreshElement(monsterLayout.FindRecursive("Frame"), elementString);
            RefreshElement(monsterLayout.FindRecursive("Element"), elementString);
        }

        /// <summary>
        /// These shortcuts resolve the element from an id or enum value and end in the string
        /// overload below; unlike RefreshLayoutElement, they format the name on every call without
        /// the cache.
        /// </summary>
        public void RefreshElement(Transform elementParent, HeroId heroId)
        {
            RefreshElement(elementParent, metagame.GetHeroElements(heroId));
        }

        public void RefreshElement(Transform elementParent, HeroDataId heroDataId)
        {
            RefreshElement(elementParent, metagame.GetHeroElements(heroDataId));
        }

        public void RefreshElement(Transform elementParent, Elements element)
        {
            RefreshElement(elementParent, element.ToString());
        }

        /// <summary>
        /// Shows only the direct children whose name equals the element name and hides all others;
        /// for example, with children A, B and C and the string "B", only B stays active. SetActive
        /// is called only when a child's state would change.
        /// </summary>
        public void RefreshElement(Transform elementParent, string elementString)
        {
            foreach (Transform child in elementParent)
            {
                var element = child.gameObject;
                if (child.name == elementString)
                {
                    if (!element.activeSelf)
                    {
                        element.SetActive(true);
                    }
                }
                else
                {
                    if (element.activeSelf)
                    {
                        element.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the fusion screen's Background children to the hero's element.
        /// </summary>
        void RefreshFusionBackground(HeroId heroId)
        {
            var screenHandler = clientHandler.ScreenHandler;
            var fusionScreen = screenHandler.GetScreen(ScreenType.HeroFusion);
            var background = fusionScreen.transform.FindRecursive("Background");

            RefreshElement(background, heroId);
        }

        /// <summary>
        /// Sets each collected hero's card in the "PartyCollection" list to Highlighted when the
        /// hero is in the party. Otherwise the card is Normal when its cost fits and the party has
        /// room, and Disabled when not. Does nothing until the battle preparation screen is
        /// initialized, and skips heroes with no card in that list.
        /// </summary>
        public void RefreshPartyCollection()
        {
            var screenHandler = clientHandler.ScreenHandler;
            if (!screenHandler.IsScreenInitialized(ScreenType.BattlePreparation))
            {
                return;
            }

            var playerHeroes = metagame.CollectedHeroes;
            var partyHeroes = metagame.Party;
            foreach (var heroId in playerHeroes)
            {
                Dictionary<HeroId, RectTransform> heroObjectList;
                RectTransform heroObject;
                if (heroObjectLists.TryGetValue("PartyCollection", out heroObjectList) &&
                    heroObjectList.TryGetValue(heroId, out heroObject))
                {
                    var heroElement = heroObject.GetComponent<HeroElement>();
                    var foundHero = false;
                    foreach (var partyHero in partyHeroes)
                    {
                        if ((SelvitorId)heroId == (SelvitorId)partyHero)
                        {
                            heroElement.SetState(ElementStates.Highlighted);
                            foundHero = true;
                            break;
                        }
                    }

                    if (!foundHero)
                    {
                        if (metagame.HeroCostFits(heroId) && metagame.PartyHasRoom())
                        {
                            heroElement.SetState(ElementStates.Normal);
                        }
                        else
                        {
                            heroElement.SetState(ElementStates.Disabled);
                        }
                    }
                }
            }
        }
    }
}
