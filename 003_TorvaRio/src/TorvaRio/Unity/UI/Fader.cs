/*
 * Shows one child of this object at a time by fading its CanvasGroup in and then hiding the child
 * shown before. Awake zeroes every child's alpha and snaps the default element, or else the last
 * child, into view. FadeTo finds the named child, brings it to the front and starts the Fade
 * coroutine. Requests that arrive during a fade wait in a single slot and are replayed when it
 * ends.
 */
using UnityEngine;
using System.Collections;
using System;

namespace TorvaRio.Unity.UI
{
    public class Fader : MonoBehaviour
    {
        public float FadeTime = 1.0f;
        public CanvasGroup defaultElement;

        // fader
        private CanvasGroup currentElement = null;
        /// <summary>
        /// True from the start of Fade until one frame after the new element is fully shown; while
        /// it is set, FadeTo only records the request.
        /// </summary>
        private bool fading = false;

        /// <summary>
        /// Holds only one pending name, so several requests made during a fade collapse to the last
        /// of them.
        /// </summary>
        private string queuedName = "";

        void Awake()
        {
            // set all alphas to 0
            foreach (RectTransform floater in this.transform)
            {
                var floaterCanvasGroup = floater.GetComponent<CanvasGroup>();
                if (floaterCanvasGroup != null)
                    floaterCanvasGroup.alpha = 0f;
            }
            if (this.defaultElement != null)
                this.FadeTo(this.defaultElement.name, 0f);
            else
                this.FadeTo(this.transform.GetChild(this.transform.childCount - 1).name, 0f);
        }
        
        public void FadeTo(string elementName)
        {
            this.FadeTo(elementName, this.FadeTime);
        }

        public void FadeTo(string elementName, float fadeTime)
        {
            if (this.fading)
            {
                this.queuedName = elementName;
                return;
            }

            if (this.currentElement != null && elementName == this.currentElement.name)
                return;

            var nextElement = this.transform.FindChild(elementName);
            if (nextElement == null)
            {
                var noElementException = new Exception("Couldn't find element! Name: " + elementName);
                Debug.LogException(noElementException, this);
                return;
            }

            var nextCanvasGroup = nextElement.GetComponent<CanvasGroup>();
            if (nextCanvasGroup == null)
            {
                nextCanvasGroup = nextElement.gameObject.AddComponent<CanvasGroup>();
                nextCanvasGroup.interactable = false;
                nextCanvasGroup.blocksRaycasts = false;
                nextCanvasGroup.alpha = 0f;
            }

            nextElement.SetAsLastSibling();
            StartCoroutine(this.Fade(nextCanvasGroup, fadeTime));
        }
        
        IEnumerator Fade(CanvasGroup cGroup, float fadeTime)
        {
            this.fading = true;
            while (cGroup.alpha < 1f)
            {
                // Each frame adds frame time over fade time: with FadeTime 1 at 60 frames a second
                // that is about 0.017, so the fade takes roughly 60 frames. A zero fade time
                // leaves the loop at once.
                if (fadeTime > 0f)
                    cGroup.alpha += Time.deltaTime / fadeTime;
                else
                    break;
                yield return null;
            }
            cGroup.alpha = 1f;
            cGroup.interactable = true;
            cGroup.blocksRaycasts = true;
            // deactivate prev element
            if (this.currentElement != null)
            {
                // The previous element is hidden only after the new one is fully opaque, so
                // nothing shows through mid-fade.
                this.currentElement.alpha = 0f;
            }
            this.currentElement = cGroup;
            yield return null;
            this.fading = false;

            if (!string.IsNullOrEmpty(this.queuedName))
            {
                // The replayed request uses the default FadeTime.
                this.FadeTo(this.queuedName);
                this.queuedName = string.Empty;
            }
        }

    }
}
