using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SelviTor.Engine;
using SelviTor.Utility;

namespace SelviTor.Client.Battle {
	/// <summary>
	/// The pile on the battle screen that the hand is dealt from. A dealt card starts on the deck,
	/// flips face up and is moved into the board's card circle. After a hand the board hands each
	/// card back through ReverseFlipCard; it flips face down, flies back and waits on the deck to
	/// be dealt again, so a new GameCard is only made when every earlier one is in use.
	/// </summary>
	public class Deck : MonoBehaviour {
		/// <summary>
		/// Set once a whole hand has been dealt. The battle client clears it whenever the hand
		/// ends.
		/// </summary>
		public bool HasInitialHand;

		/// <summary>
		/// While set, a deal does not wait for its cards to reach the circle: they move on their
		/// own and the deal counts as done at once. Each player turn starts with it cleared.
		/// </summary>
		public bool IsSkipping;

		/// <summary>
		/// How far, in canvas units, the card circle follows a drag to either side.
		/// </summary>
		public float MaxCircleDrag = 200f;

		List<GameCard> cards = new List<GameCard>();
		Stack<GameCard> freeCards = new Stack<GameCard>();

		Vector2 circleStartPosition;
		bool hasCircleStartPosition;

		ClientHandler clientHandler { get { return ClientHandler.Instance; } }
		BattleClient battleClient { get { return clientHandler.BattleClient; } }
		Board board { get { return battleClient.BattleBoard; } }

		/// <summary>
		/// Called once per battle, after the board. Every card made so far is put back on the deck
		/// face down, and the card circle's position is taken as its rest position the first time.
		/// </summary>
		public void Init() {
			if (!hasCircleStartPosition) {
				circleStartPosition = board.CardCircle.anchoredPosition;
				hasCircleStartPosition = true;
			}
			ResetCardCirclePosition();

			freeCards.Clear();
			foreach (var gameCard in cards) {
				ParkCard(gameCard);
			}

			HasInitialHand = false;
			IsSkipping = false;
		}

		#region Dealing
		/// <summary>
		/// Deals the cards in order after those already in the hand, numbering them on from the
		/// hand's count (hand indices start at 1). The routine pair is marked done and
		/// HasInitialHand set once the last card is in the circle, or while skipping once it is
		/// dealt.
		/// </summary>
		public IEnumerator AutoDraw(IEnumerable<Card> drawnCards, string routinePairId) {
			int handIndex = board.GameCards.Count;

			foreach (var card in drawnCards) {
				++handIndex;
				var gameCard = DealCard(card, handIndex);
				var routine = board.AddGameCard(gameCard.GetComponent<RectTransform>());

				if (IsSkipping) {
					Coroutines.Start(routine);
					continue;
				}
				while (routine.MoveNext()) {
					yield return routine.Current;
				}
			}

			HasInitialHand = true;
			battleClient.MarkRoutinePairAsDone(routinePairId);
		}

		/// <summary>
		/// Deals one hit card at the hand index the engine gave it. The routine pair is marked done
		/// as soon as the card is on the table, so the next action can be offered while it moves.
		/// Its combo text is prepared once the card is in the circle, by which time the engine's
		/// combo event for it has been handled. The engine deals a turn's opening hand as two hit
		/// cards, so the hand is whole once the second is on the table.
		/// </summary>
		public IEnumerator HitRoutine(Card card, int handIndex, string routinePairId) {
			var gameCard = DealCard(card, handIndex);
			battleClient.MarkRoutinePairAsDone(routinePairId);
			if (handIndex >= 2) HasInitialHand = true;

			var routine = board.AddGameCard(gameCard.GetComponent<RectTransform>());
			while (routine.MoveNext()) {
				yield return routine.Current;
			}

			battleClient.PrepareCombo(card, handIndex);
		}

		/// <summary>
		/// The card of the current hand with the given hand index, or null when the hand has no
		/// such card yet.
		/// </summary>
		public GameCard GetCurrentCard(int index) {
			foreach (var cardTransform in board.GameCards) {
				var gameCard = cardTransform.GetComponent<GameCard>();
				if (gameCard.HandIndex == index) {
					return gameCard;
				}
			}
			return null;
		}

		/// <summary>
		/// Takes a free card, or makes one from the "GameCardPrefab" asset, shows the card's face
		/// on it and puts it on the deck's position above the card field.
		/// </summary>
		GameCard DealCard(Card card, int handIndex) {
			GameCard gameCard;
			if (freeCards.Count > 0) {
				gameCard = freeCards.Pop();
			} else {
				GameObject prefab = clientHandler.GetAsset<GameObject>("GameCardPrefab", "Deck/");
				gameCard = Instantiate(prefab).GetOrAddComponent<GameCard>();
				cards.Add(gameCard);
			}

			var cardTransform = gameCard.GetComponent<RectTransform>();
			cardTransform.SetParent(board.CardField, false);
			cardTransform.position = transform.position;
			cardTransform.rotation = transform.rotation;
			cardTransform.localScale = Vector3.one;
			gameCard.gameObject.SetActive(true);

			gameCard.Init();
			gameCard.Card = card;
			gameCard.Elements = card.Elements;
			gameCard.HandIndex = handIndex;

			cardTransform.FindComponentInChildren<Text>("Label").text = card.Label;
			clientHandler.HeroHandler.RefreshElement(cardTransform.FindRecursive("Element"), card.Elements);

			gameCard.GetComponent<Animator>().SetTrigger("Flip");
			return gameCard;
		}
		#endregion

		#region Returning
		/// <summary>
		/// Flips a used card face down and moves it back onto the deck; only then can it be dealt
		/// again.
		/// </summary>
		public void ReverseFlipCard(RectTransform card) {
			card.GetComponent<Animator>().SetTrigger("ReverseFlip");
			Coroutines.Start(ReturnCardRoutine(card));
		}

		IEnumerator ReturnCardRoutine(RectTransform card) {
			// A battle that ended meanwhile leaves the card where it is; the next Init parks it.
			if (battleClient == null) yield break;
			var target = transform.position / clientHandler.CanvasScale;
			var routine = board.MoveCardTowards(card, target, transform.rotation.eulerAngles, card.localScale.x, 2f);
			while (routine.MoveNext()) {
				yield return routine.Current;
			}

			ParkCard(card.GetComponent<GameCard>());
		}

		/// <summary>
		/// Puts the card under the deck, hidden and ready to be dealt.
		/// </summary>
		void ParkCard(GameCard gameCard) {
			var cardTransform = gameCard.GetComponent<RectTransform>();
			cardTransform.SetParent(transform, false);
			cardTransform.anchoredPosition = Vector2.zero;
			cardTransform.localRotation = Quaternion.identity;
			cardTransform.localScale = Vector3.one;
			gameCard.gameObject.SetActive(false);

			if (!freeCards.Contains(gameCard)) {
				freeCards.Push(gameCard);
			}
		}
		#endregion

		#region Card Circle
		/// <summary>
		/// Dragging a card slides the whole circle sideways with the pointer, up to MaxCircleDrag
		/// from its rest position, so cards covered by their neighbours can be seen.
		/// </summary>
		public void OnCardCircleDrag(PointerEventData eventData) {
			var circle = board.CardCircle;
			float x = circle.anchoredPosition.x + eventData.delta.x / clientHandler.CanvasScale;
			x = Mathf.Clamp(x, circleStartPosition.x - MaxCircleDrag, circleStartPosition.x + MaxCircleDrag);
			circle.anchoredPosition = new Vector2(x, circle.anchoredPosition.y);
		}

		/// <summary>
		/// Letting go puts the circle back where it rests.
		/// </summary>
		public void OnCardCircleDragEnd(PointerEventData eventData) {
			ResetCardCirclePosition();
		}

		public void ResetCardCirclePosition() {
			board.CardCircle.anchoredPosition = circleStartPosition;
		}
		#endregion
	}
}
