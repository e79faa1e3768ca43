/*
 * Extends the UI button with a locked flag that, when set, makes the button non-interactable and
 * shows an optional overlay object. The flag and overlay are serialized and reapplied in Awake,
 * and each assignment through the Locked setter applies at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.UI
{
    public class LockableButton : Button
    {
        [SerializeField][HideInInspector]
        private bool locked;
        [ExposeProperty]
        public bool Locked
        {
            get
            {
                return locked;
            }
            set
            {
                locked = value;
                SetLocked();
            }
        }
        [SerializeField][HideInInspector]
        private Object lockOverlay = new Object();
        [ExposeProperty]
        public Object LockOverlay
        {
            get
            {
                return lockOverlay;
            }
            set
            {
                // Assignments of any non-GameObject object are ignored, so the cast in SetLocked
                // only ever sees a GameObject or null.
                if (value is GameObject || value == null)
                    lockOverlay = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            SetLocked();
        }

        private void SetLocked()
        {
            SetLocked(Locked);
        }

        private void SetLocked(bool locked)
        {
            interactable = !locked;

            if (LockOverlay != null)
                (LockOverlay as GameObject).SetActive(locked);
        }
    }
}
