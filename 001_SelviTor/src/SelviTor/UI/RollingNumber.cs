/*
 * Shows an integer that rolls from its current value to queued targets, using an Animator when one
 * is present. Roll enqueues a target and waits while another roll runs. RollRoutine then takes the
 * oldest target, fires a positive or negative bounce trigger and waits until FinishRoll clears the
 * animating flag. RefreshNumber and FinishRoll are public so that whatever drives the animation
 * can report progress and completion. Without an Animator, the number jumps straight to the
 * target.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SelviTor.Utility;
using UnityEngine.UI;
using SelviTor.Client;

namespace SelviTor.UI
{
	/// <summary>
	/// One roll request. Callback runs with Parameters when this roll finishes.
	/// </summary>
	public class RollingNumberData
	{
	    public int TargetNumber;
        public object[] Parameters;
        public RollingNumberCallback Callback;
        public float CallbackThreshold;

        public RollingNumberData(int targetNumber)
        {
            TargetNumber = targetNumber;
        }

        public RollingNumberData(int targetNumber, object[] parameters, RollingNumberCallback callback, float callbackThreshold)
	    {
	        TargetNumber = targetNumber;
	        Parameters = parameters;
	        Callback = callback;
	        CallbackThreshold = callbackThreshold;
	    }
	}

    public class RollingNumber : MonoBehaviour
    {
        [ExposeProperty]
        public int CurrentNumber
        {
            get { return currentNumber; }
            // Setting the number resets the display to it at once, without rolling.
            set { Reset(value); }
        }

        public float RefreshTime = .1f;
        public bool HideOnLimit = true;
        public int HideLimit;
        private Text _text;

        private bool running = false;
        private int currentNumber = 0;
        private int startNumber = 0;

        private Queue<RollingNumberData> RollingNumberDataQueue;

        public RollingNumberData CurrentData;

        private CanvasGroup canvasGroup;

	    public Text Text
	    {
	        get
	        {
	            if (_text == null)
	            {
	                _text = GetComponent<Text>();
                    if (_text == null)
                    {
                        // Falls back to the first Text among the children, inactive ones included.
                        // If none is found, the error is logged and null is returned.
                        Text[] texts = GetComponentsInChildren<Text>(true);
                        if (texts.Length > 0)
                        {
                            _text = texts[0];
                        }
                    }
	            }

	            if (_text == null)
	            {
	                ArgumentException ex =
	                    new ArgumentException("Error, no Text component found! " + this +
	                                          " or one of its child objects must have Text component!");
	                ClientHandler.LogException(ex);
	            }

	            return _text;
	        }
	    }

        private Animator animator;

        private void Awake()
        {
            RollingNumberDataQueue = new Queue<RollingNumberData>();
            _text = Text;

            canvasGroup = GetComponent<CanvasGroup>();
            // A CanvasGroup is added when missing, because showing and hiding go through it.
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Rests the counter and rolls the number from where it stopped
        /// </summary>
		public IEnumerator Roll(RollingNumberData rollingNumberData, bool overrideQueue = false, bool reset = true)
		{
		    canvasGroup.Enable(true, false);
 
			if (overrideQueue)
			{
				// Pending targets are dropped. With reset, the running roll is stopped at the
				// number it currently shows, and because Reset clears running, this call does not
				// wait.
				RollingNumberDataQueue.Clear();
                if (reset)
                {
                    Reset(currentNumber);
                }
			}

            RollingNumberDataQueue.Enqueue(rollingNumberData);
			// Waiting here keeps rolls in order. Each call dequeues one item, the oldest, which is
			// not necessarily its own. After a queue clear, an earlier waiting call may find the
			// queue empty and end at once.
			while (running)
			    yield return null;

			IEnumerator routine = RollRoutine();
		    while (routine.MoveNext())
		    {
		        yield return routine.Current;
		    }
		}

		public IEnumerator Roll(RollingNumberData rollingNumberData, Color color, bool overrideQueue = false)
		{
			Text.color = color;
			
			IEnumerator routine = Roll(rollingNumberData, overrideQueue);
		    while (routine.MoveNext())
		    {
		        yield return routine.Current;
		    }
		}

		public void Reset()
		{
		    Reset(false);
		}

        public void Reset(bool hide)
        {
            Reset(0, hide);
		}

		public void Reset(int number)
		{
		    Reset(number, false);
		}

        public void Reset(int number, bool hide)
        {
            if (hide)
            {
                Hide();
            }
			
			currentNumber = number;
            Text.text = Str.Format("{0}", currentNumber);

            if (animator != null)
            {
                // The animator's "Reset" trigger is set here, and PlayAnimation clears it again
                // before setting the next bounce.
                animator.SetTrigger("Reset");
            }

            // Clearing running lets queued Roll calls proceed.
            running = false;
		}

		public void Reset(RollingNumberData rollingNumberData)
		{
            // Rolls from 0, but the text keeps its old value until RollRoutine writes the start
            // number.
            currentNumber = 0;
            Coroutines.Start(Roll(rollingNumberData, false));
		}
		
		/// <summary>
		/// Routine that plays the roll animation for the next queued number
		/// </summary>
		private IEnumerator RollRoutine()
		{
		    if (RollingNumberDataQueue.Count == 0)
		    {
		        yield break;
		    }
		    running = true;
		    RollingNumberData rollingNumberData = RollingNumberDataQueue.Dequeue();
		    CurrentData = rollingNumberData;
		    startNumber = currentNumber;

            // A target equal to the current number finishes at once with no animation, but still
            // runs the callback and the hide check.
            if (rollingNumberData.TargetNumber == currentNumber)
		    {
		        FinishRoll();
		        running = false;
                yield break;
		    }

            Text.text = Str.Format("{0}", currentNumber);

            int dif = rollingNumberData.TargetNumber - currentNumber;

            PlayAnimation(dif > 0);
            if (animator == null)
            {
                // Without an Animator, FinishRoll jumps to the target immediately, so the wait
                // below ends at once.
                FinishRoll();
            }

            while (animating)
            {
                yield return null;
            }
            running = false;
		}

        public void RefreshNumber(float normalizedProgress)
        {
            int dif = CurrentData.TargetNumber - startNumber;
            // The int cast truncates: start 10, target 30 and progress 0.33 give 10 + 6.6, shown
            // as 16.
            currentNumber = startNumber + (int)(dif * normalizedProgress);
            Text.text = Str.Format("{0}", currentNumber);
        }

        public void FinishRoll()
        {
            // Only a roll in progress is snapped to its target, so a FinishRoll after a Reset
            // keeps the reset number.
            if (running)
            {
                RefreshNumber(1);
            }
            
            RollingNumberCallback callback = CurrentData.Callback;
            // The callback runs only when both it and Parameters are set.
            if (callback != null && CurrentData.Parameters != null)
            {
                callback(CurrentData.Parameters);
            }
           

            // Hides only after the last queued target, and only if the number ends on HideLimit.
            if (RollingNumberDataQueue.Count == 0)
            {
                if (HideOnLimit && currentNumber == HideLimit)
                {
                    Hide();
                }
            }

            animating = false;
        }

        private bool animating;

        private void PlayAnimation(bool positive)
	    {
            if (animator == null)
            {
                return;
            }

            animator.ResetTrigger("Reset");
            if (positive)
            {
                animator.SetTrigger("PositiveBounce");
            }
            else
            {
                animator.SetTrigger("NegativeBounce");
            }
            animating = true;
	    }

		public void Hide()
		{
            canvasGroup.Enable(false);
		}
    }
}
