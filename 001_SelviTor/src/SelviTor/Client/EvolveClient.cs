/*
 * Runs the hero evolve screen and the evolve result screen. Init attaches an EventProxy to the
 * result screen so that pointer events there reach this component. PostInit then registers a setup
 * routine that fills the object cache, wires the screen's enable and disable callbacks, and hooks
 * up the evolve button. Opening the evolve screen starts an asynchronous rebuild of the gold cost,
 * the material slots and the current and next-form layouts. previewId is the shared token that
 * tells an outdated rebuild to stop at its next check. ShowEvolveResults switches to the result
 * screen, builds before and after portraits and starts the animation; a tap during playback fires
 * Skip, and the OK button leaves the screen and opens hero info.
 */
using SelviTor.Engine;
using SelviTor.Engine.Config;
using SelviTor.UI;
using SelviTor.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

namespace SelviTor.Client
{
	public class EvolveClient : ClientBase, IPointerDownHandler
	{
		/// <summary>
		/// Set in Init. Most of the properties below reach the handlers through it, so they need
		/// Init to have run first.
		/// </summary>
		private MetaClient metaClient;
		/// <summary>
		/// Hero whose evolve info is shown or being built, or Empty while the screen is closed.
		/// Each rebuild routine compares its own hero with this to find out whether it has been
		/// superseded.
		/// </summary>
		private HeroId previewId = HeroId.Empty;
		/// <summary>
		/// Hero shown on the result screen. ExitEvolveResults consumes it and sets it back to
		/// Empty, and PlayRarityEffect does nothing while it is Empty.
		/// </summary>
		private HeroId evolveResultId = HeroId.Empty;
		/// <summary>
		/// Becomes true once result playback starts; OnPointerDown skips only while it is true.
		/// </summary>
		private bool resultsRunning;
		/// <summary>
		/// Raised by SkipResults and cleared when playback starts; WaitOrSkip polls it to end its
		/// wait early.
		/// </summary>
		private bool skipResults;

		private ClientHandler clientHandler {
			get { return metaClient.ClientHandler; }
		}

		private ScreenHandler screenHandler {
			get {
				// Falls back to the shared ClientHandler instance, so the screen handler can be
				// reached before Init assigns metaClient.
				return (metaClient != null)? clientHandler.ScreenHandler : ClientHandler.Instance.ScreenHandler;
			}
		}

		private IGame gameEngine {
			get { return clientHandler.GameEngine; }
		}

		private IMetagame metagame {
			get { return gameEngine.Metagame; }
		}

		/// <summary>
		/// Order matters here: the base init runs first, and metaClient is assigned before the
		/// proxy setup and PostInit use clientHandler.
		/// </summary>
		public IEnumerator Init(MetaClient metaClient)
		{
			yield return Coroutines.Start(base.Init());
			this.metaClient = metaClient;

			// add event proxy to evolve result screen
			var evolveResultScreen = screenHandler.GetScreen(ScreenType.HeroEvolveResult).gameObject;
			// The proxy forwards events received by the result screen to this component, which is
			// how OnPointerDown sees taps on that screen.
			var eventProxy = evolveResultScreen.AddComponent<EventProxy>();
			eventProxy.TargetComponent = this;

			yield return Coroutines.Start(PostInit());
		}

		protected override IEnumerator PostInit()
		{
			yield return Coroutines.Start(base.PostInit());
			// Hands evolve screen setup to the screen handler, which runs the routine when it
			// initializes that screen.
			screenHandler.AddInitializationRoutine(ScreenType.HeroEvolve, EvolveInitializationRoutine());
		}

		protected override IEnumerator RefreshObjectCache()
		{
			yield return Coroutines.Start(base.RefreshObjectCache());

			var screen = screenHandler.GetScreen(ScreenType.HeroEvolveResult);
			var oCI = screen.GetComponent<ObjectCacheInstance>();
			// Outside play mode, or when the screen has a serialized cache, the serialized cache
			// is deserialized instead; with no cache attached it is rebuilt in either mode.
			if (Application.isPlaying || oCI == null) {
				if (oCI == null || oCI.IsCacheEmpty) {
					yield return Coroutines.Start(RefreshEvolveResultCache());
					yield break;
				}
			}

			// Reached when a non-empty serialized cache exists, or outside play mode whenever a
			// cache component is attached.
			DeserializeCache(oCI.SerializedCache);
		}

		protected override void AddButtonListeners()
		{
			// This key exists only after RefreshEvolveResultCache or the deserialized cache has
			// filled the cache.
			var okButton = objectCache.GetCachedObject("Evolve.Result.OKButton").GetComponent<Button>();
			// Leaving the results through this button or through the back action both run
			// ExitEvolveResults.
			clientHandler.SetBackListener(okButton, 200, delegate {
				ExitEvolveResults();
			});
		}

		private IEnumerator EvolveInitializationRoutine()
		{
			clientHandler.UpdateLoadMessage(Str.Format("Initializing Evolve Screen..."));
			yield return null;

			var screen = screenHandler.GetScreen(ScreenType.HeroEvolve);
			var oCI = screen.GetComponent<ObjectCacheInstance>();
			// Unlike the result screen, outside play mode nothing is cached for this screen.
			if (Application.isPlaying) {
				if (oCI == null || oCI.IsCacheEmpty) {
					yield return Coroutines.Start(RefreshEvolveCache());
				} else {
					DeserializeCache(oCI.SerializedCache);
				}
			}

			// On leaving the screen, list dragging is restored and the shown layouts are
			// despawned. Clearing previewId makes any rebuild still running stop at its next
			// check.
			screen.AddPreDisableCallback(new Action[] {
				delegate {
					this.metaClient.ObjectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<DragableList>().CanDrag = true;
					ExitEvolveScreen();
				}
			});

			screen.AddEnableCallback (new Action[] {
				delegate {
					// Each time the screen opens, the hero list is locked, the info is refreshed
					// for the selected hero, list states are reset and the menu title is set.
					this.metaClient.ObjectCache.GetCachedObject("HeroMenu.HeroList").GetComponent<DragableList>().CanDrag = false;
					RefreshEvolveInfo();
					RefreshHeroListStates();
					this.metaClient.ObjectCache.GetCachedObject("HeroMenu.Title").GetComponent<TextProxy>().Text = "Evolve";
				}
			});

			var evolveButton = objectCache.GetCachedObject("Evolve.EvolveButton").GetComponent<Button>();
			evolveButton.onClick.AddListener(delegate {
				TryEvolve();
			});

			yield return null;
		}

		/// <summary>
		/// Walks every descendant, inactive ones included, and offers each one to the cache under
		/// the listed names with the "Evolve." prefix, so a child named Gold becomes Evolve.Gold.
		/// In play mode it reports progress and may yield: with 200 transforms, the message reads
		/// about 25% after the 50th.
		/// </summary>
		public IEnumerator RefreshEvolveCache() 
		{
			var screen = screenHandler.GetScreen(ScreenType.HeroEvolve);
			var screenTransform = screen.transform;
			Transform[] transforms = screenTransform.GetComponentsInChildren<Transform>(true);

			int index = 0;
			int count = transforms.Length;

			foreach (Transform transform in transforms) {
				cache.TryAddToCache(transform, "EvolveUI", "Evolve.");
				cache.TryAddToCache(transform, "MaterialSlots", "Evolve.");
				cache.TryAddToCache(transform, "PreviewHero", "Evolve.");
				cache.TryAddToCache(transform, "CurrentHero", "Evolve.");
				cache.TryAddToCache(transform, "Stars", "Evolve.");
				cache.TryAddToCache(transform, "FinalForm", "Evolve.");
				cache.TryAddToCache(transform, "Gold", "Evolve.");
				cache.TryAddToCache(transform, "EvolveButton", "Evolve.");
				cache.TryAddToCache(transform, "Loading", "Evolve.");

				index++;
				if (Application.isPlaying) {
					clientHandler.UpdateLoadMessage(Str.Format("Refreshing Evolve Object Cache... {0:P0}", (float)index / (float)count));
					yield return Coroutines.WaitIfLowFrameRate();
				}
			}
		}

		/// <summary>
		/// Does the same scan for the result screen with the "Evolve.Result." prefix, so OKButton
		/// is cached as Evolve.Result.OKButton.
		/// </summary>
		public IEnumerator RefreshEvolveResultCache() 
		{
			var screen = screenHandler.GetScreen(ScreenType.HeroEvolveResult);
			var screenTransform = screen.transform;
			Transform[] transforms = screenTransform.GetComponentsInChildren<Transform>(true);

			int index = 0;
			int count = transforms.Length;

			foreach (Transform transform in transforms) {
				cache.TryAddToCache(transform, "Content", "Evolve.Result.");
				cache.TryAddToCache(transform, "Background", "Evolve.Result.");
				cache.TryAddToCache(transform, "HeroPortrait", "Evolve.Result.");
				cache.TryAddToCache(transform, "NextHeroPortrait", "Evolve.Result.");
				cache.TryAddToCache(transform, "HeroName", "Evolve.Result.");
				cache.TryAddToCache(transform, "CharacterText", "Evolve.Result.");
				cache.TryAddToCache(transform, "RarityEffects", "Evolve.Result.");
				cache.TryAddToCache(transform, "OKButton", "Evolve.Result.");

				index++;
				if (Application.isPlaying) {
					clientHandler.UpdateLoadMessage(Str.Format("Refreshing Evolve Result Object Cache... {0:P0}", (float)index / (float)count));
					yield return Coroutines.WaitIfLowFrameRate();
				}
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			// Taps outside the result screen, or before playback has started, are ignored.
			if (screenHandler.CurrentScreen == ScreenType.HeroEvolveResult && resultsRunning) {
				SkipResults();
			}
		}

		public void RefreshHeroListStates()
		{
			metaClient.ResetHeroListStates();
		}

		public void ExitEvolveScreen()
		{
			ResetEvolveInfo();
			previewId = HeroId.Empty;
		}

		public void RefreshEvolveInfo()
		{
			// Rebuilds only when nothing is shown yet or the selected hero has changed.
			// Re-selecting the same hero while the screen is open keeps the existing layouts.
			if (previewId.IsEmpty() || previewId != metaClient.currentHeroId) {
				RefreshEvolveInfo(metaClient.currentHeroId);
			}
		}

		public void RefreshEvolveInfo(HeroId heroId)
		{
			// The routine is started and not awaited, so several can overlap. The previewId checks
			// make all but the latest one stop.
			Coroutines.Start(RefreshEvolveInfoRoutine(heroId));
		}

		/// <summary>
		/// Builds in stages separated by frame yields and a 0.2 second wait. After the stages it
		/// checks that heroId still equals previewId and drops the remaining work if another hero
		/// was selected or the screen was closed. An empty id does nothing and leaves the previous
		/// content in place.
		/// </summary>
		private IEnumerator RefreshEvolveInfoRoutine(HeroId heroId)
		{
			if (heroId.IsEmpty()) {
				yield break;
			}
			// Claiming previewId first means any older routine still running will see a mismatch
			// and stop.
			previewId = heroId;
			var heroHandler = clientHandler.HeroHandler;
			var player = metagame.Player;

			// Start loading
			ObjectCache.GetCachedObject("Evolve.Loading").gameObject.SetActive(true);

			objectCache.GetCachedObject("Evolve.FinalForm").SetActive(false);
			var currentHero = objectCache.GetCachedObject("Evolve.CurrentHero").transform;
			var previewHero = objectCache.GetCachedObject("Evolve.PreviewHero").transform;
			ResetEvolveInfo();

			metaClient.RefreshStars(objectCache.GetCachedObject("Evolve.Stars").transform, metagame.GetHeroStars(heroId));

			int evolveCost = metagame.GetHeroEvolveCost(heroId);
			var goldObj = objectCache.GetCachedObject("Evolve.Gold");
			var goldText = goldObj.GetComponent<TextProxy>();
			goldText.Text = Str.Format("{0}", evolveCost);
			// Shows red when the player cannot afford the cost: a cost of 500 with 300 gold is
			// red, while equal cost and gold stays white.
			if (evolveCost > player.Gold) {
				goldText.Color = Color.red;
			} else {
				goldText.Color = Color.white;
			}

			if (heroId != previewId) {
				yield break;
			}
			yield return null;

			RefreshEvolveMaterials(heroId);

			yield return new WaitForSeconds(0.2f);

			if (heroId != previewId) {
				yield break;
			}
			yield return null;

			// The current form uses the hero's real id. Its Animator is disabled so the layout
			// stays static inside the evolve UI.
			var currentLayout = heroHandler.InstantiateHeroLayoutLarge(heroId, metagame.GetHeroDataId(heroId), true, "Default", -10);
			var animator = currentLayout.GetComponent<Animator>();
			if (animator != null) {
				animator.enabled = false;
			}
			currentLayout.GetComponent<LayoutElement>().ignoreLayout = false; // enable layout element
			currentLayout.name = "HeroLargeUILayout";
			currentLayout.SetParent(currentHero, false);

			var evolveUI = objectCache.GetCachedObject("Evolve.EvolveUI");
			animator = evolveUI.GetComponent<Animator>();

			// if no next form is found - hero needs no evolution - show only current hero layout 
			HeroDataId evolveDataId = null;
			// For a hero with no next form, the cost is hidden, the button is disabled and
			// FinalForm is shown. The EvolveUI animator is rebound and stopped instead of played.
			if (!metagame.TryGetHeroNextFormData(heroId, out evolveDataId)) {
				objectCache.GetCachedObject("Evolve.FinalForm").SetActive(true);
				goldObj.SetActive(false);
				var evolveButton = objectCache.GetCachedObject("Evolve.EvolveButton").GetComponent<Button>();
				evolveButton.interactable = false;
				if (heroId != previewId) {
					yield break;
				}
				yield return null;

				animator.Rebind();
				animator.enabled = false;
				ObjectCache.GetCachedObject("Evolve.Loading").gameObject.SetActive(false);
				yield break;
			}

			// else if next form has been found, show current and next form layout
			goldObj.SetActive(true);
			var evolveButton2 = objectCache.GetCachedObject("Evolve.EvolveButton").GetComponent<Button>();
			evolveButton2.interactable = true;

			// The suffix gives the preview layout its own client id, so "hero12" becomes
			// "hero12_Evolved" and does not clash with the current form's layout.
			HeroId evolveClientId = (HeroId)((string)heroId + "_Evolved");
			var evolvedLayout = heroHandler.InstantiateHeroLayoutLarge(evolveClientId, evolveDataId, true, "Default", -11);
			animator = evolvedLayout.GetComponent<Animator>();
			if (animator != null) {
				animator.enabled = false;
			}
			evolvedLayout.GetComponent<LayoutElement>().ignoreLayout = false; // enable layout element
			evolvedLayout.name = "HeroLargeUILayout";
			evolvedLayout.SetParent(previewHero, false);

			// Stop loading
			if (heroId != previewId) {
				yield break;
			}
			yield return null;
			// The EvolveUI animator is enabled and rebound only after both layouts are parented,
			// so its animation starts from the initial state over the finished content.
			animator = evolveUI.GetComponent<Animator>();
			animator.enabled = true;
			animator.Rebind();
			ObjectCache.GetCachedObject("Evolve.Loading").gameObject.SetActive(false);

			yield return null;
			System.GC.Collect();
			yield return null;
		}

		/// <summary>
		/// Despawns both layout containers and rebinds the EvolveUI animator to reset it. It runs
		/// before each rebuild and when the screen is left.
		/// </summary>
		private void ResetEvolveInfo()
		{
			var currentHeroPreview = objectCache.GetCachedObject("Evolve.CurrentHero").transform;
			currentHeroPreview.DespawnChildren();
			var previewHero = objectCache.GetCachedObject("Evolve.PreviewHero").transform;
			previewHero.DespawnChildren();
			var evolveUI = objectCache.GetCachedObject("Evolve.EvolveUI");
			var animator = evolveUI.GetComponent<Animator>();
			animator.Rebind();
		}

		private void RefreshEvolveMaterials(HeroId heroId)
		{
			var heroHandler = clientHandler.HeroHandler;
			var materialIds = metagame.GetHeroData(heroId).EvolveMaterialIds;
			Transform materialSlots = objectCache.GetCachedObject("Evolve.MaterialSlots").transform;
			// There are five fixed slots, Slot1 to Slot5, and slot i shows material i-1. With two
			// materials, slots 1 and 2 are filled, and slots 3 to 5 have their wire and amount
			// hidden.
			for (int i = 1; i <= 5; i++) {
				var slot = materialSlots.FindChild(Str.Format("Slot{0}", i));
				var hero = slot.FindRecursive("Hero");
				hero.DespawnChildren();

				if ((i - 1) < materialIds.Length) {
					var materialId = materialIds[i - 1];
					var heroLayout = heroHandler.InstantiateHeroLayoutSmall(HeroId.Empty, materialId, true);
					heroLayout.transform.SetParent(hero, false);
					heroLayout.anchorMin = new Vector2(0.0f, 0.0f);
					heroLayout.anchorMax = new Vector2(1.0f, 1.0f);
					heroLayout.transform.localScale = Vector3.one;
					heroLayout.anchoredPosition = Vector2.zero;
					heroLayout.sizeDelta = Vector2.zero;
					// The small layout keeps only its portrait: the element, stars and level parts
					// are turned off.
					heroLayout.FindRecursiveBreadthFirst("Element").gameObject.SetActive(false);
					heroLayout.FindRecursiveBreadthFirst("Stars").gameObject.SetActive(false);
					heroLayout.FindRecursiveBreadthFirst("Level").gameObject.SetActive(false);

					var count = metagame.EvolveMaterialsOwned(heroId, materialId);
					var countCounts = metagame.GetHeroData(heroId).EvolveMaterialCounts;
					// The required count defaults to 1 when the counts array is shorter than the
					// materials array. Owning 1 of 3 shows "1/3" in red with the wire off; 3 of 3
					// shows green with the wire on.
					var ofCount = 1;
					if (countCounts.Length > i - 1) {
						ofCount = countCounts[i - 1];
					}
					string text = Str.Format("{0}/{1}", count, ofCount);
					Transform amount = slot.FindRecursive("Amount");
					GameObject amountObj = amount.gameObject;
					amountObj.SetActive(true);
					Text amountText = amountObj.GetComponent<Text>();
					amountText.text = text;
					if (count < ofCount) {
						amountText.color = Color.red;
						slot.FindRecursive("WireActive").gameObject.SetActive(false);
					} else {
						amountText.color = Color.green;
						slot.FindRecursive("WireActive").gameObject.SetActive(true);
					}
				} else {
					slot.FindRecursive("WireActive").gameObject.SetActive(false);
					var amount = slot.FindRecursive("Amount");
					amount.gameObject.SetActive(false);
				}
			}
		}

		private void EnableSilhouette(RectTransform heroLayout, bool enable)
		{
			heroLayout.FindRecursive("MainImage").gameObject.SetActive(!enable);
			heroLayout.FindRecursive("Silhouette").gameObject.SetActive(enable);
		}

		/// <summary>
		/// Asks the engine to evolve the selected hero, then sends the not-evolvable notification
		/// if the metagame reports no next form. The result screen is opened through
		/// ShowEvolveResults, not here.
		/// </summary>
		public void TryEvolve()
		{
			if (metaClient.currentHeroId.IsEmpty()) {
				return;
			}

			// evolve hero in engine
			gameEngine.TryEvolve(metaClient.currentHeroId);

			HeroDataId evolveGaugeData;
			bool evolvable = metagame.TryGetHeroNextFormData(metaClient.currentHeroId, out evolveGaugeData);
			if (!evolvable) {
				clientHandler.SendNotification((NotificationDataId)"Evolve_HeroNotEvolvable");
				return;
			}
		}

		/// <summary>
		/// The screen switch comes first. evolveResultId is then set before playback starts, so the
		/// exit and rarity effects act on this hero.
		/// </summary>
		public void ShowEvolveResults(HeroId heroId, HeroData previousFormData)
		{
			screenHandler.GoToScreen(ScreenType.HeroEvolveResult, 0.1f);
			InitEvolveResultScreen(heroId, previousFormData);
			evolveResultId = heroId;
			StartCoroutine(PlayEvolveResults(heroId));
		}

		/// <summary>
		/// Hero info opens only once per result, because evolveResultId is cleared here. Both
		/// portraits are then despawned and the rarity effects hidden for the next evolve.
		/// </summary>
		public void ExitEvolveResults()
		{
			// open hero info on click screen exit
			if (!evolveResultId.IsEmpty()) {
				metaClient.OpenHeroInfo(evolveResultId);
				evolveResultId = HeroId.Empty;
			}

			var prevPortrait = objectCache.GetCachedObject("Evolve.Result.HeroPortrait").transform;
			prevPortrait.DespawnChildren();
			var newPortrait = objectCache.GetCachedObject("Evolve.Result.NextHeroPortrait").transform;
			newPortrait.DespawnChildren();
			objectCache.GetCachedObject("Evolve.Result.RarityEffects").SetActive(false);
		}

		public void SkipResults()
		{
			// Sets the flag and fires the Skip trigger on the content Animator; what Skip does is
			// left to that animator's controller.
			skipResults = true;
			var cachedAnimator = objectCache.GetCachedObject("Evolve.Result.Content").GetComponent<Animator>();
			cachedAnimator.SetTrigger("Skip");
		}

		/// <summary>
		/// The old portrait comes from previousFormData, while the new one reads the hero's current
		/// data. This relies on the engine having already applied the evolution.
		/// </summary>
		private void InitEvolveResultScreen(HeroId heroId, HeroData previousFormData) 
		{
			GameObject resultContent = objectCache.GetCachedObject("Evolve.Result.Content");
			resultContent.SetActive(true);

			var background = objectCache.GetCachedObject("Evolve.Result.Background");
			var backgroundFader = background.GetComponent<Fader>();
			// The background fades to a target named by the hero's elements formatted as a string.
			backgroundFader.FadeTo(Str.Format("{0}", metagame.GetHeroElements(heroId)));

			var prevPortrait = objectCache.GetCachedObject("Evolve.Result.HeroPortrait").transform;
			ClientUtils.InstantiatePortrait(heroId, previousFormData.Id, prevPortrait, PortraitSize.Medium, "Default");
			var newPortrait = objectCache.GetCachedObject("Evolve.Result.NextHeroPortrait").transform;
			ClientUtils.InstantiatePortrait(heroId, metagame.GetHeroData(heroId).Id, newPortrait, PortraitSize.Medium, "Default");
		}

		/// <summary>
		/// Waits one frame after the screen switch before starting. A stale Skip trigger is reset
		/// before the rebind, so an earlier tap cannot cut the new playback short.
		/// </summary>
		private IEnumerator PlayEvolveResults(HeroId heroId)
		{
			yield return null;

			resultsRunning = true;

			GameObject characterText = objectCache.GetCachedObject("Evolve.Result.CharacterText");
			characterText.GetComponent<Text>().text = metagame.GetHeroDescription(heroId);

			GameObject content = objectCache.GetCachedObject("Evolve.Result.Content");
			var animator = content.GetComponent<Animator>();
			animator.ResetTrigger("Skip");
			animator.Rebind();
			animator.SetTrigger("Evolve");

			MasterAudio.PlaySoundAndForget("HeroEvolve");
			skipResults = false;

			yield return null;
		}

		/// <summary>
		/// Fires the trigger named after the hero's rarity formatted as a string. It does nothing
		/// once ExitEvolveResults has cleared evolveResultId.
		/// </summary>
		public void PlayRarityEffect()
		{
			if (evolveResultId.IsEmpty()) {
				return;
			}

			GameObject rarityObj = objectCache.GetCachedObject("Evolve.Result.RarityEffects");
			rarityObj.SetActive(true);
			var rarityAnimator = rarityObj.GetComponent<Animator>();
			HeroRarity rarity = metagame.GetHeroRarity(evolveResultId);
			rarityAnimator.SetTrigger(Str.Format("{0}", rarity));
		}

		/// <summary>
		/// Waits up to the given number of seconds, measured by Time.time, and checks skipResults
		/// after each frame. Starting at Time.time 10 with a time of 2, it runs until 12 unless
		/// skipResults is set first.
		/// </summary>
		private IEnumerator WaitOrSkip(float time)
		{
			float startTime = Time.time;
			while (Time.time < startTime + time) {
				yield return null;
				if (skipResults) {
					yield break;
				}
			}
		}
	}
}
