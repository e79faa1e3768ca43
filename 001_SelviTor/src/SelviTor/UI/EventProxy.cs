/*
 * Receives pointer events from the EventSystem on this object and forwards each enabled kind to
 * another object or component. Start runs as a coroutine that resolves the target by parent name,
 * then by sibling name, then by component name, polling until each is found. Until then, events go
 * to whatever target is already set, or nowhere. Clicks are forwarded only when they pass the
 * optional distance and duration checks, both measured from the last pointer down.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

using SelviTor.Utility;

namespace SelviTor.UI {
    public class EventProxy : MonoBehaviour,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerClickHandler,
        IPointerUpHandler,
        IPointerDownHandler,
        IDragHandler {
        public GameObject TargetObject;
        public Component TargetComponent;
        public string TargetComponentName;
        public string TargetParentName;
        public string TargetSiblingName;
        public ProxySettings ProxySetting = new ProxySettings();

        /// <summary>
        /// A negative value turns off the matching click check, and both thresholds default to off.
        /// </summary>
        public float ClickPositionThreshold = -1;
        public float ClickDurationThreshold = -1;
        private Vector3 touchStartPosition = new Vector3();
        private float touchStartTime = 0.0f;

        [System.Serializable]
        public class ProxySettings {
            public bool ClickEvent = true;
            public bool PointerDownEvent = true;
            public bool PointerUpEvent = true;
            public bool PointerEnterEvent = true;
            public bool PointerExitEvent = true;
            public bool DragEvent = true;
        }

        private IEnumerator Start() {
            // Waits a frame between lookups, so a parent that appears later is picked up once it
            // exists.
            if (!string.IsNullOrEmpty(TargetParentName) && TargetObject == null) {
                Transform targetParent = transform.FindParent(TargetParentName);
                while (targetParent == null) {
                    targetParent = transform.FindParent(TargetParentName);
                    yield return null;
                }
                TargetObject = targetParent.gameObject;
            }
            
            // Replaces TargetObject with its sibling of the given name, retrying every frame until
            // the parent has such a child.
            if (!string.IsNullOrEmpty(TargetSiblingName) && TargetObject != null) {
                Transform targetSibling = null;
                while (targetSibling == null) {
                    if (TargetObject.transform.parent != null) {
                        targetSibling = TargetObject.transform.parent.FindChild(TargetSiblingName);
                    }
                    yield return null;
                }
                TargetObject = targetSibling.gameObject;
            }

            // Each attempt is followed by a one-second wait, including the successful one. Once
            // the component is found, TargetObject is cleared so that forwarding goes only through
            // the component.
            if (!string.IsNullOrEmpty(TargetComponentName) && TargetComponent == null) {
                do {
                    TargetComponent = TargetObject.GetComponent(TargetComponentName);
                    yield return new WaitForSeconds(1f);
                } while (TargetComponent == null);
                TargetObject = null;
            }
        }

        #region EventSystem
        public virtual void OnPointerClick(PointerEventData eventData) {
            // For example, with ClickPositionThreshold 10, a press at (100,100) and a click at
            // (105,100) are 5 apart and pass. A click at (120,100) is 20 away and is dropped.
            if (ClickPositionThreshold < 0 || Vector2.Distance(touchStartPosition, eventData.position) < ClickPositionThreshold) {
                if (ClickDurationThreshold < 0 || Time.time - touchStartTime < ClickDurationThreshold) {
                    if (ProxySetting.ClickEvent) {
                        SendProxyMessage("OnPointerClick", eventData);
                    }
                }
            }
        }
        public virtual void OnPointerDown(PointerEventData eventData) {
            // Recorded even when PointerDown forwarding is off, because the click checks depend on
            // it.
            touchStartPosition = eventData.position;
            touchStartTime = Time.time;
            if (ProxySetting.PointerDownEvent) {
                SendProxyMessage("OnPointerDown", eventData);
            }
        }
        public virtual void OnPointerUp(PointerEventData eventData) {
            if (ProxySetting.PointerUpEvent) {
                SendProxyMessage("OnPointerUp", eventData);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) {
            if (ProxySetting.PointerEnterEvent) {
                SendProxyMessage("OnPointerEnter", eventData);
            }
        }
        public virtual void OnPointerExit(PointerEventData eventData) {
            if (ProxySetting.PointerExitEvent) {
                SendProxyMessage("OnPointerExit", eventData);
            }
        }

        public virtual void OnDrag(PointerEventData eventData) {
            if (ProxySetting.DragEvent) {
                SendProxyMessage("OnDrag", eventData);
            }
        }

        #endregion

        /// <summary>
        /// A set TargetComponent takes priority, and the object path runs only without one.
        /// SendMessage with DontRequireReceiver raises no error when the target has no matching
        /// method. Reset afterwards clears any used flag a receiver set on the event.
        /// </summary>
        private void SendProxyMessage(string methodName, PointerEventData eventData) {
	        if (TargetObject != null && TargetComponent == null) {
	            TargetObject.SendMessage(methodName, eventData, SendMessageOptions.DontRequireReceiver);
	        }
	        if (TargetComponent != null) {
	            TargetComponent.TryDispatch(methodName, eventData);
	        }
	        eventData.Reset();
	    }
    }
}
