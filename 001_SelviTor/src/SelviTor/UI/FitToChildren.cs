/*
 * Keeps a RectTransform's height equal to the summed scaled heights of its direct RectTransform
 * children, measured again every frame. The child array is cached and rebuilt on Start, on enable
 * and whenever the children change, while Fit runs in Update and writes sizeDelta only when the
 * height differs. Width is left untouched.
 */
namespace SelviTor.UI
{
    #region usings
    using System.Collections.Generic;
    using System.Linq;

    using UnityEngine;
    #endregion

    public class FitToChildren : MonoBehaviour
    {
        #region fields
        private RectTransform rectTransform;

        private RectTransform[] children;
        #endregion

        #region properties
        public RectTransform RectTransform
        {
            get
            {
                if (this.rectTransform == null)
                {
                    this.rectTransform = this.GetComponent<RectTransform>();
                }

                return this.rectTransform;
            }
        }
        #endregion

        #region public methods
        public void RefreshChildren()
        {
            //build the children array, including only ones with a RectTransform
            List<RectTransform> childList = new List<RectTransform>();
            foreach (Transform child in this.transform)
            {
                RectTransform rect = child.GetComponent<RectTransform>();
                if (rect != null)
                {
                    childList.Add(rect);
                }
            }

            // Fit iterates this array, so it has to exist before the first Update; OnEnable and
            // Start build it.
            this.children = childList.ToArray();
        }

        public void Fit()
        {
            float height = 0;
            foreach (RectTransform child in this.children)
            {
                // Uses rect height times local y scale: children of height 50 at scale 0.5 and 100
                // at scale 1 give 125. Spacing between children is not counted.
                height += child.rect.height * child.transform.localScale.y;
            }

            // Skipping an equal height avoids writing sizeDelta on every frame.
            if (height == this.RectTransform.sizeDelta.y)
            {
                return;
            }

            this.RectTransform.sizeDelta = new Vector2(this.RectTransform.sizeDelta.x, height);
        }
        #endregion

        #region methods

        #region event handling methods
        private void Start()
        {
            this.RefreshChildren();
        }

        private void OnEnable()
        {
            this.RefreshChildren();
        }

        private void OnTransformChildrenChanged()
        {
            this.RefreshChildren();
        }

        private void Update()
        {
            this.Fit();
        }
        #endregion
        #endregion
    }
}
