/*
 * Represents a card in the player's hand during battle. Drag and pointer-up events go to the
 * battle client's Deck, which handles the card-circle gesture. Init resets the token, activation
 * and element fields and, the first time, spawns a combo effect from the "GameCardEffects" pool
 * under the card's Effects child. Use starts the Use animation, and Used turns true only once
 * FinishUse is called.
 */
#region Using Directives

using UnityEngine;
using UnityEngine.EventSystems;

using SelviTor.Engine;
using SelviTor.Client.Battle;

#endregion

namespace SelviTor.Client
{
	public class GameCard : MonoBehaviour, IEventSystemHandler, IPointerUpHandler, IPointerDownHandler, IDragHandler
	{
		public bool HasToken;
		public bool HasBeenActivated;
		public Elements Elements;
		public Card Card;
		public int HandIndex;
		private Animation ComboEffect;
		private bool used = false;
		private ClientHandler clientHandler { get { return ClientHandler.Instance; } }

		public void Init()
		{
			HasToken = false;
			HasBeenActivated = false;
			Elements = Elements.None;
			InitializeComboEffect();
			used = false;
		}

		#region Pointer Events
		public virtual void OnDrag(PointerEventData eventData)
		{
			BattleClient client = clientHandler.BattleClient;
			Deck deck = client.Deck;
			deck.OnCardCircleDrag(eventData);

		}

		public virtual void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
		{
			BattleClient client = clientHandler.BattleClient;
			Deck deck = client.Deck;
			deck.OnCardCircleDragEnd(eventData);
		}

		public virtual void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
		{
		}
		#endregion

		#region Animation
		private void InitializeComboEffect()
		{
			// The combo effect is spawned once per card, and later Init calls reuse it.
			if (ComboEffect != null)
			{
				return;
			}

			var content = PathologicalGames.PoolManager.Pools["GameCardEffects"].Spawn("GameCardComboEffect");
			content.SetParent(transform.FindChild("Effects"), false);
			content.localScale = Vector3.one;

			ComboEffect = content.GetComponentInChildren<Animation>();
		}

		public void PlayComboEffect()
		{
			ComboEffect.Play();
		}

		public bool Used { get { return used; } }



		public void Use()
		{
			Animator animator = GetComponent<Animator>();

			animator.SetTrigger("Use");
			// used stays false until FinishUse, so Used reports whether the use animation has
			// finished.
			used = false;
		}

		public void FinishUse()
		{
			used = true;
		}
		#endregion
	}
}
