/*
 * Takes its id from the GameObject's name on Awake and carries a ScreenType field.
 */
using UnityEngine;

using SelviTor.Engine;

namespace SelviTor.Client
{
	public class MainDoorElement : MonoBehaviour, IInteractableElement
	{
		private string id;

		public string Id { get { return id; } set { id = value; } }
		public ScreenType ScreenType;
		private void Awake()
		{
			Id = name;
		}
	}
}
