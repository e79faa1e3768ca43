/*
 * Runs the client side of two screens. The hero rune screen has five equipped-rune slots, a
 * scrolling list of unequipped runes, and rune, comparison and upgrade panels. The item inventory
 * has three equip slots. Actions such as equipping, unequipping, disenchanting, upgrading and item
 * equipping go to the game engine. Their outcomes come back through PlayRuneUpgradeResults,
 * HandleItemEquip and HandleItemUnequip, which refresh the UI. UI objects are found by dotted keys
 * in an object cache, which RefreshRuneCache builds or DeserializeCache restores. The selectedRune
 * and selectedRuneElement fields are shared by the panels and by the parameterless action methods.
 */
namespace SelviTor.Client {
    using DarkTonic.MasterAudio;
    using SelviTor.Client.Tracking;
    using SelviTor.Engine;
    using SelviTor.Engine.Config;
    using SelviTor.Engine.Messages;
    using SelviTor.UI;
    using SelviTor.Utility;
    using System;
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// Holds the state for the rune screen and the inventory together. Init must finish before
    /// other members are used, because nearly every member reaches the engine, screens and caches
    /// through metaClient.
    /// </summary>
    public class InventoryClient : ClientBase {
        #region Fields

        private MetaClient metaClient;
        /// <summary>
        /// Icon sprites keyed by codes such as RuneIcon plus a rune type. BindRune, RefreshRune and
        /// the blank InstantiateRune fetch each icon asset from the client handler once and then
        /// reuse it.
        /// </summary>
        private Dictionary<string, Sprite> runeIcons = new Dictionary<string, Sprite>();
        /// <summary>
        /// The five equipped-rune slot elements, keyed 0 to 4. The map is built only on the first
        /// RefreshRuneScreen that has a current hero. BindRune, UnbindRune and RefreshRuneSlot
        /// index it directly, so they need it built first.
        /// </summary>
        private Dictionary<int, RuneElement> runeSlots;
        /// <summary>
        /// Elements of the rune selector list, keyed by rune id, holding only unequipped runes.
        /// InitRuneSelector rebuilds it, and the add, remove and sort methods update it.
        /// SetAllRunesIsNew uses it to refresh markers.
        /// </summary>
        private Dictionary<RuneId, RuneElement> runeObjects = new Dictionary<RuneId, RuneElement>();
        /// <summary>
        /// Inventory list entries keyed by item id, cleared and rebuilt on every RefreshInventory.
        /// OpenEquipUI looks items up here to play the out-of-items animation.
        /// </summary>
        private Dictionary<ItemDataId, RectTransform> inventoryItemRects = new Dictionary<ItemDataId, RectTransform>();

        /// <summary>
        /// Target equip slot, 0 to 2, or -1 when none is chosen. Writes go through the EquipSlot
        /// property so that the slot highlight follows the value.
        /// </summary>
        private int equipSlot = -1;

        /// <summary>
        /// The rune that the parameterless EquipRune, UnequipRune, DisenchantRune, UpgradeRune and
        /// RefreshRuneUpgradePanel act on. Those methods dereference it without a null check.
        /// </summary>
        private IRune selectedRune;
        /// <summary>
        /// The element currently selected on screen, either a slot or a list entry. HandleRuneClick
        /// compares against it to turn a second click into a close.
        /// </summary>
        private RuneElement selectedRuneElement;

        /// <summary>
        /// Set by ViewRuneUpgradeResults to end the per-frame wait inside PlayRuneUpgradeResults.
        /// </summary>
        private bool viewResults = false;
        /// <summary>
        /// True while upgrade results play. While set, UpgradeRune and CloseRuneUpgradePanel return
        /// at once, so a new request cannot start and the panel cannot close mid-animation.
        /// </summary>
        private bool playingUpgradeResults = false;

        /// <summary>
        /// When true, OnPointerClick closes the upgrade panel instead of handling a rune click.
        /// </summary>
        private bool upgradePanelOpen = false;
        private bool inventoryOpen = false;
        /// <summary>
        /// Amount shown in the equip UI, written by the slider listener and RefreshEquipUI.
        /// EquipItem overwrites it with 0 or 1 before sending the request.
        /// </summary>
        private int equipCount = 0;

        #endregion

        #region Property

        /// <summary>
        /// Dereferences metaClient without a check, so this and every property built on it only
        /// work after Init has assigned metaClient.
        /// </summary>
        private ClientHandler clientHandler {
            get { 
                return this.metaClient.ClientHandler; 
            }
        }
        /// <summary>
        /// Unlike clientHandler, this falls back to the global ClientHandler.Instance when
        /// metaClient is still null. Code that may run before Init, such as RefreshRuneCache, can
        /// therefore still reach the screens.
        /// </summary>
        private ScreenHandler screenHandler {
            get {
                if(this.metaClient != null)
                    return this.clientHandler.ScreenHandler;
                return ClientHandler.Instance.ScreenHandler;
            }
        }
        private IGame gameEngine {
            get { 
                return this.clientHandler.GameEngine; 
            }
        }

        private IMetagame metagame {
            get { 
                return this.gameEngine.Metagame; 
            }
        }

        #endregion

        #region Initializion

        /// <summary>
        /// The order matters. The base initialization runs first, then metaClient is stored, and
        /// only then PostInit runs, because PostInit reaches the screen handler through
        /// clientHandler, which needs metaClient.
        /// </summary>
        public IEnumerator Init(MetaClient metaClient) {
            yield return Coroutines.Start(base.Init());
            this.metaClient = metaClient;
            yield return Coroutines.Start(this.PostInit());
        }

        /// <summary>
        /// The rune screen is not built here. Its setup routine is handed to the screen handler for
        /// the HeroRune screen, so the screen handler decides when that work runs.
        /// </summary>
        protected override IEnumerator PostInit() {
            yield return Coroutines.Start(base.PostInit());
            {
                var screenHandler = this.clientHandler.ScreenHandler;
                screenHandler.AddInitializationRoutine(ScreenType.HeroRune, this.RuneInitializationRoutine());
            }
        }

        protected override IEnumerator RefreshObjectCache() {
            yield return Coroutines.Start(base.RefreshObjectCache());
        }

        /// <summary>
        /// Wires the inventory buttons found in metaClient's object cache. The toggle uses a plain
        /// click, while the close and equip buttons are registered through SetBackListener with
        /// their own priority values.
        /// </summary>
        internal void AddInventoryButtonListeners() {
            {
                var button = this.metaClient.ObjectCache.GetCachedObject("Inventory.InventoryButton").GetComponent<Button>();
                button.onClick.AddListener(() => {
                    this.ToggleInventory();
                });
            }

            {
                var button = this.metaClient.ObjectCache.GetCachedObject("Inventory.CloseButton").GetComponent<Button>();
                {
                    this.clientHandler.SetBackListener(button, 200, () => {
                        this.CloseInventory();
                    });
                }
            }

            {
                var button = this.metaClient.ObjectCache.GetCachedObject("Inventory.EquipItemsUI.EquipButton").GetComponent<Button>();
                {
                    this.clientHandler.SetBackListener(button, 100, () => {
                        this.CloseEquipUI();
                    });
                }
            }

            // Wires the three equip slots. Each lambda captures its own copy of the loop index, so
            // slot 1 sets EquipSlot to 0, slot 2 to 1, and so on, before opening the inventory.
            for(int i = 0; i < 3; i++) {
                int index = i;
                Transform slot = this.metaClient.ObjectCache.GetCachedObject("Inventory.EquipSlot{0}".Format(index + 1)).transform;
                var button = slot.FindRecursiveBreadthFirst("AddItemButton").GetComponent<Button>();
                button.onClick.AddListener(() => {
                    this.EquipSlot = index;
                    this.OpenInventory();
                });
            }
        }

        /// <summary>
        /// Keeps equipCount and the amount label in step with the slider. The value is rounded to a
        /// whole number, so a slider at 2.6 shows and stores 3.
        /// </summary>
        internal void AddInventoryEventListeners() {
            {
                var slider = this.metaClient.ObjectCache.GetCachedObject("Inventory.EquipItemsUI.Slider").GetComponent<Slider>();
                slider.onValueChanged.AddListener((float f) => {
                    this.equipCount = Mathf.RoundToInt(slider.value);
                    this.metaClient.ObjectCache.GetCachedObject("Inventory.EquipItemsUI.ItemAmount").GetComponent<TextProxy>().Text = "{0}".Format(this.equipCount);
                });
            }
        }

        /// <summary>
        /// Builds the rune screen once: fills its object cache, registers enable and disable
        /// callbacks, wires the panel buttons, then does a first refresh with every panel closed.
        /// </summary>
        IEnumerator RuneInitializationRoutine() {
            this.clientHandler.UpdateLoadMessage("Initializing Rune Screen...".Format());
            // Shows the loading message and yields one frame before the heavier cache work begins.
            yield return null;
            var screenHandler = this.clientHandler.ScreenHandler;
            var screen = screenHandler.GetScreen(ScreenType.HeroRune);

            var oCI = screen.GetComponent<ObjectCacheInstance>();
            // With a cache attached, outside play mode or when it is filled, the stored cache is
            // used. A missing cache, or in play mode an empty one, is rebuilt by walking the screen.
            if(oCI == null || (Application.isPlaying && oCI.IsCacheEmpty)) {
                yield return Coroutines.Start(this.RefreshRuneCache());
            } else {
                this.DeserializeCache(oCI.SerializedCache);
            }
            // Each time the rune screen opens, the selector list is rebuilt and the slots and
            // stats are refreshed. Hero list dragging is turned off and all three panels are
            // closed, which also clears the selection that BindRune leaves behind.
            screen.AddEnableCallback(new Action[] { () => {
                this.InitRuneSelector();
                this.RefreshRuneScreen();
                this.metaClient.ResetHeroListStates();
                this.metaClient.ObjectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<DragableList>().CanDrag = false;
                this.CloseRuneUpgradePanel();
                this.CloseRunePanel();
                this.metaClient.ObjectCache.GetCachedObject("HeroMenu.Title").GetComponent<TextProxy>().Text = "Runes";
            } }, false);
            // On leaving the screen, hero list dragging is turned back on and every rune's IsNew
            // flag is cleared and saved, so the new markers show only until the first visit ends.
            screen.AddDisableCallback(new Action[] { () => {
                this.metaClient.ObjectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<DragableList>().CanDrag = true;
                this.SetAllRunesIsNew(false);
            } }, false);

            {
                // The buttons call back into metaClient.InventoryClient rather than into this
                // instance directly.
                var runePanel = screen.transform.FindRecursiveBreadthFirst("RunePanel");
                Button button = runePanel.FindRecursiveBreadthFirst("UpgradeButton").GetComponent<Button>();
                button.onClick.AddListener(() => {
                    this.metaClient.InventoryClient.OpenRuneUpgradePanel();
                });
                button = runePanel.FindRecursiveBreadthFirst("DisenchantButton").GetComponent<Button>();
                button.onClick.AddListener(() => {
                    this.metaClient.InventoryClient.DisenchantRune();
                });
                button = runePanel.FindRecursiveBreadthFirst("EquipButton").GetComponent<Button>();
                button.onClick.AddListener(() => {
                    this.metaClient.InventoryClient.EquipRune();
                });
                button = runePanel.FindRecursiveBreadthFirst("UnequipButton").GetComponent<Button>();
                button.onClick.AddListener(() => {
                    this.metaClient.InventoryClient.UnequipRune();
                });
                button = runePanel.FindRecursiveBreadthFirst("CloseButton").GetComponent<Button>();
                {
                    this.clientHandler.SetBackListener(button, 200, () => {
                        this.metaClient.InventoryClient.CloseRunePanel();
                    });
                }
            }
            {
                var comparisonPanel = screen.transform.FindRecursiveBreadthFirst("RuneComparisonPanel");
                Button button = comparisonPanel.FindRecursiveBreadthFirst("UpgradeButton").GetComponent<Button>();
                button.onClick.AddListener(() => {
                    this.metaClient.InventoryClient.OpenRuneUpgradePanel();
                });
                button = comparisonPanel.FindRecursiveBreadthFirst("EquipButton").GetComponent<Button>();
                button.onClick.AddListener(() => {
                    this.metaClient.InventoryClient.EquipRune();
                });
                button = comparisonPanel.FindRecursiveBreadthFirst("UnequipButton").GetComponent<Button>();
                button.onClick.AddListener(() => {
                    this.metaClient.InventoryClient.UnequipRune();
                });
                button = comparisonPanel.FindRecursiveBreadthFirst("CloseButton").GetComponent<Button>();
                {
                    this.clientHandler.SetBackListener(button, 200, () => {
                        this.metaClient.InventoryClient.CloseRuneComparisonPanel();
                    });
                }
            }
            {
                var runeUpgradePanel = screen.transform.FindRecursiveBreadthFirst("RuneUpgradePanel");
                Button button = runeUpgradePanel.FindRecursiveBreadthFirst("CloseButton").GetComponent<Button>();
                {
                    this.clientHandler.SetBackListener(button, 200, () => {
                        this.metaClient.InventoryClient.CloseRuneUpgradePanel();
                    });
                }
                button = runeUpgradePanel.FindRecursiveBreadthFirst("UpgradeButton").GetComponent<Button>();
                button.onClick.AddListener(() => {
                    this.metaClient.InventoryClient.UpgradeRune();
                });
            }
            // The first refresh ends by closing the panels, so the slot that the last BindRune
            // call marked as selected does not stay selected.
            this.InitRuneSelector();
            this.RefreshRuneScreen();
            this.CloseRunePanel();
            this.CloseRuneComparisonPanel();
            this.CloseRuneUpgradePanel();
        }

        /// <summary>
        /// Registers the rune screen's named UI objects in the cache under the prefixes that the
        /// refresh methods read, for example HeroRune.RunePanel.RuneName. Each panel is found by
        /// name, and all its descendants, including inactive ones, are offered to TryAddToCache.
        /// </summary>
        public IEnumerator RefreshRuneCache() {
            var screen = this.screenHandler.GetScreen(ScreenType.HeroRune);
            {
                var runePanel = screen.transform.FindRecursiveBreadthFirst("RunePanel");
                // Passing true includes inactive children, so objects inside panels that start
                // hidden are still cached.
                Transform[] transforms = runePanel.GetComponentsInChildren<Transform>(true);
                {
                    this.cache.TryAddToCache(runePanel, "RunePanel", "HeroRune.");
                    foreach(var transform in transforms) {
                        { // RunePanel
                            this.cache.TryAddToCache(transform, "RuneName", "HeroRune.RunePanel.");
                            this.cache.TryAddToCache(transform, "Level", "HeroRune.RunePanel.");
                            this.cache.TryAddToCache(transform, "RuneImage", "HeroRune.RunePanel.");
                            this.cache.TryAddToCache(transform, "Stars", "HeroRune.RunePanel.");
                            this.cache.TryAddToCache(transform, "EquipButton", "HeroRune.RunePanel.");
                            this.cache.TryAddToCache(transform, "UnequipButton", "HeroRune.RunePanel.");
                            this.cache.TryAddToCache(transform, "Bonus01", "HeroRune.RunePanel.");
                            this.cache.TryAddToCache(transform, "Bonus02", "HeroRune.RunePanel.");
                            this.cache.TryAddToCache(transform, "Bonus03", "HeroRune.RunePanel.");
                            this.cache.TryAddToCache(transform, "Bonus04", "HeroRune.RunePanel.");
                            this.cache.TryAddToCache(transform, "Bonus05", "HeroRune.RunePanel.");
                            this.cache.TryAddToCache(transform, "RuneSet", "HeroRune.RunePanel.");
                            this.cache.TryAddToCache(transform, "RuneSetBonus", "HeroRune.RunePanel.");
                        }
                        // In play mode the walk may pause for a frame when the frame rate drops,
                        // spreading the cost. In the editor it runs in one pass.
                        if(UnityEngine.Application.isPlaying) {
                            yield return Coroutines.WaitIfLowFrameRate();
                        }
                    }
                }
            }
            {
                Transform defaultPanel = screen.transform.FindRecursiveBreadthFirst("DefaultPanel");
                Transform[] transforms = defaultPanel.GetComponentsInChildren<Transform>(true);
                {
                    foreach(var transform in transforms) {
                        { // DefaultPanel
                            // The shard counters are stored directly under HeroRune. while the
                            // four stats go under HeroRune.HeroStats.; RefreshRuneScreen reads
                            // these exact keys.
                            this.cache.TryAddToCache(transform, "RuneShards", "HeroRune.");
                            this.cache.TryAddToCache(transform, "SoulShards", "HeroRune.");
                            this.cache.TryAddToCache(transform, "Health", "HeroRune.HeroStats.");
                            this.cache.TryAddToCache(transform, "Attack", "HeroRune.HeroStats.");
                            this.cache.TryAddToCache(transform, "Defence", "HeroRune.HeroStats.");
                            this.cache.TryAddToCache(transform, "Recovery", "HeroRune.HeroStats.");
                        }
                        if(UnityEngine.Application.isPlaying) {
                            yield return Coroutines.WaitIfLowFrameRate();
                        }
                    }
                }
            }
            {
                Transform runeSelector = screen.transform.FindRecursiveBreadthFirst("RuneSelector");
                {
                    this.cache.AddToCache(runeSelector, "RuneSelector", "HeroRune.");
                    Transform[] transforms = runeSelector.GetComponentsInChildren<Transform>(true);
                    {
                        foreach(var transform in transforms) {
                            { // RuneSelector
                                this.cache.TryAddToCache(transform, "NoRunesMessage", "HeroRune.RuneSelector.");
                            }
                            if(UnityEngine.Application.isPlaying) {
                                yield return Coroutines.WaitIfLowFrameRate();
                            }
                        }
                    }
                }
            }
            {
                // Entries in the comparison panel are stored under the prefix
                // HeroRune.ComparisonPanel., not RuneComparisonPanel, and
                // RefreshRuneComparisonPanel reads them by that prefix. Only the panel itself is
                // stored as HeroRune.RuneComparisonPanel.
                var comparisonPanel = screen.transform.FindRecursiveBreadthFirst("RuneComparisonPanel");
                {
                    this.cache.TryAddToCache(comparisonPanel, "RuneComparisonPanel", "HeroRune.");
                    Transform selectedPanel = comparisonPanel.FindRecursiveBreadthFirst("SelectedPanel");
                    {
                        this.cache.TryAddToCache(selectedPanel, "SelectedPanel", "HeroRune.ComparisonPanel.");
                        Transform[] transforms = selectedPanel.GetComponentsInChildren<Transform>(true);
                        {
                            foreach(var transform in transforms) {
                                { // SelectedPanel
                                    this.cache.TryAddToCache(transform, "RuneName", "HeroRune.ComparisonPanel.SelectedPanel.");
                                    this.cache.TryAddToCache(transform, "Level", "HeroRune.ComparisonPanel.SelectedPanel.");
                                    this.cache.TryAddToCache(transform, "RuneImage", "HeroRune.ComparisonPanel.SelectedPanel.");
                                    this.cache.TryAddToCache(transform, "Stars", "HeroRune.ComparisonPanel.SelectedPanel.");
                                    this.cache.TryAddToCache(transform, "EquipButton", "HeroRune.ComparisonPanel.SelectedPanel.");
                                    this.cache.TryAddToCache(transform, "UnequipButton", "HeroRune.ComparisonPanel.SelectedPanel.");
                                }
                                if(UnityEngine.Application.isPlaying) {
                                    yield return Coroutines.WaitIfLowFrameRate();
                                }
                            }
                        }
                    }
                    Transform equippedPanel = comparisonPanel.FindRecursiveBreadthFirst("EquippedPanel");
                    {
                        this.cache.TryAddToCache(equippedPanel, "EquippedPanel", "HeroRune.ComparisonPanel.");
                        Transform[] transforms = equippedPanel.GetComponentsInChildren<Transform>(true);
                        {
                            foreach(var transform in transforms) {
                                { // EquippedPanel
                                    this.cache.TryAddToCache(transform, "RuneName", "HeroRune.ComparisonPanel.EquippedPanel.");
                                    this.cache.TryAddToCache(transform, "Level", "HeroRune.ComparisonPanel.EquippedPanel.");
                                    this.cache.TryAddToCache(transform, "RuneImage", "HeroRune.ComparisonPanel.EquippedPanel.");
                                    this.cache.TryAddToCache(transform, "Stars", "HeroRune.ComparisonPanel.EquippedPanel.");
                                }
                                if(UnityEngine.Application.isPlaying) {
                                    yield return Coroutines.WaitIfLowFrameRate();
                                }
                            }
                        }
                    }
                }
            }
            { // RuneUpgradePanel
                // Matches the upgrade panel's descendants, including the UpgradeCircle animator
                // and the five bonus rows that RefreshRuneUpgradePanel and PlayRuneUpgradeResults
                // drive.
                var runeUpgradePanel = screen.transform.FindRecursiveBreadthFirst("RuneUpgradePanel");
                {
                    this.cache.TryAddToCache(runeUpgradePanel, "RuneUpgradePanel", "HeroRune.");
                    var transforms = runeUpgradePanel.GetComponentsInChildren<Transform>(true);
                    {
                        foreach(var transform in transforms) {
                            this.cache.TryAddToCache(transform, "RuneName", "HeroRune.RuneUpgradePanel.");
                            this.cache.TryAddToCache(transform, "Level", "HeroRune.RuneUpgradePanel.");
                            this.cache.TryAddToCache(transform, "RuneImage", "HeroRune.RuneUpgradePanel.");
                            this.cache.TryAddToCache(transform, "Stars", "HeroRune.RuneUpgradePanel.");
                            this.cache.TryAddToCache(transform, "UpgradeCircle", "HeroRune.RuneUpgradePanel.");
                            this.cache.TryAddToCache(transform, "GoldCost", "HeroRune.RuneUpgradePanel.");
                            this.cache.TryAddToCache(transform, "ShardCost", "HeroRune.RuneUpgradePanel.");
                            this.cache.TryAddToCache(transform, "CurrentShards", "HeroRune.RuneUpgradePanel.");
                            this.cache.TryAddToCache(transform, "UpgradeButton", "HeroRune.RuneUpgradePanel.");
                            this.cache.TryAddToCache(transform, "Bonus01", "HeroRune.RuneUpgradePanel.");
                            this.cache.TryAddToCache(transform, "Bonus02", "HeroRune.RuneUpgradePanel.");
                            this.cache.TryAddToCache(transform, "Bonus03", "HeroRune.RuneUpgradePanel.");
                            this.cache.TryAddToCache(transform, "Bonus04", "HeroRune.RuneUpgradePanel.");
                            this.cache.TryAddToCache(transform, "Bonus05", "HeroRune.RuneUpgradePanel.");
                            if(UnityEngine.Application.isPlaying) {
                                yield return Coroutines.WaitIfLowFrameRate();
                            }
                        }
                    }
                }
            }
        }
        #endregion Initializion
        #region Rune Selector
        #region Events

        /// <summary>
        /// While the upgrade panel is open, any click only tries to close it and is not passed on
        /// as a rune click. During result playback the close call itself does nothing.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) {
            if(this.upgradePanelOpen) {
                this.CloseRuneUpgradePanel();
                return;
            }
            RuneElement clickedRune;
            if(ClientUtils.TryGetElementAtPosition(eventData, out clickedRune)) {
                this.HandleRuneClick(clickedRune);
            }
        }

        /// <summary>
        /// Selects a slot or a list rune and opens its rune panel. A second click on the already
        /// selected element closes the rune and comparison panels and clears the selection instead.
        /// </summary>
        void HandleRuneClick(RuneElement rune) {
            // Clicks are ignored while a bind or unbind animation plays, and on Empty, Disabled or
            // Locked elements.
            bool valid = rune.IsBinding == false;
            valid &= rune.IsUnbinding == false;
            valid &= rune.RuneState != RuneState.Empty;
            valid &= rune.RuneState != RuneState.Disabled;
            valid &= rune.RuneState != RuneState.Locked;
            if(!valid)
                return;
            // Only Normal and Highlighted elements get the highlight state and the tap sound.
            // Other states that pass the check still go on to the selection logic.
            if(rune.RuneState == RuneState.Normal || rune.RuneState == RuneState.Highlighted) {
                rune.SetState(RuneState.Highlighted);
                MasterAudio.PlaySoundAndForget("UITap");
            }
            // Handles the previously selected element when a different one is clicked and that
            // element is still highlighted.
            if(this.selectedRuneElement != null && this.selectedRuneElement != rune && this.selectedRuneElement.RuneState == RuneState.Highlighted) {
                this.selectedRuneElement.SetState(RuneState.Highlighted);
            }
            switch(rune.ElementFunction) {
                case RuneElementFunction.Collection: {
                        // Clicking the same element again closes both panels. Setting rune to null
                        // makes the assignment below clear selectedRuneElement.
                        if(this.selectedRuneElement != null && this.selectedRuneElement == rune) {
                            this.CloseRunePanel();
                            this.CloseRuneComparisonPanel();
                            rune = null;
                        } else {
                            this.OpenRunePanel(rune.Id);
                        }
                        break;
                    }
                case RuneElementFunction.Equipped: {
                        if(this.selectedRuneElement != null && this.selectedRuneElement == rune) {
                            this.CloseRunePanel();
                            this.CloseRuneComparisonPanel();
                            rune = null;
                        } else {
                            this.OpenRunePanel(rune.Id);
                        }
                        break;
                    }
            }
            // Any rune that survived the checks becomes the selected element. The IsNew update
            // below uses this element's Id.
            this.selectedRuneElement = rune;
            // Only collection runes get their IsNew flag cleared and saved when selected; equipped
            // slot runes skip this. The marker is refreshed only if the element has a RuneMarker.
            if(this.selectedRuneElement != null && rune.ElementFunction != RuneElementFunction.Equipped) {
                this.metagame.Player.GetCollectedRune(this.selectedRuneElement.Id).IsNew = false;
                this.metagame.Player.SaveRunes();
                var runeMarker = this.selectedRuneElement.GetComponent<RuneMarker>();
                if(runeMarker != null) {
                    runeMarker.Refresh();
                }
            }
        }
        #endregion
        #region Refresh
        /// <summary>
        /// Fills the five slots and the hero's shard and stat texts for metaClient's current hero.
        /// It does nothing when no hero is set, which also means the slot map is not built yet.
        /// </summary>
        public void RefreshRuneScreen(bool refreshSlots = true) {
            var screenHandler = this.clientHandler.ScreenHandler;
            var player = this.metagame.Player;
            var heroId = this.metaClient.currentHeroId;
            if(heroId.IsEmpty())
                return;
            var runes = this.metagame.GetHeroRunes(heroId).ToArray();
            // Slot elements are looked up once, by the names Slot01 to Slot05 under RuneBase, and
            // then reused on later refreshes.
            if(this.runeSlots == null) {
                this.runeSlots = new Dictionary<int, RuneElement>();
                var runeBase = screenHandler.GetScreen(ScreenType.HeroRune).transform.FindRecursiveBreadthFirst("RuneBase");
                for(int i = 0; i < 5; i++) {
                    var slot = runeBase.FindRecursiveBreadthFirst("Slot0" + (i + 1)).GetComponent<RuneElement>();
                    this.runeSlots.Add(i, slot);
                }
            }
            // Position in the hero's rune sequence decides the slot: the first entry fills slot 0,
            // the second slot 1, and so on. Null entries become empty slots. Each non-null rune
            // goes through BindRune without animation.
            if(refreshSlots) {
                int slot = 0;
                foreach(var rune in runes) {
                    this.RefreshRuneSlot(slot, rune);
                    slot++;
                }
            }
            this.objectCache.GetCachedObject("HeroRune.RuneShards").GetComponent<TextProxy>().Text = "{0}".Format(player.GetRuneShardCount(RuneShardType.Rune));
            this.objectCache.GetCachedObject("HeroRune.SoulShards").GetComponent<TextProxy>().Text = "{0}".Format(player.GetRuneShardCount(RuneShardType.Soul));
            // Each stat adds the flat rune bonus to the secondary and set percentages applied to
            // the base stat. For example, base 1000, flat 50, secondary 0.1 and set 0.05 give 50 +
            // 100 + 50 = 200, shown as 1000 and a green + 200.
            int bonus = this.metagame.GetHeroRuneBonus(heroId, RuneType.Health);
            float secBonus = this.metagame.GetHeroRuneSecondaryBonus(heroId, RuneType.Health);
            float setBonus = this.metagame.GetHeroRuneSetBonus(heroId, RuneType.Health);
            int baseStat = this.metagame.GetHeroBaseHealth(heroId);
            // The cast to int truncates, so base 333 with a 0.1 secondary adds 33, not 33.3.
            int secBonusValue = (int)(baseStat * secBonus);
            int setBonusValue = (int)(baseStat * setBonus);
            int newBonus = bonus + secBonusValue + setBonusValue;
            // The green bonus part is shown only when the total is above zero. Otherwise only the
            // base value appears.
            string healthText = newBonus > 0 ? "{0} <color=#4DFF4D>+ {1}</color>".Format(baseStat, newBonus) : "{0}".Format(baseStat);
            this.objectCache.GetCachedObject("HeroRune.HeroStats.Health").GetComponent<TextProxy>().Text = healthText;

            bonus = this.metagame.GetHeroRuneBonus(heroId, RuneType.Attack);
            secBonus = this.metagame.GetHeroRuneSecondaryBonus(heroId, RuneType.Attack);
            setBonus = this.metagame.GetHeroRuneSetBonus(heroId, RuneType.Attack);
            baseStat = this.metagame.GetHeroBaseAttack(heroId);
            secBonusValue = (int)(baseStat * secBonus);
            setBonusValue = (int)(baseStat * setBonus);
            newBonus = bonus + secBonusValue + setBonusValue;
            string attackText = newBonus > 0 ? "{0} <color=#4DFF4D>+ {1}</color>".Format(baseStat, newBonus) : "{0}".Format(baseStat);
            this.objectCache.GetCachedObject("HeroRune.HeroStats.Attack").GetComponent<TextProxy>().Text = attackText;

            bonus = this.metagame.GetHeroRuneBonus(heroId, RuneType.Defence);
            secBonus = this.metagame.GetHeroRuneSecondaryBonus(heroId, RuneType.Defence);
            setBonus = this.metagame.GetHeroRuneSetBonus(heroId, RuneType.Defence);
            baseStat = this.metagame.GetHeroBaseDefence(heroId);
            secBonusValue = (int)(baseStat * secBonus);
            setBonusValue = (int)(baseStat * setBonus);
            newBonus = bonus + secBonusValue + setBonusValue;
            string defenceText = newBonus > 0 ? "{0} <color=#4DFF4D>+ {1}</color>".Format(baseStat, newBonus) : "{0}".Format(baseStat);
            this.objectCache.GetCachedObject("HeroRune.HeroStats.Defence").GetComponent<TextProxy>().Text = defenceText;

            bonus = this.metagame.GetHeroRuneBonus(heroId, RuneType.Recovery);
            secBonus = this.metagame.GetHeroRuneSecondaryBonus(heroId, RuneType.Recovery);
            setBonus = this.metagame.GetHeroRuneSetBonus(heroId, RuneType.Recovery);
            baseStat = this.metagame.GetHeroBaseRecovery(heroId);
            secBonusValue = (int)(baseStat * secBonus);
            setBonusValue = (int)(baseStat * setBonus);
            newBonus = bonus + secBonusValue + setBonusValue;
            string recoveryText = newBonus > 0 ? "{0} <color=#4DFF4D>+ {1}</color>".Format(baseStat, newBonus) : "{0}".Format(baseStat);
            this.objectCache.GetCachedObject("HeroRune.HeroStats.Recovery").GetComponent<TextProxy>().Text = recoveryText;
        }

        /// <summary>
        /// A non-null rune is bound without animation. Null clears the slot to Locked or Empty and
        /// resets its function and Id, so clicks on it are ignored by HandleRuneClick.
        /// </summary>
        public void RefreshRuneSlot(int slot, IRune rune, bool locked = false) {
            var runeSlot = this.runeSlots[slot];
            if(rune != null) {
                this.BindRune(slot, rune, false, false);
            } else {
                if(locked) {
                    runeSlot.SetState(RuneState.Locked);
                } else {
                    runeSlot.SetState(RuneState.Empty);
                }
                runeSlot.ElementFunction = RuneElementFunction.None;
                runeSlot.Id = RuneId.Empty;
            }
        }

        /// <summary>
        /// Looks the rune up in the player's collection by id and delegates to the IRune overload.
        /// </summary>
        public void RefreshRuneSlot(int slot, RuneId runeId) {
            var player = this.metagame.Player;
            var rune = player.GetCollectedRune(runeId);
            this.RefreshRuneSlot(slot, rune);
        }

        public void BindRune(int slot, RuneId runeId, bool setActivated, bool playAnimations = true) {
            var player = this.metagame.Player;
            var rune = player.GetCollectedRune(runeId);
            this.BindRune(slot, rune, setActivated, playAnimations);
        }

        /// <summary>
        /// Shows a rune in a slot. It sets the frame sprite, the type icon tinted with the set
        /// colour, the Equipped function and the Id. It also makes that slot the current selection,
        /// so after RefreshRuneScreen the last bound slot is selected.
        /// </summary>
        public void BindRune(int slot, IRune rune, bool setActivated, bool playAnimations = true) {
            var runeSlot = this.runeSlots[slot];
            var runeImageVisual = runeSlot.transform.FindRecursiveBreadthFirst("RuneImage").GetComponent<Image>();
            // The frame sprite name joins the one-based slot number and the rarity, so slot index
            // 2 with rarity R loads Rune3R from Items/Runes/.
            runeImageVisual.sprite = this.clientHandler.GetAsset<Sprite>("Rune{0}{1}".Format(rune.Slot + 1, rune.Rarity), "Items/Runes/");
            string iconCode = "RuneIcon{0}".Format(rune.RuneData.Type);
            Sprite runeIcon;
            // Loads the type icon through the runeIcons cache, so the asset is fetched once per
            // rune type.
            if(!this.runeIcons.TryGetValue(iconCode, out runeIcon)) {
                runeIcon = this.clientHandler.GetAsset<Sprite>(iconCode, "Items/Runes/");
                this.runeIcons.Add(iconCode, runeIcon);
            }
            // Normal is applied only when the slot is not already highlighted.
            if(runeSlot.RuneState == RuneState.Highlighted) {
                runeSlot.SetState(RuneState.Highlighted);
            } else {
                runeSlot.SetState(RuneState.Normal);
            }
            runeSlot.ElementFunction = RuneElementFunction.Equipped;
            runeSlot.Id = rune.Id;
            // The Rune child starts at alpha 0 when animations will play, and at full opacity for
            // a plain refresh.
            runeSlot.transform.FindRecursiveBreadthFirst("Rune").GetComponent<CanvasGroup>().alpha = playAnimations ? 0 : 1f;
            runeImageVisual = runeSlot.transform.FindComponentInChildren<Image>("IconImage");
            runeImageVisual.sprite = runeIcon;
            runeImageVisual.color = rune.RuneSet.Color;
            this.selectedRune = rune;
            this.selectedRuneElement = runeSlot;

            // With animations, the bind animation and sound start here, and PostBindRoutine
            // finishes the work once binding has ended.
            if(playAnimations) {
                runeSlot.Bind();
                MasterAudio.PlaySoundAndForget("RuneBind");
                Coroutines.Start(this.PostBindRoutine(runeSlot, setActivated));
            }
        }
        /// <summary>
        /// Waits frame by frame until the slot stops binding, then highlights it. When setActivated
        /// is true and the rune is equipped, it plays the set-activation trigger on matching slots
        /// and on the rune base.
        /// </summary>
        IEnumerator PostBindRoutine(RuneElement runeSlot, bool setActivated) {
            var clientHandler = this.metaClient.ClientHandler;
            var screenHandler = clientHandler.ScreenHandler;
            while(runeSlot.IsBinding) {
                yield return null;
            }
            if(runeSlot.RuneState != RuneState.Highlighted) {
                runeSlot.SetState(RuneState.Highlighted);
            }
            // Stops here if the rune is no longer equipped, so no set animation plays for a rune
            // that was removed during the bind.
            if(setActivated) {
                var player = this.metagame.Player;
                var rune = player.GetCollectedRune(runeSlot.Id);
                if(!rune.IsEquipped())
                    yield break;
                var heroId = rune.EquippedHeroId;
                var runes = this.metagame.GetHeroRunes(heroId);
                // Every non-null rune of the same set on that hero gets the trigger, in the slot
                // given by its own Slot value.
                foreach(var r in runes) {
                    if(r == null)
                        continue;
                    if(r.RuneSetId == rune.RuneSetId) {
                        var slot = this.runeSlots[r.Slot];
                        slot.GetComponent<Animator>().SetTrigger("SetActivated");
                    }
                }
                {
                    var runeBase = screenHandler.GetScreen(ScreenType.HeroRune).transform.FindRecursiveBreadthFirst("RuneBase");
                    runeBase.GetComponent<Animator>().SetTrigger("SetActivated");
                }
            }
        }

        /// <summary>
        /// Plays only the unbind animation and sound. The slot's Id and function stay as they were
        /// until a later refresh clears them.
        /// </summary>
        public void UnbindRune(int slot, bool playAnimations = true) {
            var runeSlot = this.runeSlots[slot];
            runeSlot.Unbind();
            MasterAudio.PlaySoundAndForget("RuneUnbind");
            if(runeSlot.RuneState == RuneState.Highlighted) {
                runeSlot.SetState(RuneState.Highlighted);
            }
        }

        /// <summary>
        /// Orders by rarity, highest first, then by name. Two rarity 5 runes named Ash and Bolt
        /// come before any rarity 3 rune, with Ash first.
        /// </summary>
        IRune[] GetSortedRunes() {
            var player = this.metagame.Player;
            return player.Runes.OrderByDescending(r => r.Rarity).ThenBy(r => r.Name).ToArray();
        }

        /// <summary>
        /// Rebuilds the selector from scratch. The scroll list and runeObjects are emptied, a new
        /// element is made for each unequipped rune in sorted order, and the list scrolls back to
        /// its start.
        /// </summary>
        public void InitRuneSelector() {
            var runes = this.GetSortedRunes();
            var scrollList = this.objectCache.GetCachedObject("HeroRune.RuneSelector").GetComponent<ScrollList>();
            scrollList.Reset();
            this.runeObjects.Clear();
            var noRunesMessage = this.objectCache.GetCachedObject("HeroRune.RuneSelector.NoRunesMessage");
            // The empty message depends on the total rune count, equipped runes included. It shows
            // only when the player owns no runes at all.
            noRunesMessage.SetActive(runes.Length == 0);
            foreach(var rune in runes) {
                if(rune.IsEquipped())
                    continue;
                var prefab = this.InstantiateRune(rune);
                var runeElement = prefab.GetComponent<RuneElement>();
                runeElement.ElementFunction = RuneElementFunction.Collection;
                scrollList.AddItem(prefab);
                var runeMarker = prefab.GetComponent<RuneMarker>();
                runeMarker.Rune = rune;
                runeMarker.RefreshSelf();
                this.runeObjects.Add(rune.Id, runeElement);
            }
            scrollList.ResetScrollPosition(Vector2.zero);
        }

        /// <summary>
        /// Reorders the existing list items without creating new ones. All items are removed first,
        /// dropping equipped ones from runeObjects, and then the unequipped ones are re-added in
        /// GetSortedRunes order.
        /// </summary>
        public void SortRuneSelector() {
            var player = this.metagame.Player;
            var scrollList = this.objectCache.GetCachedObject("HeroRune.RuneSelector").GetComponent<ScrollList>();
            var scrollListItems = scrollList.GetAddedItems.ToArray();
            foreach(var item in scrollListItems) {
                var rune = player.GetCollectedRune(item.GetComponent<RuneElement>().Id);
                bool isEquipped = rune.IsEquipped();
                // The isEquipped flag is passed to RemoveItem so the list can treat removed
                // equipped items differently from items that will be re-added.
                scrollList.RemoveItem(item, isEquipped);
                if(isEquipped && this.runeObjects.ContainsKey(rune.Id)) {
                    this.runeObjects.Remove(rune.Id);
                }
            }
            // Only items already in the list can come back, so this reorders the runes present and
            // adds none.
            var runes = this.GetSortedRunes();
            foreach(var rune in runes) {
                if(rune.IsEquipped())
                    continue;
                foreach(var item in scrollListItems) {
                    if(item.GetComponent<RuneElement>().Id == rune.Id) {
                        scrollList.AddItem(item);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a list element for a collected rune, optionally highlighted, and lets
        /// SortRuneSelector move it to its sorted place. It then makes that element the selection
        /// and refreshes its marker.
        /// </summary>
        public void AddRuneToSelector(RuneId runeId, bool highlight = true) {
            var player = this.metagame.Player;
            var scrollList = this.objectCache.GetCachedObject("HeroRune.RuneSelector").GetComponent<ScrollList>();
            var rune = player.GetCollectedRune(runeId);
            var prefab = this.InstantiateRune(rune);
            var runeElement = prefab.GetComponent<RuneElement>();
            runeElement.ElementFunction = RuneElementFunction.Collection;
            runeElement.SetState(highlight ? RuneState.Highlighted : RuneState.Normal);
            scrollList.AddItem(prefab);
            // Add throws if the id is already in runeObjects, so each rune may be added only once.
            this.runeObjects.Add(runeId, runeElement);
            this.SortRuneSelector();
            if(this.selectedRuneElement != null && this.selectedRuneElement.RuneState == RuneState.Highlighted) {
                this.selectedRuneElement.SetState(RuneState.Highlighted);
            }
            this.selectedRune = rune;
            this.selectedRuneElement = runeElement;
            var runeMarker = runeElement.GetComponent<RuneMarker>();
            runeMarker.Rune = rune;
            runeMarker.RefreshSelf();
        }
        /// <summary>
        /// Removes the first list item with the given id, drops it from runeObjects, and re-sorts
        /// the rest.
        /// </summary>
        public void RemoveRuneFromSelector(RuneId runeId) {
            var scrollList = this.objectCache.GetCachedObject("HeroRune.RuneSelector").GetComponent<ScrollList>();
            foreach(var item in scrollList.GetAddedItems) {
                var runeElement = item.GetComponent<RuneElement>();
                if(runeElement.Id == runeId) {
                    if(runeElement.RuneState == RuneState.Highlighted) {
                        runeElement.SetState(RuneState.Highlighted);
                    }
                    scrollList.RemoveItem(item);
                    if(this.runeObjects.ContainsKey(runeId))
                        this.runeObjects.Remove(runeId);
                    // The loop stops right after the removal, so it never steps on past the item
                    // it just took out.
                    break;
                }
            }
            this.SortRuneSelector();
        }
        /// <summary>
        /// Passing null makes RefreshRune look each rune up again by the element's Id, so levels
        /// and icons reflect the player's current data.
        /// </summary>
        public void RefreshRuneSelector() {
            var scrollList = this.objectCache.GetCachedObject("HeroRune.RuneSelector").GetComponent<ScrollList>();
            foreach(var item in scrollList.GetAddedItems) {
                var runeElement = item.GetComponent<RuneElement>();
                this.RefreshRune(null, runeElement);
            }
        }

        /// <summary>
        /// Creates a rune element from the prefab for the rune's slot, RunePrefab01 to
        /// RunePrefab05, assigns the rune's Id and fills it through RefreshRune. Scale is reset to
        /// one and the position to zero.
        /// </summary>
        public RectTransform InstantiateRune(IRune rune, bool showLevel = true, bool addIcon = true) {
            GameObject prefab = this.clientHandler.GetAsset<GameObject>("RunePrefab0{0}".Format(rune.Slot + 1), "Items/Runes/");
            var obj = GameObject.Instantiate(prefab).GetComponent<RectTransform>();
            var runeElement = obj.GetComponent<RuneElement>();
            runeElement.Id = rune.Id;
            this.RefreshRune(rune, runeElement, showLevel, addIcon);
            obj.localScale = Vector3.one;
            obj.anchoredPosition = Vector2.zero;
            return obj;
        }

        /// <summary>
        /// Creates a blank placeholder rune. It always uses the first prefab and first-slot frame
        /// of the given rarity, an Unknown-type icon in the given colour, no level text, and the Id
        /// Blank.
        /// </summary>
        public RectTransform InstantiateRune(RuneRarity runeRarity, Color color) {
            GameObject prefab = this.clientHandler.GetAsset<GameObject>("RunePrefab0{0}".Format(1), "Items/Runes/");
            var obj = GameObject.Instantiate(prefab).GetComponent<RectTransform>();
            var runeImage = obj.FindComponentInChildren<Image>("RuneImage");
            runeImage.sprite = this.clientHandler.GetAsset<Sprite>("Rune{0}{1}".Format(1, runeRarity), "Items/Runes/");
            Sprite runeTypeSprite = null;
            string iconCode = "RuneIcon{0}".Format(RuneType.Unknown);
            if(!this.runeIcons.TryGetValue(iconCode, out runeTypeSprite)) {
                runeTypeSprite = this.clientHandler.GetAsset<Sprite>(iconCode, "Items/Runes/");
                this.runeIcons.Add(iconCode, runeTypeSprite);
            }
            Image icon = obj.FindComponentInChildren<Image>("IconImage");
            icon.sprite = runeTypeSprite;
            icon.color = color;
            var levelText = obj.transform.FindRecursiveBreadthFirst("RuneLevel").GetComponent<Text>();
            levelText.gameObject.SetActive(false);
            obj.localScale = Vector3.one;
            obj.anchoredPosition = Vector2.zero;
            obj.GetComponent<RuneElement>().Id = (RuneId)"Blank";
            return obj;
        }

        /// <summary>
        /// Replaces whatever sits in parent with a fresh rune element that has no level, stretched
        /// to fill the parent through zero-to-one anchors and a zero size delta.
        /// </summary>
        void InstantiateRuneImage(Transform parent, IRune rune) {
            // Unity's Destroy is deferred to the end of the frame, so the old children still exist
            // while the new one is added.
            foreach(Transform child in parent) {
                UnityEngine.Object.Destroy(child.gameObject);
            }
            RectTransform obj = this.InstantiateRune(rune, false);
            obj.SetParent(parent);
            // ignoreLayout keeps any layout group on the parent from moving or resizing the
            // stretched element.
            obj.GetComponent<LayoutElement>().ignoreLayout = true;
            obj.anchorMax = Vector2.one;
            obj.anchorMin = Vector2.zero;
            obj.anchoredPosition = Vector2.zero;
            obj.localPosition = Vector3.zero;
            obj.sizeDelta = Vector2.zero;
            obj.localScale = Vector3.one;
        }

        /// <summary>
        /// Fills a rune element's frame sprite, type icon, set colour and level text.
        /// </summary>
        public void RefreshRune(IRune rune, RuneElement runeElement, bool showLevel = true, bool addIcon = true) {
            // With a null rune, the rune is looked up from the player's collection using the
            // element's Id.
            if(rune == null)
                rune = this.metagame.Player.GetCollectedRune(runeElement.Id);
            var runeTransform = runeElement.transform;
            var runeImage = runeTransform.FindComponentInChildren<Image>("RuneImage");
            runeImage.sprite = this.clientHandler.GetAsset<Sprite>("Rune{0}{1}".Format(rune.Slot + 1, rune.Rarity), "Items/Runes/");
            Sprite runeTypeSprite = null;
            string iconCode;
            // When addIcon is false, the Unknown type icon is used, still tinted with the set
            // colour.
            if(addIcon)
                iconCode = "RuneIcon{0}".Format(rune.RuneData.Type);
            else
                iconCode = "RuneIcon{0}".Format(RuneType.Unknown);
            if(!this.runeIcons.TryGetValue(iconCode, out runeTypeSprite)) {
                runeTypeSprite = this.clientHandler.GetAsset<Sprite>(iconCode, "Items/Runes/");
                this.runeIcons.Add(iconCode, runeTypeSprite);
            }
            var icon = runeTransform.FindComponentInChildren<Image>("IconImage");
            icon.sprite = runeTypeSprite;
            icon.color = rune.RuneSet.Color;
            var levelText = runeTransform.FindRecursiveBreadthFirst("RuneLevel").GetComponent<Text>();
            // showLevel false deactivates the level text object rather than leaving it empty.
            if(showLevel) {
                levelText.text = "Lv.{0}".Format(rune.Level);
            } else {
                levelText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Sets IsNew on every collected rune and refreshes the marker of each changed rune that
        /// has a list element. It then saves the runes once, even if nothing changed.
        /// </summary>
        public void SetAllRunesIsNew(bool isNew = false) {
            var runes = this.metagame.Player.Runes;
            foreach(var equipedRune in runes) {
                if(equipedRune.IsNew != isNew) {
                    equipedRune.IsNew = isNew;
                    RuneElement runeElement;
                    if(this.runeObjects.TryGetValue(equipedRune.Id, out runeElement)) {
                        runeElement.GetComponent<RuneMarker>().Refresh();
                    }
                }
            }
            this.metagame.Player.SaveRunes();
        }
        #endregion
        #region Rune Panel
        /// <summary>
        /// Redraws the panel for the current selection and hero. It needs selectedRune to be
        /// non-null.
        /// </summary>
        public void RefreshRunePanel() {
            this.RefreshRunePanel(this.selectedRune, this.metaClient.currentHeroId);
        }
        public void RefreshRunePanel(RuneId runeId) {
            var player = this.metagame.Player;
            var rune = player.GetCollectedRune(runeId);
            this.RefreshRunePanel(rune, this.metaClient.currentHeroId);
        }
        /// <summary>
        /// Fills the rune panel: name, level, a fresh rune image, stars by rarity, and equip or
        /// unequip buttons by equip state. It also shows the main bonus, up to four secondary
        /// bonuses and the rune set line.
        /// </summary>
        public void RefreshRunePanel(IRune rune, HeroId heroId) {
            this.ObjectCache.GetCachedObject("HeroRune.RunePanel.RuneName").GetComponent<Text>().text = "{0} Rune".Format(rune.Name);
            this.ObjectCache.GetCachedObject("HeroRune.RunePanel.Level").GetComponent<Text>().text = "Lv.{0}".Format(rune.Level);
            var runeImage = this.ObjectCache.GetCachedObject("HeroRune.RunePanel.RuneImage");
            this.InstantiateRuneImage(runeImage.transform, rune);
            var starsObj = this.ObjectCache.GetCachedObject("HeroRune.RunePanel.Stars").transform;
            this.metaClient.RefreshStars(starsObj, (int)rune.Rarity);
            this.ObjectCache.GetCachedObject("HeroRune.RunePanel.EquipButton").SetActive(rune.IsEquipped() == false);
            this.ObjectCache.GetCachedObject("HeroRune.RunePanel.UnequipButton").SetActive(rune.IsEquipped() == true);
            var baseBonusObj = this.ObjectCache.GetCachedObject("HeroRune.RunePanel.Bonus01");
            baseBonusObj.transform.FindComponentInChildren<Image>("Icon").sprite = this.clientHandler.GetAsset<Sprite>("{0}".Format(rune.Type));
            // Only ArmorPenetration main bonuses get a percent sign, so a flat bonus of 50 shows
            // as +50. Secondary bonuses below are always shown as percentages.
            baseBonusObj.transform.FindComponentInChildren<Text>("Text").text = "+{0}{1}".Format(rune.GetBonus(), rune.Type == RuneType.ArmorPenetration ? "%" : string.Empty);
            var secEffectArray = rune.SecondaryEffects.ToArray();
            // Rows Bonus02 to Bonus05 show the first four secondary effects and unused rows are
            // hidden. With two effects, Bonus02 and Bonus03 show and Bonus04 and Bonus05 hide.
            for(int i = 0; i < 4; i++) {
                baseBonusObj = this.ObjectCache.GetCachedObject("HeroRune.RunePanel.Bonus0{0}".Format(i + 2));
                if(i < secEffectArray.Length) {
                    baseBonusObj.SetActive(true);
                    baseBonusObj.transform.FindComponentInChildren<Image>("Icon").sprite = this.clientHandler.GetAsset<Sprite>("{0}".Format(secEffectArray[i].Type));
                    baseBonusObj.transform.FindComponentInChildren<Text>("Text").text = "+{0}%".Format(secEffectArray[i].Bonus);
                } else {
                    baseBonusObj.SetActive(false);
                }
            }
            var runeSetName = ObjectCache.GetCachedObject("HeroRune.RunePanel.RuneSet").GetComponent<Text>();
            // The active state only sets the colour of the count, turning it green when the set
            // bonus applies.
            var hasRuneSet = this.metagame.IsHeroRuneSetActive(rune);

            // The count shows the hero's valid runes of this set against the set's requirement.
            // For example, 2 of 4 gives (2/4) after the set name.
            var runeSetCount = "({0}/{1})".Format(this.metagame.HeroRuneSetValidRuneCount(heroId, rune), rune.RuneSet.RunesRequired);
            runeSetCount = " {0}".Format(hasRuneSet ? "<color=#4DFF4D>{0}</color>".Format(runeSetCount) : runeSetCount);
            string runeSetNameText = "{0}".Format(rune.RuneSet.Name);
            runeSetName.text = "{0} Rune Set {1}".Format(runeSetNameText, runeSetCount);

            var runeSetBonus = this.ObjectCache.GetCachedObject("HeroRune.RunePanel.RuneSetBonus").GetComponent<TextProxy>();
            runeSetBonus.Text = "+{0}%".Format(rune.RuneSet.Bonus);
            runeSetBonus.transform.FindRecursiveBreadthFirst("Icon").GetComponent<Image>().sprite = this.clientHandler.GetAsset<Sprite>("{0}".Format(rune.RuneSet.Type));
        }

        /// <summary>
        /// Stores the clicked rune as selectedRune before filling the panel, so the panel buttons
        /// act on that rune.
        /// </summary>
        public void OpenRunePanel(RuneId runeId) {
            var player = this.metagame.Player;
            this.selectedRune = player.GetCollectedRune(runeId);
            this.RefreshRunePanel(this.selectedRune, this.metaClient.currentHeroId);
            this.objectCache.GetCachedObject("HeroRune.RunePanel").SetActive(true);
        }

        /// <summary>
        /// Hides the panel and clears both selection fields. When no element is selected,
        /// selectedRune is left untouched.
        /// </summary>
        public void CloseRunePanel() {
            this.objectCache.GetCachedObject("HeroRune.RunePanel").SetActive(false);
            if(this.selectedRuneElement != null) {
                if(this.selectedRuneElement.RuneState == RuneState.Highlighted) {
                    this.selectedRuneElement.SetState(RuneState.Highlighted);
                }
                this.selectedRune = null;
                this.selectedRuneElement = null;
            }
        }
        #endregion
        #region Comparison Panel
        /// <summary>
        /// Looks both runes up by id and delegates to the IRune overload.
        /// </summary>
        public void RefreshRuneComparisonPanel(RuneId runeId, RuneId attachedRuneId) {
            var player = this.metagame.Player;
            var rune = player.GetCollectedRune(runeId);
            var attachedRune = player.GetCollectedRune(attachedRuneId);
            this.RefreshRuneComparisonPanel(rune, attachedRune);
        }
        /// <summary>
        /// Fills the two halves of the comparison panel, the chosen rune and the equipped one, with
        /// name, level, frame sprite and stars. Equip and unequip buttons exist only on the chosen
        /// side.
        /// </summary>
        public void RefreshRuneComparisonPanel(IRune rune, IRune attachedRune) {
            this.ObjectCache.GetCachedObject("HeroRune.ComparisonPanel.SelectedPanel.RuneName").GetComponent<Text>().text = "{0} Rune".Format(rune.Name);
            this.ObjectCache.GetCachedObject("HeroRune.ComparisonPanel.SelectedPanel.Level").GetComponent<Text>().text = "Lv.{0}".Format(rune.Level);
            // These sprites are picked by slot only, as Rune01 to Rune05, with no rarity part.
            this.ObjectCache.GetCachedObject("HeroRune.ComparisonPanel.SelectedPanel.RuneImage").GetComponent<Image>().sprite = this.clientHandler.GetAsset<Sprite>("Rune0{0}".Format(rune.Slot + 1), "Items/Runes/");
            var runeStars = this.ObjectCache.GetCachedObject("HeroRune.ComparisonPanel.SelectedPanel.Stars").transform;
            this.metaClient.RefreshStars(runeStars, (int)rune.Rarity);
            this.ObjectCache.GetCachedObject("HeroRune.ComparisonPanel.SelectedPanel.EquipButton").SetActive(rune.IsEquipped() == false);
            this.ObjectCache.GetCachedObject("HeroRune.ComparisonPanel.SelectedPanel.UnequipButton").SetActive(rune.IsEquipped() == true);
            this.ObjectCache.GetCachedObject("HeroRune.ComparisonPanel.EquippedPanel.RuneName").GetComponent<Text>().text = "{0} Rune".Format(attachedRune.Name);
            this.ObjectCache.GetCachedObject("HeroRune.ComparisonPanel.EquippedPanel.Level").GetComponent<Text>().text = "Lv.{0}".Format(attachedRune.Level);
            this.ObjectCache.GetCachedObject("HeroRune.ComparisonPanel.EquippedPanel.RuneImage").GetComponent<Image>().sprite = this.clientHandler.GetAsset<Sprite>("Rune0{0}".Format(attachedRune.Slot + 1), "Items/Runes/");
            runeStars = this.ObjectCache.GetCachedObject("HeroRune.ComparisonPanel.EquippedPanel.Stars").transform;
            this.metaClient.RefreshStars(runeStars, (int)attachedRune.Rarity);
        }

        /// <summary>
        /// Closes the rune panel first, which also clears the selection, and then shows the
        /// comparison panel.
        /// </summary>
        public void OpenRuneComparisonPanel(IRune rune, IRune attachedRune) {
            this.CloseRunePanel();
            this.RefreshRuneComparisonPanel(rune, attachedRune);
            this.objectCache.GetCachedObject("HeroRune.RuneComparisonPanel").SetActive(true);
        }

        public void CloseRuneComparisonPanel() {
            this.objectCache.GetCachedObject("HeroRune.RuneComparisonPanel").SetActive(false);
        }
        #endregion
        #region Equip Rune
        /// <summary>
        /// The overloads end in engine requests for the current hero. The parameterless form needs
        /// selectedRune to be set.
        /// </summary>
        public void EquipRune() {
            this.EquipRune(this.selectedRune.Id);
        }
        public void EquipRune(RuneId runeId) {
            this.EquipRune(runeId, this.metaClient.currentHeroId);
        }

        /// <summary>
        /// Only sends the request to the engine; nothing on screen changes here.
        /// </summary>
        public void EquipRune(RuneId runeId, HeroId heroId) {
            this.gameEngine.TryEquipRune(runeId, heroId);
        }

        #endregion
        #region Unequip Rune
        public void UnequipRune() {
            this.UnequipRune(this.selectedRune.Id);
        }
        public void UnequipRune(RuneId runeId) {
            this.UnequipRune(runeId, this.metaClient.currentHeroId);
        }
        public void UnequipRune(RuneId runeId, HeroId heroId) {
            this.gameEngine.TryUnequipRune(runeId, heroId);
        }

        #endregion

        #region Disenchant Rune
        public void DisenchantRune() {
            this.DisenchantRune(this.selectedRune.Id);
        }
        public void DisenchantRune(RuneId runeId) {
            this.gameEngine.TryDisenchantRune(runeId);
        }
        #endregion
        #endregion Rune Selector
        #region Rune Upgrade Panel
        /// <summary>
        /// Uses selectedRune, which must be set, as it is when the upgrade panel is opened from a
        /// panel.
        /// </summary>
        public void UpgradeRune() {
            this.UpgradeRune(this.selectedRune.Id);
        }
        /// <summary>
        /// Requests are ignored while results play. The panel is redrawn before the engine call, so
        /// its values reflect the state just before the upgrade.
        /// </summary>
        public void UpgradeRune(RuneId runeId) {
            if(this.playingUpgradeResults)
                return;
            this.RefreshRuneUpgradePanel();
            this.gameEngine.UpgradeRune(runeId);
        }

        /// <summary>
        /// Fills the upgrade panel for selectedRune. It shows gold and shard costs, in red when the
        /// player lacks them, current and next-level main bonus, and secondary bonuses without a
        /// new value. The upgrade circle is reset to Idle.
        /// </summary>
        public void RefreshRuneUpgradePanel() {
            var player = this.metagame.Player;
            var rune = this.selectedRune;
            this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel.RuneName").GetComponent<Text>().text = "{0} Rune".Format(rune.Name);
            this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel.Level").GetComponent<Text>().text = "Lv.{0}".Format(rune.Level);
            var runeImage = this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel.RuneImage");
            this.InstantiateRuneImage(runeImage.transform, rune);
            var starsObj = this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel.Stars").transform;
            this.metaClient.RefreshStars(starsObj, (int)rune.Rarity);
            // ### Refresh Gold Cost
            bool hasGold = rune.UpgradeGoldRequirement <= player.Gold;
            string currentString = hasGold ? "{0}".Format(rune.UpgradeGoldRequirement) : "<color=red>{0}</color>".Format(rune.UpgradeGoldRequirement);
            this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel.GoldCost").GetComponent<TextProxy>().Text = currentString;
            // ### Refresh Rune Cost
            var shardCostObj = this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel.ShardCost");
            // Shards are compared per type. A cost of 10 against 7 held shards of that type shows
            // 10 in red.
            bool hasShards = rune.UpgradeShardRequirement <= player.GetRuneShardCount(rune.UpgradeShardType);
            string runeString = hasShards ? "{0}".Format(rune.UpgradeShardRequirement) : "<color=red>{0}</color>".Format(rune.UpgradeShardRequirement);
            shardCostObj.GetComponent<TextProxy>().Text = runeString;
            // A shard type of None falls back to the Rune shard icon for both the cost and the
            // current-count rows.
            var shardImage = this.clientHandler.GetAsset<Sprite>("{0}ShardIcon".Format(rune.UpgradeShardType == RuneShardType.None ? RuneShardType.Rune : rune.UpgradeShardType), "Items/Runes/");
            var runeIconImage = shardCostObj.transform.FindRecursiveBreadthFirst("Icon").GetComponent<Image>();
            runeIconImage.sprite = shardImage;
            var currentShardsObj = this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel.CurrentShards");
            currentShardsObj.GetComponent<TextProxy>().Text = "{0}".Format(player.GetRuneShardCount(rune.UpgradeShardType));
            var currentRuneIconImage = currentShardsObj.transform.FindRecursiveBreadthFirst("Icon").GetComponent<Image>();
            currentRuneIconImage.sprite = shardImage;
            var baseBonusObj = this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel.Bonus01").transform;
            baseBonusObj.FindComponentInChildren<Image>("Icon").sprite = this.clientHandler.GetAsset<Sprite>("{0}".Format(rune.Type));
            baseBonusObj.FindComponentInChildren<Text>("CurrentValue").text = "+{0}{1}".Format(rune.GetBonus(), rune.Type == RuneType.ArmorPenetration ? "%" : string.Empty);
            // The new value is the main bonus at level plus one, so a level 3 rune shows its level
            // 3 and level 4 bonuses side by side.
            baseBonusObj.FindComponentInChildren<Text>("NewValue").text = "+{0}{1}".Format(rune.GetBonus(rune.Level + 1), rune.Type == RuneType.ArmorPenetration ? "%" : string.Empty);
            // Secondary effects fill rows Bonus02 to Bonus05 and extras are skipped. The loop
            // below hides the rows that stayed unused, so three effects leave only Bonus05 hidden.
            int count = 2;
            foreach(var effect in rune.SecondaryEffects) {
                if(count > 5)
                    break;
                baseBonusObj = this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel.Bonus0{0}".Format(count)).transform;
                baseBonusObj.gameObject.SetActive(true);
                baseBonusObj.FindComponentInChildren<Image>("Icon").sprite = this.clientHandler.GetAsset<Sprite>("{0}".Format(effect.Type));
                baseBonusObj.FindComponentInChildren<Text>("CurrentValue").text = "+{0}{1}".Format(effect.Bonus, effect.Type == RuneType.ArmorPenetration ? "%" : string.Empty);
                baseBonusObj.FindRecursiveBreadthFirst("Arrow").gameObject.SetActive(false);
                baseBonusObj.FindRecursiveBreadthFirst("NewValue").gameObject.SetActive(false);
                count++;
            }
            for(; count <= 5; count++) {
                baseBonusObj = this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel.Bonus0{0}".Format(count)).transform;
                baseBonusObj.gameObject.SetActive(false);
            }
            // Resetting the upgrade circle animator to Idle clears any success or fail animation
            // left from an earlier upgrade.
            Animator anim = this.objectCache.GetCachedObject("HeroRune.RuneUpgradePanel.UpgradeCircle").GetComponent<Animator>();
            anim.SetTrigger("Idle");
        }

        /// <summary>
        /// Redraws the upgrade panel for selectedRune, shows it and sets upgradePanelOpen, which
        /// changes how OnPointerClick behaves.
        /// </summary>
        public void OpenRuneUpgradePanel() {
            this.RefreshRuneUpgradePanel();
            this.objectCache.GetCachedObject("HeroRune.RuneUpgradePanel").SetActive(true);
            this.upgradePanelOpen = true;
        }

        /// <summary>
        /// Does nothing while results play. Otherwise it hides the panel and resets the circle
        /// animator when that is still active.
        /// </summary>
        public void CloseRuneUpgradePanel() {
            if(this.playingUpgradeResults)
                return;
            this.objectCache.GetCachedObject("HeroRune.RuneUpgradePanel").SetActive(false);
            var anim = this.objectCache.GetCachedObject("HeroRune.RuneUpgradePanel.UpgradeCircle").GetComponent<Animator>();
            if(anim.isActiveAndEnabled) {
                anim.SetTrigger("Idle");
            }
            this.upgradePanelOpen = false;
        }

        /// <summary>
        /// Plays the outcome of an upgrade. The animation starts, the routine waits until
        /// ViewRuneUpgradeResults is called, then the panels, player stats and selector are
        /// refreshed and bonus animations play.
        /// </summary>
        public IEnumerator PlayRuneUpgradeResults(UpgradeRuneEvent e) {
            // Only a success, or a failure carrying the reason id Rune_Upgrade_Failed, is
            // animated. Any other failure ends the routine before the flag is set.
            if(!e.Success && e.ReasonId != "Rune_Upgrade_Failed")
                yield break;
            // From here until the flag is cleared at the end, new upgrades and panel closing are
            // blocked.
            this.playingUpgradeResults = true;
            var animator = this.objectCache.GetCachedObject("HeroRune.RuneUpgradePanel.UpgradeCircle").GetComponent<Animator>();
            MasterAudio.PlaySoundAndForget("RuneUp");
            animator.SetTrigger(e.Success ? "Success" : "Fail");
            viewResults = false;
            // Polls once per frame. Nothing continues until viewResults becomes true.
            while(!viewResults) {
                yield return null;
            }
            var player = this.metagame.Player;
            var rune = player.GetCollectedRune(e.RuneId);
            if(e.Success) {
                MasterAudio.PlaySoundAndForget("RuneUpGlow");
                // Only a success refreshes the rune panel and marks the main bonus row as
                // upgraded. On failure the upgrade panel is still refreshed below.
                this.RefreshRunePanel();
                var bonusObj = this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel.Bonus01").transform;
                bonusObj.GetComponent<Animator>().SetTrigger("BonusUpgraded");
            }
            this.RefreshRuneUpgradePanel();
            this.clientHandler.RefreshPlayerStats();
            this.RefreshRuneSelector();
            if(e.GotNewSecondaryBonus) {
                this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel").GetComponent<Animator>().SetTrigger("SecondaryBonus");
                // The rune is read after the upgrade, so its effect count includes the new one.
                // With two effects the index is 3, and Bonus03 is the row that shows the second,
                // newest effect.
                int index = rune.SecondaryEffects.Count() + 1;
                var bonusObj = this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel.Bonus0{0}".Format(index)).transform;
                bonusObj.GetComponent<Animator>().SetTrigger("GotBonus");
                MasterAudio.PlaySoundAndForget("RuneUpBonus");
            } else {
                // Increased secondary effects use the same row mapping as the panel: effect index
                // 0 is Bonus02 and index 2 is Bonus04.
                foreach(var i in e.IncreasedSecondaryIndices) {
                    var bonusObj = this.ObjectCache.GetCachedObject("HeroRune.RuneUpgradePanel.Bonus0{0}".Format(i + 2)).transform;
                    bonusObj.GetComponent<Animator>().SetTrigger("BonusUpgraded");
                }
            }
            this.playingUpgradeResults = false;
        }
        /// <summary>
        /// Ends the wait in PlayRuneUpgradeResults. Calling it when no playback is waiting only
        /// leaves the flag set until the next playback resets it.
        /// </summary>
        public void ViewRuneUpgradeResults() {
            this.viewResults = true;
        }
        #endregion
        #region Inventory

        public bool InventoryOpen {
            get {
                return this.inventoryOpen;
            }
        }
        /// <summary>
        /// When opening, the first empty equip slot becomes the target. With slots holding A, empty
        /// and B, EquipSlot becomes 1, and it stays -1 when every slot is filled.
        /// </summary>
        public void ToggleInventory() {
            if(this.InventoryOpen) {
                this.CloseInventory();
            } else {
                this.EquipSlot = -1;
                ItemDataId[] equippedItems = this.metagame.EquippedItemIds.ToArray();
                for(int i = 0; i < equippedItems.Length; ++i) {
                    if(equippedItems[i].IsEmpty()) {
                        this.EquipSlot = i;
                        break;
                    }
                }
                this.OpenInventory();
            }
        }

        /// <summary>
        /// Advances the tutorial on the SelectItems action, rebuilds the list and equip slots,
        /// plays the show animation if its animator is active, and swaps the button to its open
        /// icon.
        /// </summary>
        public void OpenInventory() {
            this.metaClient.TutorialClient.NextSlideOnAction("SelectItems");
            this.RefreshInventory();

            // The opposite trigger is reset before setting the new one, so a pending hide cannot
            // fire after the show.
            var anim = this.metaClient.ObjectCache.GetCachedObject("Reinforcements.Content").GetComponent<Animator>();
            if(anim.isActiveAndEnabled) {
                anim.ResetTrigger("HideInventory");
                anim.SetTrigger("ShowInventory");
            }
            {
                var inventoryButton = this.metaClient.ObjectCache.GetCachedObject("Inventory.InventoryButton").transform;
                inventoryButton.FindRecursiveBreadthFirst("OpenIcon").gameObject.SetActive(true);
                inventoryButton.FindRecursiveBreadthFirst("ClosedIcon").gameObject.SetActive(false);
            }
            this.inventoryOpen = true;
            ClientHandler.Log("Opened Inventory");
        }

        /// <summary>
        /// Mirrors OpenInventory: plays the hide animation, restores the closed icon and clears the
        /// target slot to -1.
        /// </summary>
        public void CloseInventory() {
            var anim = this.metaClient.ObjectCache.GetCachedObject("Reinforcements.Content").GetComponent<Animator>();
            if(anim.isActiveAndEnabled) {
                anim.ResetTrigger("ShowInventory");
                anim.SetTrigger("HideInventory");
            }
            {
                var inventoryButton = this.metaClient.ObjectCache.GetCachedObject("Inventory.InventoryButton").transform;
                inventoryButton.FindRecursiveBreadthFirst("OpenIcon").gameObject.SetActive(false);
                inventoryButton.FindRecursiveBreadthFirst("ClosedIcon").gameObject.SetActive(true);
            }
            this.EquipSlot = -1;
            this.inventoryOpen = false;
            ClientHandler.Log("Closed Inventory");
        }

        /// <summary>
        /// Rebuilds the whole inventory list from the engine's unique item ids, each entry
        /// equipping its own item when clicked, and then redraws the equip slots.
        /// </summary>
        public void RefreshInventory() {
            var scrollList = this.metaClient.ObjectCache.GetCachedObject("Inventory.Items").GetComponent<ScrollList>();
            scrollList.Reset();
            var items = this.metagame.ItemIdsUnique;
            this.inventoryItemRects.Clear();
            // The per-iteration copy gives each button listener its own id.
            foreach(var i in items) {
                ItemDataId id = i;
                var obj = this.InstantiateInventoryItem(id);
                Button button = obj.GetComponentInChildren<Button>();
                button.onClick.AddListener(() => {
                    this.EquipItem(id);
                });
                scrollList.AddItem(obj);
                this.inventoryItemRects.Add(id, obj);
            }
            this.RefreshEquipSlots();
        }

        /// <summary>
        /// Opens the amount picker only when more of the item can be equipped. Otherwise it plays a
        /// feedback animation and returns.
        /// </summary>
        public void OpenEquipUI(ItemDataId itemId) {
            var itemData = this.gameEngine.GetItemData(itemId);
            int count = this.metagame.GetItemCount(itemId);
            int equipped = this.metagame.GetEquippedItemCount(itemId);
            // Available is the smaller of the owned count and the stack limit, minus what is
            // already equipped. For example, owning 5 with a limit of 3 and 1 equipped leaves 2.
            int equipCount = Mathf.Min(count, itemData.MaxEquipStack) - equipped;
            // When the stack limit is reached but unequipped copies remain, the slot that already
            // holds this item plays MaxItems. Owning 5 with a limit of 3 and 3 equipped lands
            // here.
            if(equipCount == 0 && count - equipped > 0) {
                var slotItems = this.metagame.EquippedItemIds.ToArray();
                int index = Array.FindIndex(slotItems, id => id == itemId);
                var slotObj = this.metaClient.ObjectCache.GetCachedObject("Inventory.EquipSlot{0}".Format(index + 1));
                slotObj.GetComponent<Animator>().SetTrigger("MaxItems");
                return;
            } else if(count - equipped == 0) {
                RectTransform rect = this.inventoryItemRects[itemId];
                rect.GetComponentInChildren<Animator>().SetTrigger("OutOfItems");
                return;
            }
            this.RefreshEquipUI(itemId);
            var anim = this.metaClient.ObjectCache.GetCachedObject("Reinforcements.Content").GetComponent<Animator>();
            if(anim.isActiveAndEnabled) {
                anim.ResetTrigger("HideEquipUI");
                anim.SetTrigger("ShowEquipUI");
            }
        }

        /// <summary>
        /// Plays the hide animation for the amount picker only when the content animator is active.
        /// </summary>
        public void CloseEquipUI() {
            var anim = this.metaClient.ObjectCache.GetCachedObject("Reinforcements.Content").GetComponent<Animator>();
            if(anim.isActiveAndEnabled) {
                anim.ResetTrigger("ShowEquipUI");
                anim.SetTrigger("HideEquipUI");
            }
        }

        /// <summary>
        /// Setting this property also updates the Highlight flag on all three slot animators, so at
        /// most the chosen slot glows and -1 clears them all.
        /// </summary>
        int EquipSlot {
            get {
                return this.equipSlot;
            }
            set {
                this.equipSlot = value;
                for(int i = 0; i < 3; i++) {
                    var equipSlot = this.metaClient.ObjectCache.GetCachedObject("Inventory.EquipSlot{0}".Format(i + 1));
                    var anim = equipSlot.GetComponent<Animator>();
                    if(anim.isActiveAndEnabled) {
                        anim.SetBool("Highlight", i == this.EquipSlot);
                    }
                }
            }
        }

        /// <summary>
        /// Sets up the amount picker for an item: icon, slider range from zero to the available
        /// amount, the slider starting at the maximum, and an equip button bound to this item.
        /// </summary>
        public void RefreshEquipUI(ItemDataId itemId) {
            var itemData = this.gameEngine.GetItemData(itemId);
            int count = this.metagame.GetItemCount(itemId);
            int equipped = this.metagame.GetEquippedItemCount(itemId);
            Sprite icon = this.clientHandler.GetAsset<Sprite>(itemId, "Items/");
            this.metaClient.ObjectCache.GetCachedObject("Inventory.EquipItemsUI.ItemIcon").GetComponent<Image>().sprite = icon;
            int equipCount = Mathf.Min(count, itemData.MaxEquipStack) - equipped;
            this.equipCount = equipCount;
            var slider = this.metaClient.ObjectCache.GetCachedObject("Inventory.EquipItemsUI.Slider").GetComponent<Slider>();
            slider.maxValue = equipCount;
            slider.value = this.equipCount;
            this.metaClient.ObjectCache.GetCachedObject("Inventory.EquipItemsUI.ItemAmount").GetComponent<TextProxy>().Text = "{0}".Format(this.equipCount);
            Button button = this.metaClient.ObjectCache.GetCachedObject("Inventory.EquipItemsUI.EquipButton").GetComponent<Button>();
            // Earlier listeners are removed first, so the button never equips an item picked
            // before.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => {
                this.EquipItem(itemId);
                this.CloseEquipUI();
            });
        }

        /// <summary>
        /// Redraws one slot per entry in the engine's equipped item list, in slot order.
        /// </summary>
        public void RefreshEquipSlots() {
            var slotItems = this.metagame.EquippedItemIds.ToArray();
            for(int i = 0, count = slotItems.Length; i < count; i++) {
                var itemId = slotItems[i];
                this.RefreshEquipSlot(i, itemId);
            }
        }

        /// <summary>
        /// Clears the slot's item holder, then shows either the add button for an empty id or the
        /// item stretched into the holder with its equipped count.
        /// </summary>
        public void RefreshEquipSlot(int index, ItemDataId itemId) {
            Transform equipSlot = this.metaClient.ObjectCache.GetCachedObject("Inventory.EquipSlot{0}".Format(index + 1)).transform;
            var slotObj = equipSlot.FindRecursiveBreadthFirst("Item");
            // Old item objects are despawned first, so repeated refreshes do not stack items in
            // the slot.
            ExtensionUtils.DespawnChildren(slotObj);
            if(itemId.IsEmpty()) {
                equipSlot.FindRecursiveBreadthFirst("AddItemButton").gameObject.SetActive(true);
                return;
            } else {
                equipSlot.FindRecursiveBreadthFirst("AddItemButton").gameObject.SetActive(false);
                int equippedAmount = this.metagame.GetEquippedItemCount(itemId);
                RectTransform obj = InstantiateItem(itemId);
                obj.SetParent(slotObj);
                obj.localPosition = Vector3.zero;
                obj.anchoredPosition = Vector2.zero;
                obj.sizeDelta = Vector2.zero;
                obj.localScale = Vector3.one;
                obj.FindRecursiveBreadthFirst("ItemCount").GetComponent<TextProxy>().Text = "{0}".Format(equippedAmount);
                // Clicking an equipped item unequips one copy and reopens the inventory, which
                // rebuilds the list and slots.
                obj.GetComponent<Button>().onClick.AddListener(() => {
                    this.UnequipItem(itemId, 1);
                    this.OpenInventory();
                });
            }
        }

        /// <summary>
        /// Builds an inventory list entry with icon, name, description and the unequipped count.
        /// Owning 5 with 2 equipped shows 3.
        /// </summary>
        public RectTransform InstantiateInventoryItem(ItemDataId id) {
            GameObject prefab = this.clientHandler.GetAsset<GameObject>("InventoryItem", "Menu/");
            RectTransform obj = GameObject.Instantiate(prefab).GetComponent<RectTransform>();
            obj.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            obj.transform.localScale = Vector3.one;
            var icon = obj.transform.FindComponentInChildren<Image>("Icon");
            var itemSprite = this.clientHandler.GetAsset<Sprite>(id, "Items/");
            // A missing item sprite leaves the prefab's own icon in place.
            if(itemSprite != null) {
                icon.sprite = itemSprite;
            }
            ItemData itemData = this.gameEngine.GetItemData(id);
            Transform itemInfo = obj.FindRecursiveBreadthFirst("ItemInfo");
            itemInfo.FindRecursiveBreadthFirst("ItemName").GetComponent<Text>().text = itemData.Name;
            itemInfo.FindRecursiveBreadthFirst("Description").GetComponent<Text>().text = itemData.Description;
            var count = this.metagame.GetItemCount(id);
            var equipped = this.metagame.GetEquippedItemCount(id);
            obj.FindRecursiveBreadthFirst("ItemCount").GetComponent<TextProxy>().Text = "{0}".Format(count - equipped);
            return obj;
        }

        /// <summary>
        /// Builds a plain item icon from ItemPrefab, used in equip slots and for battle items.
        /// </summary>
        public RectTransform InstantiateItem(ItemDataId id) {
            GameObject prefab = this.clientHandler.GetAsset<GameObject>("ItemPrefab", "Menu/");
            var obj = GameObject.Instantiate(prefab).GetComponent<RectTransform>();
            obj.localPosition = Vector3.zero;
            obj.anchoredPosition = Vector2.zero;
            obj.localScale = Vector3.one;
            // A transparent Image still takes part in UI raycasts by default, so the object can
            // receive clicks without drawing anything.
            InstantiateEmptyImage(obj.gameObject);
            var icon = obj.FindComponentInChildren<Image>("Icon");
            var itemSprite = this.clientHandler.GetAsset<Sprite>(id, "Items/");
            icon.sprite = itemSprite;
            return obj;
        }

        /// <summary>
        /// Same as InstantiateItem with a BattleItem component holding the item id.
        /// </summary>
        public RectTransform InstantiateBattleItem(ItemDataId id) {
            var obj = this.InstantiateItem(id);
            var battleItem = obj.gameObject.AddComponent<BattleItem>();
            battleItem.Id = id;
            return obj;
        }

        /// <summary>
        /// Adds a fully transparent Image only when the object has none, leaving an existing Image
        /// as it is.
        /// </summary>
        public void InstantiateEmptyImage(GameObject go) {
            Image image = null;
            image = go.GetComponent<Image>();
            if(image == null) {
                Image img = go.AddComponent<Image>();
                img.color = new Color(0, 0, 0, 0);
            }
        }

        public void HandleInventoryClick(PointerEventData eventData) {
        }

        /// <summary>
        /// Always asks the engine to equip one copy into the current target slot when any more can
        /// be equipped. When none can, it only closes the amount picker.
        /// </summary>
        public void EquipItem(ItemDataId itemId) {
            var itemData = this.gameEngine.GetItemData(itemId);
            int count = this.metagame.GetItemCount(itemId);
            int equipped = this.metagame.GetEquippedItemCount(itemId);
            // Uses the same available-amount rule as OpenEquipUI. Owning 4 with a limit of 3 and 3
            // equipped gives 0, so nothing is requested.
            int equipCount = Mathf.Min(count, itemData.MaxEquipStack) - equipped;
            if(equipCount > 0) {
                this.equipCount = 1;
            } else {
                this.equipCount = 0;
            }
            if(this.equipCount > 0) {
                this.gameEngine.EquipItem(itemId, this.equipCount, this.EquipSlot);
            } else {
                this.CloseEquipUI();
            }
        }

        public void UnequipItem(ItemDataId itemId, int amount) {
            this.gameEngine.UnequipItem(itemId, amount);
        }

        /// <summary>
        /// After a successful equip, it records the tracking event, moves the target to the first
        /// empty slot, or -1 when all are full, and rebuilds the list and slots.
        /// </summary>
        public void HandleItemEquip(EquipItemEvent e) {
            if(e.Success) {
                Analytics.Instance.TrackFTUE("item_selected_opt");
                this.EquipSlot = -1;
                ItemDataId[] equippedItems = this.metagame.EquippedItemIds.ToArray();
                for(int i = 0; i < equippedItems.Length; ++i) {
                    if(equippedItems[i].IsEmpty()) {
                        this.EquipSlot = i;
                        break;
                    }
                }
                this.RefreshInventory();
                this.RefreshEquipSlots();
            }
        }
        /// <summary>
        /// After a successful unequip, the freed slot becomes the target before the list and slots
        /// are rebuilt.
        /// </summary>
        public void HandleItemUnequip(UnequipItemEvent e) {
            if(e.Success) {
                this.EquipSlot = e.Slot;
                this.RefreshInventory();
                this.RefreshEquipSlots();
            }
        }
        #endregion
    }
}
