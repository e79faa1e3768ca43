/*
 * A UI button that runs its normal press and release handling and then passes each pointer down
 * and up event to optional delegate fields, so other code can react to the press itself rather
 * than only to a click.
 */
namespace SelviTor.UI
{
    #region usings

    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    #endregion

    public class EventButton : Button
    {
        #region public methods
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (this.onPointerDown != null)
            {
                this.onPointerDown(eventData);
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            if (this.onPointerUp != null)
            {
                this.onPointerUp(eventData);
            }
        }
        #endregion

        public delegate void PointerDown(PointerEventData eventData);

        public delegate void PointerUp(PointerEventData eventData);

        /// <summary>
        /// Null when unset; each handler checks before invoking.
        /// </summary>
        public PointerDown onPointerDown;

        public PointerUp onPointerUp;
    }
}
