/*
 * Base class for battle UI actors. It receives Unity EventSystem drag, pointer-up, pointer-down
 * and click events through empty virtual handlers, so a subclass overrides only the events it
 * reacts to.
 */
using SelviTor.Engine;
using SelviTor.Utility;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SelviTor.Client.Battle
{
    public class BattleActor : HeroElement, IDragHandler, IPointerUpHandler, IPointerDownHandler, IPointerClickHandler
    {
        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }
    }
}
