/*
 * Holds a reinforcement entry's friend id and a selected flag. Select and Deselect only flip the
 * flag, and each does nothing when the flag already has that value.
 */
using UnityEngine;

using SelviTor.Engine;

namespace SelviTor.Client
{
	public class ReinforcementElement : MonoBehaviour, IInteractableElement
	{
		private string id;
		private bool selected;

		public FriendId FriendId { get { return (FriendId)Id; } }
		public string Id { get { return id; } set { id = value; } }
		public bool IsSelected { get { return selected; } }

		private RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

		public void Select()
		{
			if (selected)
				return;

			selected = true;
		}

		public void Deselect()
		{
			if (!selected)
				return;

			selected = false;
		}
	}
}
