/*
 * A hero tile that adds its hero to the party or removes it on click, depending on the collection
 * given by Init. Its drag and pointer handlers are empty and virtual.
 */
using UnityEngine;
using UnityEngine.EventSystems;



using SelviTor.Engine;

namespace SelviTor.Client
{
	public class SelectionActor : MonoBehaviour, IEventSystemHandler, IPointerClickHandler, IPointerUpHandler, IPointerDownHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IInteractableElement
	{
		#region Data
		private string id;

		string IInteractableElement.Id { get { return id; } }
		public string Id { get { return id; } set { id = value; } }
		#endregion
		public enum ActorCollection
		{
			Party,
			Collected,
			Friend,
		}

		#region Public Variables
		public ActorCollection Collection;
		public bool IsFriend;

		public RectTransform PlaceTransform;
		#endregion

		private ClientHandler clientHandler { get { return ClientHandler.Instance; } }

		#region Events
		public void Init(string id, ActorCollection collection)
		{
			this.id = id;
			this.Collection = collection;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			IGame game = clientHandler.GameEngine;
			// Party tiles remove the hero, while Collected and Friend tiles add it, with the id
			// read as a HeroId.
			if (Collection == ActorCollection.Party)
			{
				game.RemoveFromParty((HeroId)Id);
			}
			else
			{
				game.AddToParty((HeroId)Id);
			}
		}
		#endregion
	}
}
