/*
 * Shows one rune slot, switching child objects by state and running the bind and unbind
 * animations. The id is a RuneId, exposed to the interactable interface as a string. Bind and
 * Unbind set flags and Animator triggers, which FinishBind and FinishUnbind later close.
 * FinishUnbind empties the slot only if no bind has started in the meantime.
 */
using UnityEngine;


using System;
using SelviTor.Engine;
using SelviTor.Utility;
using PathologicalGames;

namespace SelviTor.Client
{
	public class RuneElement : MonoBehaviour, IInteractableElement
	{
		private RuneId id;

		string IInteractableElement.Id { get { return id; } }
		public RuneId Id { get { return id; } set { id = value; } }

		public RuneElementFunction ElementFunction;
		public RuneState RuneState = RuneState.Normal;

		public void InitElement(string id, RuneElementFunction function)
		{
			this.id = (RuneId)id;
			ElementFunction = function;
			RefreshLayout();
		}

		public void RefreshLayout()
		{
			InitLayout(ElementFunction);
		}

		private void InitLayout(RuneElementFunction function)
		{
			switch (function)
			{
			// Every function currently uses the collection layout.
			default:
			case RuneElementFunction.Collection:
				InitCollection();
				break;
			}
		}

		private void InitCollection()
		{
			Transform stars = transform.FindRecursive("Stars");
			stars.gameObject.SetActive(true);
			Transform level = transform.FindRecursive("Level");
			level.gameObject.SetActive(true);

			Animator animator = GetComponent<Animator>();
			animator.enabled = false;
		}

		public void SetActiveChild(string name, bool value)
		{
			// A missing child is ignored.
			Transform child = transform.FindRecursiveBreadthFirst(name);
			if (child != null)
			{
				child.gameObject.SetActive(value);
			}
		}

		public void SetState(RuneState state)
		{
			switch (state)
			{
			// Normal and any state not listed show the rune and hide Locked and Unavailable,
			// leaving Highlighted as it is.
			default:
				SetActiveChild("Rune", true);
				SetActiveChild("Locked", false);
				SetActiveChild("Unavailable", false);
				break;

			case RuneState.Empty:
				SetActiveChild("Rune", false);
				SetActiveChild("Locked", false);
				SetActiveChild("Unavailable", false);
				SetActiveChild("Highlighted", false);
				break;

			case RuneState.Locked:
				SetActiveChild("Rune", false);
				SetActiveChild("Locked", true);
				SetActiveChild("Unavailable", false);
				SetActiveChild("Highlighted", false);
				break;

			case RuneState.Unavailable:
				SetActiveChild("Rune", false);
				SetActiveChild("Locked", false);
				SetActiveChild("Unavailable", true);
				SetActiveChild("Highlighted", false);
				break;

			case RuneState.Highlighted:
				// Highlighted toggles. If the slot is already highlighted, the Highlighted child
				// is hidden and the state becomes Normal. Otherwise the child is shown and the
				// state stays Highlighted. Both paths then run the default case.
				bool toggle = RuneState == RuneState.Highlighted;
				SetActiveChild("Highlighted", toggle ? false : true);
				if (toggle) state = RuneState.Normal;
				goto default;
			}
			RuneState = state;
		}

		#region Bind
		public bool IsBinding { get; private set; }
		public bool IsUnbinding { get; private set; }
		public void Bind()
		{
			IsBinding = true;
			IsUnbinding = false;
			var animator = GetComponent<Animator>();
			animator.SetTrigger("Bind");
		}

		public void FinishBind()
		{
			IsBinding = false;
		}

		public void Unbind()
		{
			// The id is cleared at once, before the animation ends.
			Id = RuneId.Empty;
			IsUnbinding = true;
			IsBinding = false;
			var animator = GetComponent<Animator>();
			animator.SetTrigger("Unbind");
		}

		public void FinishUnbind()
		{
			// A Bind that started after Unbind takes precedence, and the slot is not emptied.
			if (IsBinding) return;
			var rune = transform.FindRecursiveBreadthFirst("Rune");
			SetState(RuneState.Empty);
			ElementFunction = RuneElementFunction.None;
			var canvasRenderer = rune.GetComponent<CanvasGroup>();
			// Hides the rune by zeroing its CanvasGroup alpha, so the Rune child needs a
			// CanvasGroup.
			canvasRenderer.alpha = 0f;
			IsUnbinding = false;
		}
		#endregion
	}
}
