/*
 * Runs the achievements screen: it builds or loads a name-keyed cache of the screen's UI objects,
 * wires its buttons, and rebuilds a scroll list of achievement rows each time the screen is
 * enabled. Rows come from the filled daily slots first, then from persistent achievements in
 * progress, and each is recorded in achievementItems by id so a later collect event can remove or
 * replace that row. Each row's rewards, buttons and progress text are read from the metagame, and
 * its travel button opens a dungeon panel listing the achievement's dungeons. Init must be given
 * the MetaClient before the handler getters are used, because clientHandler reads through
 * metaClient.
 */
using SelviTor.Engine;
using SelviTor.UI;
using SelviTor.Utility;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelviTor.Client
{
    public class AchievementClient : ClientBase
    {
        #region Init
        // Handlers
        MetaClient metaClient;

        // Cached variables
        long refreshDailyTimer_prevTime = long.MinValue;

        /// <summary>
        /// Maps each displayed achievement id to its row so RemoveAchievement and
        /// ReplaceAchievement can find it; Dictionary.Add throws on a repeated key, so each id
        /// appears once, and the map is cleared whenever the list is rebuilt.
        /// </summary>
        Dictionary<AchievementDataId, RectTransform> achievementItems = new Dictionary<AchievementDataId, RectTransform>();

        #region Getters/Setters
        // Handlers
        ClientHandler clientHandler
        {
            // Throws NullReferenceException until Init has stored metaClient.
            get { return metaClient.ClientHandler; }
        }

        ScreenHandler screenHandler
        {
            get
            {
                // Before Init assigns metaClient, the singleton ClientHandler is used instead, so
                // the screen handler can be resolved even at that stage.
                if (metaClient != null)
                {
                    return clientHandler.ScreenHandler;
                }

                else
                {
                    return ClientHandler.Instance.ScreenHandler;
                }
            }
        }

#pragma warning disable 108 // hides inherited member
        IGame gameEngine
        {
            get { return clientHandler.GameEngine; }
        }
#pragma warning restore 108

        IMetagame metagame
        {
            get { return gameEngine.Metagame; }
        }
        #endregion

        /// <summary>
        /// Order matters: the base setup runs first, then metaClient is stored, then PostInit runs,
        /// so PostInit and everything after it resolve handlers through metaClient.
        /// </summary>
        public IEnumerator Init(MetaClient metaClient)
        {
            yield return Coroutines.Start(base.Init());

            this.metaClient = metaClient;

            yield return Coroutines.Start(PostInit());

            yield break;
        }

        protected override IEnumerator PostInit()
        {
            yield return Coroutines.Start(base.PostInit());
            // Registers a routine for the Achievements screen; that routine yields nothing and
            // finishes at once.
            screenHandler.AddInitializationRoutine(ScreenType.Achievements, AchievementsInitializationRoutine());
            yield return null;
        }

        protected override IEnumerator RefreshObjectCache()
        {
            yield return Coroutines.Start(base.RefreshObjectCache());

            UIScreen screen = screenHandler.GetScreen(ScreenType.Achievements);
            ObjectCacheInstance oCI = screen.GetComponent<ObjectCacheInstance>();

            // The hierarchy is scanned with no cache attached, or while playing with an empty one;
            // otherwise the saved cache is loaded.
            if (oCI == null || (Application.isPlaying && oCI.IsCacheEmpty))
            {
                yield return Coroutines.Start(RefreshAchievementObjectCache());
            }

            else
            {
                // Rebuilds the cache from its serialized form instead of scanning the hierarchy.
                DeserializeCache(oCI.SerializedCache);
            }

            // Runs on each enable of the screen: the dungeon panel is hidden first, so it never
            // shows over a freshly rebuilt list, then the rows are rebuilt.
            screen.AddEnableCallback(new Action[] { () =>
            {
                ObjectCache.GetCachedObject("DungeonPanel").GetComponent<CanvasGroup>().Enable(false);
                RefreshAchievementList();
            }}, false);

            Button button;
            // The clickable Button sits in a child named "Button" under the cached BackButton
            // object, found breadth-first; it is registered with 100 and the dungeon close button
            // below with 200.
            button = ObjectCache.GetCachedObject("BackButton").transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
            clientHandler.SetBackListener(button, 100, () =>
            {
                clientHandler.ScreenHandler.DisableWindow();
            });

            button = ObjectCache.GetCachedObject("DungeonPanel.DungeonCloseButton").GetComponent<Button>();
            clientHandler.SetBackListener(button, 200, () =>
            {
                HideDungeonPanel();
            });

            button = ObjectCache.GetCachedObject("RefreshButton").GetComponent<Button>();
            // This only asks the engine to refresh the dailies; the list on screen is not rebuilt
            // by this handler.
            button.onClick.AddListener(() =>
            {
                gameEngine.RefreshDailies();
            });
        }

        protected override void AddButtonListeners()
        {

        }
        #endregion

        #region Main API
        IEnumerator AchievementsInitializationRoutine()
        {
            yield break;
        }

        /// <summary>
        /// Scans every transform under the screen, inactive ones included because of the true
        /// argument, and offers each to the cache under every wanted name; the prefixed entries are
        /// later looked up under keys such as "DungeonPanel.DungeonList" and
        /// "TopInfo.DailyRefreshTimer".
        /// </summary>
        public IEnumerator RefreshAchievementObjectCache()
        {
            UIScreen screen = screenHandler.GetScreen(ScreenType.Achievements);
            Transform screenTransform = screen.transform;
            Transform[] transforms = screenTransform.GetComponentsInChildren<Transform>(true);

            foreach (Transform transform in transforms)
            {
                cache.TryAddToCache(transform, "Content");
                cache.TryAddToCache(transform, "BackButton");
                cache.TryAddToCache(transform, "DungeonPanel");
                cache.TryAddToCache(transform, "DungeonList", "DungeonPanel.");
                cache.TryAddToCache(transform, "QuestPanel");
                cache.TryAddToCache(transform, "AchievementList");
                cache.TryAddToCache(transform, "TopInfo");
                cache.TryAddToCache(transform, "DailyRefreshTimer", "TopInfo.");
                cache.TryAddToCache(transform, "RefreshButton");
                cache.TryAddToCache(transform, "DungeonCloseButton", "DungeonPanel.");

                // The scan only yields for frame rate while playing, so outside play mode it runs
                // in one pass.
                if (Application.isPlaying)
                {
                    yield return Coroutines.WaitIfLowFrameRate();
                }
            }
            yield break;
        }

        /// <summary>
        /// Text is rewritten only when the truncated remaining seconds change, so calling this
        /// every frame touches the label about once per second.
        /// </summary>
        public void RefreshDailyTimer()
        {
            TimeSpan dailyRefreshTime = gameEngine.GetTimeUntilDailyRefresh();

            if ((long)dailyRefreshTime.TotalSeconds != refreshDailyTimer_prevTime)
            {
                refreshDailyTimer_prevTime = (long)dailyRefreshTime.TotalSeconds;

                var dailyRefreshTimer = ObjectCache.GetCachedObject("TopInfo.DailyRefreshTimer").GetComponent<Text>();
                // TimeSpan.Hours excludes whole days: with 3725.4 seconds left this formats Hours
                // 1, Minutes 2, Seconds 5 through ExtraZeroString, and with 25 hours left Hours is
                // 1.
                dailyRefreshTimer.text = "All daily quests refresh in {0}:{1}:{2}".Format(ExtensionUtils.ExtraZeroString(dailyRefreshTime.Hours),
                                                                                                ExtensionUtils.ExtraZeroString(dailyRefreshTime.Minutes),
                                                                                                ExtensionUtils.ExtraZeroString(dailyRefreshTime.Seconds));
            }
        }

        public void RefreshAchievementList()
        {
            // Starts the rebuild and returns at once; rows appear over later frames.
            Coroutines.Start(RefreshAchievementListRoutine());
        }

        public IEnumerator RefreshAchievementListRoutine()
        {
            var achievementList = ObjectCache.GetCachedObject("AchievementList").GetComponent<ScrollList>();
            CanvasGroup loading = achievementList.transform.FindRecursiveBreadthFirst("LoadingContent").GetComponent<CanvasGroup>();
            // The loading group is shown and the content hidden before the one-frame wait, so the
            // loading state can render before the list is cleared and refilled.
            loading.Enable(true);
            CanvasGroup content = achievementList.transform.FindRecursiveBreadthFirst("ListContent").GetComponent<CanvasGroup>();
            content.Enable(false);

            yield return null;

            achievementList.Reset();

            achievementItems.Clear();

            // Only the slot count is used from this array; each slot's achievement is fetched by
            // index below.
            string[] dailyPoolIds = metagame.GetAchievementSlots;
            for (int i = 0; i < dailyPoolIds.Length; i++)
            {
                var achievementId = metagame.GetAchievementInSlot(i);
                // Empty slots are skipped, so row order follows slot order with gaps removed.
                if (achievementId.IsEmpty())
                {
                    continue;
                }

                RectTransform achievementLayout = InstantiateAchievement(achievementId);
                achievementList.AddItem(achievementLayout);
                // Two slots holding the same id would make Dictionary.Add throw here, since no
                // duplicate check runs in this loop.
                achievementItems.Add(achievementId, achievementLayout);

                yield return Coroutines.WaitIfLowFrameRate();
            }

            // Persistent achievements are appended after all daily rows.
            var persistentAchievements = metagame.GetAchievementsInProgress(AchievementType.Persistent);

            foreach (var achievementId in persistentAchievements)
            {
                if (achievementId.IsEmpty())
                {
                    continue;
                }

                // An id that is already tracked is logged and skipped before any row is created
                // for it.
                if (achievementItems.ContainsKey(achievementId))
                {
                    ClientHandler.LogError("AchievementId {0} already added! Type: {1}", achievementId, metagame.GetAchievementType(achievementId));
                    continue;
                }

                RectTransform achievementLayout = InstantiateAchievement(achievementId);
                achievementList.AddItem(achievementLayout);

                achievementItems.Add(achievementId, achievementLayout);

                yield return Coroutines.WaitIfLowFrameRate();
            }

            // After every row is added, the scroll position is reset and the content group
            // replaces the loading group.
            achievementList.ResetScrollPosition();

            content.Enable(true);
            loading.Enable(false);
        }

        RectTransform InstantiateAchievement(AchievementDataId achievementDataId)
        {
            // The row prefab is fetched by name from "Menu/" for every row, and each row is a new
            // instance filled by RefreshAchievement.
            GameObject achievementLayoutAsset = clientHandler.GetAsset<GameObject>("AchievementListItem", "Menu/");
            RectTransform achievementLayout = MonoBehaviour.Instantiate(achievementLayoutAsset).GetComponent<RectTransform>();

            RefreshAchievement(achievementLayout, achievementDataId);

            return achievementLayout;
        }

        /// <summary>
        /// Also used by ReplaceAchievement on an existing row, which is why every button clears its
        /// listeners before adding one; otherwise the old id's handler would still fire beside the
        /// new one.
        /// </summary>
        void RefreshAchievement(RectTransform achievementLayout, AchievementDataId achievementDataId)
        {
            Text nameText = achievementLayout.FindRecursiveBreadthFirst("Name").GetComponent<Text>();
            nameText.text = "{0}".Format(metagame.GetAchievementName(achievementDataId));

            Text descriptionText = achievementLayout.FindRecursiveBreadthFirst("Description").GetComponent<Text>();
            descriptionText.text = "{0}".Format(metagame.GetAchievementDescription(achievementDataId));


            Transform rewardArea = achievementLayout.FindRecursiveBreadthFirst("RewardArea");

            string[] rewardTypes;
            string[] rewardTexts;
            HeroDataId heroDataId = HeroDataId.Empty;

            if (TryGetAchievementRewards(achievementDataId, out rewardTypes, out rewardTexts, out heroDataId))
            {
                // Exactly three reward slots, Reward1 to Reward3, are visited: slots with a reward
                // are filled and the rest hidden. With only gems and gold the types are
                // ["Gem","Gold"], so slots 1 and 2 are set and slot 3 is hidden; rewards past the
                // third are not shown.
                for (int i = 0; i < 3; i++)
                {
                    if (i < rewardTypes.Length)
                    {
                        SetReward(achievementLayout, i, rewardTypes[i], rewardTexts[i], rewardArea, heroDataId);
                    }

                    else
                    {
                        DisableReward(achievementLayout, i, rewardArea);
                    }
                }
            }
            else
            {
                // With no rewards the slots are left as they were, whether from the prefab or from
                // the id this row showed before.
                ClientHandler.LogWarning("Unable to find any rewards for achievement {0}!", achievementDataId);
            }


            // Completion shows the collect button and the Completed marker and hides both the map
            // and travel buttons.
            bool hasAchievementBeenCompleted = (metagame.GetAchievementStage(achievementDataId) == AchievementStage.Completed);

            DungeonId[] dungeonIds = metagame.GetAchievementDungeonIds(achievementDataId);

            Transform buttonArea = achievementLayout.FindRecursiveBreadthFirst("ButtonArea");

            Button collectButton = buttonArea.FindRecursiveBreadthFirst("CollectButton").GetComponent<Button>();
            collectButton.gameObject.SetActive(hasAchievementBeenCompleted);
            if (hasAchievementBeenCompleted)
            {
                collectButton.onClick.RemoveAllListeners();
                collectButton.onClick.AddListener(() =>
                {
                    CollectAchievement(achievementDataId);
                });
            }
            else
            {
                collectButton.onClick.RemoveAllListeners();
            }

            Button mapButton = buttonArea.FindRecursiveBreadthFirst("MapButton").GetComponent<Button>();
            // The map button is shown only for an unfinished achievement flagged as in a dungeon
            // that names no specific dungeons; when it names dungeons, the travel button is used
            // instead.
            bool enableMap = !hasAchievementBeenCompleted && metagame.GetAchievementInDungeon(achievementDataId) && dungeonIds.Length == 0;
            mapButton.gameObject.SetActive(enableMap);
            if (enableMap)
            {
                mapButton.onClick.RemoveAllListeners();
                mapButton.onClick.AddListener(() =>
                {
                    screenHandler.GoToScreen(ScreenType.Map);
                });
            }
            else
            {
                mapButton.onClick.RemoveAllListeners();
            }

            Button travelButton = buttonArea.FindRecursiveBreadthFirst("TravelButton").GetComponent<Button>();
            bool enableTravel = !hasAchievementBeenCompleted && dungeonIds.Length > 0;
            travelButton.gameObject.SetActive(enableTravel);
            if (enableTravel)
            {
                travelButton.onClick.RemoveAllListeners();
                travelButton.onClick.AddListener(() =>
                {
                    // The lambda captures this row's dungeonIds array, so the panel lists the
                    // dungeons of the id the row showed when it was last refreshed.
                    ShowDungeonPanel(dungeonIds);
                });
            }
            else
            {
                travelButton.onClick.RemoveAllListeners();
            }


            Transform completion = achievementLayout.FindRecursiveBreadthFirst("Completion");

            Text progressionText = completion.FindRecursiveBreadthFirst("Progression").GetComponent<Text>();
            // Shows progress as current over goal, for example "3/10".
            progressionText.text = "{0}/{1}".Format(metagame.GetAchievementProgression(achievementDataId),
                                                            metagame.GetAchievementGoal(achievementDataId));
            Transform completedArea = completion.FindRecursiveBreadthFirst("Completed");
            completedArea.gameObject.SetActive(hasAchievementBeenCompleted);

            Transform daily = achievementLayout.FindRecursiveBreadthFirst("Daily");
            // The Daily badge is shown only for daily-type achievements, whether the row came from
            // a slot or from the persistent list.
            daily.gameObject.SetActive(metagame.GetAchievementType(achievementDataId) == AchievementType.Daily);

        }

        /// <summary>
        /// Index 0 also drives the MainReward area: only its child whose name equals type stays
        /// active. TryGetAchievementRewards adds "Hero" first, so a hero reward always lands at
        /// index 0. A child named Hero has its old layout despawned and, when heroDataId is set,
        /// gets a new small hero layout with stars and an empty level label.
        /// </summary>
        void SetReward(RectTransform achievementLayout, int index, string type, string text, Transform rewardArea, HeroDataId heroDataId)
        {
            if (index == 0)
            {
                Transform mainReward = achievementLayout.FindRecursiveBreadthFirst("MainReward");
                for (int i = 0; i < mainReward.childCount; i++)
                {
                    Transform rewardTransform = mainReward.GetChild(i);

                    rewardTransform.gameObject.SetActive(rewardTransform.name == type);
                    if (rewardTransform.name == "Hero")
                    {
                        rewardTransform.DespawnChildren();

                        if (!heroDataId.IsEmpty())
                        {
                            var layout = clientHandler.HeroHandler.InstantiateHeroLayoutSmall(heroDataId, heroDataId, true);
                            clientHandler.HeroHandler.RefreshLayoutElement(layout, heroDataId);

                            Transform starPanel = layout.transform.FindRecursive("Stars");
                            metaClient.RefreshStars(starPanel, metagame.GetHeroData(heroDataId).Stars);

                            layout.transform.FindComponentInChildren<Text>("Level").text = string.Empty;

                            Transform t = layout.transform;
                            t.SetParent(rewardTransform);
                            t.localScale = Vector3.one;
                            t.localPosition = Vector3.zero;
                            t.localRotation = Quaternion.identity;

                            // Anchors from 0 to 1 with a zero sizeDelta stretch the hero layout to
                            // fill its parent slot exactly.
                            layout.anchorMin = new Vector2(0f, 0f);
                            layout.anchorMax = new Vector2(1f, 1f);
                            layout.sizeDelta = Vector3.zero;
                        }
                    }
                }
            }

            // Slot names are one-based, so index 0 fills "Reward1".
            Transform rewardTransform2 = achievementLayout.FindRecursiveBreadthFirst("Reward{0}".Format(index + 1));
            rewardTransform2.gameObject.SetActive(true);

            for (int i = 0; i < rewardTransform2.childCount; i++)
            {
                Transform rewardTransform = rewardTransform2.GetChild(i);
                // In the numbered slot the "Amount" child stays visible next to the child matching
                // the type, so the count text shows alongside the icon.
                rewardTransform.gameObject.SetActive(rewardTransform.name == type || rewardTransform.name == "Amount");
                if (rewardTransform.name == "Hero")
                {
                    rewardTransform.DespawnChildren();

                    if (!heroDataId.IsEmpty())
                    {
                        var layout = clientHandler.HeroHandler.InstantiateHeroLayoutSmall(heroDataId, heroDataId, true);
                        clientHandler.HeroHandler.RefreshLayoutElement(layout, heroDataId);

                        Transform starPanel = layout.transform.FindRecursive("Stars");
                        metaClient.RefreshStars(starPanel, metagame.GetHeroData(heroDataId).Stars);

                        layout.transform.FindComponentInChildren<Text>("Level").text = string.Empty;

                        Transform t = layout.transform;
                        t.SetParent(rewardTransform);
                        t.localScale = Vector3.one; 
                        t.localPosition = Vector3.zero;
                        t.localRotation = Quaternion.identity;

                        layout.anchorMin = new Vector2(0f, 0f);
                        layout.anchorMax = new Vector2(1f, 1f);
                        layout.sizeDelta = Vector3.zero;
                    }
                }
            }

            // The slot's text goes through its TextProxy; for a hero this is the hero's name,
            // otherwise the count as a string.
            rewardTransform2.GetComponent<TextProxy>().Text = text;
        }

        void DisableReward(RectTransform achievementLayout, int index, Transform rewardArea)
        {
            Transform rewardTransform = achievementLayout.FindRecursiveBreadthFirst("Reward{0}".Format(index + 1));
            rewardTransform.gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds two parallel arrays in a fixed order: Hero, Summon, RareSummon, Gem, Honor, Gold,
        /// Experience. Only a set hero id or a count above zero is included. The type strings must
        /// match child names in the row prefab, because SetReward activates children by name. It
        /// returns false when nothing is included, and heroDataId stays Empty unless a hero reward
        /// exists.
        /// </summary>
        bool TryGetAchievementRewards(AchievementDataId achievementDataId, out string[] types, out string[] texts, out HeroDataId heroDataId)
        {
            var t = new List<string>();
            var n = new List<string>();

            heroDataId = HeroDataId.Empty;
            HeroDataId heroRewardId = metagame.GetAchievementHeroReward(achievementDataId);
            if (!heroRewardId.IsEmpty())
            {
                t.Add("Hero");
                n.Add(metagame.GetHeroData(heroRewardId).Name);
                heroDataId = heroRewardId;
            }

            int summonReward = metagame.GetAchievementSummonReward(achievementDataId);
            if (summonReward > 0)
            {
                t.Add("Summon");
                n.Add("{0}".Format(summonReward));
            }

            int rareSummonReward = metagame.GetAchievementRareSummonReward(achievementDataId);
            if (rareSummonReward > 0)
            {
                t.Add("RareSummon");
                n.Add("{0}".Format(rareSummonReward));
            }

            int gemReward = metagame.GetAchievementGemReward(achievementDataId);
            if (gemReward > 0)
            {
                t.Add("Gem");
                n.Add("{0}".Format(gemReward));
            }

            int honorReward = metagame.GetAchievementHonorReward(achievementDataId);
            if (honorReward > 0)
            {
                t.Add("Honor");
                n.Add("{0}".Format(honorReward));
            }

            int goldReward = metagame.GetAchievementGoldReward(achievementDataId);
            if (goldReward > 0)
            {
                t.Add("Gold");
                n.Add("{0}".Format(goldReward));
            }

            int experienceReward = metagame.GetAchievementExperienceReward(achievementDataId);
            if (experienceReward > 0)
            {
                t.Add("Experience");
                n.Add("{0}".Format(experienceReward));
            }

            types = t.ToArray();
            texts = n.ToArray();

            return types.Length > 0;
        }

        /// <summary>
        /// Does nothing for an id that has no row; otherwise it removes the row from the list and
        /// then drops the map entry.
        /// </summary>
        public void RemoveAchievement(AchievementDataId achievementDataId)
        {
            var achievementList = ObjectCache.GetCachedObject("AchievementList").GetComponent<ScrollList>();
            RectTransform transform;

            if (achievementItems.TryGetValue(achievementDataId, out transform))
            {
                achievementList.RemoveItem(transform, true);

                achievementItems.Remove(achievementDataId);
            }

        }

        /// <summary>
        /// Reuses the old row for the new id instead of creating one, so its list position is kept.
        /// The old key is removed before the new one is added, so replacing an id with itself
        /// works. If another row already holds the new id, Add throws after the old entry is gone;
        /// an untracked old id changes nothing.
        /// </summary>
        public void ReplaceAchievement(AchievementDataId oldAchievementId, AchievementDataId newAchievementId)
        {
            var achievementList = ObjectCache.GetCachedObject("AchievementList").GetComponent<ScrollList>();
            RectTransform transform;
            if (achievementItems.TryGetValue(oldAchievementId, out transform))
            {
                RefreshAchievement(transform, newAchievementId);

                achievementItems.Remove(oldAchievementId);
                achievementItems.Add(newAchievementId, transform);
            }
        }
        #endregion

        #region Routines
        public void ShowDungeonPanel(DungeonId[] dungeonIds)
        {
            Animator animator = ObjectCache.GetCachedObject("Content").GetComponent<Animator>();
            // The opposite trigger is reset first, so a pending close request cannot fire after
            // the open and shut the panel again.
            animator.ResetTrigger("CloseDungeonPanel");
            animator.SetTrigger("OpenDungeonPanel");

            RefreshDungeonList(dungeonIds);
        }

        public void HideDungeonPanel()
        {
            Animator animator = ObjectCache.GetCachedObject("Content").GetComponent<Animator>();
            animator.ResetTrigger("OpenDungeonPanel");
            animator.SetTrigger("CloseDungeonPanel");

            // The panel's canvas group is disabled at once rather than waiting for the close
            // animation.
            ObjectCache.GetCachedObject("DungeonPanel").GetComponent<CanvasGroup>().Enable(false);
        }

        public void RefreshDungeonList(DungeonId[] dungeonIds)
        {
            Coroutines.Start(RefreshDungeonListRoutine(dungeonIds));
        }

        /// <summary>
        /// Follows the same loading pattern as the achievement list, and always builds rows at
        /// Normal difficulty.
        /// </summary>
        IEnumerator RefreshDungeonListRoutine(DungeonId[] dungeonIds)
        {
            var dungeonList = ObjectCache.GetCachedObject("DungeonPanel.DungeonList").GetComponent<ScrollList>();
            CanvasGroup loading = dungeonList.transform.FindRecursiveBreadthFirst("LoadingContent").GetComponent<CanvasGroup>();
            loading.Enable(true);
            CanvasGroup content = dungeonList.transform.FindRecursiveBreadthFirst("ListContent").GetComponent<CanvasGroup>();
            content.Enable(false);

            yield return null;

            dungeonList.Reset();
            foreach (var dungeonId in dungeonIds)
            {
                var dungeon = metagame.GetDungeon(dungeonId);
                RectTransform dungeonLayout = metaClient.DungeonClient.InstantiateDungeonLayout(dungeon, DungeonDifficulty.Normal);

                AddDungeonButtonListeners(dungeonLayout, dungeon);

                dungeonList.AddItem(dungeonLayout);
                yield return Coroutines.WaitIfLowFrameRate();
            }

            dungeonList.ResetScrollPosition();

            content.Enable(true);
            loading.Enable(false);
        }

        void AddDungeonButtonListeners(RectTransform dungeonLayout, IDungeon dungeon)
        {
            var button = dungeonLayout.GetComponent<Button>();
            button.onClick.RemoveAllListeners();

            button.onClick.AddListener(() =>
            {
                // A click goes to the map screen unless the dungeon's state is Previous. Either
                // way, the current area and the clicked dungeon are then selected on the dungeon
                // client.
                if (dungeon.DungeonState != DungeonState.Previous)
                {
                    // Go to map screen
                    screenHandler.GoToScreen(ScreenType.Map);
                }

                // Select area and dungeon
                metaClient.DungeonClient.selectedAreaId = metagame.GetCurrentAreaId();
                metaClient.DungeonClient.SelectDungeon(dungeon.DungeonData.Id);
            });
        }

        /// <summary>
        /// Only sends the request to the engine; the row is updated later by
        /// CollectAchievementRoutine, when the collected event arrives.
        /// </summary>
        public void CollectAchievement(AchievementDataId achievementDataId)
        {
            Debug.LogFormat("Collect achievement {0}...", achievementDataId);
            gameEngine.CollectAchievement(achievementDataId);
        }

        public IEnumerator CollectAchievementRoutine(Engine.Messages.AchievementCollectedEvent e)
        {
            var animator = ObjectCache.GetCachedObject("Content").GetComponent<Animator>();
            animator.SetTrigger("CollectRewards");
            clientHandler.RefreshPlayerStats();

            // An empty follow-up id means the row is removed; otherwise the same row is refilled
            // to show the next achievement.
            if (e.NewAchievementDataId.IsEmpty())
            {
                RemoveAchievement(e.AchievementDataId);
            }

            else
            {
                ReplaceAchievement(e.AchievementDataId, e.NewAchievementDataId);
            }

            yield break;
        }
        #endregion Routines
    }
}
