/*
 * Shows or hides the ActiveTransform object, changing it only when the requested state differs
 * from the current one.
 */
using UnityEngine;

namespace SelviTor.UI
{
	public class PageCounter : MonoBehaviour
	{
		public RectTransform ActiveTransform;

		private bool isActive;

		private void Awake()
		{
			// Set true first so that the guard in Deactivate passes and the object really starts
			// hidden.
			isActive = true;
			Deactivate();
		}

		public void Activate()
		{
			if (isActive)
				return;

			isActive = true;
			ActiveTransform.gameObject.SetActive(isActive);
		}

		public void Deactivate()
		{
			if (!isActive)
				return;

			isActive = false;
			ActiveTransform.gameObject.SetActive(isActive);
		}
	}
}
