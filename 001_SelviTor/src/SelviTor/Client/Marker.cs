/*
 * Base for UI badge markers. Each subclass supplies Count, and RefreshSelf turns it into the
 * marker object's visibility, the text label and an animator boolean. metagame and markerManager
 * are read from ClientHandler.Instance on every access and are not cached. Unity's lifecycle
 * drives the refreshes: Awake always refreshes this marker, and OnEnable refreshes either this
 * marker alone or, when RefreshAll is set, the group through the overridable Refresh.
 */
using UnityEngine;
using SelviTor.Engine;
using SelviTor.Utility;
using UnityEngine.UI;

namespace SelviTor.Client
{
    public abstract class Marker : MonoBehaviour
    {
        public GameObject MarkerObject;
        public Text MarkerText;
        public Animator Animator;
        /// <summary>
        /// Name of the animator bool parameter that is set to whether Count is above zero.
        /// </summary>
        public string BooleanKey;
        public bool RefreshAll;

        /// <summary>
        /// Evaluated on each access through ClientHandler.Instance and GameEngine, so it needs both
        /// to exist whenever it is read.
        /// </summary>
        protected IMetagame metagame { get { return ClientHandler.Instance.GameEngine.Metagame; } }
        protected MarkerManager markerManager { get { return ClientHandler.Instance.MarkerManager; } }

        public abstract int Count { get; }

        // Use this for initialization
        public virtual void Awake()
        {
            RefreshSelf();
        }

        public virtual void OnEnable()
        {
            // With RefreshAll set, a collectable marker's Refresh also redraws the other markers
            // that share its Id.
            if (!RefreshAll)
                RefreshSelf();
            else
                Refresh();
        }

        public virtual void OnDestroy()
        {
            
        }

        public virtual void Refresh()
        {
            RefreshSelf();
        }

        public virtual void RefreshSelf()
        {
            // Returns early while there is no ClientHandler or GameEngine, because Count reads the
            // metagame through them. Count may be evaluated up to three times in a single refresh.
            if (!ClientHandler.HasInstance || ClientHandler.Instance.GameEngine == null)
                return;

            // Enable or disable the marker object
            if (MarkerObject != null)
                MarkerObject.SetActive(Count > 0);

            // Update the text if there is one
            RefreshCount();

            // Refresh animator
            if (Animator != null && Animator.isActiveAndEnabled)
            {
                // The bool is set only while the Animator is active and enabled.
                Animator.SetBool(BooleanKey, Count > 0);
            }
        }

        protected virtual void RefreshCount()
        {
            // Formatting with "{0}" writes the bare number, for example "3", and shows "0" when
            // nothing is pending.
            if (MarkerText != null)
                MarkerText.text = Str.Format("{0}", Count);
        }
    }
}
