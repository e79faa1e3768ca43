/*
 * Catches presses on its object, resets the pointer event data, and passes the touch on to the
 * InfoClient singleton.
 */
using UnityEngine;
using SelviTor.UI;
using UnityEngine.EventSystems;

namespace SelviTor.Client
{
	public class InfoClickFilter : MonoBehaviour, IPointerDownHandler
	{
		protected InfoClient InfoClient { get { return InfoClient.Instance; } }

		public void OnPointerDown(PointerEventData eventData)
		{
			eventData.Reset();
			InfoClient.ProcessTouch();
		}

	}
}
