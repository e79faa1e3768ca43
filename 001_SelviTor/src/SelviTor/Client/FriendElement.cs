/*
 * Holds a friend entry's string id, which can also be read as a FriendId, and caches its
 * RectTransform.
 */
using UnityEngine;

using SelviTor.Engine;

namespace SelviTor.Client
{
	public class FriendElement : MonoBehaviour, IInteractableElement
	{
		private string id;
		private RectTransform rectTransform;

		public RectTransform RectTransform
		{
			get
			{
				// Looked up on first access, then reused.
				if (rectTransform == null)
				{
					rectTransform = GetComponent<RectTransform>();
				}
				return rectTransform;
			}
		}

		public FriendId FriendId { get { return (FriendId)Id; } }

		public string Id { get { return id; } set { id = value; } }
	}
}
