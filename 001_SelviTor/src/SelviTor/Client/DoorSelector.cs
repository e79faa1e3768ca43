/*
 * Opens the screen of a tapped door, but only when the tap hits the MainDoorElement that this
 * object's ScrollList reports as nearest and the pointer moved at most 25 screen pixels since
 * pointer-down, so drags through the list are not taken as taps.
 */
using UnityEngine;
using PathologicalGames;
using SelviTor.Engine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SelviTor.Client
{
    public class DoorSelector : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
    {
        Vector2 dragStartPosition = new Vector2(int.MaxValue, int.MaxValue);

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            dragStartPosition = eventData.position;
        }

        ClientHandler clientHandler { get { return ClientHandler.Instance; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            var screenHandler = clientHandler.ScreenHandler;

            if (Vector2.Distance(dragStartPosition, eventData.position) <= 25f &&
                ClientUtils.TryGetElementAtPosition(eventData, out MainDoorElement doorElement) &&
                doorElement.Id == GetClosestDoorId())
            {
                screenHandler.GoToScreen(doorElement.ScreenType, 0.1f);
            }

            // Reset to a far-off sentinel so that a click without a fresh pointer-down fails the
            // distance test.
            dragStartPosition = new Vector2(int.MaxValue, int.MaxValue);
        }

        string GetClosestDoorId()
        {
            var doorElement = GetComponent<SelviTor.UI.ScrollList>().NearestItem.GetComponent<MainDoorElement>();
            return doorElement.Id;
        }

    }
}
