/*
 * Holds a dungeon entry's string id, read raw through the interactable interface or cast to a
 * DungeonId.
 */
using UnityEngine;

using SelviTor.Engine;

namespace SelviTor.Client
{
	public class DungeonElement : MonoBehaviour, IInteractableElement
	{
		private string id;

		string IInteractableElement.Id { get { return id; } }
		public DungeonId DungeonId { get { return (DungeonId)id; } }

		public void SetId(string value)
		{
			id = value;
		}
	}
}
