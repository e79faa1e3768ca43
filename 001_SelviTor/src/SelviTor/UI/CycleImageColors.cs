/*
 * Cycles a UI Image through a list of colors. Update starts a fade once CycleTime has passed since
 * the last one ended, and FadeRoutine blends from the Image's current color to the next list entry
 * over FadeTime, wrapping back to the first. The fading flag blocks overlapping fades, and when
 * Reset clears it, a running fade stops at its next frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SelviTor.Client;

namespace SelviTor.UI
{
    public class CycleImageColors : MonoBehaviour
    {
        Image image;
        List<Color> colors = new List<Color>();

        public float FadeTime = 1f;
        public float CycleTime = 1f;

        float prevCycleTime = 0;

        bool fading = false;

        int currentIndex = 0;

        public Image Image {
            get {
                if (image == null) {
                    image = GetComponent<Image>();
                }
                return image;
            }
        }

        public bool CanFade
        {
            get
            {
                return !fading && colors.Count > 0;
            }
        }

        public void SetColors(List<Color> colors)
        {
            // Keeps the caller's list object, so Clear later empties that same list.
            this.colors = colors;
            Reset();
        }

        public void Clear()
        {
            colors.Clear();
            Reset();
        }

        // Update is called once per frame
        void Update()
        {
            if (CanFade && prevCycleTime + CycleTime <= Time.time)
            {
                Coroutines.Start(FadeRoutine());
            }
        }

        IEnumerator FadeRoutine()
        {
            fading = true;

            var startTime = Time.time;
            var nextIndex = currentIndex +1;
            // Wraps around: with 3 colors, index 2 moves to 0.
            currentIndex = nextIndex >= colors.Count ? 0 : nextIndex;

            float tColor = 0;

            var startColor = Image.color;
            var targetColor = colors[currentIndex];

            // With FadeTime 0 the loop is skipped and the target color is set at once.
            while (startTime + FadeTime > Time.time)
            {
                if (!fading)
                {
                    yield break;
                }

                Image.color = Color.Lerp(startColor, targetColor, tColor);
                tColor += Time.deltaTime / FadeTime;
                yield return null;
            }
            Image.color = targetColor;
            // The next cycle waits CycleTime counted from the end of this fade.
            prevCycleTime = Time.time;

            fading = false;
        }

        public void Reset()
        {
            fading = false;
            currentIndex = 0;

            if (colors.Count > 0)
            {
                Image.color = colors[0];
            }

            prevCycleTime = Time.time;
        }
    }
}
