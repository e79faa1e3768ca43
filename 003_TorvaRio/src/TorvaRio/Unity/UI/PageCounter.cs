/*
 * A page marker whose ActiveTransform object is shown while active and hidden otherwise; repeated
 * calls in the same state do nothing.
 */
using UnityEngine;

namespace TorvaRio.Unity.UI
{
    public class PageCounter : MonoBehaviour
    {
        public RectTransform ActiveTransform;

        private bool isActive;

        private void Awake()
        {
            // Starting as active lets Deactivate pass its guard, so the marker is hidden on load.
            this.isActive = true; 
            this.Deactivate();
        }

        public void Activate()
        {
            if (this.isActive) return;
            this.isActive = true;
            this.ActiveTransform.gameObject.SetActive(this.isActive);
        }

        public void Deactivate()
        {
            if (!this.isActive) return;
            this.isActive = false;
            this.ActiveTransform.gameObject.SetActive(this.isActive);
        }

    }
}
