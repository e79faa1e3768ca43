/*
 * Runs the hero fusion screen and the fusion result screen. Both screens register initialization
 * routines that fill or load the object cache and then hook drag areas, buttons and back handling
 * to engine calls. Engine events come back through AddToFusion, RemoveFromFusion and
 * ShowFusionResults, and each of them ends by redrawing the preview through RefreshFusionStats.
 * The result animation is a chain of coroutines that share the sacrifice lists, the two step
 * counters advanced by SacrificeReady and FuseSacrifice, and the resultsStage and skipResults
 * flags that a tap changes through SkipResults. Init has to set metaClient before PostInit runs,
 * because most helpers reach the engine through it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using SelviTor.Engine;
using SelviTor.Engine.Messages;
using SelviTor.UI;
using SelviTor.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SelviTor.Client
{
	/// <summary>
	/// Holds the UI-side state of one fusion at a time; the fusion rules themselves are applied by
	/// the game engine, and this class only shows their results.
	/// </summary>
	public class FusionClient : ClientBase
	{
		#region Private Fields

		/// <summary>
		/// Source of the client handler, the shared hero list cache and the tutorial client; most
		/// properties below fail if it is still null.
		/// </summary>
		private MetaClient metaClient;

		/// <summary>
		/// Hero shown on the result screen, set in ShowFusionResults; while it is not Empty,
		/// ExitFusionResults returns to the fusion screen and centres the list on this hero.
		/// </summary>
		private HeroId currentHeroId = HeroId.Empty;
		/// <summary>
		/// -1 when no result animation runs, 0 during the sacrifice and experience count phase, 1
		/// during level-up playback; SkipResults acts differently per stage.
		/// </summary>
		private int resultsStage = -1;
		/// <summary>
		/// Copies of the sacrifice template, one per consumed hero, kept in the same order as
		/// currentSacrificeLayouts so index i refers to the same hero in both.
		/// </summary>
		private List<Transform> currentSacrifices = new List<Transform>();
		private List<Transform> currentSacrificeLayouts = new List<Transform>();
		/// <summary>
		/// Both indices start at -1 and are raised by SacrificeReady and FuseSacrifice; the result
		/// coroutines wait until the index reaches the sacrifice they are about to handle.
		/// </summary>
		private int currentSacrificeIndex = -1;
		private int currentFuseIndex = -1;

		/// <summary>
		/// Set by a tap during stage 1 and checked by every wait and count-up loop so they jump
		/// straight to their final values.
		/// </summary>
		private bool skipResults = false;

		private ClientHandler clientHandler {
			get { return metaClient.ClientHandler; }
		}

		/// <summary>
		/// Falls back to the global ClientHandler instance when metaClient is not assigned yet, so
		/// screen lookups also work before Init has set it.
		/// </summary>
		private ScreenHandler screenHandler {
			get {
				if (this.metaClient == null) {
					return ClientHandler.Instance.ScreenHandler;
				}
				return clientHandler.ScreenHandler;
			}
		}

		private IGame gameEngine {
			get { return clientHandler.GameEngine; }
		}

		private IMetagame metagame {
			get { return gameEngine.Metagame; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The base initialization has to finish before metaClient is stored, and PostInit runs
		/// only after that assignment.
		/// </summary>
		public IEnumerator Init(MetaClient metaClient)
		{
			yield return Coroutines.Start(base.Init());
			this.metaClient = metaClient;
			yield return Coroutines.Start(PostInit());
		}

		/// <summary>
		/// Registers the two screen setup routines so the screen handler runs them when it
		/// initializes the fusion screens.
		/// </summary>
		protected override IEnumerator RefreshObjectCache()
		{
			yield return Coroutines.Start(base.RefreshObjectCache());
			ScreenHandler screenHandler = clientHandler.ScreenHandler;
			screenHandler.AddInitializationRoutine(ScreenType.HeroFusion, FusionInitializationRoutine());
			screenHandler.AddInitializationRoutine(ScreenType.HeroFusionResult, FusionResultsInitializationRoutine());
		}

		/// <summary>
		/// Yields one frame after setting the load message, then either rebuilds or loads the cache
		/// before any cached object below is looked up.
		/// </summary>
		private IEnumerator FusionInitializationRoutine()
		{
			clientHandler.UpdateLoadMessage("Initializing Fusion Screen...".Format());
			yield return null;
			UIScreen screen = screenHandler.GetScreen(ScreenType.HeroFusion);
			ObjectCacheInstance oCI = screen.GetComponent<ObjectCacheInstance>();
			// The cache is rebuilt by scanning the screen when no cache is attached, or while
			// playing when it is empty. Otherwise the stored cache is loaded.
			if ((oCI == null) || (Application.isPlaying && oCI.IsCacheEmpty)) {
				yield return Coroutines.Start(this.RefreshFusionCache());
			}
			else {
				this.DeserializeCache(oCI.SerializedCache);
			}

			// The proxy gets this client as its target component, so it is added once per
			// initialization of the screen.
			EventProxy eventProxy = screen.gameObject.AddComponent<EventProxy>();
			eventProxy.TargetComponent = this;
			// The callback runs each time the fusion screen is enabled, so the shared hero list
			// title, the previews and the hero states are redone for fusion and dragging is turned
			// back on.
			screen.AddEnableCallback(new System.Action[] { () => {
				metaClient.ObjectCache.GetCachedObject("HeroMenu.Title").GetComponent<TextProxy>().Text = "Fuse";
				RefreshFusionStats();
				RefreshHeroListStates();
				metaClient.ObjectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<DragableList>().CanDrag = true;
			} }, false);

			Button fuseButton = objectCache.GetCachedObject("Fusion.FusionButton").GetComponent<Button>();
			// The button goes through metaClient.FusionClient rather than this instance; the
			// engine decides whether the fusion happens.
			fuseButton.onClick.AddListener(delegate() {
				metaClient.FusionClient.TryFusion();
			});

			DragTarget sacrificeArea = objectCache.GetCachedObject("Fusion.Sacrifices").GetComponent<DragTarget>();
			// The sacrifice area uses the add-result event, while the target area uses the plain
			// add event; both only forward the hero id to the engine.
			sacrificeArea.OnAddItemResult += this.TryAddSacrifice;
			sacrificeArea.OnRemoveItem += this.TryRemoveSacrifice;

			DragTarget targetHeroArea = objectCache.GetCachedObject("Fusion.TargetHero").GetComponent<DragTarget>();
			targetHeroArea.OnAddItem += this.TryAddTargetHero;
			targetHeroArea.OnRemoveItem += this.TryRemoveTargetHero;
		}

		/// <summary>
		/// Walks every child of the fusion screen, inactive ones included, and offers each
		/// transform under every listed name with the "Fusion." prefix, so lookups such as
		/// "Fusion.Gold" work afterwards.
		/// </summary>
		public IEnumerator RefreshFusionCache()
		{
			UIScreen screen = screenHandler.GetScreen(ScreenType.HeroFusion);
			Transform screenTransform = screen.transform;
			Transform[] transforms = screenTransform.GetComponentsInChildren<Transform>(true);
			int index = 0;
			int count = transforms.Length;
			foreach (Transform t in transforms) {
				this.cache.TryAddToCache(t, "Gold", "Fusion.");
				this.cache.TryAddToCache(t, "Sacrifices", "Fusion.");
				this.cache.TryAddToCache(t, "TargetHero", "Fusion.");
				this.cache.TryAddToCache(t, "ExperienceGain", "Fusion.");
				this.cache.TryAddToCache(t, "ExperienceMeter", "Fusion.");
				this.cache.TryAddToCache(t, "AddedExperienceMeter", "Fusion.");
				this.cache.TryAddToCache(t, "ExperienceRequirement", "Fusion.");
				this.cache.TryAddToCache(t, "Stats", "Fusion.");
				this.cache.TryAddToCache(t, "HeroLevel", "Fusion.");
				this.cache.TryAddToCache(t, "Health", "Fusion.");
				this.cache.TryAddToCache(t, "Attack", "Fusion.");
				this.cache.TryAddToCache(t, "Defence", "Fusion.");
				this.cache.TryAddToCache(t, "Recovery", "Fusion.");
				this.cache.TryAddToCache(t, "FusionButton", "Fusion.");
				
				this.cache.TryAddToCache(t, "TargetInfo", "Fusion.");
				this.cache.TryAddToCache(t, "SacrificeInfo", "Fusion.");
				this.cache.TryAddToCache(t, "DragHeroTip", "Fusion.");
				this.cache.TryAddToCache(t, "DragSacrificesTip", "Fusion.");
				
				index++;
				if (Application.isPlaying) {
					// The progress is the share of transforms seen so far; with 50 of 200 done the
					// message shows 25%.
					clientHandler.UpdateLoadMessage("Refreshing Fusion Screen Object Cache... {0:P0}".Format((float)index / count));
					yield return Coroutines.WaitIfLowFrameRate();
				}
			}
		}

		/// <summary>
		/// Same cache-or-rebuild choice as the fusion screen, then the OK button is bound as the
		/// back action that leaves the result screen.
		/// </summary>
		private IEnumerator FusionResultsInitializationRoutine()
		{
			clientHandler.UpdateLoadMessage("Initializing Fusion Results...".Format());
			yield return null;

			UIScreen screen = screenHandler.GetScreen(ScreenType.HeroFusionResult);
			ObjectCacheInstance oCI = screen.GetComponent<ObjectCacheInstance>();
			if ((oCI == null) || (Application.isPlaying && oCI.IsCacheEmpty)) {
				yield return Coroutines.Start(this.RefreshFusionResultCache());
			}
			else {
				this.DeserializeCache(oCI.SerializedCache);
			}

			clientHandler.SetBackListener(objectCache.GetCachedObject("Fusion.Result.OKButton").transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>(), 200, delegate {
				this.ExitFusionResults();
			});
		}

		/// <summary>
		/// Besides the named entries, gathers every object named exactly NewValue, OldValue or
		/// Arrow into three groups; later code tells them apart by their parent's name (Health,
		/// Attack, Defence, Recovery).
		/// </summary>
		public IEnumerator RefreshFusionResultCache()
		{
			UIScreen screen = screenHandler.GetScreen(ScreenType.HeroFusionResult);
			Transform screenTransform = screen.transform;

			List<GameObject> newValues = new List<GameObject>();
			List<GameObject> oldValues = new List<GameObject>();
			List<GameObject> arrows = new List<GameObject>();

			Transform[] transforms = screenTransform.GetComponentsInChildren<Transform>(true);
			int index = 0;
			int count = transforms.Length;
			foreach (Transform t in transforms) {
				if (t.name == "NewValue") {
					newValues.Add(t.gameObject);
				}
				else if (t.name == "OldValue") {
					oldValues.Add(t.gameObject);
				}
				else if (t.name == "Arrow") {
					arrows.Add(t.gameObject);
				}
				this.cache.TryAddToCache(t, "Background", "Fusion.Result.");
				this.cache.TryAddToCache(t, "HeroPortrait", "Fusion.Result.");
				this.cache.TryAddToCache(t, "HeroName", "Fusion.Result.");
				this.cache.TryAddToCache(t, "HeroDescription", "Fusion.Result.");
				this.cache.TryAddToCache(t, "HeroElement", "Fusion.Result.");
				this.cache.TryAddToCache(t, "Level", "Fusion.Result.");
				this.cache.TryAddToCache(t, "ExperienceGain", "Fusion.Result.");
				this.cache.TryAddToCache(t, "ExperienceRequired", "Fusion.Result.");
				this.cache.TryAddToCache(t, "ExperienceMeter", "Fusion.Result.");
				this.cache.TryAddToCache(t, "FusionInfo", "Fusion.Result.");
				this.cache.TryAddToCache(t, "BottomPanel", "Fusion.Result.");
				this.cache.TryAddToCache(t, "OKButton", "Fusion.Result.");
				this.cache.TryAddToCache(t, "Sacrifices", "Fusion.Result.");
				this.cache.TryAddToCache(t, "Sacrifice", "Fusion.Result.");
				this.cache.TryAddToCache(t, "SacrificePortrait", "Fusion.Result.");
				this.cache.TryAddToCache(t, "HeroPanel", "Fusion.Result.");
				this.cache.TryAddToCache(t, "GainedExperience", "Fusion.Result.");
				this.cache.TryAddToCache(t, "ExperienceMultiplier", "Fusion.Result.");
				index++;
				if (Application.isPlaying) {
					clientHandler.UpdateLoadMessage("Refreshing Fusion Results Object Cache... {0:P0}".Format((float)index / count));
					yield return Coroutines.WaitIfLowFrameRate();
				}
			}
			cache.AddCacheGroup("Fusion.Result.NewValues", newValues.ToArray());
			cache.AddCacheGroup("Fusion.Result.OldValues", oldValues.ToArray());
			cache.AddCacheGroup("Fusion.Result.Arrows", arrows.ToArray());
		}

		/// <summary>
		/// Taps only matter on the result screen, where they speed up or skip the animation
		/// according to resultsStage.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
			if (this.screenHandler.CurrentScreen == ScreenType.HeroFusionResult) {
				this.SkipResults();
			}
		}

		/// <summary>
		/// Handles the engine's answer to an add request. On success the matching hero in the
		/// shared list is marked Selected as target or Disabled as sacrifice, and the tutorial
		/// advances.
		/// </summary>
		public void AddToFusion(AddToFusionEvent e)
		{
			GameObject area = e.IsTargetHero ? objectCache.GetCachedObject("Fusion.TargetHero") : objectCache.GetCachedObject("Fusion.Sacrifices");
			DragTarget dragTarget = area.GetComponent<DragTarget>();
			if (e.Success) {
				ScrollList list = metaClient.ObjectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<ScrollList>();
				List<RectTransform> heroes = list.GetAddedItems;
				foreach (RectTransform item in heroes) {
					HeroElement heroElement = item.GetComponent<HeroElement>();
					HeroId listHeroId = heroElement.HeroId;
					if (listHeroId == e.HeroId) {
						if (e.IsTargetHero) {
							heroElement.SetState(ElementStates.Selected);
						}
						else {
							heroElement.SetState(ElementStates.Disabled);
						}
					}
				}

				if (e.IsTargetHero) {
					metaClient.TutorialClient.NextSlideOnAction("AddFuseTarget");
				}
				else {
					metaClient.TutorialClient.NextSlideOnAction("AddFuseSacrifice");
				}
			}
			else {
				// When an add fails, the item just dropped is taken out of the area again. For a
				// sacrifice this does not happen when the failure is because the maximum was
				// reached (the full area took no item).
				if (e.IsTargetHero || !e.MaxSacrifices) {
					dragTarget.RemoveLastItem();
				}
			}
			// Handle the max sacrifice state
			if (!e.IsTargetHero) {
				dragTarget.CanAdd = !e.MaxSacrifices;
			}
			RefreshFusionStats();
		}
		
		/// <summary>
		/// Recomputes every list entry from the engine state: the target wins over the sacrifice
		/// set, and any other hero is reset to Normal.
		/// </summary>
		public void RefreshHeroListStates()
		{
			HeroId targetHeroId = this.gameEngine.TargetHeroId;
			IEnumerable<HeroId> fusionHeroIds = this.gameEngine.FusionHeroIds;

			ScrollList list = metaClient.ObjectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<ScrollList>();
			List<RectTransform> heroes = list.GetAddedItems;
			foreach (RectTransform item in heroes) {
				HeroElement heroElement = item.GetComponent<HeroElement>();
				HeroId listHeroId = heroElement.HeroId;
				
				if (listHeroId == targetHeroId) {
					heroElement.SetState(ElementStates.Selected);
				}
				else if (fusionHeroIds.Contains(listHeroId)) {
					heroElement.SetState(ElementStates.Disabled);
				}
				else {
					heroElement.SetState(ElementStates.Normal);
				}
			}
		}

		/// <summary>
		/// Handles the engine's answer to a remove request; on success the hero returns to Normal
		/// in the list and its item leaves the area, the single target from index 0 and a sacrifice
		/// from the end.
		/// </summary>
		public void RemoveFromFusion(RemoveFromFusionEvent e)
		{
			GameObject area = e.IsTargetHero ? objectCache.GetCachedObject("Fusion.TargetHero") : objectCache.GetCachedObject("Fusion.Sacrifices");
			DragTarget dragTarget = area.GetComponent<DragTarget>();
			if (e.Success) {
				ScrollList list = metaClient.ObjectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<ScrollList>();
				List<RectTransform> heroes = list.GetAddedItems;
				foreach (RectTransform item in heroes) {
					HeroElement heroElement = item.GetComponent<HeroElement>();
					HeroId listHeroId = heroElement.HeroId;
					if (listHeroId == e.HeroId) {
						heroElement.SetState(ElementStates.Normal);
					}
				}

				if (e.IsTargetHero) {
					dragTarget.RemoveItem(0);
				}
				else {
					dragTarget.RemoveLastItem();
				}
			}
			else {
				// A failed removal only logs the reason and leaves the area as it is.
				ClientHandler.Log(e.Reason);
			}
			if (!e.IsTargetHero) {
				dragTarget.CanAdd = !e.MaxSacrifices;
			}
			RefreshFusionStats();
		}

		/// <summary>
		/// The drag handlers below only pass the hero id to the engine; none of them changes the UI
		/// itself.
		/// </summary>
		private void TryAddTargetHero(RectTransform item)
		{
			HeroElement heroElement = item.GetComponent<HeroElement>();
			// The second argument marks the hero as fusion target; without it, as in
			// TryAddSacrifice, the hero is added as a sacrifice.
			gameEngine.TryAddToFusion(heroElement.HeroId, true);
		}

		private void TryAddSacrifice(RectTransform item, bool canAdd)
		{
			HeroElement heroElement = item.GetComponent<HeroElement>();
			gameEngine.TryAddToFusion(heroElement.HeroId);
		}

		private void TryRemoveTargetHero(RectTransform item)
		{
			HeroElement heroElement = item.GetComponent<HeroElement>();
			gameEngine.RemoveFromFusion(heroElement.HeroId, true);
		}

		private void TryRemoveSacrifice(RectTransform item)
		{
			HeroElement heroElement = item.GetComponent<HeroElement>();
			gameEngine.RemoveFromFusion(heroElement.HeroId);
		}

		public void TryFusion()
		{
			gameEngine.TryFusion();
		}

		/// <summary>
		/// Rebuilds the preview from engine state: the area contents, the tips, both experience
		/// meters, the level text, the gold cost and the target's four stats, all using 0 when no
		/// target is set.
		/// </summary>
		public void RefreshFusionStats() 
		{
			IPlayer player = metagame.Player;
			HeroId[] fusionHeroes = gameEngine.FusionHeroIds.ToArray();
			HeroId targetHero = gameEngine.TargetHeroId;

			// With no target the area is emptied; otherwise only the layout already placed is
			// refreshed, and nothing happens if the area holds no child.
			if (targetHero.IsEmpty()) {
				GameObject area = objectCache.GetCachedObject("Fusion.TargetHero");
				DragTarget dragTarget = area.GetComponent<DragTarget>();
				dragTarget.Clear();
			}
			else {
				GameObject area = objectCache.GetCachedObject("Fusion.TargetHero");
				DragTarget dragTarget = area.GetComponent<DragTarget>();
				if (dragTarget.PositionArea.childCount > 0) {
					RectTransform heroLayout = dragTarget.PositionArea.GetChild(0).GetComponent<RectTransform>();
					clientHandler.HeroHandler.RefreshLayout(heroLayout);
				}
			}

			if (fusionHeroes.Length == 0) {
				GameObject area = objectCache.GetCachedObject("Fusion.Sacrifices");
				DragTarget dragTarget = area.GetComponent<DragTarget>();
				dragTarget.Clear();
			}

			objectCache.GetCachedObject("Fusion.TargetInfo").SetActive(!targetHero.IsEmpty());
			objectCache.GetCachedObject("Fusion.DragHeroTip").SetActive(targetHero.IsEmpty());
			objectCache.GetCachedObject("Fusion.SacrificeInfo").SetActive(fusionHeroes.Length > 0);
			objectCache.GetCachedObject("Fusion.DragSacrificesTip").SetActive(fusionHeroes.Length == 0);
			
			ProgressBar experienceMeter = objectCache.GetCachedObject("Fusion.ExperienceMeter").GetComponent<ProgressBar>();
			ProgressBar addedExperienceMeter = objectCache.GetCachedObject("Fusion.AddedExperienceMeter").GetComponent<ProgressBar>();

			// Experience needed for the target's current level, 0 when there is no target; both
			// meters use it as their maximum.
			int levelMaxExp = !targetHero.IsEmpty() ? metagame.GetCurrentHeroProgressionData(targetHero).ExperienceRequired : 0;

			if (!targetHero.IsEmpty() && !metagame.IsHeroMaxLevel(targetHero)) {
				experienceMeter.SetInstant(metagame.GetHeroExperience(targetHero), levelMaxExp);
			}
			else {
				// No target or a max-level target shows a full bar.
				experienceMeter.SetInstant(1, 1);
			}

			// The preview adds each sacrifice's fusion experience to the target's current
			// experience. Example: target level 3 with 40 exp, a sacrifice worth 100 that shares
			// an element (x1.5 gives 150) and one worth 60 that does not gives 250; the int cast
			// truncates, so 33 x 1.5 gives 49.
			int totalPotentialExp = !targetHero.IsEmpty() ? metagame.GetHeroExperience(targetHero) : 0;
			int currentLevel = !targetHero.IsEmpty() ? metagame.GetHeroLevel(targetHero) : 0;
			int totalGoldCost = 0;
			foreach (HeroId sacrificeHeroId in fusionHeroes) {
				float sacrificeMultiplier = !targetHero.IsEmpty() && metagame.GetHeroElements(targetHero).HasAny(metagame.GetHeroElements(sacrificeHeroId)) ? 1.5f : 1f;
				totalPotentialExp += (int)(metagame.GetHeroFusionExp(sacrificeHeroId) * sacrificeMultiplier);
				// Each sacrifice costs (target level + sacrifice level) x 100 gold, so levels 3
				// and 5 cost 800; with no target the target level counts as 0.
				totalGoldCost += ((currentLevel + metagame.GetHeroLevel(sacrificeHeroId)) * 100);
			}
			
			// The added meter uses the same maximum as the current meter, so its total can exceed
			// that maximum.
			addedExperienceMeter.SetInstant(totalPotentialExp, levelMaxExp);
			
			Text fusionHeroLevel = objectCache.GetCachedObject("Fusion.HeroLevel").GetComponent<Text>();
			Text fusionExperienceRequirement = objectCache.GetCachedObject("Fusion.ExperienceRequirement").GetComponent<Text>();
			
			int maxLevel = !targetHero.IsEmpty() ? metagame.GetHeroMaxLevel(targetHero) : 0;
			string level = "{0}/{1}".Format(currentLevel, maxLevel);
			if (!targetHero.IsEmpty() && metagame.IsHeroMaxLevel(targetHero)) {
				level = string.Format("<color=#ffff00ff>{0}</color>", level);
			}
			fusionHeroLevel.text = string.Format("Level {0}", level);
			// At max level the format picks only its third argument, so the text reads "Max
			// Level".
			fusionExperienceRequirement.text = (!targetHero.IsEmpty() && metagame.IsHeroMaxLevel(targetHero)) ? "{2}".Format(totalPotentialExp, levelMaxExp, "Max Level") : "{0}/{1}".Format(totalPotentialExp, levelMaxExp);

			TextProxy goldCost = objectCache.GetCachedObject("Fusion.Gold").GetComponent<TextProxy>();
			goldCost.Text = "{0}".Format(totalGoldCost);
			// The cost turns red when it exceeds the player's gold; nothing here blocks the fuse
			// button.
			if (totalGoldCost > player.Gold) {
				goldCost.Color = Color.red;
			}
			else {
				goldCost.Color = Color.white;
			}

			TextProxy healthText = objectCache.GetCachedObject("Fusion.Health").GetComponent<TextProxy>();
			healthText.Text = "{0}".Format(targetHero.IsEmpty() ? 0 : metagame.GetHeroHealth(targetHero));
			
			TextProxy attackText = objectCache.GetCachedObject("Fusion.Attack").GetComponent<TextProxy>();
			attackText.Text = "{0}".Format(targetHero.IsEmpty() ? 0 : metagame.GetHeroAttack(targetHero));
			
			TextProxy defenceText = objectCache.GetCachedObject("Fusion.Defence").GetComponent<TextProxy>();
			defenceText.Text = "{0}".Format(targetHero.IsEmpty() ? 0 : metagame.GetHeroDefence(targetHero));
			
			TextProxy recoveryText = objectCache.GetCachedObject("Fusion.Recovery").GetComponent<TextProxy>();
			recoveryText.Text = "{0}".Format(targetHero.IsEmpty() ? 0 : metagame.GetHeroRecovery(targetHero));
		}

		/// <summary>
		/// Records the hero, switches to the result screen, fills it with the pre-fusion state and
		/// then starts the animation, which is not awaited here.
		/// </summary>
		public void ShowFusionResults(HeroFusionEvent fusionEvent)
		{
			metaClient.TutorialClient.NextSlideOnAction("Fuse");
			this.currentHeroId = fusionEvent.HeroId;
			this.screenHandler.GoToScreen(ScreenType.HeroFusionResult, 0.1f);
			this.InitFusionResultScreen(fusionEvent);
			Coroutines.Start(this.FusionResultRoutine(fusionEvent));
		}

		/// <summary>
		/// Refreshes the fusion preview first. When a hero was recorded, the hero menu and then the
		/// fusion screen are opened again, the list scrolls to that hero, and the record is cleared
		/// so a later call skips this part.
		/// </summary>
		public void ExitFusionResults()
		{
			this.RefreshFusionStats();
			if (!this.currentHeroId.IsEmpty()) {
				this.screenHandler.GoToScreen(ScreenType.HeroMenu, 0);
				this.screenHandler.GoToScreen(ScreenType.HeroFusion, true, 0, false);
				ScrollList list = metaClient.ObjectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<ScrollList>();
				RectTransform item = list.GetAddedItems.FirstOrDefault(delegate(RectTransform obj) {
					return obj.GetComponent<HeroElement>().HeroId == this.currentHeroId;
				});
				list.CenterToItem(item);
				this.currentHeroId = HeroId.Empty;
			}
			// Clears the large portrait and hides the gained and multiplier labels so the next
			// result starts from a hidden state.
			Transform heroPortrait = objectCache.GetCachedObject("Fusion.Result.HeroPortrait").transform;
			heroPortrait.DespawnChildren();
			objectCache.GetCachedObject("Fusion.Result.GainedExperience").gameObject.SetActive(false);
			objectCache.GetCachedObject("Fusion.Result.ExperienceMultiplier").gameObject.SetActive(false);
		}

		/// <summary>
		/// During stage 0 a tap runs the game at five times speed until PlayFusionResults resets it
		/// to 1; during stage 1 it sets the skip flag; at -1 it does nothing.
		/// </summary>
		public void SkipResults()
		{
			if (this.resultsStage == 0) {
				Time.timeScale = 5;
			}
			else if (this.resultsStage == 1) {
				this.skipResults = true;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Shows the hero before the fusion. The starting level is the current level minus
		/// levelsGained, for example 7 - 2 = 5, and the experience, meter and old stat values are
		/// read for that level.
		/// </summary>
		private void InitFusionResultScreen(HeroFusionEvent fusionEvent)
		{
			HeroId heroId = fusionEvent.HeroId;
			int initialExperience = fusionEvent.InitialExperience;
			int levelsGained = fusionEvent.LevelsGained;

			HeroHandler heroHandler = clientHandler.HeroHandler;

			objectCache.GetCachedObject("Fusion.Result.Background").GetComponent<Fader>().FadeTo("{0}".Format(metagame.GetHeroElements(heroId)));
			// The bottom panel, info panel, new values and arrows stay hidden until
			// PlayFusionResults reveals them.
			objectCache.GetCachedObject("Fusion.Result.BottomPanel").SetActive(false);
			objectCache.GetCachedObject("Fusion.Result.FusionInfo").SetActive(false);

			GameObject[] newValues = objectCache.GetGroupCache("Fusion.Result.NewValues");
			GameObject[] arrows = objectCache.GetGroupCache("Fusion.Result.Arrows");
			foreach (GameObject newValue in newValues) {
				newValue.SetActive(false);
			}
			foreach (GameObject arrow in arrows) {
				arrow.SetActive(false);
			}

			Transform heroPortrait = objectCache.GetCachedObject("Fusion.Result.HeroPortrait").transform;
			heroPortrait.DespawnChildren();
			RectTransform heroLayout = heroHandler.InstantiateHeroLayoutLarge(heroId, metagame.GetHeroData(heroId).Id, false);
			heroLayout.name = "HeroLargeUILayout";

			// The layout's animator is turned off before the layout is placed under the portrait.
			Animator heroLayoutAnim = heroLayout.GetComponent<Animator>();
			if (heroLayoutAnim != null) {
				heroLayoutAnim.enabled = false;
			}
			heroLayout.SetParent(heroPortrait, false);
			heroLayout.localScale = Vector3.one;
			heroLayout.GetComponent<UnityEngine.UI.LayoutElement>().ignoreLayout = false;

			SkeletonAnimator skeleton;
			// When the layout has a skeleton, its renderer is moved to the Default sorting layer
			// with order 5.
			if (heroLayout.TryFindComponentInChildren("Skeleton", out skeleton)) {
				Renderer skelRenderer = skeleton.GetComponent<Renderer>();
				skelRenderer.sortingLayerName = "Default";
				skelRenderer.sortingOrder = 5;
			}
			objectCache.GetCachedObject("Fusion.Result.HeroName").GetComponent<TextProxy>().Text = metagame.GetHeroName(heroId);
			objectCache.GetCachedObject("Fusion.Result.HeroDescription").GetComponent<Text>().text = metagame.GetHeroDescription(heroId);
			heroHandler.RefreshElement(objectCache.GetCachedObject("Fusion.Result.HeroElement").transform, heroId);
			int initialLevel = metagame.GetHeroLevel(heroId) - levelsGained;
			objectCache.GetCachedObject("Fusion.Result.Level").GetComponent<Text>().text = "Level {0}/{1}".Format(initialLevel, metagame.GetHeroMaxLevel(heroId));
			int requiredExperience = metagame.GetHeroLevelProgressionData(heroId, initialLevel).ExperienceRequired;
			objectCache.GetCachedObject("Fusion.Result.ExperienceRequired").GetComponent<Text>().text = "{0}/{1}".Format(initialExperience, requiredExperience);
			objectCache.GetCachedObject("Fusion.Result.ExperienceMeter").GetComponent<ProgressBar>().SetInstant(initialExperience, metagame.GetHeroLevelProgressionData(heroId, initialLevel).ExperienceRequired);

			GameObject[] oldValues = objectCache.GetGroupCache("Fusion.Result.OldValues");
			foreach (GameObject oldValue in oldValues) {
				// Each old value is picked by its parent's name; a parent with any other name is
				// left untouched.
				switch (oldValue.transform.parent.name) {
					case "Health":
						this.UpdateValue(oldValue.transform, metagame.GetHeroHealthAtLevel(heroId, initialLevel));
						break;
					case "Attack":
						this.UpdateValue(oldValue.transform, metagame.GetHeroAttackAtLevel(heroId, initialLevel));
						break;
					case "Defence":
						this.UpdateValue(oldValue.transform, metagame.GetHeroDefenceAtLevel(heroId, initialLevel));
						break;
					case "Recovery":
						this.UpdateValue(oldValue.transform, metagame.GetHeroRecoveryAtLevel(heroId, initialLevel));
						break;
				}
			}
		}

		private void UpdateValue(Transform transform, int value)
		{
			transform.GetComponent<Text>().text = value.ToString();
		}

		/// <summary>
		/// Changes a new value only when its displayed number differs, then shows it in the given
		/// colour and fires the sibling LevelUpEffect; the true result lets the caller show the
		/// arrow for that stat.
		/// </summary>
		private bool TryUpdateValue(Transform transform, int value, Color color)
		{
			Text text = transform.GetComponent<Text>();
			if (text.text != value.ToString()) {
				text.gameObject.SetActive(true);
				text.text = value.ToString();
				text.color = color;
				Animator transition = transform.parent.FindChild("LevelUpEffect").GetComponent<Animator>();
				transition.SetTrigger("LevelUp");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Stage 0 of the result animation. Builds the sacrifice copies, starts the fly-in and fuse
		/// coroutines, counts the base experience up per sacrifice, shows the multiplier, counts up
		/// the bonus and then hands over to PlayFusionResults.
		/// </summary>
		private IEnumerator FusionResultRoutine(HeroFusionEvent fusionEvent)
		{
			this.skipResults = false;
			this.resultsStage = 0;

			HeroHandler heroHandler = clientHandler.HeroHandler;
			Transform sacrifices = this.objectCache.GetCachedObject("Fusion.Result.Sacrifices").transform;
			GameObject sacrificeBase = this.objectCache.GetCachedObject("Fusion.Result.Sacrifice");
			this.currentSacrifices.Clear();
			this.currentSacrificeLayouts.Clear();
			// Each consumed hero gets a copy of the Sacrifice template holding a small hero layout
			// stretched to fill its Hero slot, placed at the template's position.
			foreach (HeroId fusionHeroId in fusionEvent.ConsumeHeroIds) {
				Transform sacrifice = Object.Instantiate(sacrificeBase).transform;
				HeroDataId heroDataId = this.metagame.GetHeroDataId(fusionHeroId);
				RectTransform heroLayout = heroHandler.InstantiateHeroLayoutSmall(fusionHeroId, heroDataId, true);
				heroLayout.name = "HeroUILayout";
				heroLayout.GetComponent<HeroElement>().InitElement(fusionHeroId, HeroElementFunctions.Collection);
				heroHandler.RefreshLayout(heroLayout);
				heroLayout.FindRecursiveBreadthFirst("PartyLeader").gameObject.SetActive(false);
				heroLayout.FindRecursiveBreadthFirst("PartyMember").gameObject.SetActive(false);
				heroLayout.FindRecursiveBreadthFirst("PartyCost").gameObject.SetActive(false);
				heroLayout.FindRecursiveBreadthFirst("OverlayEffects").gameObject.SetActive(true);
				heroLayout.SetParent(sacrifice.FindRecursiveBreadthFirst("Hero"), false);
				heroLayout.anchorMin = Vector2.zero;
				heroLayout.anchorMax = Vector2.one;
				heroLayout.sizeDelta = Vector2.zero;
				heroLayout.localScale = Vector3.one;
				sacrifice.SetParent(sacrifices, false);
				sacrifice.position = sacrificeBase.transform.position;
				this.currentSacrifices.Add(sacrifice);
				this.currentSacrificeLayouts.Add(heroLayout);
				yield return Coroutines.WaitIfLowFrameRate();
			}

			// Both counters restart at -1 so the two coroutines and the loop below wait for the
			// first SacrificeReady or FuseSacrifice call.
			this.currentSacrificeIndex = -1;
			this.currentFuseIndex = -1;
			Coroutines.Start(this.SacrificeFlyInRoutine());
			Coroutines.Start(this.SacrificeFuseRoutine());

			TextProxy gainedExperience = this.objectCache.GetCachedObject("Fusion.Result.GainedExperience").GetComponent<TextProxy>();
			Animator gainedExperienceAnim = gainedExperience.GetComponent<Animator>();
			// Experience before the success multiplier; 300 gained at multiplier 1.5 gives a base
			// of 200.
			float expGained = fusionEvent.ExperienceGained / fusionEvent.SuccessMultiplier;
			float cycleTime = 0;
			float cycleExp = 0;
			// Each sacrifice waits until FuseSacrifice has been called for it, then counts up to
			// its cumulative share; with a base of 200 and four sacrifices the targets are 50,
			// 100, 150 and 200.
			for (int i = 0; i < this.currentSacrificeLayouts.Count; i++) {
				while (this.currentFuseIndex < i) {
					yield return null;
				}
				Transform sacrificeLayout = this.currentSacrificeLayouts[i];
				sacrificeLayout.DespawnChildren();

				if (i == 0) {
					gainedExperience.gameObject.SetActive(true);
					gainedExperience.Text = "{0}".Format(Mathf.RoundToInt(cycleExp));
				}

				// Adding sacrificeExp per second means the step from 50 to 100 takes half a second
				// of game time; the sound and text update at most about every 0.05 seconds.
				float sacrificeExp = expGained / this.currentSacrificeLayouts.Count * (i + 1);
				cycleTime = 0;
				while (!this.skipResults && cycleExp < sacrificeExp) {
					yield return null;
					cycleTime += Time.deltaTime;
					cycleExp += sacrificeExp * Time.deltaTime;
					cycleExp = Mathf.Min(cycleExp, sacrificeExp);
					if (cycleTime > 0.05f) {
						MasterAudio.PlaySoundAndForget("FuseMeter");
						gainedExperience.Text = "{0}".Format(Mathf.RoundToInt(cycleExp));
						cycleTime = 0;
					}
				}
				// The label ends on the rounded exact target, so the last step of the count does
				// not leave a lower number on screen.
				gainedExperience.Text = "{0}".Format(Mathf.RoundToInt(sacrificeExp));
			}

			yield return StartCoroutine(this.WaitOrSkip(1));

			TextProxy expMultiplier = this.objectCache.GetCachedObject("Fusion.Result.ExperienceMultiplier").GetComponent<TextProxy>();
			expMultiplier.Text = "x {0}".Format(fusionEvent.SuccessMultiplier);
			expMultiplier.gameObject.SetActive(true);
			MasterAudio.PlaySoundAndForget("FuseMultiplier");

			yield return StartCoroutine(this.WaitOrSkip(0.5f));

			cycleTime = 0;
			cycleExp = expGained;
			// The bonus part from the multiplier is counted up at dif per second, so it takes
			// about one second of game time; 300 - 200 = 100 rises at 100 per second.
			float dif = fusionEvent.ExperienceGained - expGained;
			while (!this.skipResults && cycleExp < fusionEvent.ExperienceGained) {
				yield return null;
				cycleTime += Time.deltaTime;
				cycleExp += dif * Time.deltaTime;
				cycleExp = Mathf.Min(cycleExp, fusionEvent.ExperienceGained);
				if (cycleTime > 0.05f) {
					MasterAudio.PlaySoundAndForget("FuseMeter");
					gainedExperience.Text = "{0}".Format(Mathf.RoundToInt(cycleExp));
					cycleTime = 0;
				}
			}
			// The final label shows the exact gained value, not the rounded float.
			gainedExperience.Text = "{0}".Format(fusionEvent.ExperienceGained);
			gainedExperienceAnim.SetTrigger("Finish");

			yield return StartCoroutine(this.PlayFusionResults(fusionEvent));

		}

		/// <summary>
		/// Waits one frame, then for each copy waits until its animator is initialized before
		/// triggering FlyIn, with two seconds between copies.
		/// </summary>
		private IEnumerator SacrificeFlyInRoutine()
		{
			yield return null;
			for (int i = 0; i < this.currentSacrifices.Count; i++) {
				Transform sacrifice = this.currentSacrifices[i];
				Animator animator = sacrifice.GetComponent<Animator>();
				while (!animator.isInitialized) {
					yield return null;
				}
				animator.Rebind();
				animator.SetTrigger("FlyIn");
				MasterAudio.PlaySoundAndForget("FuseFly");

				yield return new WaitForSeconds(2);
			}
		}

		/// <summary>
		/// Waits for SacrificeReady for each copy, moves its hero layout into the sacrifice
		/// portrait and, one frame later, destroys the copy and plays the panel's Fuse animation.
		/// </summary>
		private IEnumerator SacrificeFuseRoutine()
		{
			GameObject heroPanel = this.objectCache.GetCachedObject("Fusion.Result.HeroPanel");
			GameObject sacrificePortrait = this.objectCache.GetCachedObject("Fusion.Result.SacrificePortrait");

			for (int i = 0; i < this.currentSacrifices.Count; i++) {
				while (this.currentSacrificeIndex < i) {
					yield return null;
				}
				Transform sacrifice = this.currentSacrifices[i];
				RectTransform heroLayout = sacrifice.FindRecursiveBreadthFirst("HeroUILayout").GetComponent<RectTransform>();
				Transform sacrificeParent = sacrificePortrait.transform.FindRecursiveBreadthFirst("Hero");
				// The layout is reparented before the copy is destroyed; left under the copy, it
				// would be destroyed together with it.
				heroLayout.SetParent(sacrificeParent, false);
				heroLayout.anchorMin = Vector2.zero;
				heroLayout.anchorMax = Vector2.one;
				heroLayout.sizeDelta = Vector2.zero;
				heroLayout.localScale = Vector3.one;
				sacrificeParent.FindRecursiveBreadthFirst("Hero").GetComponent<CanvasGroup>().alpha = 1;

				yield return null;

				Object.Destroy(sacrifice.gameObject);
				Animator animator = heroPanel.GetComponent<Animator>();
				animator.Rebind();
				animator.SetTrigger("Fuse");

				MasterAudio.PlaySoundAndForget("FuseGlow");
			}
		}

		/// <summary>
		/// Each call lets FusionResultRoutine move on to one more sacrifice.
		/// </summary>
		public void FuseSacrifice()
		{
			this.currentFuseIndex++;
		}

		/// <summary>
		/// Each call lets SacrificeFuseRoutine move on to one more sacrifice.
		/// </summary>
		public void SacrificeReady()
		{
			this.currentSacrificeIndex++;
		}

		/// <summary>
		/// Stage 1: empties the sacrifice area and reopens it for drops, puts time back to normal
		/// speed after a stage-0 tap, and plays the level bar filling once per level gained.
		/// </summary>
		public IEnumerator PlayFusionResults(HeroFusionEvent fusionEvent)
		{
			HeroId heroId = fusionEvent.HeroId;
			int initialExperience = fusionEvent.InitialExperience;
			int experienceGained = fusionEvent.ExperienceGained;
			int levelsGained = fusionEvent.LevelsGained;

			GameObject areaObj = objectCache.GetCachedObject("Fusion.TargetHero");
			areaObj = objectCache.GetCachedObject("Fusion.Sacrifices");
			DragTarget dragTarget = areaObj.GetComponent<DragTarget>();
			dragTarget.Clear();
			dragTarget.CanAdd = true;

			this.skipResults = false;
			this.resultsStage = 1;
			Time.timeScale = 1f;

			yield return StartCoroutine(this.WaitOrSkip(0.5f));

			this.objectCache.GetCachedObject("Fusion.Result.FusionInfo").SetActive(true);

			Animator lvlUpEffect = this.objectCache.GetCachedObject("Fusion.Result.ExperienceGain").transform.FindRecursiveBreadthFirst("LevelUpEffect").GetComponent<Animator>();

			int heroLevel = this.metagame.GetHeroLevel(heroId);
			int initialLevel = heroLevel - levelsGained;

			GameObject[] newValues = this.objectCache.GetGroupCache("Fusion.Result.NewValues");
			Text experienceText = this.objectCache.GetCachedObject("Fusion.Result.ExperienceRequired").GetComponent<Text>();
			Text levelText = this.objectCache.GetCachedObject("Fusion.Result.Level").GetComponent<Text>();
			ProgressBar experienceBar = this.objectCache.GetCachedObject("Fusion.Result.ExperienceMeter").GetComponent<ProgressBar>();
			// Runs levelsGained + 1 passes; a skip jumps to the last pass. Example: start 40 exp,
			// 150 gained, 100 needed at level 5 and 200 at level 6: pass 0 caps at 100, leaves 150
			// - 60 = 90 and levels up; pass 1 fills 0 to 90 of 200.
			for (int i = 0; i <= levelsGained; i++) {
				if (this.skipResults) {
					i = levelsGained;
				}
				int currentLevel = initialLevel + i;
				int maxLevel = this.metagame.GetHeroMaxLevel(heroId);
				int reqExperience = this.metagame.GetHeroLevelProgressionData(heroId, currentLevel).ExperienceRequired;
				int currentExperience = initialExperience + experienceGained;
				if (currentExperience >= reqExperience) {
					currentExperience = reqExperience;
					// Only the part used to fill this level is taken from the remaining
					// experience.
					experienceGained -= currentExperience - initialExperience;
				}
				
				if (!this.skipResults) {
					if (currentLevel < maxLevel) {
						// From the second pass on, the bar and text restart from zero for the new
						// level.
						if (i > 0) {
							experienceBar.SetInstant(0, 1);
							experienceText.text = "{0}/{1}".Format(0, reqExperience);
							yield return null;
						}
						
						float cycleTime = 0;
						float cycleExp = initialExperience;
						while (!skipResults && cycleExp < currentExperience) {
							yield return null;
							cycleTime += Time.deltaTime;
							// The fill rate equals the target amount per second, so each level
							// takes about one second of game time.
							cycleExp += currentExperience * Time.deltaTime;
							cycleExp = Mathf.Min(cycleExp, currentExperience);
							experienceBar.SetInstant(cycleExp, reqExperience);
							if (cycleTime > 0.05f) {
								MasterAudio.PlaySoundAndForget("FuseMeter");
								experienceText.text = "{0}/{1}".Format(Mathf.RoundToInt(cycleExp), reqExperience);
								cycleTime = 0;
							}
						}
						experienceBar.SetInstant(currentExperience, reqExperience);
						experienceText.text = "{0}/{1}".Format(currentExperience, reqExperience);
						
						// A skip during the fill leaves out this level's effects; the next pass
						// jumps to the final level.
						if (this.skipResults) {
							continue;
						}
					}
					else {
						experienceBar.SetInstant(1, 1);
						experienceText.text = "Max Level";
					}
				}
				else {
					if (currentLevel < maxLevel) {
						experienceBar.SetInstant(currentExperience, reqExperience);
						experienceText.text = "{0}/{1}".Format(currentExperience, reqExperience);
					}
					else {
						experienceBar.SetInstant(1, 1);
						experienceText.text = "Max Level";
					}
				}
				
				yield return null;
				
				// A filled bar below max level fires the level-up effect; the new stats are also
				// shown on a skipped final pass. The raised currentLevel is only used for display
				// and stat lookup.
				if (currentExperience >= reqExperience || (skipResults && i == levelsGained)) {
					if (currentExperience >= reqExperience && currentLevel < maxLevel) {
						lvlUpEffect.SetTrigger("LevelUp");
						MasterAudio.PlaySoundAndForget("FuseLevelUp");
						currentLevel += 1;
					}
					
					foreach (GameObject newValue in newValues) {
						this.UpdateNewValue(newValue, heroId, currentLevel);
					}
					
					// The shown level never exceeds the maximum.
					levelText.text = "Level " + "{0}/{1}".Format(Mathf.Min(currentLevel, maxLevel), maxLevel);
					yield return StartCoroutine(this.WaitOrSkip(0.5f));
				}
				
				// After the first pass, each new level starts from zero experience.
				if (i == 0) {
					initialExperience = 0;
				}
			}

			this.objectCache.GetCachedObject("Fusion.Result.BottomPanel").SetActive(true);

			// Back to the idle stage, so later taps do nothing until the next result.
			this.resultsStage = -1;
			this.skipResults = false;
		}

		/// <summary>
		/// Waits the given seconds in scaled time, so a 5x time scale shortens it, and stops early
		/// after any frame in which the skip flag is set.
		/// </summary>
		private IEnumerator WaitOrSkip(float time)
		{
			float elapsedTime = 0;
			while (elapsedTime < time) {
				elapsedTime += Time.deltaTime;
				yield return null;
				if (this.skipResults) {
					yield break;
				}
			}
		}

		/// <summary>
		/// Updates one new value for the given level and, only when the number changed, shows the
		/// arrows whose parent has the same stat name.
		/// </summary>
		private void UpdateNewValue(GameObject newValue, HeroId heroId, int level)
		{
			GameObject[] arrows = this.objectCache.GetGroupCache("Fusion.Result.Arrows");
			switch (newValue.transform.parent.name) {
				case "Health":
					if (TryUpdateValue(newValue.transform, this.metagame.GetHeroHealthAtLevel(heroId, level), Color.green)) {
						foreach (GameObject arrow in arrows) {
							if (arrow.transform.parent.name == "Health") {
								arrow.SetActive(true);
							}
						}
					}
					break;
				case "Attack":
					if (TryUpdateValue(newValue.transform, this.metagame.GetHeroAttackAtLevel(heroId, level), Color.green)) {
						foreach (GameObject arrow in arrows) {
							if (arrow.transform.parent.name == "Attack") {
								arrow.SetActive(true);
							}
						}
					}
					break;
				case "Defence":
					if (TryUpdateValue(newValue.transform, this.metagame.GetHeroDefenceAtLevel(heroId, level), Color.green)) {
						foreach (GameObject arrow in arrows) {
							if (arrow.transform.parent.name == "Defence") {
								arrow.SetActive(true);
							}
						}
					}
					break;
				case "Recovery":
					if (TryUpdateValue(newValue.transform, this.metagame.GetHeroRecoveryAtLevel(heroId, level), Color.green)) {
						foreach (GameObject arrow in arrows) {
							if (arrow.transform.parent.name == "Recovery") {
								arrow.SetActive(true);
							}
						}
					}
					break;
			}
		}

		#endregion
		
		#region Contstructors
		
		public FusionClient()
		{
		}

		#endregion
	}
}
