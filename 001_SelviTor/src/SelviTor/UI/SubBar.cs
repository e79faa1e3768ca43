/*
 * An overlay fill bar that ProgressBar shows, refreshes and hides, optionally through Animator
 * triggers. With Animate set, SetFill moves through the SubBarStates. A hidden or hiding bar is
 * shown with the new fill at once. A showing bar given a different fill switches to Refreshing and
 * keeps the value pending until Refresh applies it. Without Animate, every change is applied
 * directly.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.UI
{
	[RequireComponent(typeof(Image))]
	public class SubBar : MonoBehaviour
	{
		public enum SubBarStates
		{
			Hidden,
			Hiding,
			Refreshing,
			Showing
		}

		public bool Animate;

		public bool AllowHide = true;

		/// <summary>
		/// Starts as Hiding, so the first animated SetFill fires "Show".
		/// </summary>
		private SubBarStates State = SubBarStates.Hiding;
		/// <summary>
		/// -1 marks that no fill is shown, so it never equals a requested ratio of 0 or more.
		/// </summary>
		private float currentFill = -1f;
		private Image bar;
		private Animator _animator;
		private float pendingFill;

		public Image Bar
		{
			get
			{
				if (bar == null)
				{
					bar = GetComponent<Image>();
				}

				return bar;
			}
		}

		private Animator animator
		{
			get
			{
				if (_animator == null)
				{
					_animator = GetComponent<Animator>();
				}

				return _animator;
			}
		}

		public float CurrentFill
		{
			get { return currentFill; }
		}

		private void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		public bool IsVisible
		{
			get
			{
				if (State == SubBarStates.Showing || State == SubBarStates.Refreshing)
				{
					return true;
				}
				return false;
			}
		}

		internal void SetFill(float ratio)
		{
			Bar.gameObject.SetActive(true);
			if (Animate)
			{
				animator.ResetTrigger("Hide");
				switch (State)
				{
					case SubBarStates.Hidden:
					case SubBarStates.Hiding:
						State = SubBarStates.Showing;
						animator.SetTrigger("Show");
						animator.ResetTrigger("Refresh");
						SetFillInternal(ratio);
						break;
					case SubBarStates.Showing:
						if (currentFill != ratio)
						{
							animator.SetTrigger("Refresh");
							pendingFill = ratio;
							State = SubBarStates.Refreshing;
						}
						break;
					case SubBarStates.Refreshing:
						// During a refresh, only the latest requested value is kept.
						pendingFill = ratio;
						break;
				}
			}
			else
			{
				SetFillInternal(ratio);
				State = SubBarStates.Showing;
			}
		}

		internal void SetFillInternal(float ratio)
		{
			Bar.fillAmount = ratio;
			Bar.SetVerticesDirty();
			pendingFill = ratio;
			currentFill = ratio;
		}

		/// <summary>
		/// Applies the fill stored by SetFill and returns the bar to Showing.
		/// </summary>
		public void Refresh()
		{
			SetFillInternal(pendingFill);
			State = SubBarStates.Showing;
		}

		public void Hide(bool immediate = false)
		{
			if (!AllowHide)
				return;

			if (Animate && !immediate)
			{
				State = SubBarStates.Hiding;
				// Triggers are set only on an active animator, but the state still becomes Hiding.
				if (animator.isActiveAndEnabled)
				{
					animator.SetTrigger("Hide");
					animator.ResetTrigger("Show");
					animator.ResetTrigger("Refresh");	
				}
			}
			else
			{
				ResetFill();
			}
		}

		/// <summary>
		/// The immediate path deactivates the bar, zeroes its fill and marks it Hidden, so the next
		/// SetFill shows it again.
		/// </summary>
		public void ResetFill()
		{
			State = SubBarStates.Hidden;
			currentFill = -1;
			Bar.gameObject.SetActive(false);
			Bar.fillAmount = 0f;
		}
	}
}
