/*
 * Drives a filled Image named "Bar" toward target ratios over time, with optional value text and
 * overlay sub bars. Each request starts a coroutine that waits while Filling is set, so fills run
 * one after another. Each fill then steps the bar a little per frame in FillProgressBarInternal
 * and raises the cycle and finish hooks for subclasses. SetInstant and override requests set an
 * interrupt flag that stops the running fill after its current frame. While the main fill drops,
 * visible sub bars are pulled down so they never show above it.
 */
using SelviTor.Client;
using SelviTor.Utility;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace SelviTor.UI
{
	/// <summary>
	/// Changes the fill property of the attached image depending on external events triggering the fill. The duration of the
	/// fill can be set by FillTime. The graphical representation can be customized
	/// by making sure that a child component is named Bar and containing an image. The Bar image will be fully hidden at 0%
	/// and show when the fill amount moves away from 0.
	/// </summary>
	public class ProgressBar : MonoBehaviour
	{
        public bool ShowMax = true;
		public Font TextFont;
		public bool UseText;
		public bool AnimateText;
		
        public bool UseColor = true;
        public Color BarColor = Color.cyan;

		public bool UseAltColor;
		public float AltColorTreshold = -1;
		public Color AltColor = Color.white;

        public float MinFill;
        public float MaxFill = 1f;
        public bool AllowEmpty = true;

		public float FillTime = 1f;
        public bool RelativeFillTime = true;
		
		/// <summary>
		/// The last max value passed to a fill request, used to turn the animated fill back into a
		/// number for the text.
		/// </summary>
		private float maxValue = 1;

		private Image fillBar;
		internal Image FillBar
		{
			get
			{
				if (fillBar == null)
				{
					var barLookup = transform.FindRecursiveBreadthFirst("Bar");
					fillBar = barLookup != null ? barLookup.GetComponent<Image>() : null;
				}

				return fillBar;
			}
		}
		private Text text;

        internal float fillAmount = 0;
        public float FillAmount
        {
            get { return fillAmount; }
        }

		private Text Text
		{
			get
			{
				if (text == null)
				{
					var textLookup = transform.FindRecursiveBreadthFirst("Text");
					text = textLookup != null ? textLookup.GetComponent<Text>() : null;
				}

				return text;
			}
		}
		
		public SubBar[] SubBars;

		private void Awake()
		{
			Init();
		}

		protected virtual void Init()
		{
			var initBarLookup = transform.FindRecursiveBreadthFirst("Bar");
			fillBar = initBarLookup != null ? initBarLookup.GetComponent<Image>() : null;
			// This goes through the FillBar getter. If no "Bar" child exists, one is created
			// below, and the getter finds it by name on its next access.
			if (FillBar == null)
			{
				// A stretched, left-origin, horizontal filled Image is built so the rest of the
				// class always has a bar to fill.
				RectTransform fillBarTransform = (new GameObject("Bar")).AddComponent<RectTransform>();
				fillBarTransform.SetParent(transform);
				fillBarTransform.localScale = Vector3.one;
				fillBarTransform.anchorMin = Vector2.zero;
				fillBarTransform.anchorMax = Vector2.one;
				Image fillBarImg = fillBarTransform.gameObject.AddComponent<Image>();
				fillBarImg.type = Image.Type.Filled;
				fillBarImg.fillMethod = Image.FillMethod.Horizontal;
				fillBarImg.fillOrigin = (int) Image.OriginHorizontal.Left;
			}

			// Sub bars start out hidden and empty.
			foreach (SubBar subBar in SubBars)
			{
				subBar.ResetFill();
			}
			
			if (UseText && Text != null)
			{
				if (Text.font == null)
				{
					if (TextFont != null)
					{
						Text.font = TextFont;
					}
					else
					{
						// Loads an "Arial" font from Resources only when the Text has no font and
						// TextFont is unset.
						Text.font = (Font)Resources.Load("Arial", typeof(Font));
					}
				}
			}
		}

	    public void SetInstant(float currentValue, float maxValue)
	    {
            // A zero max is treated as 1 to avoid dividing by zero. This parameter hides the
            // field, so the stored maxValue is left unchanged.
            if (maxValue == 0)
                maxValue = 1;

            if (UseText)
            {
                Text.text = Str.Format(ShowMax ? "{0}/{1}" : "{0}", currentValue, maxValue);
            }

            float ratio = currentValue / maxValue;

            // Small positive ratios are raised to MinFill so a nearly empty bar stays visible:
            // with MinFill 0.05, a value of 1/100 shows as 0.05. Negative ratios become 0, and
            // values above 1 are not capped here.
            if (ratio > 0 && ratio < MinFill)
                ratio = MinFill;
            if (ratio < 0)
                ratio = 0;

            fillAmount = ratio;

            FillBar.fillAmount = ratio;
            FillBar.SetVerticesDirty();
            
	        // A fill animation that is already running is told to stop after its current frame, so
	        // it does not overwrite this instant value.
	        if (Filling)
	        {
                interrupt = true;
	        }
            else
            {
                Filling = false;
            }
	    }

        /// <summary>
        /// Sets the amount that the fillbar image is filled according to the value parameter with 0 being no fill and 1 being filled
        /// The overrideQueue parameter overrides the calls if it is called before the previous fill has finished.
        /// </summary>
        public void SetFillAmount(float currentValue, float maxValue, bool overrideQueue = false, bool ignoreEvents = false)
        {
            if (!AnimateText && UseText)
            {
                Text.text = Str.Format(ShowMax ? "{0}/{1}" : "{0}", currentValue, maxValue);
            }

            this.maxValue = maxValue;

            float ratio = currentValue / maxValue;
            // The overfill flag is passed on only to OnProgressFillFinish.
            bool overfill = currentValue > maxValue;
            SetFillAmount(ratio, overrideQueue, overfill, ignoreEvents);
        }

        private void SetFillAmount(float ratio, bool overrideQueue = false, bool overfill = false, bool ignoreEvents = false)
        {
            // Runs on the Coroutines helper rather than on this component.
            Coroutines.Start(FillProgressBarRoutine(ratio, overfill, overrideQueue, ignoreEvents));
        }

	    /// <summary>
	    /// A queued fill meant to be yielded by a caller. It never interrupts and starts only once
	    /// the running fill ends.
	    /// </summary>
	    public IEnumerator FillProgressBarRoutine(float currentValue, float maxValue, bool ignoreEvents = false)
	    {
            while (Filling)
            {
                yield return null;
            }

            if (!AnimateText && UseText)
            {
                Text.text = Str.Format(ShowMax ? "{0}/{1}" : "{0}", currentValue, maxValue);
            }

            this.maxValue = maxValue;

            float ratio = currentValue / maxValue;
            bool overfill = currentValue > maxValue;
            IEnumerator routine = FillProgressBarInternal(ratio, FillTime, overfill, ignoreEvents);

            while (routine.MoveNext())
            {
                yield return routine.Current;
            }
	    }

        /// <summary>
        /// Override path: when a fill is running and the new target equals the last requested one,
        /// the request is dropped; otherwise the running fill is interrupted.
        /// </summary>
        public IEnumerator FillProgressBarRoutine(float ratio, bool overfill, bool overrideQueue = false, bool ignoreEvents = false)
        {
            if (overrideQueue && Filling)
            {
                if (ratio == FillAmount)
                {
                    yield break;
                }
                else
                {
                    interrupt = true;
                }
            }

            // An interrupted fill clears Filling after its next frame. The first waiter to resume
            // sets Filling again before its first yield, because the inner routine runs
            // synchronously inside MoveNext. Other waiters therefore keep waiting, and fills stay
            // in order.
            while (Filling)
            {
                yield return null;
            }

            IEnumerator routine = FillProgressBarInternal(ratio, FillTime, overfill, ignoreEvents);

            while (routine.MoveNext())
            {
                yield return routine.Current;
            }
        }

        private bool filling;

        public bool Filling
        {
            get { return filling; }
            protected set { filling = value; }
        }

        private bool interrupt;

        protected virtual IEnumerator FillProgressBarInternal(float ratio, float time, bool overfill, bool ignoreEvents = false)
        {
            // Filling is set before any yield so that routines queued behind this one see it
            // straight away.
            Filling = true;
            interrupt = false;

            if (ratio > 0 && ratio < MinFill)
                ratio = MinFill;
            if (ratio < 0)
                ratio = 0;

            // FillAmount reports the target as soon as the fill starts, not the value the bar
            // currently draws.
            fillAmount = ratio;

            Image bar = FillBar;
            float ratioDifference = ratio - bar.fillAmount;

            if (ratioDifference == 0 && !Filling)
            {
                FinishFill();
                yield break;
            }

            // With RelativeFillTime set, every fill takes the full time. Otherwise the time scales
            // with distance, so FillTime 1 from 0.2 to 0.7 takes 0.5 s. A zero result takes the
            // instant branch below.
            time = RelativeFillTime ? time : time * Mathf.Abs(ratioDifference);
            float startTime = Time.time;
            float endTime = Time.time + time;

            if (startTime != endTime)
            {
                float prevFill = bar.fillAmount;

                // Loops until the duration is used up or the bar reaches the target in the
                // direction of travel.
                while ((startTime < endTime) && 
                    ((ratioDifference > 0 && bar.fillAmount < ratio) || (ratioDifference < 0 && bar.fillAmount > ratio)))
                {
                    // The per-frame step is this frame's share of the distance: 0.5 over 1 s at
                    // 0.02 s per frame adds 0.01. The result is clamped so it never passes the
                    // target.
                    float add = (ratioDifference*Time.deltaTime)/time;
                    float newFill = bar.fillAmount + add;
                    bar.fillAmount = ratioDifference > 0 ? Mathf.Min(ratio, newFill) : Mathf.Max(ratio, newFill);
                    bar.SetVerticesDirty();
                    startTime += Time.deltaTime;

                    if (AnimateText && UseText)
                    {
                        Text.text = Str.Format(ShowMax ? "{0}/{1}" : "{0}", Mathf.Max(0, Mathf.RoundToInt(maxValue * newFill)), maxValue);
                    }

                    if (!ignoreEvents)
                    {
                        OnProgressFillCycle(bar.fillAmount, prevFill);
                    }

                    // Only a drop can leave sub bars above the main fill, so they are clamped only
                    // then.
                    if (ratioDifference < 0f)
                    {
                        ClampSubBarFills();
                    }

                    prevFill = bar.fillAmount;

                    yield return null;

                    // The interrupt flag is checked after the yield. An interrupted fill skips the
                    // final snap, the finish hook and FinishFill, and only clears Filling.
                    if (interrupt)
                    {
                        Filling = false;
                        yield break;
                    }
                }

                // The final snap covers leftovers from frame timing. A rising fill is capped at
                // MaxFill. A falling one may reach 0 or below only when AllowEmpty is set and
                // otherwise stops at MinFill, so ratio 0 with MinFill 0.05 and AllowEmpty off ends
                // at 0.05.
                if (ratioDifference > 0f)
                {
                    bar.fillAmount = Mathf.Min(ratio, MaxFill);
                }
                else if (ratioDifference < 0f)
                {
                    bar.fillAmount = ratio <= 0 && AllowEmpty ? ratio : Mathf.Max(ratio, MinFill);
                }

                if (AnimateText && UseText)
                {
                    Text.text = Str.Format(ShowMax ? "{0}/{1}" : "{0}", Mathf.Max(0, Mathf.RoundToInt(maxValue * bar.fillAmount)), maxValue);
                }
            }
            else
            {
                // With zero duration, the bar jumps by the whole difference in one step.
                bar.fillAmount += ratioDifference;
                bar.SetVerticesDirty();

                if (AnimateText && UseText)
                {
                    Text.text = Str.Format(ShowMax ? "{0}/{1}" : "{0}", Mathf.Max(0, Mathf.RoundToInt(maxValue * bar.fillAmount)), maxValue);
                }

                if (ratioDifference < 0f)
                {
                    ClampSubBarFills();
                }
            }
            
            // One more frame passes before the finish hook runs and Filling is released.
            yield return null;

            if (!ignoreEvents)
            {
                OnProgressFillFinish(overfill);
            }

            FinishFill();
        }

        private void FinishFill()
        {
            Filling = false;
        }

        /// <summary>
        /// Uses SetFillInternal so the clamp skips sub bar animations. Sub bars that are hidden or
        /// hiding are left as they are.
        /// </summary>
        public void ClampSubBarFills()
        {
            foreach (SubBar subBar in SubBars)
            {
                if (subBar.IsVisible)
                {
                    if (FillBar.fillAmount < subBar.Bar.fillAmount)
                    {
                        subBar.SetFillInternal(FillBar.fillAmount);
                    }
                }
            }
        }

		public void SetSubBarFill(int subBarIndex, float value, float maxValue)
		{
			// Negative values become 0 before the division by maxValue.
			value = Mathf.Max(0, value);
			float ratio = value/maxValue;
			SetSubBarFill(subBarIndex, ratio);
		}

		public void SetSubBarFill(int subBarIndex, float ratio)
		{
			ratio = Mathf.Max(0, ratio);

			// The sub ratio is raised to MinFill when small and then capped at the main target, so
			// with a main target of 0.3 a request of 0.5 shows 0.3.
			if (ratio > 0 && ratio < MinFill)
				ratio = MinFill;
			if (ratio > fillAmount)
				ratio = fillAmount;

			// An index outside SubBars throws IndexOutOfRangeException.
			SubBar subBar = SubBars[subBarIndex];

			subBar.SetFill(ratio);
		}

		public void HideSubBars(bool immediate = false)
		{
			foreach (SubBar subBar in SubBars)
			{
				subBar.Hide(immediate);
			}
		}

		public void HideSubBar(int subBarIndex)
		{
			SubBars[subBarIndex].Hide();
		}

        /// <summary>
        /// Called on every step during the fill loop
        /// </summary>
        protected virtual void OnProgressFillCycle(float currentFill, float prevFill) { }

        /// <summary>
        /// Called at the end of the fill loop
        /// </summary>
        protected virtual void OnProgressFillFinish(bool overfill) { }
	}
}
