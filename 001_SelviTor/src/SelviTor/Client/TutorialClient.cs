/*
 * Runs the client side of onboarding and the tutorial: skipping the intro, entering and checking a
 * player name through the game engine, picking a first hero from a snapping scroll list, locking
 * menu buttons per tutorial stage, and showing chains of tutorial slides. Init must run first
 * because it stores metaClient, and every accessor property reaches the engine and handlers
 * through it. PostInit reads objects that RefreshObjectCache registers under screen-prefixed keys,
 * so those cache entries must exist by then. OpenSlide, its coroutine, NextSlide and
 * CloseCurrentTutorialSlide share the current slide id, two dictionaries of spawned objects keyed
 * by slide id, per-screen pending slides and accumulated disable callbacks. Whether a slide has
 * been shown persists through EngineUtils under a "Tutorial.{id}" key.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using SelviTor.UI;
using SelviTor.Utility;
using SelviTor.Engine;
using SelviTor.Engine.Impl;
using SelviTor.Engine.Config;
using SelviTor.Client.Battle;
using Str = SelviTor.Utility.Str;

namespace SelviTor.Client {

	public class TutorialClient : ClientBase {

		#region Fields / Properties

		/// <summary>
		/// Set by Init. Every accessor below goes through it, so they fail until Init has stored
		/// it.
		/// </summary>
		MetaClient metaClient;

		/// <summary>
		/// Hero of the last item the selection list snapped to. SelectInitialHero sends this value
		/// to the engine, so it is still Empty if no snap has happened.
		/// </summary>
		HeroDataId currentHeroDataId = HeroDataId.Empty;

		/// <summary>
		/// Slide currently shown, or Empty when none. OpenSlideRoutine sets it and
		/// CloseCurrentTutorialSlide resets it.
		/// </summary>
		TutorialSlideDataId currentTutorialSlideId = TutorialSlideDataId.Empty;

		/// <summary>
		/// Spawned slide overlays by slide id. Closing removes the entry and fires the overlay's
		/// Close animator trigger.
		/// </summary>
		Dictionary<TutorialSlideDataId, RectTransform> currentSlides = new Dictionary<TutorialSlideDataId, RectTransform>();

		/// <summary>
		/// Speech bubble or dialogue object spawned for a slide, at most one per slide id.
		/// </summary>
		Dictionary<TutorialSlideDataId, RectTransform> currentDialogue = new Dictionary<TutorialSlideDataId, RectTransform>();

		/// <summary>
		/// At most one waiting slide per screen. A later OpenSlide for the same screen replaces the
		/// earlier entry, and TryGetPendingSlide removes the entry it returns.
		/// </summary>
		Dictionary<ScreenType, TutorialSlideDataId> pendingScreenActivatedSlides = new Dictionary<ScreenType, TutorialSlideDataId>();

		/// <summary>
		/// Disable callbacks gathered across a chain of slides. They run once, when a slide with no
		/// next slide closes, and the field is then cleared.
		/// </summary>
		Action[] currentDisableCallbacks;

		/// <summary>
		/// These accessors resolve on every read, so they always reflect whatever metaClient
		/// currently holds.
		/// </summary>
		ClientHandler clientHandler {
			get {
				return metaClient.ClientHandler;
			}
		}

		BattleClient battleClient {
			get {
				return clientHandler.BattleClient;
			}
		}

		IGame gameEngine {
			get {
				return clientHandler.GameEngine;
			}
		}


		IMetagame metagame {
			get {
				return gameEngine.Metagame;
			}
		}

		#endregion


		#region Initialization

		/// <summary>
		/// Base initialisation runs before metaClient is stored. PostInit runs after it, because it
		/// needs clientHandler, which goes through metaClient.
		/// </summary>
		public IEnumerator Init(MetaClient metaClient) {

			yield return Coroutines.Start(base.Init());

			this.metaClient = metaClient;

			yield return Coroutines.Start(PostInit());
		}

		/// <summary>
		/// The hero list is filled first. The accept button then starts non-interactable, so no
		/// name can be accepted until HandleCheckPlayerName reports a valid one.
		/// </summary>
		protected override IEnumerator PostInit() {

			yield return Coroutines.Start(base.PostInit());

			yield return Coroutines.Start(InitInitialHeroSelection());

			CanvasGroup button = objectCache.GetCachedObject("PlayerCreation.AcceptButton").GetComponent<CanvasGroup>();
			button.interactable = false;

		}

		/// <summary>
		/// Walks each screen's full hierarchy, including inactive children, and registers named
		/// transforms with a screen prefix. The keys read elsewhere, such as
		/// "PlayerCreation.AcceptButton", combine that prefix and the child name.
		/// </summary>
		protected override IEnumerator RefreshObjectCache() {

			yield return Coroutines.Start(base.RefreshObjectCache());

			// Yields between screens when the frame rate is low, spreading the hierarchy walks
			// over several frames.
			yield return Coroutines.WaitIfLowFrameRate();

			ScreenHandler screenHandler = clientHandler.ScreenHandler;

			UIScreen screen = screenHandler.GetScreen(ScreenType.Intro);
			Transform screenTransform = screen.transform;
			Transform[] transforms = screenTransform.GetComponentsInChildren<Transform>(true);
			foreach (Transform transform in transforms) {
				objectCache.TryAddToCache(transform, "SkipButton", "Intro.");
			}

			yield return Coroutines.WaitIfLowFrameRate();

			screen = screenHandler.GetScreen(ScreenType.PlayerCreation);
			screenTransform = screen.transform;
			transforms = screenTransform.GetComponentsInChildren<Transform>(true);
			foreach (Transform transform in transforms) {
				objectCache.TryAddToCache(transform, "Content", "PlayerCreation.");
				objectCache.TryAddToCache(transform, "AcceptButton", "PlayerCreation.");
				objectCache.TryAddToCache(transform, "PlayerNameInput", "PlayerCreation.");
				objectCache.TryAddToCache(transform, "ValidText", "PlayerCreation.");
			}

			// The invalid-name message stays hidden until a check reports a non-empty invalid
			// name.
			objectCache.GetCachedObject("PlayerCreation.ValidText").SetActive(false);

			screen = screenHandler.GetScreen(ScreenType.InitialHeroSelection);
			// Each time the hero selection screen is enabled, the list recentres on its first item
			// through the parameterless RefreshSelectedHero.
			screen.AddEnableCallback(new Action[] { () => {
					RefreshSelectedHero();
				}
			}, false);

			screenTransform = screen.transform;
			transforms = screenTransform.GetComponentsInChildren<Transform>(true);
			foreach (Transform transform in transforms) {
				objectCache.TryAddToCache(transform, "Content", "InitialHeroSelection.");
				objectCache.TryAddToCache(transform, "HeroName", "InitialHeroSelection.");
				objectCache.TryAddToCache(transform, "HeroStory", "InitialHeroSelection.");
				objectCache.TryAddToCache(transform, "OKButton", "InitialHeroSelection.");
				objectCache.TryAddToCache(transform, "HeroSelector", "InitialHeroSelection.");
				objectCache.TryAddToCache(transform, "HeroList", "InitialHeroSelection.");
				objectCache.TryAddToCache(transform, "HeroElement", "InitialHeroSelection.");
				objectCache.TryAddToCache(transform, "Background", "InitialHeroSelection.");
			}

		}

		protected override void AddButtonListeners() {

			Button button;

			// The clickable Button is found on a descendant named "Button" of the cached skip
			// object, not on the cached object itself.
			button = objectCache.GetCachedObject("Intro.SkipButton").transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
			button.onClick.AddListener(() => {
				SkipIntro();
			});

			button = objectCache.GetCachedObject("PlayerCreation.AcceptButton").GetComponent<Button>();
			button.onClick.AddListener(() => {
				AcceptPlayerName();
			});

			InputField field = objectCache.GetCachedObject("PlayerCreation.PlayerNameInput").GetComponent<InputField>();
			// Validation runs only when editing ends, not on every keystroke. The engine's answer
			// comes back through HandleCheckPlayerName.
			field.onEndEdit.AddListener(delegate(string value) {
				CheckPlayerName(value);
			});

			button = objectCache.GetCachedObject("InitialHeroSelection.OKButton").GetComponent<Button>();
			button.onClick.AddListener(() => {
				SelectInitialHero();
			});

		}

		protected override void AddEventListeners() {

			ScrollList heroList = objectCache.GetCachedObject("InitialHeroSelection.HeroList").GetComponent<ScrollList>();
			heroList.scrollRect.onValueChanged.AddListener(delegate (Vector2 pos) {
			});
			// Each snap of the list updates the selected hero, the story text and the page
			// counter.
			heroList.OnSnapItem += HandleOnSnap;

		}

		#endregion


		#region Menu / UI / Interaction

		/// <summary>
		/// Moves straight to the player creation screen, passing 0.1 as the transition argument.
		/// </summary>
		public void SkipIntro() {

			ScreenHandler screenHandler = clientHandler.ScreenHandler;
			screenHandler.GoToScreen(ScreenType.PlayerCreation, 0.1f);

		}

		/// <summary>
		/// Clearing the button's listeners first makes later clicks do nothing, so this path calls
		/// CreatePlayer at most once.
		/// </summary>
		public void AcceptPlayerName() {

			objectCache.GetCachedObject("PlayerCreation.AcceptButton").GetComponent<Button>().onClick.RemoveAllListeners();

			InputField input = objectCache.GetCachedObject("PlayerCreation.PlayerNameInput").GetComponent<InputField>();

			gameEngine.CreatePlayer(input.text);

		}

		public void CheckPlayerName(string name) {
			gameEngine.CheckPlayerName(name);
		}

		/// <summary>
		/// The button is interactable exactly when isValid is true. The warning shows only for a
		/// name that is invalid and not empty. For example, isValid false and isEmpty true leaves
		/// the button off and the text hidden, while isValid false and isEmpty false shows the
		/// text.
		/// </summary>
		public void HandleCheckPlayerName(string name, bool isValid, bool isEmpty) {
			
			CanvasGroup button = objectCache.GetCachedObject("PlayerCreation.AcceptButton").GetComponent<CanvasGroup>();
			button.interactable = isValid;

			GameObject validText = objectCache.GetCachedObject("PlayerCreation.ValidText");
			
			validText.SetActive(!isValid && !isEmpty);
		}

		void HandleOnSnap(RectTransform item) {

			RefreshSelectedHero(item);

		}

		/// <summary>
		/// Rebuilds the selection list: one large hero layout per id in
		/// metagame.InitialHeroSelection, with each item's Animator disabled. After all items are
		/// added, the items are hidden and the scroll position is reset to zero.
		/// </summary>
		IEnumerator InitInitialHeroSelection() {

			HeroHandler heroHandler = clientHandler.HeroHandler;
			IMetagame metagame = gameEngine.Metagame;

			ScrollList heroList = ObjectCache.GetCachedObject("InitialHeroSelection.HeroList").GetComponent<ScrollList>();

            heroList.Reset();

			int index = 0;

			foreach (HeroDataId heroDataId in metagame.InitialHeroSelection) {

				RectTransform item = heroHandler.InstantiateHeroLayoutLarge(HeroId.Empty, heroDataId, true, "Default", 0);
				Animator animator = item.GetComponent<Animator>();
				if (animator != null) {
					animator.enabled = false;
				}

				// Each item starts at its parent's bottom-centre with zero offset and unit scale
				// before it is added to the list.
				item.anchorMin = new Vector2(0.5f, 0f);
				item.anchorMax = new Vector2(0.5f, 0f);
				item.anchoredPosition = Vector2.zero;
				item.localScale = Vector3.one;

				heroList.AddItem(item);

				index++;

				// Yields after each hero on low frame rates, so a long selection does not stall a
				// single frame.
				yield return Coroutines.WaitIfLowFrameRate();
			}

			heroList.HideItems();
			heroList.ResetScrollPosition(Vector2.zero);
			
		}

		/// <summary>
		/// Used when the screen is enabled. It centres on item 0, and the snap handler then fills
		/// in the details.
		/// </summary>
		public void RefreshSelectedHero() {

			ScrollList heroList = objectCache.GetCachedObject("InitialHeroSelection.HeroList").GetComponent<ScrollList>();
			heroList.CenterToItem(0);
		}

		/// <summary>
		/// The item's position in the list selects both the description and the page counter, while
		/// the hero id is read from the item's HeroElement. The two therefore stay consistent only
		/// if metagame descriptions are ordered like InitialHeroSelection.
		/// </summary>
		public void RefreshSelectedHero(RectTransform item) {

			ScrollList heroList = ObjectCache.GetCachedObject("InitialHeroSelection.HeroList").GetComponent<ScrollList>();
			int index = heroList.GetIndex(item);

			currentHeroDataId = (HeroDataId)item.GetComponent<HeroElement>().Id;

			IMetagame metagame = gameEngine.Metagame;
			string description = metagame.GetInitialHeroSelectionDescription(index);
			// Descriptions are stored URL-escaped. For example, "%20" becomes a space before
			// display.
			description = WWW.UnEscapeURL(description);


			GameObject newHero = objectCache.GetCachedObject("InitialHeroSelection.HeroStory");
			newHero.GetComponent<Text>().text = description;

			PageCounterMain pageCounter = this.ObjectCache.GetCachedObject("InitialHeroSelection.HeroSelector").transform.FindRecursiveBreadthFirst("PageCounter").GetComponent<PageCounterMain>();
			pageCounter.SetCounter(index);
		}

		/// <summary>
		/// Switches to the loading screen before asking the engine to select currentHeroDataId.
		/// </summary>
		public void SelectInitialHero() {

			ScreenHandler screenHandler = clientHandler.ScreenHandler;
			screenHandler.GoToScreen(ScreenType.Loading, 0f);

			gameEngine.SelectInitialHero(currentHeroDataId);

		}

		#endregion

		#region Tutorial

		/// <summary>
		/// FirstDungeon leaves only Friends open in the main navigation. SecondDungeon also opens
		/// Heroes. Both stages open Pack and Fuse and lock Evolve on the hero menu and the hero
		/// collection. Any other stage changes none of these buttons but still reaches the rune
		/// check.
		/// </summary>
		public void LockButtons(TutorialStage tutorialStage) {

			switch(tutorialStage) {
			case TutorialStage.FirstDungeon :

				metaClient.ObjectCache.GetCachedObject("MainMenuNavigation.Heroes").GetComponent<LockableButton>().Locked = true;
				metaClient.ObjectCache.GetCachedObject("MainMenuNavigation.Summon").GetComponent<LockableButton>().Locked = true;
				metaClient.ObjectCache.GetCachedObject("MainMenuNavigation.Friends").GetComponent<LockableButton>().Locked = false;
				metaClient.ObjectCache.GetCachedObject("MainMenuNavigation.Arena").GetComponent<LockableButton>().Locked = true;

				// The hero screens may not be built yet, so their button changes go through
				// InvokeActions and may run later, on enable.
				InvokeActions(ScreenType.HeroMenu, new Action[] { () => {
						metaClient.ObjectCache.GetCachedObject("HeroMenu.Pack").GetComponent<LockableButton>().Locked = false;
						metaClient.ObjectCache.GetCachedObject("HeroMenu.Fuse").GetComponent<LockableButton>().Locked = false;
						metaClient.ObjectCache.GetCachedObject("HeroMenu.Evolve").GetComponent<LockableButton>().Locked = true;
					}
				});

				InvokeActions(ScreenType.HeroCollection, new Action[] { () => {
						metaClient.ObjectCache.GetCachedObject("HeroCollection.Pack").GetComponent<LockableButton>().Locked = false;
						metaClient.ObjectCache.GetCachedObject("HeroCollection.Fuse").GetComponent<LockableButton>().Locked = false;
						metaClient.ObjectCache.GetCachedObject("HeroCollection.Evolve").GetComponent<LockableButton>().Locked = true;
					}
				});
				break;
			case TutorialStage.SecondDungeon :

				metaClient.ObjectCache.GetCachedObject("MainMenuNavigation.Heroes").GetComponent<LockableButton>().Locked = false;
				metaClient.ObjectCache.GetCachedObject("MainMenuNavigation.Summon").GetComponent<LockableButton>().Locked = true;
				metaClient.ObjectCache.GetCachedObject("MainMenuNavigation.Friends").GetComponent<LockableButton>().Locked = false;
				metaClient.ObjectCache.GetCachedObject("MainMenuNavigation.Arena").GetComponent<LockableButton>().Locked = true;

				InvokeActions(ScreenType.HeroMenu, new Action[] { () => {
						metaClient.ObjectCache.GetCachedObject("HeroMenu.Pack").GetComponent<LockableButton>().Locked = false;
						metaClient.ObjectCache.GetCachedObject("HeroMenu.Fuse").GetComponent<LockableButton>().Locked = false;
						metaClient.ObjectCache.GetCachedObject("HeroMenu.Evolve").GetComponent<LockableButton>().Locked = true;
					}
				});

				InvokeActions(ScreenType.HeroCollection, new Action[] { () => {
						metaClient.ObjectCache.GetCachedObject("HeroCollection.Pack").GetComponent<LockableButton>().Locked = false;
						metaClient.ObjectCache.GetCachedObject("HeroCollection.Fuse").GetComponent<LockableButton>().Locked = false;
						metaClient.ObjectCache.GetCachedObject("HeroCollection.Evolve").GetComponent<LockableButton>().Locked = true;
					}
				});
				break;
			}				

			CheckRankDependentUnlocks();

		}

		/// <summary>
		/// Opens Heroes, Summon and Friends and all hero menu and collection buttons. Arena is set
		/// to locked here as well, and runes still follow the rank check.
		/// </summary>
		public void UnlockAllButtons() {

			metaClient.ObjectCache.GetCachedObject("MainMenuNavigation.Heroes").GetComponent<LockableButton>().Locked = false;
			metaClient.ObjectCache.GetCachedObject("MainMenuNavigation.Summon").GetComponent<LockableButton>().Locked = false;
			metaClient.ObjectCache.GetCachedObject("MainMenuNavigation.Friends").GetComponent<LockableButton>().Locked = false;
			metaClient.ObjectCache.GetCachedObject("MainMenuNavigation.Arena").GetComponent<LockableButton>().Locked = true;

			InvokeActions(ScreenType.HeroMenu, new Action[] { () => {
					metaClient.ObjectCache.GetCachedObject("HeroMenu.Pack").GetComponent<LockableButton>().Locked = false;
					metaClient.ObjectCache.GetCachedObject("HeroMenu.Fuse").GetComponent<LockableButton>().Locked = false;
					metaClient.ObjectCache.GetCachedObject("HeroMenu.Evolve").GetComponent<LockableButton>().Locked = false;
				}
			});

			InvokeActions(ScreenType.HeroCollection, new Action[] { () => {
					metaClient.ObjectCache.GetCachedObject("HeroCollection.Pack").GetComponent<LockableButton>().Locked = false;
					metaClient.ObjectCache.GetCachedObject("HeroCollection.Fuse").GetComponent<LockableButton>().Locked = false;
					metaClient.ObjectCache.GetCachedObject("HeroCollection.Evolve").GetComponent<LockableButton>().Locked = false;
				}
			});

			CheckRankDependentUnlocks();
			
		}

		/// <summary>
		/// Runs the actions at once if the screen is already initialised. Otherwise it registers
		/// them with the screen handler as enable callbacks. Any cached object the actions use must
		/// therefore exist once that screen is initialised.
		/// </summary>
		public void InvokeActions(ScreenType screenType, Action[] actions) {

			var screenHandler = clientHandler.ScreenHandler;

			if(screenHandler.IsScreenInitialized(screenType)) {

				foreach(var action in actions) {
					action();
				}
			} else {
		
				screenHandler.AddEnableCallback(screenType, actions);
			}

		}

		/// <summary>
		/// Runes count as unlocked when the unlock rank is at most the player's level. For example,
		/// rank 10 with level 9 stays locked, and level 10 unlocks. The flag is captured once, so
		/// deferred actions apply the level as it was at this call, not at screen enable.
		/// </summary>
		public void CheckRankDependentUnlocks() {

			bool runesUnlocked = metagame.GetRunesUnlockRank() <= metagame.Player.Level;

			InvokeActions(ScreenType.HeroMenu, new Action[] { () => {
					metaClient.ObjectCache.GetCachedObject("HeroMenu.Runes").GetComponent<LockableButton>().Locked = !runesUnlocked;
				}
			});

			InvokeActions(ScreenType.HeroCollection, new Action[] { () => {
					metaClient.ObjectCache.GetCachedObject("HeroCollection.Runes").GetComponent<LockableButton>().Locked = !runesUnlocked;
				}
			});

			InvokeActions(ScreenType.HeroInfo, new Action[] { () => {
					// The LockableButton sits on a child of RuneButton, possibly inactive, so the
					// search includes inactive objects.
					metaClient.ObjectCache.GetCachedObject("HeroInfo.RuneButton").GetComponentInChildren<LockableButton>(true).Locked = !runesUnlocked;
				}
			});

		}


		#region Slides

		/// <summary>
		/// Current active tutorial slide
		/// </summary>
		/// <value>The current slide.</value>
		internal TutorialSlideDataId CurrentTutorialSlideId {
			get {
				return currentTutorialSlideId;
			}
		}

		/// <summary>
		/// Loads the prefab from "UI/Tutorial/" and parents it under Tutorials/Slides, keeping its
		/// local layout, with scale reset to one. The ActionOverlay canvas group is enabled exactly
		/// when allowAction is false.
		/// </summary>
		public RectTransform InstantiateTutorialSlide(string prefabId, bool allowAction) {



			GameObject asset = clientHandler.GetAsset<GameObject>(prefabId, "UI/Tutorial/", false); 
			RectTransform slideRectTransform = UnityEngine.Object.Instantiate(asset).GetComponent<RectTransform>(); 
			Transform tutorialRootTransform = clientHandler.transform.FindRecursiveBreadthFirst("Tutorials"); 
			Transform slidesTransform = tutorialRootTransform.FindRecursiveBreadthFirst("Slides"); 
			slideRectTransform.SetParent(slidesTransform, false); 
			slideRectTransform.localScale = Vector3.one;

			CanvasGroup actionOverlay = slideRectTransform.FindRecursiveBreadthFirst("ActionOverlay").GetComponent<CanvasGroup>(); 

			actionOverlay.Enable(!allowAction);

			return slideRectTransform;

		}

		public RectTransform InstantiateSpeechBubble(TutorialSlideData slideData) {

			// The position is computed before the bubble exists, from the battle hero or the party
			// slot.
			Vector3 position = GetSpeechBubbleAnchorPosition(slideData.SpeechBubbleAnchor, slideData.SpeechBubblePrefab);

			GameObject asset = clientHandler.GetAsset<GameObject>(Str.Format("SpeechBubblePrefab.{0}", slideData.SpeechBubblePrefab), "Menu/Dialogue/", false);
			RectTransform speechBubble = UnityEngine.Object.Instantiate(asset).GetComponent<RectTransform>();
			Transform tutorialRootTransform = clientHandler.transform.FindRecursiveBreadthFirst("Tutorials");
            Transform dialogueTransform = tutorialRootTransform.FindRecursiveBreadthFirst("Dialogue");
			speechBubble.SetParent(dialogueTransform, false);

			speechBubble.position = position;

			Transform  layout = null;

			// A bubble at or left of the dialogue container's x uses LayoutRight, otherwise
			// LayoutLeft. Only the active layout receives the text and the button wiring.
			if (position.x <= dialogueTransform.position.x) {

				layout = speechBubble.FindRecursiveBreadthFirst("LayoutRight");
				layout.gameObject.SetActive(true);
				speechBubble.FindRecursiveBreadthFirst("LayoutLeft").gameObject.SetActive(false);
			} else {
			
				speechBubble.FindRecursiveBreadthFirst("LayoutRight").gameObject.SetActive(false);
				layout = speechBubble.FindRecursiveBreadthFirst("LayoutLeft");
				layout.gameObject.SetActive(true);
			}

			Text descriptionText = layout.FindRecursiveBreadthFirst("Description").GetComponent<Text>();
			descriptionText.text = slideData.Description;

			Button okButton = layout.FindRecursiveBreadthFirst("OKButton").GetComponent<Button>();
			// Listeners are cleared so the switch below leaves at most one handler on the button.
			okButton.onClick.RemoveAllListeners();

			// OKButton and NextButton both show this layout's single OK button wired to NextSlide.
			// GameAction hides it, so only NextSlideOnAction can advance the slide.
			switch (slideData.ActivationType) {
			case TutorialSlideActivationType.OKButton:
			case TutorialSlideActivationType.NextButton:
				okButton.gameObject.SetActive(true);
				okButton.onClick.AddListener(() => {
					NextSlide();
				});
				break;
			case TutorialSlideActivationType.GameAction:
				okButton.gameObject.SetActive(false);
				break;
			}

			return speechBubble;

		}

		/// <summary>
		/// The prefab string names the child of the SpeechBubbleMount whose position is used.
		/// Anchors not handled here return Vector3.zero.
		/// </summary>
		public Vector3 GetSpeechBubbleAnchorPosition(SpeechBubbleAnchor anchor, string prefab) {

			Vector3 position = Vector3.zero;

			switch(anchor) {

			case SpeechBubbleAnchor.LeaderHero :

				Transform heroMainTransform;

				// LeaderHero uses the first hero the battle engine lists, so a battle must be
				// running.
				BattleHeroId battleHeroId = battleClient.BattleEngine.Heroes.First();


				GameObject battleHeroObject = battleClient.GetHeroObject(battleHeroId);

				heroMainTransform = battleHeroObject.transform.FindRecursiveBreadthFirst("SpeechBubbleMount");



				position = heroMainTransform.FindRecursiveBreadthFirst(prefab).position;

				break;

			case SpeechBubbleAnchor.PartyLeader :

				Transform party = metaClient.ObjectCache.GetCachedObject("HeroSelection.PartySlots").transform;

				// PartyLeader looks at Slot1. If the slot holds a hero element, its mount child is
				// used; if the slot is empty, the slot's own position is used.
				Transform slot = party.FindChild(Str.Format("Slot{0}", 1));

				HeroElement[] heroElements = slot.GetComponentsInChildren<HeroElement>(true);



				if(heroElements.Length > 0) {

					HeroElement element = heroElements[0];
					Transform partyHero = element.transform.FindRecursiveBreadthFirst("SpeechBubbleMount");
					position = partyHero.FindRecursiveBreadthFirst(prefab).position;
				} else {
					position = slot.position;
				}

				break;
			}


			return position;
		}

		/// <summary>
		/// Builds a full dialogue from "Menu/Dialogue/". Unlike the speech bubble, it has separate
		/// OK and Next buttons, and the activation type decides which one appears and calls
		/// NextSlide.
		/// </summary>
		public RectTransform InstantiateDialogue(TutorialSlideData slideData) {

			GameObject asset = clientHandler.GetAsset<GameObject>(Str.Format("DialoguePrefab.{0}", slideData.DialoguePrefab), "Menu/Dialogue/", false);
			RectTransform dialogueRectTransform = UnityEngine.Object.Instantiate(asset).GetComponent<RectTransform>();

			Transform tutorialRootTransform = clientHandler.transform.FindRecursiveBreadthFirst("Tutorials");
			Transform dialogueTransform = tutorialRootTransform.FindRecursiveBreadthFirst("Dialogue");
			dialogueRectTransform.SetParent(dialogueTransform, false);

			Text descriptionText = dialogueRectTransform.FindRecursiveBreadthFirst("Description").GetComponent<Text>();
			descriptionText.text = slideData.Description;

			Button okButton = dialogueRectTransform.FindRecursiveBreadthFirst("OKButton").GetComponentInChildren<Button>();
			okButton.onClick.RemoveAllListeners();

			Button nextButton = dialogueRectTransform.FindRecursiveBreadthFirst("NextButton").GetComponentInChildren<Button>();
			nextButton.onClick.RemoveAllListeners();

			switch (slideData.ActivationType) {
			case TutorialSlideActivationType.OKButton:
				nextButton.gameObject.SetActive(false);
				okButton.gameObject.SetActive(true);
				okButton.onClick.AddListener(() => {
					NextSlide();
				});
				break;
			case TutorialSlideActivationType.NextButton:
				okButton.gameObject.SetActive(false);
				nextButton.gameObject.SetActive(true);
				nextButton.onClick.AddListener(() => {
					NextSlide();
				});
				break;
			case TutorialSlideActivationType.GameAction:
				okButton.gameObject.SetActive(false);
				nextButton.gameObject.SetActive(false);
				break;
			}

			// Shows the chosen character size and, under it, only the child whose name equals the
			// expression's enum name. For example, an expression whose ToString gives "Happy"
			// shows only a child named "Happy". Expression None hides every child.
			GameObject smallCharacter = dialogueRectTransform.FindRecursiveBreadthFirst("CharacterSmall").gameObject;
			GameObject largeCharacter = dialogueRectTransform.FindRecursiveBreadthFirst("CharacterLarge").gameObject;
			switch (slideData.DialogueCharacter) {
			case DialogueCharacter.None:
				smallCharacter.SetActive(false);
				largeCharacter.SetActive(false);
				break;
			case DialogueCharacter.Small:
				smallCharacter.SetActive(true);
				largeCharacter.SetActive(false);

				foreach (Transform expression in smallCharacter.transform) {
					expression.gameObject.SetActive((slideData.Expression != DialogueCharacterExpression.None && expression.name == slideData.Expression.ToString()));
				}
				break;
			case DialogueCharacter.Large:
				smallCharacter.SetActive(false);
				largeCharacter.SetActive(true);

				foreach (Transform expression in largeCharacter.transform) {
					expression.gameObject.SetActive((slideData.Expression != DialogueCharacterExpression.None && expression.name == slideData.Expression.ToString()));
				}
				break;
			}

			return dialogueRectTransform;
		}

		
		/// <summary>
		/// LeaderHero returns the first battle hero's position. NewHero scans the screen's "Heroes"
		/// grid and returns the first non-empty hero the metagame marks as new. If no hero matches,
		/// or the anchor is unhandled, the result is Vector3.zero.
		/// </summary>
		public Vector3 GetHighlightAreaAnchorPosition(HighlightAreaAnchor anchor, ScreenType screenType) {

			Vector3 position = Vector3.zero;

			switch(anchor) {
			case HighlightAreaAnchor.LeaderHero :

				BattleHeroId battleHeroId = battleClient.BattleEngine.Heroes.First();
				GameObject battleHeroObject = battleClient.GetHeroObject(battleHeroId);

				position = battleHeroObject.transform.position;

				break;

			case HighlightAreaAnchor.NewHero :

				UIScreen screen = clientHandler.ScreenHandler.GetScreen(screenType);
				GridList grid = screen.transform.FindRecursiveBreadthFirst("Heroes").GetComponent<GridList>();
				foreach(RectTransform gridElement in grid.GetAddedItems) {
					HeroId heroId = gridElement.GetComponent<HeroElement>().HeroId;

					if(heroId.IsEmpty()) {
						continue;
					}

					if(metagame.HeroIsNew(heroId)) {
						position = gridElement.transform.position;
						break;
					}
				}

				break;
			}


			return position;
		}

		/// <summary>
		/// Returns true only when the slide's coroutine is started. It refuses an already-triggered
		/// custom-trigger slide, the slide already shown, or a slide whose prerequisite has not
		/// been triggered, and in those cases the current slide stays open. Past those checks the
		/// current slide is always closed, even when the new one is deferred to another screen.
		/// </summary>
		public bool OpenSlide(TutorialSlideDataId tutorialSlideDataId, Action[] enableCallbacks = null, Action[] disableCallbacks = null) {

			TutorialSlideData slideData =  metagame.GetTutorialSlideData(tutorialSlideDataId);

			if ( (slideData.CustomTrigger && HasTutorialBeenTriggered(tutorialSlideDataId)) || (tutorialSlideDataId == currentTutorialSlideId)) {
				return false;
			}

			if(!slideData.PrequisiteId.IsEmpty() && !HasTutorialBeenTriggered(slideData.PrequisiteId)) {
				return false;
			}

			CloseCurrentTutorialSlide();

			// The default ScreenType means no screen requirement. Otherwise a slide for a screen
			// other than the current one is parked until something reads it back through
			// TryGetPendingSlide.
			if (slideData.ActivationScreen != default(ScreenType) && slideData.ActivationScreen != clientHandler.ScreenHandler.CurrentScreen) {

				TutorialSlideDataId slideId;
				// Either branch leaves this slide as the screen's only pending entry, overwriting
				// any earlier one.
				if (pendingScreenActivatedSlides.TryGetValue(slideData.ActivationScreen, out slideId)) {
					pendingScreenActivatedSlides[slideData.ActivationScreen] = tutorialSlideDataId;
				} else {
					pendingScreenActivatedSlides.Add(slideData.ActivationScreen, tutorialSlideDataId);
				}
				return false;
			}

			Coroutines.Start(OpenSlideRoutine(tutorialSlideDataId, enableCallbacks));

			// Callbacks accumulate along a chain. For example, slide A opened with [a] and then B
			// with [b] gives [a, b], which run together when the last slide closes.
			if (currentDisableCallbacks != null && disableCallbacks != null) {
				currentDisableCallbacks = currentDisableCallbacks.Concat(disableCallbacks).ToArray();
			} else if (disableCallbacks != null) {
				currentDisableCallbacks = disableCallbacks;
			}

			return true;
		}

		/// <summary>
		/// Marks the slide current and spawns its overlay, then waits a frame before adding a
		/// speech bubble or, failing that, a dialogue; a speech bubble wins when both prefabs are
		/// set. Enable callbacks run last, after every highlight is placed.
		/// </summary>
		IEnumerator OpenSlideRoutine(TutorialSlideDataId tutorialSlideDataId, Action[] enableCallbacks) {

			var slideData = metagame.GetTutorialSlideData(tutorialSlideDataId);

			currentTutorialSlideId = tutorialSlideDataId;

			RectTransform slide = InstantiateTutorialSlide(slideData.PrefabId, slideData.AllowAction);
			currentSlides.Add(tutorialSlideDataId, slide);

			yield return null;

			if (!string.IsNullOrEmpty(slideData.SpeechBubblePrefab)) {
				RectTransform speechBubble = InstantiateSpeechBubble(slideData);
				currentDialogue.Add(tutorialSlideDataId, speechBubble);
			}	else if(!string.IsNullOrEmpty(slideData.DialoguePrefab)) {
				RectTransform dialogue = InstantiateDialogue(slideData);
				currentDialogue.Add(tutorialSlideDataId, dialogue);
			}

			if (slideData.HighlightAreas != null) {
				for(var index = 0; index < slideData.HighlightAreas.Length;index++) {
					var highlightArea = slideData.HighlightAreas[index];

					// Highlight children are named from 1, so index 0 maps to "HighlightArea1".
					// Each is parked off-screen at (-1000, -1000), then moved to its anchor one
					// frame later.
					Transform area = slide.FindRecursiveBreadthFirst(Str.Format("HighlightArea{0}", index + 1));
					area.position = new Vector3(-1000, -1000, 0);

					yield return null;

					Vector3 position = GetHighlightAreaAnchorPosition(highlightArea, slideData.HighlightScreen);
					area.position = position;
				}
			}

			if (enableCallbacks != null) {

				foreach (var callback in enableCallbacks) {
					callback();
				}
			}

			yield return null;

		}

		/// <summary>
		/// With no next slide, the chain ends by closing. Otherwise OpenSlide closes the current
		/// slide itself, unless it rejects the next one, in which case the current slide stays
		/// shown.
		/// </summary>
		public void NextSlide() {

			if (currentTutorialSlideId.IsEmpty()) {
				return;
			}

			var slideData = metagame.GetTutorialSlideData(currentTutorialSlideId);

			if (slideData.NextSlideId.IsEmpty()) {
				CloseCurrentTutorialSlide();
			} else {
                OpenSlide(slideData.NextSlideId);
			}
		}

		/// <summary>
		/// Advances only when the current slide waits for a game action and its ActivationId
		/// matches the given id exactly.
		/// </summary>
		public void NextSlideOnAction(string activationId = "") {

			if (currentTutorialSlideId.IsEmpty()) {
				return;
			}

			var slideData = metagame.GetTutorialSlideData(currentTutorialSlideId);

			if(slideData.ActivationType == TutorialSlideActivationType.GameAction && slideData.ActivationId == activationId) {
				NextSlide();
			}
		}

		/// <summary>
		/// Overlays are not destroyed here. They receive a "Close" animator trigger after their
		/// dictionary entries are removed. The slide is then recorded as triggered, so
		/// custom-trigger slides and slides depending on it see it as shown.
		/// </summary>
		public void CloseCurrentTutorialSlide() {

			if (currentTutorialSlideId.IsEmpty()) {
				return;
			}

			RectTransform closeSlide;
			if (currentSlides.TryGetValue(currentTutorialSlideId, out closeSlide)) {
				currentSlides.Remove(currentTutorialSlideId);

				closeSlide.GetComponentInChildren<Animator>().SetTrigger("Close");
			}

			RectTransform closeDialogue;
			if (currentDialogue.TryGetValue(currentTutorialSlideId, out closeDialogue)) {
				currentDialogue.Remove(currentTutorialSlideId);

				closeDialogue.GetComponentInChildren<Animator>().SetTrigger("Close");
			}

			if (!currentTutorialSlideId.IsEmpty()) {
				MarkTutorialAsTriggered(currentTutorialSlideId);
			}

			var slideData = metagame.GetTutorialSlideData(currentTutorialSlideId);

			// Disable callbacks fire only at the end of a chain, when the closing slide has no
			// next slide. Closing a middle slide keeps them for later.
			if(currentDisableCallbacks != null && slideData.NextSlideId.IsEmpty()) {
				foreach (var callback in currentDisableCallbacks) {
					callback();
				}

				currentDisableCallbacks = null;
			}				

			currentTutorialSlideId = TutorialSlideDataId.Empty;

		}

		/// <summary>
		/// A stored value of exactly 1 means triggered. A missing key reads as the default 0.
		/// </summary>
		public bool HasTutorialBeenTriggered(TutorialSlideDataId slideId) {
			
			return EngineUtils.LoadInt(Str.Format("Tutorial.{0}", slideId), 0) == 1;
		}

		public void MarkTutorialAsTriggered(TutorialSlideDataId slideId) {
			EngineUtils.SaveData<int>(Str.Format("Tutorial.{0}", slideId), 1);
		}

		/// <summary>
		/// Reading a pending slide removes it, so each parked slide is handed out only once.
		/// </summary>
		public bool TryGetPendingSlide(ScreenType screenType, out TutorialSlideDataId pendingSlide) {

			if (pendingScreenActivatedSlides.TryGetValue(screenType, out pendingSlide)) {

				pendingScreenActivatedSlides.Remove(screenType);
				
				return true;
			}

			return false;
		}


		#endregion

		#endregion
	}
}
