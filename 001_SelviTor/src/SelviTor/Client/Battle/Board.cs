/*
 * Runs the battle board's UI. Init finds the board's fields, bars and menus, caches menu objects,
 * wires the buttons and fills the audio holder, and Deinit removes those listeners again. The hand
 * is kept in GameCards: each added card sets off a rearrange that moves every card onto a fanned
 * arc, and clearing or overcharging plays the cards out and empties the list. Mana and health bars
 * are redrawn on demand from the battle engine's values. The special ability menu reads child
 * objects that FindSpecialAbilityObjects must first cache under prefix-plus-name keys, and
 * per-hero attack objects are rebuilt for each battle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using SelviTor.Engine;
using SelviTor.UI;
using SelviTor.Engine.Config;
using SelviTor.Client.UI;
using SelviTor.Utility;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.Client.Battle {
	public partial class Board : MonoBehaviour {
		/// <summary>
		/// Named fields looked up by GetBoardField; Init registers only "TopMenu", and Init clears
		/// the dictionary first, so repeated calls don't add duplicate keys.
		/// </summary>
		Dictionary<string, RectTransform> boardFields = new Dictionary<string, RectTransform>();

		/// <summary>
		/// Init points both this and opponentFieldUI at the same transform, so anything found
		/// through one is also found through the other.
		/// </summary>
		internal RectTransform opponentField;
		internal RectTransform opponentFieldUI;

		/// <summary>
		/// Buttons wired by this board, keyed "parentName/buttonName", or only the button name when
		/// no parent was given; Deinit walks these values to strip listeners.
		/// </summary>
		public Dictionary<string, Transform> ListenedButtons = new Dictionary<string, Transform>();

		RectTransform playerField;
		internal RectTransform heroField;
		SelviTor.UI.ProgressBar playerManaBar;
		SelviTor.UI.ProgressBar playerHealthBar;

		RectTransform cardCircle, cardField, superOverlayEffect, effectPanel;
		List<RectTransform> gameCards;

		ObjectCache objectCache;

		/// <summary>
		/// Special ability effect objects keyed by effect id, made once and kept across calls; the
		/// per-hero lookup also tries "SpecialAttack_" names here.
		/// </summary>
		internal Dictionary<string, GameObject> specialAttackObjects = new Dictionary<string, GameObject>();
		/// <summary>
		/// Per-hero attack objects, one per battle hero at most; they are despawned and the
		/// dictionary is emptied each time the special abilities are rebuilt.
		/// </summary>
		internal Dictionary<BattleHeroId, GameObject> specialAttackHeroObjects = new Dictionary<BattleHeroId, GameObject>();
		/// <summary>
		/// Transition animators by transition id, read by PlayBattleTransition.
		/// </summary>
		Dictionary<string, Animator> battleTransitions = new Dictionary<string, Animator>();

		/// <summary>
		/// These accessors go through the ClientHandler singleton on every use, so they always
		/// reach its current handlers, client and engines rather than a copy taken at Init.
		/// </summary>
		ClientHandler clientHandler { get { return ClientHandler.Instance; } }
		HeroHandler heroHandler { get { return clientHandler.HeroHandler; } }
		IGame gameEngine { get { return clientHandler.GameEngine; } }
		BattleClient battleClient { get { return clientHandler.BattleClient; } }
		internal IBattle battleEngine { get { return battleClient.BattleEngine; } }

		// Actor Field
		public RectTransform OpponentField { get { return opponentField; } }
		public RectTransform OpponentFieldUI { get { return opponentFieldUI; } }

		// Other Fields
		public RectTransform PlayerField { get { return playerField; } }
		public RectTransform CardCircle { get { return cardCircle; } }
		public RectTransform CardField { get { return cardField; } }
		public RectTransform EffectPanel { get { return effectPanel; } }
		/// <summary>
		/// Created on first access, so callers never see null even before Init or any card was
		/// added.
		/// </summary>
		public List<RectTransform> GameCards { get {
				if (gameCards == null) { gameCards = new List<RectTransform>(); }
				return gameCards;
			} }

		/// <summary>
		/// Throws KeyNotFoundException for any name not registered in boardFields.
		/// </summary>
		public RectTransform GetBoardField(string name) {
			RectTransform rectTransform = boardFields[name];

			return rectTransform;
		}

		/// <summary>
		/// Order matters here: CardField must be found before the overlay effect is parented to it,
		/// and AddButtonListeners caches "SpecialAbilityMenu" before the last line reads that cache
		/// entry.
		/// </summary>
		public void Init() {

			boardFields.Clear();
			// A fresh cache on every Init, so entries from an earlier battle are dropped and must
			// all be added again below.
			objectCache = new ObjectCache();

			opponentFieldUI = transform.FindRecursiveBreadthFirst("OpponentField").GetComponent<RectTransform>();
			opponentField = opponentFieldUI;

			playerField = transform.FindRecursiveBreadthFirst("PlayerField").GetComponent<RectTransform>();
			heroField = transform.FindRecursiveBreadthFirst("HeroField").GetComponent<RectTransform>();

			cardCircle = transform.FindComponentInChildren<RectTransform>("CardCircle");
			cardField = transform.FindComponentInChildren<RectTransform>("CardField");

			RectTransform effectField = transform.FindRecursiveBreadthFirst("TopMenu").GetComponent<RectTransform>();
			boardFields.Add("TopMenu", effectField);

			// The overlay effect survives across Init calls because of this null check, so it is
			// created and parented only once per board.
			if (superOverlayEffect == null) {
				GameObject g = clientHandler.GetAsset<GameObject>("Got21OverlayEffect", "Effects/");

				GameObject goSuperOverlay = GameObject.Instantiate(g);
				superOverlayEffect = goSuperOverlay.GetComponent<RectTransform>();

				superOverlayEffect.SetParent(CardField, false);
				superOverlayEffect.localScale = Vector3.one;
				// Kept hidden until StartSupercharge activates it.
				superOverlayEffect.gameObject.SetActive(false);
			}
			effectPanel = transform.FindComponentInChildren<RectTransform>("EffectPanel");

			playerManaBar = playerField.FindComponentInChildren<SelviTor.UI.ProgressBar>("Mana Progress Bar");
			playerHealthBar = playerField.FindComponentInChildren<SelviTor.UI.ProgressBar>("Health Progress Bar");

			Transform itemUseMenu = playerField.FindRecursiveBreadthFirst("ItemUseMenu");
			objectCache.AddToCache(itemUseMenu, "ItemUseMenu");

			// ListenedButtons is replaced here because AddButtonListeners uses Add, which throws
			// on a key left over from an earlier run.
			ListenedButtons = new Dictionary<string, Transform>();
			ListenedButtons.Clear();
			AddButtonListeners();

			var audioSplitter = transform.FindRecursiveBreadthFirst("Audio");
			// The audio holder is filled only when it is empty, so a second Init keeps the objects
			// made by the first: one per AttackType name except "Custom", plus the monster audio.
			if (audioSplitter.childCount == 0) {
				foreach (var attackTypeStr in Enum.GetNames(typeof(AttackType))) {
					if (attackTypeStr == "Custom") { continue; }

					GameObject g = clientHandler.GetAsset<GameObject>("AttackAudio_Default" + attackTypeStr, "Heroes/Audio/");

					var rectTransform = GameObject.Instantiate(g).GetComponent<RectTransform>();
					rectTransform.SetParent(audioSplitter, false);
				}
				GameObject gMonster = clientHandler.GetAsset<GameObject>("MonsterAudio", "Heroes/Audio/");
				var rectTransformMonster = GameObject.Instantiate(gMonster).GetComponent<RectTransform>();
				rectTransformMonster.SetParent(audioSplitter, false);
			}

			// A "Custom" child is made when missing; Deinit despawns whatever ends up under it,
			// while the default audio objects stay.
			var moreCustomAudio = audioSplitter.FindChild("Custom");
			if (moreCustomAudio == null) {
				moreCustomAudio = audioSplitter.InstantiateEmptyRectTransform("Custom");
			}

			// The special ability menu starts hidden; OpenSpecialAbilityMenu shows it.
			ObjectCache.GetCachedObject("SpecialAbilityMenu").SetActive(false);
		}

		/// <summary>
		/// Undoes AddButtonListeners: every listened button is made active again and its click
		/// listeners are removed, then the dictionary is emptied.
		/// </summary>
		public void Deinit() {
			ListenedButtons["TopMenu/MenuButton"].gameObject.SetActive(true);
			foreach (var obj in ListenedButtons.Values) {
				if (obj == null) {
					continue;
				}

				if (!obj.gameObject.activeSelf) { obj.gameObject.SetActive(true); }

				var button = obj.GetComponent<Button>();
				// Stand and Hit carry their Button on the listened transform itself, while Deal
				// and the menu button have it on a child named "Button", so both places are tried.
				if (button == null) {
					button = obj.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
				}

				if (button == null) {
					Debug.LogWarning(string.Format("Couldn't find button in {0}", obj), obj);
					continue;
				}

				button.onClick.RemoveAllListeners();
			}
			ListenedButtons.Clear();

			var audioSplitter = transform.FindRecursiveBreadthFirst("Audio");
			var moreCustomAudio = audioSplitter.FindChild("Custom");
			moreCustomAudio.DespawnChildren();
		}

		public ObjectCache ObjectCache { get { return objectCache; } }

		/// <summary>
		/// The dictionary keys read below follow from the parent names: buttons under CardButtons
		/// become "CardButtons/...", those under the two ability panels "SpecialAbility/..." and
		/// "ComboAbility/...".
		/// </summary>
		void AddButtonListeners() {
			FindButtonToListen("MenuButton", "TopMenu");
			// Registers the menu button's child Button with ClientHandler's back handling, passing
			// the value 50, so the back action opens the pause menu.
			clientHandler.SetBackListener(ListenedButtons["TopMenu/MenuButton"].FindRecursiveBreadthFirst("Button").GetComponent<Button>(), 50, () => battleClient.ShowPauseMenu());

			var playerControlsCollider = ((Transform)PlayerField).FindChild("SupportField").FindChild("CardButtons");

			FindButtonToListen("StandButton", playerControlsCollider);
			FindButtonToListen("DealButton", playerControlsCollider);
			FindButtonToListen("HitButton", playerControlsCollider);
			
			// Stand and Hit take their Button from the listened transform; Deal takes it from its
			// child named "Button".
			ListenedButtons["CardButtons/StandButton"].GetComponent<Button>().onClick.AddListener(() => battleClient.Stand());

			ListenedButtons["CardButtons/DealButton"].FindRecursiveBreadthFirst("Button").GetComponent<Button>().onClick.AddListener(() => battleClient.Deal());
			ListenedButtons["CardButtons/HitButton"].GetComponent<Button>().onClick.AddListener(() => battleClient.Hit());

			var specialAbilityMenu = PlayerField.FindRecursiveBreadthFirst("SpecialAbilityMenu");
			// Cached before FindSpecialAbilityObjects runs, which reads this entry to find the
			// menu's children.
			objectCache.AddToCache(specialAbilityMenu, "SpecialAbilityMenu");

			FindButtonToListen("CloseButton", specialAbilityMenu);
			// UseButton and UseButtonCharging appear in both panels; the differing parent names
			// keep their keys distinct, so Add does not throw.
			FindButtonToListen("UseButton", specialAbilityMenu.FindRecursiveBreadthFirst("SpecialAbility"));
			FindButtonToListen("UseButtonCharging", specialAbilityMenu.FindRecursiveBreadthFirst("SpecialAbility"));
			FindButtonToListen("UseButton", specialAbilityMenu.FindRecursiveBreadthFirst("ComboAbility"));
			FindButtonToListen("UseButtonCharging", specialAbilityMenu.FindRecursiveBreadthFirst("ComboAbility"));
			// The close button is passed to the back handling with the value 200 and hides the
			// menu.
			clientHandler.SetBackListener(ListenedButtons["SpecialAbilityMenu/CloseButton"].GetComponent<Button>(), 200, () => HideSpecialAbilityMenu());

			FindSpecialAbilityObjects();
		}

		void FindButtonToListen(string name) {
			FindButtonToListen(name, transform);
		}

		void FindButtonToListen(string name, string boardChildName) {
			var parent = transform.FindRecursiveBreadthFirst(boardChildName);
			FindButtonToListen(name, parent);
		}

		/// <summary>
		/// With a parent the key is "parent.name/name", e.g. "CardButtons/StandButton"; with a null
		/// parent the search starts at the board and the bare name is the key.
		/// </summary>
		void FindButtonToListen(string name, Transform parent) {
			Transform button;

			var listenId = name;
			if (parent == null) {
				button = transform.FindRecursiveBreadthFirst(name);
			} else {
				button = parent.FindRecursiveBreadthFirst(name);
				listenId = string.Format("{0}/{1}", parent.name, name);
			}

			// Add throws if the same key is registered twice within one Init.
			ListenedButtons.Add(listenId, button);
		}

		/// <summary>
		/// Both flags default to true, so a plain call clears the heroes and inits the monster
		/// field.
		/// </summary>
		public void InitActors(bool initHeroes = true, bool initMonsters = true) {
			if (initHeroes) {
				InitField(heroField);
			}

			if (initMonsters) {
				// OpponentField and OpponentFieldUI are the same transform after Init, so both
				// lines reach the same ElementField.
				OpponentField.FindRecursiveBreadthFirst("MonsterField").GetComponent<ElementField>().Init();
				OpponentFieldUI.FindRecursiveBreadthFirst("MonsterField").GetComponent<ElementField>().Init();
			}
		}

		/// <summary>
		/// Despawns every child of the field, then asks its horizontal layout, if it has one, to
		/// refresh its children.
		/// </summary>
		void InitField(RectTransform field) {
			field.DespawnChildren();
			var hLayout = field.GetComponent<HorizontalLayoutPosition>();
			if (hLayout != null) {
				hLayout.RefreshChildren(true);
			}
		}

		/// <summary>
		/// Cache keys are prefix followed by name, e.g. "SpecialAbilityMenu_Charged"; NoSkill uses
		/// a dot prefix, so it is read back as "SpecialAbilityMenu.NoSkill".
		/// </summary>
		public void FindSpecialAbilityObjects() {
			var specialAbilityMenu = ObjectCache.GetCachedObject("SpecialAbilityMenu");
			objectCache.AddToCache(specialAbilityMenu.transform.FindRecursiveBreadthFirst("Charged"), "Charged", "SpecialAbilityMenu_");
			objectCache.AddToCache(specialAbilityMenu.transform.FindRecursiveBreadthFirst("Charging"), "Charging", "SpecialAbilityMenu_");
			var noSkill = specialAbilityMenu.transform.FindRecursiveBreadthFirst("NoSkill");
			objectCache.AddToCache(noSkill, "NoSkill", "SpecialAbilityMenu.");

			var specialAbility = specialAbilityMenu.transform.FindRecursiveBreadthFirst("SpecialAbility");
			objectCache.AddToCache(specialAbility, "SpecialAbility", "SpecialAbilityMenu_");
			// Every descendant, inactive ones included, is offered to TryAddToCache for each text
			// name, so the panel's text objects are found even while the panel is hidden.
			var skillTexts = specialAbility.GetComponentsInChildren<Transform>(true);
			foreach (var skillText in skillTexts) {
				objectCache.TryAddToCache(skillText, "SkillName", "SpecialAbility_");
				objectCache.TryAddToCache(skillText, "Description", "SpecialAbility_");
			}

			var comboAbility = specialAbilityMenu.transform.FindRecursiveBreadthFirst("ComboAbility");
			objectCache.AddToCache(comboAbility, "ComboAbility", "SpecialAbilityMenu_");
			skillTexts = comboAbility.GetComponentsInChildren<Transform>(true);
			foreach (var skillText in skillTexts) {
				objectCache.TryAddToCache(skillText, "SkillName", "ComboAbility_");
				objectCache.TryAddToCache(skillText, "Description", "ComboAbility_");
				objectCache.TryAddToCache(skillText, "HeroField", "ComboAbility_");
				objectCache.TryAddToCache(skillText, "SelectedHero", "ComboAbility_");
			}
		}

		public SelviTor.UI.ProgressBar PlayerHealthBar { get { return playerHealthBar; } }

		/// <summary>
		/// Draws the combined health of all heroes from the battle engine.
		/// </summary>
		public void RefreshHealth() {
			RefreshHealth(battleEngine.CombinedHealth);
		}

		public void RefreshHealth(int health) {
			if (battleClient == null) {
				return;
			}

			// The cast assumes the health bar is an EventProgressBar; the "HideHealthSubBars"
			// event is added only when no event of that name is present, and it removes itself
			// once it triggers, so it comes back after each fill finishes.
			var eventHealthBar = (playerHealthBar as EventProgressBar);
			if (!eventHealthBar.Events.Any((a) => a.Name == "HideHealthSubBars")) {
				var hideHealthSubBars = new EventProgressBar.ProgressBarEvent();
				hideHealthSubBars.Init(0, this, "HideHealthSubBars", new object[] { }, EventProgressBar.ProgressBarEvent.Trigger.Finish);
				hideHealthSubBars.DestroyOnTrigger = true;
				eventHealthBar.Events.Add(hideHealthSubBars);
			}

			playerHealthBar.SetFillAmount(health, battleEngine.CombinedMaxHealth);
			// Sub bar 2 shows only at or below 20% of the combined maximum: with a maximum of 100,
			// health 20 fills it and health 21 hides it.
			if (health <= battleEngine.CombinedMaxHealth * 0.2f) {
				playerHealthBar.SetSubBarFill(2, health, battleEngine.CombinedMaxHealth);
			} else {
				playerHealthBar.HideSubBar(2);
			}
		}

		/// <summary>
		/// Hides every sub bar except the last one in the array; the fill-finish event added in
		/// RefreshHealth calls this by name.
		/// </summary>
		public void HideHealthSubBars() {
			for (int i = 0; i < playerHealthBar.SubBars.Length - 1; ++i) {
				playerHealthBar.HideSubBar(i);
			}
		}

		/// <summary>
		/// Mana is drawn against a fixed maximum of 21, and any value above it sets the overcharged
		/// flag: mana 23 gives a full bar marked overcharged.
		/// </summary>
		public void RefreshMana() {
			int maxMana = 21;

			bool overCharged = false;

			if (battleEngine.Mana > maxMana) { overCharged = true; }

			playerManaBar.SetFillAmount(battleEngine.Mana, maxMana, true, overCharged);

			// Each card index the engine reports as using its alternate value gets the "Alt"
			// animator trigger; indices beyond the shown hand are skipped.
			foreach (var cardIndex in battleEngine.CardsUsingAlt) {
				var gameCards = GameCards.ToArray();

				if (cardIndex < gameCards.Length) {
					gameCards[cardIndex].GetComponent<Animator>().SetTrigger("Alt");
				}
			}
		}

		/// <summary>
		/// Empties the mana bar against the same maximum of 21, with the overcharged flag passed as
		/// true.
		/// </summary>
		public void ResetMana() {
			int maxMana = 21;

			playerManaBar.SetFillAmount(0, maxMana, true, true);
		}

		public SelviTor.UI.ProgressBar GetPlayerManaBar { get { return playerManaBar; } }

		#region Cards
		/// <summary>
		/// Cards are added one at a time. A call that arrives while a rearrange is running waits
		/// for the IsRearranging flag to clear, so two rearranges never move the same cards at
		/// once; the card is in the hand meanwhile, so a hand cleared then takes it too.
		/// </summary>
		public IEnumerator AddGameCard(RectTransform card) {

			// The card joins the hand before any waiting, so a rearrange already running will not
			// move it, but the next one will.
			GameCards.Add(card);

			while (IsRearranging) {
				yield return null;
			}

			IsRearranging = true;

			// One RearrangeCard routine per card in the hand, stepped here by hand rather than
			// started as separate coroutines.
			var routines = new List<IEnumerator>();
			for (int i = 0; i < GameCards.Count; ++i) {
				var c = GameCards[i];
				routines.Add(RearrangeCard(c));
			}

			// Each frame advances every routine once and drops the finished ones, so all cards
			// move in step and the flag clears only after the slowest card arrives.
			while (routines.Count > 0) {
				var finishedRoutines = new List<IEnumerator>();
				foreach (var routine in routines) {
					if (!routine.MoveNext()) {
						finishedRoutines.Add(routine);
					}
				}

				foreach (var finRoutine in finishedRoutines) {
					routines.Remove(finRoutine);
				}
				yield return null;
			}

			IsRearranging = false;
		}

		/// <summary>
		/// True while AddGameCard is moving the hand; only AddGameCard sets and clears it.
		/// </summary>
		bool IsRearranging;

		public void ClearGameCards() {
			Coroutines.Start(ClearGameCardsRoutine());
		}

		/// <summary>
		/// The old cards are copied and the hand emptied first, so cards added while this runs
		/// start a new hand instead of being played out.
		/// </summary>
		IEnumerator ClearGameCardsRoutine() {
			var oldCards = new List<RectTransform>(GameCards);
			gameCards.Clear();
			var deck = battleClient.Deck;
			foreach (var card in oldCards) {
				// Re-parenting keeps world position, so cards stay where they are on screen while
				// leaving the card circle.
				card.SetParent(CardField, true);
			}

			deck.ResetCardCirclePosition();

			battleClient.ClearCombos();

			List<GameCard> cards = new List<GameCard>();
			// Use is called on every card before any waiting, so all cards play out together; the
			// routine then waits until each reports Used before flipping them back into the deck.
			foreach (var card in oldCards) {
				var gameCard = card.GetComponent<GameCard>();

				gameCard.Use();
				cards.Add(gameCard);
			}
			foreach (var card in cards) {
				while (!card.Used) {
					yield return null;
				}
			}

			foreach (var card in oldCards) {
				deck.ReverseFlipCard(card);
			}
		}

		/// <summary>
		/// Waits the mana bar's fill time plus 0.2 seconds so the bar finishes filling before the
		/// "Overcharge" trigger fires.
		/// </summary>
		public IEnumerator OverchargeGameCards() {
			float time = 0;
			while (time < GetPlayerManaBar.FillTime + 0.2f) {
				time += Time.deltaTime;
				yield return null;
			}

			GetPlayerManaBar.GetComponent<Animator>().SetTrigger("Overcharge");

			for (int i = 0; i < GameCards.Count; ++i) {
				var card = GameCards[i];
				// Each card gets a pooled effect from the "Effects" pool; a PooledInstance is
				// added and set to that pool when the effect lacks one, so WaitOverchargeEffect
				// can despawn it.
				var overchargeEffect = PoolManager.Pools["Effects"].Spawn("GameCardOverchargeEffect");
				var pInstance = overchargeEffect.gameObject.GetComponent<PooledInstance>();
				if (pInstance == null) {
					pInstance = overchargeEffect.gameObject.AddComponent<PooledInstance>();
					pInstance.Init("Effects");
				}
				MasterAudio.PlaySoundAndForget("Overcharge");
				overchargeEffect.transform.SetParent(card.transform, false);
				overchargeEffect.transform.localScale = Vector3.one;
				// Only the last card's effect is waited for inline, so this routine goes on once
				// that effect ends; the others finish in their own coroutines.
				if (i == GameCards.Count - 1) {
					var routine = WaitOverchargeEffect(overchargeEffect.gameObject);
					while (routine.MoveNext()) {
						yield return routine.Current;
					}
				} else {
					Coroutines.Start(WaitOverchargeEffect(overchargeEffect.gameObject));
				}
			}

			// With an empty hand the loop does nothing and mana is reset at once after the
			// trigger.
			ResetMana();
			ClearGameCards();
		}

		/// <summary>
		/// Waits while the effect's Animation plays and the object is active in the hierarchy; with
		/// no Animation the effect is despawned right away.
		/// </summary>
		IEnumerator WaitOverchargeEffect(GameObject overchargeEffectObj) {
			var anim = overchargeEffectObj.GetComponentInChildren<Animation>();
			if (anim != null) {
				while (anim.isPlaying && anim.gameObject.activeInHierarchy) {
					yield return null;
				}
			}
			overchargeEffectObj.GetComponent<PooledInstance>().Despawn();
		}

		/// <summary>
		/// targetPosition comes in canvas units and is scaled to world units here, which is why
		/// GetCardPositionInCircle divides by the same canvas scale.
		/// </summary>
		public IEnumerator MoveCardTowards(RectTransform card, Vector2 targetPosition, Vector3 targetRot, float targetScale = 1.0f, float speed = 1f, float startDelay = 0f, bool addToCardField = false) {

			float canvasScale = clientHandler.CanvasScale;
			targetPosition = targetPosition * canvasScale;

			// The start delay counts frame time before anything moves; the card may be destroyed
			// meanwhile, hence the null check after it.
			for (float time = 0; time < startDelay; time += Time.deltaTime) yield return null;

			if (card == null) { yield break; }

			float remainingDistance = Vector2.Distance(card.position, targetPosition);
			float currentScale = card.localScale.x;

			// Rotation is applied at once, not animated; only position and scale change across
			// frames.
			card.rotation = Quaternion.Euler(targetRot);

			// Stops when the card is within 0.02 units of the target and its scale is no longer
			// above targetScale; a card already smaller than the target does not grow in this
			// loop.
			while (remainingDistance >= 0.02f || currentScale > targetScale) {
				if (card == null) {
					yield break;
				}

				card.MoveTowards(targetPosition, targetRot, targetScale, speed, true);
				remainingDistance = Vector2.Distance(card.position, targetPosition);
				currentScale = card.localScale.x;

				yield return null;
			}

			if (card == null) { yield break; }

			// When added to the card circle, every hand card is moved to the end of its siblings
			// in hand order, so later cards draw on top.
			if (addToCardField) {
				card.SetParent(CardCircle, true);
				foreach (var g in GameCards) {
					g.SetAsLastSibling();
				}
			}
			// Snaps the scale to the exact target, since the loop stops once the scale is no
			// longer above it.
			card.localScale = new Vector3(targetScale, targetScale, targetScale);
		}

		/// <summary>
		/// Builds a marker under the card circle for the next slot: local x is -140 + (count - 1) *
		/// 50, so an empty hand gives -190 and three cards give -40; its world position is
		/// returned.
		/// </summary>
		public Vector2 GetNextCardPosition() {
			int numCards = GameCards.Count;

			var go = new GameObject("Card" + numCards + " Position");
			var nextPositionTransform = go.AddComponent<RectTransform>();
			go.transform.SetParent(CardCircle, true);

			float xMultiplier = -140 + (numCards - 1) * 50;
			Vector2 nextPosition = new Vector2(xMultiplier, 0);
			nextPositionTransform.localPosition = nextPosition;

			return nextPositionTransform.position;
		}

		/// <summary>
		/// Radius of the circle the hand is fanned on, in canvas units. RearrangeCard shifts each
		/// slot down by the same 750, so the top of the arc lies on the card circle.
		/// </summary>
		const float cardCircleRadius = 750f;
		/// <summary>
		/// Angle between two neighbouring cards, in degrees; on the radius above they sit about 52
		/// units apart.
		/// </summary>
		const float cardCircleStep = 4f;

		/// <summary>
		/// The slot of the card at index on a circle whose centre is the card circle's position,
		/// in canvas units. The hand is centred on the top of the circle, so an odd count puts the
		/// middle card straight up, and each card is turned to follow the arc.
		/// </summary>
		void GetCardPositionInCircle(out Vector2 pos, out Vector3 rot, int index) {
			// With 3 cards, index 0 gets (0 - 1) * 4 = -4 degrees and index 2 gets +4; with 4
			// cards the angles are -6, -2, 2 and 6.
			float angle = (index - (GameCards.Count - 1) / 2f) * cardCircleStep;
			float radians = angle * Mathf.Deg2Rad;

			Vector2 centre = CardCircle.position / clientHandler.CanvasScale;
			// At -4 degrees this gives about (-52.3, 748.2) from the centre, and the card is
			// rotated +4 degrees on z so it leans along the arc.
			pos = centre + new Vector2(Mathf.Sin(radians), Mathf.Cos(radians)) * cardCircleRadius;
			rot = new Vector3(0, 0, -angle);
		}

		/// <summary>
		/// The index is taken when the routine is created, which in AddGameCard is just after the
		/// new card joined the hand.
		/// </summary>
		IEnumerator RearrangeCard(RectTransform card) {
			int index = GameCards.IndexOf(card);
			Vector2 pos;
			Vector3 rot;
			GetCardPositionInCircle(out pos, out rot, index);

			float speed = 2f;
			float delay = 0.1f;

			// Moves the slot down by the radius so the arc's top sits on the card circle: the -4
			// degree slot ends up about 1.8 units below the centre.
			pos = new Vector2(pos.x, pos.y - 750);
			
			// Cards move at speed 2 after a 0.1 second delay, settle at scale 0.7 and are parented
			// to the card circle.
			var routine = MoveCardTowards(card, pos, rot, 0.7f, speed, delay, true);
			while (routine.MoveNext()) {
				yield return routine.Current;
			}
		}
		#endregion

		/// <summary>
		/// Resetting the opposite trigger first stops a pending "Idle" trigger, which stays set
		/// until consumed, from pulling the bar back out of the supercharge state.
		/// </summary>
		public void StartSupercharge() {
			MasterAudio.FireCustomEvent("Battle_Supercharge", superOverlayEffect.position, true);
			superOverlayEffect.gameObject.SetActive(true);
			GetPlayerManaBar.GetComponent<Animator>().ResetTrigger("Idle");
			GetPlayerManaBar.GetComponent<Animator>().SetTrigger("Supercharge");
		}

		/// <summary>
		/// The mirror of StartSupercharge: hides the overlay and swaps the pending trigger back to
		/// "Idle".
		/// </summary>
		public void EndSupercharge() {
			superOverlayEffect.gameObject.SetActive(false);
			GetPlayerManaBar.GetComponent<Animator>().ResetTrigger("Supercharge");
			GetPlayerManaBar.GetComponent<Animator>().SetTrigger("Idle");
		}

		#region Special Abilities
		/// <summary>
		/// Despawns last battle's per-hero attack objects, then creates one for each hero whose
		/// AttackVFXId matches an attack ID, but only when a prefab for it is registered in
		/// specialAttackObjects. The effects ActivateSpecialAbility shows, one per effect id of the
		/// heroes' abilities and combos, are made first, under the overlay effects.
		/// </summary>
		public IEnumerator InstantiateSpecialAbilitiesRoutine() {
			// Both the basic and the combo ability of each hero are checked; empty or "None" ids
			// are skipped, and an effect id already in the dictionary is not made again.
			foreach (var heroId in battleEngine.Heroes) {
				foreach (var abilityId in new[] { battleEngine.GetHeroAbilityId(heroId), battleEngine.GetHeroComboAbilityId(heroId) }) {
					if (abilityId.IsEmpty() || (string)(SelvitorId)abilityId == "None") { continue; }
					var effectId = battleEngine.GetAbility(abilityId).EffectId;
					if (specialAttackObjects.ContainsKey(effectId)) { continue; }
					GameObject abilityPrefab = clientHandler.GetAsset<GameObject>(effectId, "Effects/Abilities/SpecialAbilities/");
					specialAttackObjects.Add(effectId, InstantiateSpecialAbility(abilityId, abilityPrefab, transform.FindRecursiveBreadthFirst("OverlayEffects")));
				}
			}
			// Last battle's objects are despawned through PooledInstance, adding one when missing,
			// before the dictionary is emptied.
			foreach (var g in specialAttackHeroObjects.Values) {
				var pInstance = g.GetComponent<PooledInstance>();
				if (pInstance == null) {
					pInstance = g.AddComponent<PooledInstance>();
					pInstance.Init();
				}
				pInstance.Despawn();
			}
			specialAttackHeroObjects.Clear();
			foreach (var attackId in clientHandler.AttackIds) {
				if ((string)(SelvitorId)attackId == "None") { continue; }

				var attackData = battleEngine.GetAbility(attackId);
				var abilityName = attackData.AnimatorString;

				if (abilityName.IsEmpty()) {
					continue;
				}

				var specialAbilityMenu = objectCache.GetCachedObject("SpecialAbilityMenu");
				var specialAbilitySplitter = specialAbilityMenu.transform.FindRecursiveBreadthFirst("HeroField");

				foreach (var heroId in battleEngine.Heroes) {
					HeroDataId heroDataId = battleEngine.GetHeroDataId(heroId);

					var heroData = battleEngine.GetHeroData(heroDataId);

					// Only heroes whose AttackVFXId equals this attack id get an object; the name
					// tried is "SpecialAttack_" plus the animator string plus the hero's id.
					if ((SelvitorId)heroData.AttackVFXId != (SelvitorId)attackId) { continue; }

					var heroObj = battleClient.GetHeroObject(heroId);
					var victim = heroObj.GetComponent<Victim>();
					var pos = victim.GetAttackPosition();
					// Only the vertical part of the victim's attack position is kept, so the
					// object is centred horizontally in the menu's HeroField.
					pos = new Vector3(0, pos.y, 0);

					var specialAttackName = "SpecialAttack_" + abilityName + clientHandler.GetHeroByHeroDataId(heroDataId).Id;
					GameObject go;
					var hasPooledObject = specialAttackObjects.TryGetValue(specialAttackName, out go);

					if (hasPooledObject) {
						var instantiatedObject = clientHandler.InstantiateObject(specialAttackName, go, specialAbilitySplitter);
						instantiatedObject.transform.localPosition = pos;
						instantiatedObject.transform.localScale = Vector3.one;
						instantiatedObject.SetActive(false);
						// Add throws if one battle hero gets a second object.
						specialAttackHeroObjects.Add(heroId, instantiatedObject);
					}
				}

				if (specialAttackHeroObjects.ContainsKey(BattleHeroId.Empty) && abilityName == attackData.AnimatorString) {
					GameObject g = clientHandler.GetAsset<GameObject>(abilityName, "Heroes/Attacks/");
					var instantiatedObject = Instantiate(g);
					instantiatedObject.transform.SetParent(specialAbilitySplitter.transform, false);
					var pos = new Vector3(-800, 0, 0); ;
					instantiatedObject.transform.position = pos;
					instantiatedObject.SetActive(false);
				}
			}
			// All the work happens before this single yield, so the first step of the routine does
			// everything.
			yield return null;
		}
		/// <summary>
		/// The copy is laid out in its parent's space at scale 1, centred on its anchors, and left
		/// inactive until shown.
		/// </summary>
		GameObject InstantiateSpecialAbility(AbilityDataId abilityId, GameObject abilityPrefab, Transform saParent) {
			GameObject g;
			{
				g = Instantiate(abilityPrefab);
				var rT = g.GetComponent<RectTransform>();
				rT.SetParent(saParent, false);
				rT.localScale = Vector3.one;
				rT.anchoredPosition = Vector2.zero;
				g.SetActive(false);
			}

			return g;
		}
		#endregion

		#region TOP MENU - Rewards, Stats, Quest, etc
		/// <summary>
		/// Running totals shown in the top menu; RefreshTopMenuStats adds to them unless told to
		/// replace them.
		/// </summary>
		int currentGold;
		int currentItemCount;
		int currentCaptureCount;
		public void RefreshTopMenuStats(DungeonRewards dungeonRewards, bool replace = false) {
			var topMenu = GetBoardField("TopMenu");
			var stats = topMenu.FindChild("Stats");
			var statsCoins = stats.FindChild("Coins").FindComponentInChildren<Text>("Amount");
			// With replace false the rewards add up: 100 gold shown plus 30 won gives 130; with
			// replace true the shown value becomes 30.
			currentGold = replace ? dungeonRewards.Gold : dungeonRewards.Gold + currentGold;
			statsCoins.text = Str.Format("{0}", currentGold);

			var statsItems = stats.FindChild("Items").FindComponentInChildren<Text>("Amount");
			// Items and runes are counted together in one item total.
			currentItemCount = replace ? dungeonRewards.Items.Count() + dungeonRewards.Runes.Count() : dungeonRewards.Items.Count() + dungeonRewards.Runes.Count() + currentItemCount;
			statsItems.text = Str.Format("{0}", currentItemCount);

			var statsCaptures = stats.FindChild("Captures").FindComponentInChildren<Text>("Amount");
			currentCaptureCount = replace ? dungeonRewards.Heroes.Count() : dungeonRewards.Heroes.Count() + currentCaptureCount;
			statsCaptures.text = Str.Format("{0}", currentCaptureCount);
		}
		/// <summary>
		/// Same as the dungeon version, but a chest does not change the captures count.
		/// </summary>
		public void RefreshTopMenuStats(RewardChest chest, bool replace = false) {
			var topMenu = GetBoardField("TopMenu");
			var stats = topMenu.FindChild("Stats");
			var statsCoins = stats.FindChild("Coins").FindComponentInChildren<Text>("Amount");
			currentGold = replace ? chest.Gold : chest.Gold + currentGold;
			statsCoins.text = Str.Format("{0}", currentGold);

			var statsItems = stats.FindChild("Items").FindComponentInChildren<Text>("Amount");
			currentItemCount = replace ? chest.Items.Count() + chest.Runes.Count : chest.Items.Count() + chest.Runes.Count + currentItemCount;
			statsItems.text = Str.Format("{0}", currentItemCount);
		}

		/// <summary>
		/// Replaces all three totals with those of a new DungeonRewards built for the dungeon name.
		/// </summary>
		public void ResetTopMenuStats(string dungeonName) {
			var dungeonRewards = new DungeonRewards(dungeonName);
			RefreshTopMenuStats(dungeonRewards, true);
		}
		#endregion

		#region Special Ability Menu
		public void OpenSpecialAbilityMenu(BattleHeroId heroId) {

			// Does nothing until the deck has dealt its first hand.
			if (!battleClient.Deck.HasInitialHand) { return; }

			if (battleEngine.HasHeroEnoughTokens(heroId)) {
				clientHandler.MetaClient.TutorialClient.NextSlideOnAction("SkillReady");
			}

			// The menu is filled before it is shown, so the old hero's texts and buttons never
			// appear.
			RefreshSpecialAbilityMenu(heroId);

			ObjectCache.GetCachedObject("SpecialAbilityMenu").SetActive(true);

			Coroutines.Start(OpenSpecialAbilityMenuRoutine(heroId));
		}

		/// <summary>
		/// Animators are turned off first; HideSpecialAbilityMenu turns them back on. The chosen
		/// hero is then marked Selected and all others Disabled.
		/// </summary>
		IEnumerator OpenSpecialAbilityMenuRoutine(BattleHeroId heroId) {
			foreach (var hId in battleEngine.Heroes) {
				var animator = battleClient.GetHeroObject(hId).GetComponent<Animator>();
				animator.enabled = false;
			}

			foreach (var hId in battleEngine.Heroes) {
				var heroElement = battleClient.GetHeroObject(hId).GetComponent<HeroElement>();
				if (hId == heroId) {
					heroElement.SetState(ElementStates.Selected);
				} else {
					heroElement.SetState(ElementStates.Disabled);
				}
			}
			yield return null;
		}

		public void RefreshSpecialAbilityMenu(BattleHeroId heroId) {
			var status = battleEngine.GetActorStatus(heroId);
			// Ready needs enough tokens and neither Frozen nor Cursed; with either status the
			// charging button shows even when tokens are full.
			bool ready = battleEngine.HasHeroEnoughTokens(heroId) && status.LacksAll(ActorStatus.Frozen | ActorStatus.Cursed);

			if (ready) {
				var button = ListenedButtons["SpecialAbility/UseButtonCharging"].GetComponent<Button>();
				button.gameObject.SetActive(false);

				button = ListenedButtons["SpecialAbility/UseButton"].GetComponent<Button>();
				button.gameObject.SetActive(true);
				// Old listeners are removed first so a click uses the ability only for the hero
				// the menu was last refreshed for.
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(() => {
					battleClient.GetHeroObject(heroId).GetComponent<BattleHero>().UseSpecialAbility();
				});

				button.SetInteractable(ready);
			} else {
var button = ListenedButtons["SpecialAbility/UseButton"].GetComponent<Button>();
				button.gameObject.SetActive(false);

				button = ListenedButtons["SpecialAbility/UseButtonCharging"].GetComponent<Button>();
				button.gameObject.SetActive(true);
			}

			//// Refresh Basic Ability
			var attackId = battleEngine.GetHeroAbilityId(heroId);
			var abilityData = battleEngine.GetAbility(attackId);
			// A basic ability counts as present unless its id reads "None"; the combo check below
			// uses IsEmpty instead.
			bool hasBasicAbility = (string)(SelvitorId)attackId != "None";

			ObjectCache.GetCachedObject("SpecialAbilityMenu_SpecialAbility").SetActive(hasBasicAbility);
			ObjectCache.GetCachedObject("SpecialAbilityMenu_Charged").SetActive(ready);
			ObjectCache.GetCachedObject("SpecialAbilityMenu_Charging").SetActive(!ready && hasBasicAbility);

			string chargingText;
			// Cursed is checked before Frozen, so a hero with both shows the cursed text.
			if (status.HasAny(ActorStatus.Cursed)) {
				chargingText = Str.Format("Cursed! Skill Unavailable!");
			} else if (status.HasAny(ActorStatus.Frozen)) {
				chargingText = Str.Format("Frozen! Skill Unavailable!");
			} else {
				// The turns left are tokens needed minus tokens held: needing 5 with 3 held gives
				// "2 turns".
				chargingText = Str.Format("Skill Energy Charged in {0} turns...", abilityData.TokensNeeded - battleEngine.GetHeroTokenCount(heroId));
			}

			ObjectCache.GetCachedObject("SpecialAbilityMenu_Charging").transform.FindRecursiveBreadthFirst("Text").GetComponent<Text>().text = chargingText;

			ObjectCache.GetCachedObject("SpecialAbility_SkillName").GetComponent<Text>().text = abilityData.Name;
			ObjectCache.GetCachedObject("SpecialAbility_Description").GetComponent<Text>().text = abilityData.Description;

			//// Refresh Combo Ability 
			attackId = battleEngine.GetHeroComboAbilityId(heroId);
			abilityData = battleEngine.GetAbility(attackId);
			bool hasComboAbility = !attackId.IsEmpty();

			ObjectCache.GetCachedObject("SpecialAbilityMenu_ComboAbility").SetActive(hasComboAbility);

			if (hasComboAbility) {
				RefreshComboPreview(heroId, abilityData);
			}
			// The no-skill notice shows only when the hero has neither ability.
			ObjectCache.GetCachedObject("SpecialAbilityMenu.NoSkill").SetActive(!hasBasicAbility && !hasComboAbility);
		}

		void RefreshComboPreview(BattleHeroId heroId, AbilityData ability) {
			ObjectCache.GetCachedObject("ComboAbility_SkillName").GetComponent<Text>().text = ability.Name;
			ObjectCache.GetCachedObject("ComboAbility_Description").GetComponent<Text>().text = ability.Description;
			var comboSelectedHero = ObjectCache.GetCachedObject("ComboAbility_SelectedHero");
			var comboHeroField = ObjectCache.GetCachedObject("ComboAbility_HeroField");

			var grid = comboHeroField.GetComponent<HorizontalLayoutGroup>();
			// Four combo lists use the grid layout instead of the horizontal one; a third list
			// adds 27 units of top and bottom padding.
			grid.enabled = ability.ComboHeroes4.Length == 0;
			grid.padding.bottom = ability.ComboHeroes3.Length > 0 ? 27 : 0;
			grid.padding.top = ability.ComboHeroes3.Length > 0 ? 27 : 0;

			var grid4 = comboHeroField.GetComponent<GridLayoutGroup>();
			grid4.enabled = ability.ComboHeroes4.Length > 0;

			// Previews from the last refresh are despawned before new ones are made.
			comboHeroField.transform.DespawnChildren();
			comboSelectedHero.transform.DespawnChildren();

			HeroDataId cHeroDataId = battleEngine.GetHeroDataId(heroId);
			RectTransform heroObj = heroHandler.InstantiateHeroLayoutSmall(HeroId.Empty, cHeroDataId, true);
			var heroLayout = heroObj.GetComponent<LayoutElement>();
			var heroElement = heroObj.GetComponent<HeroElement>();
			heroElement.ElementFunction = HeroElementFunctions.ComboPreview;
			heroElement.RefreshLayout();
			heroLayout.minWidth = 20;
			heroLayout.minHeight = 30;
			heroLayout.preferredWidth = 60;
			heroLayout.preferredHeight = 90;
			heroObj.SetParent(comboSelectedHero.transform);
			heroObj.localScale = Vector3.one;
			heroObj.localPosition = new Vector3(heroObj.localPosition.x, heroObj.localPosition.y, 0);

			// Starts at 1 when the selected hero is still charging; any list matched by another
			// battle hero resets it to 0.
			int comboHeroesAmount = 0;
			if (battleEngine.HasHeroEnoughTokens(heroId) && battleEngine.GetActorStatus(heroId).LacksAll(ActorStatus.Frozen | ActorStatus.Cursed)) {
				heroElement.SetState(ElementStates.Highlighted);
			} else {
				heroElement.SetState(ElementStates.Charging);
				comboHeroesAmount++;
			}

			List<List<HeroDataId>> list1 = new List<List<HeroDataId>>();
			// Two lists are always expected; each nonempty third or fourth list raises the count,
			// so a four-hero combo needs 4 available lists.
			int minCount = 2;
			try {
				List<HeroDataId> list2 = ability.ComboHeroes.ToList<HeroDataId>();
				if (list2.Count == 0) {
					ClientHandler.LogWarning("Hero {0} is marked to have combo ability '{1}', but the ability has less than 2 combo heroes!", cHeroDataId, ability.Id);
				}
				list1.Add(list2);
				list2 = ability.ComboHeroes2.ToList<HeroDataId>();
				if (list2.Count == 0) {
					ClientHandler.LogWarning("Hero {0} is marked to have combo ability '{1}', but the ability has less than 2 combo heroes!", cHeroDataId, ability.Id);
				}
				list1.Add(list2);
			} catch (ArgumentNullException ex) {
				ClientHandler.LogWarning("Hero {0} is marked to have combo ability '{1}', but the ability has less than 2 combo heroes!", cHeroDataId, ability.Id);
				ClientHandler.LogException(ex);
			}
			if (ability.ComboHeroes3.Count() > 0) {
				list1.Add(ability.ComboHeroes3.ToList<HeroDataId>());
				minCount++;
			}
			if (ability.ComboHeroes4.Count() > 0) {
				list1.Add(ability.ComboHeroes4.ToList<HeroDataId>());
				minCount++;
			}

			int availableHeroes = 0;
			for (int j = 0; j < list1.Count; j++) {

				var heroDataIds = list1[j];

				// A list holding the selected hero's own data id counts as available and gets no
				// preview, since that hero is already shown.
				if (heroDataIds.Contains(cHeroDataId)) {
					availableHeroes++;
					continue;
				}

				HeroDataId cHeroId = heroDataIds[0];
				// Picks a battle hero from this list: the first one with enough tokens, else the
				// last match, else the list's first id when none is in battle.
				foreach (var cHeroEngineId in battleEngine.Heroes) {
					var dataHeroId = battleEngine.GetHeroDataId(cHeroEngineId);
					if (heroDataIds.Contains(dataHeroId)) {
						cHeroId = dataHeroId;
						if (battleEngine.HasHeroEnoughTokens(cHeroEngineId)) {
							break;
						}
					}
				}

				var comboHeroObj = heroHandler.InstantiateHeroLayoutSmall(HeroId.Empty, cHeroId, true);
				heroElement = comboHeroObj.GetComponent<HeroElement>();
				heroElement.ElementFunction = HeroElementFunctions.ComboPreview;
				heroElement.RefreshLayout();
				heroLayout = comboHeroObj.GetComponent<LayoutElement>();
				heroLayout.minWidth = 20;
				heroLayout.minHeight = 30;
				heroLayout.preferredWidth = 60;
				heroLayout.preferredHeight = 90;
				comboHeroObj.SetParent(comboHeroField.transform);
				comboHeroObj.localScale = Vector3.one;
				comboHeroObj.localPosition = new Vector3(heroObj.localPosition.x, heroObj.localPosition.y, 0);

				// The previewed hero is Highlighted if any battle hero with that data id has
				// enough tokens and Charging otherwise; the list counts as available either way.
				if (battleEngine.Heroes.Any(h => battleEngine.GetHeroDataId(h) == cHeroId)) {
					var battleHeroIds = (from h in battleEngine.Heroes
										 where battleEngine.GetHeroDataId(h) == cHeroId
										 select h);

					foreach (var battleHeroId in battleHeroIds) {
						if (battleEngine.HasHeroEnoughTokens(battleHeroId)) {
							heroElement.SetState(ElementStates.Highlighted);
							comboHeroesAmount = 0;
							break;
						} else {
							heroElement.SetState(ElementStates.Charging);
							comboHeroesAmount++;
						}
					}

					availableHeroes++;
					comboHeroesAmount = 0;
				} else {
					// No battle hero matches this list, so it shows as NotAvailable and is not
					// counted.
					heroElement.SetState(ElementStates.NotAvailable);
				}
			}

			// The charging button shows only when every list is available and the charging count
			// was never reset; otherwise the use button shows, clickable only when the engine
			// allows the combo.
			if (minCount >= 2 && availableHeroes == minCount && (comboHeroesAmount > 0)) {
				var button = ListenedButtons["ComboAbility/UseButton"].GetComponent<Button>();
				button.gameObject.SetActive(false);

				button = ListenedButtons["ComboAbility/UseButtonCharging"].GetComponent<Button>();
				button.gameObject.SetActive(true);
			} else {
				var button = ListenedButtons["ComboAbility/UseButtonCharging"].GetComponent<Button>();
				button.gameObject.SetActive(false);

				button = ListenedButtons["ComboAbility/UseButton"].GetComponent<Button>();
				button.gameObject.SetActive(true);
				button.onClick.RemoveAllListeners();

				bool check = battleEngine.CanHeroUseCombo(heroId, ability.Name);
				if (check) {
					button.onClick.AddListener(() => {
						// The combo targets the client's current monster and current hero, read at
						// click time.
						gameEngine.UseComboAbility(heroId, battleClient.CurrentMonsterId, battleClient.CurrentHeroId);
					});
				}

				button.SetInteractable(check);
			}
		}

		/// <summary>
		/// Despawns both preview holders without touching the combo panel's texts.
		/// </summary>
		public void ResetComboPreview() {
			var comboSelectedHero = ObjectCache.GetCachedObject("ComboAbility_SelectedHero");
			var comboHeroField = ObjectCache.GetCachedObject("ComboAbility_HeroField");

			comboHeroField.transform.DespawnChildren();
			comboSelectedHero.transform.DespawnChildren();
		}

		/// <summary>
		/// Only the basic ability's use button loses its listeners; the combo button keeps its
		/// listeners.
		/// </summary>
		public void DeactivateSpecialAbilityButtons() {
			var button = ListenedButtons["SpecialAbility/UseButton"].GetComponent<Button>();
			button.onClick.RemoveAllListeners();
		}

		/// <summary>
		/// Undoes OpenSpecialAbilityMenuRoutine: every hero returns to Normal and gets its animator
		/// back.
		/// </summary>
		public void HideSpecialAbilityMenu() {
			objectCache.GetCachedObject("SpecialAbilityMenu").SetActive(false);

			foreach (var hId in battleEngine.Heroes) {
				var heroElement = battleClient.GetHeroObject(hId).GetComponent<HeroElement>();
				heroElement.SetState(ElementStates.Normal);

				var animator = heroElement.GetComponent<Animator>();
				animator.enabled = true;
			}
		}
		#endregion

		#region Transition
		/// <summary>
		/// When no animator is stored for the id, the prefab is loaded and placed under the
		/// opponent field's "Transitions" child; the trigger fired is "BossWarning" whatever the
		/// id.
		/// </summary>
		public void PlayBattleTransition(string transitionId) {
			Animator animator;
			if (!battleTransitions.TryGetValue(transitionId, out animator)) {
				GameObject g = clientHandler.GetAsset<GameObject>(transitionId, "UI/BattleTransitions");

				var rectTransform = Instantiate(g).GetComponent<RectTransform>();
				var battleTransitionField = opponentFieldUI.FindRecursiveBreadthFirst("Transitions");
				rectTransform.SetParent(battleTransitionField, false);
				rectTransform.localScale = Vector3.one;

				animator = rectTransform.GetComponent<Animator>();
			}

			animator.SetTrigger("BossWarning");
		}
		#endregion
	}
}
