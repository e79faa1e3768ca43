namespace SelviTor.UI
{
    #region usings
    using System;
    using System.Collections;

    using SelviTor.Client;

    using UnityEngine;
    #endregion

    /// <summary>
    /// Shows one child panel at a time by fading CanvasGroup alpha; the faded-to child is moved to
    /// the top of the draw order.
    /// </summary>
    public class Fader : MonoBehaviour
    {
        public CanvasGroup defaultElement;

        public float FadeTime = 1f;

        #region other fields
        private CanvasGroup currentElement;

        private bool fading;

        private string queuedName = string.Empty;

        #endregion

        #region methods

        #region event handling methods

        /// <summary>
        /// Hides every child group before the first fade, then shows the default element, or the
        /// last child, instantly (fade time 0).
        /// </summary>
        private void Awake()
        {
            //set all elements to alpha 0 on start
            foreach (Transform child in this.transform)
            {
                CanvasGroup cGroup = child.GetComponent<CanvasGroup>();
                if (cGroup != null && cGroup != this.currentElement)
                {
                    cGroup.alpha = 0;
                }
            }

            //if no element was set as current on start, show the default element, or else the last child
            if (this.currentElement == null)
            {
                if (defaultElement != null)
                {
                    this.FadeTo(this.defaultElement.name, 0);
                }
                else
                {
                    // Needs at least one child when no default element is set.
                    this.FadeTo(this.transform.GetChild(this.transform.childCount - 1).name, 0);
                }
            }
        }
        #endregion

        #region public methods

        public void FadeTo(string elementName)
        {
            this.FadeTo(elementName, this.FadeTime);
        }

        /// <summary>
        /// Only one fade runs at a time; requests made meanwhile overwrite each other, so only the
        /// latest queued name is shown afterwards.
        /// </summary>
        public void FadeTo(string elementName, float fadeTime)
        {
            //if still fading, queue the next fade
            if (this.fading)
            {
                this.queuedName = elementName;
                return;
            }

            //if attempting to fade to the same element, do nothing
            if (this.currentElement != null && elementName == this.currentElement.name)
            {
                return;
            }

            //if we can't find an element by the given name, log an exception
            Transform elementTransform = this.transform.FindChild(elementName);
            if (elementTransform == null)
            {
                ArgumentException argException = new ArgumentException("Couldn't find element! Name: " + elementName);
                ClientHandler.LogException(this, argException);
                return;
            }

            //add a canvas group if not already existent (when something is faded to for the first time, for example)
            CanvasGroup cGroup = elementTransform.GetComponent<CanvasGroup>();
            // New groups start hidden and non-interactive so they do not flash in before the fade.
            if (cGroup == null)
            {
                cGroup = elementTransform.gameObject.AddComponent<CanvasGroup>();
                cGroup.interactable = false;
                cGroup.blocksRaycasts = false;
                cGroup.alpha = 0;
            }

            //fade to the element and make it the front-most child
            elementTransform.SetAsLastSibling();
            Coroutines.Start(this.Fade(cGroup, fadeTime));
        }

        #endregion

        #region non-public methods
        /// <summary>
        /// Alpha rises by deltaTime / fadeTime per frame; with fadeTime 0.5 at 60 fps it gains
        /// about 0.033 a frame and is reached in about 30 frames.
        /// </summary>
        private IEnumerator Fade(CanvasGroup cGroup, float fadeTime)
        {
            this.fading = true;
            while (cGroup.alpha < 1)
            {
                if (fadeTime > 0)
                {
                    cGroup.alpha += Time.deltaTime / fadeTime;
                }
                else
                {
                    break;
                }

                yield return null;
            }

            // The previous element is hidden only after the new one is fully opaque, so the new
            // panel covers it during the fade.
            cGroup.alpha = 1;
            cGroup.interactable = true;
            cGroup.blocksRaycasts = true;
            if (this.currentElement != null)
            {
                this.currentElement.alpha = 0;
            }

            this.currentElement = cGroup;

            // Waits one more frame before accepting the next fade.
            yield return null;
            this.fading = false;

            //attempt to fade to a queued element
            if (!string.IsNullOrEmpty(this.queuedName))
            {
                // Queued fades use the default FadeTime, not the time of the original request.
                this.FadeTo(this.queuedName);
                this.queuedName = string.Empty;
            }
        }
        #endregion

        #endregion
    }
}
