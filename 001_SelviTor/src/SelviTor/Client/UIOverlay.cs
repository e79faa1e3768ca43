/*
 * A canvas overlay that shows and hides itself through Animator triggers when it has an Animator,
 * and through its CanvasGroup otherwise. Its raycaster and the DisableContents objects follow the
 * same state. Awake finds missing components, binds child items, force-hides the overlay and
 * registers it with the ScreenHandler. IsActive makes repeated Enable or Disable calls no-ops.
 */
using UnityEngine;
using UnityEngine.UI;

using SelviTor.Utility;

namespace SelviTor.Client {

	public class UIOverlay : MonoBehaviour {

		public OverlayTypes OverlayType;
		public bool Interactable;
		public Transform[] DisableContents;

		public CanvasGroup CanvasGroup;
		public GraphicRaycaster Raycaster;

		Animator animator;
		UIOverlayItem[] overlayItems;

		public bool IsActive { get; private set; }

		internal ClientHandler ClientHandler { get { return ClientHandler.Instance; } }

		void Awake() {
			var ScreenHandler = ClientHandler.ScreenHandler;

			if (CanvasGroup == null) {
				CanvasGroup = GetComponentInChildren<CanvasGroup>();
			}

			if (Raycaster == null) {
				Raycaster = GetComponent<GraphicRaycaster>();
			}

			animator = GetComponent<Animator>();

			overlayItems = GetComponentsInChildren<UIOverlayItem>();

			foreach (var item in overlayItems) {
				item.Init(this);
			}

			// Forced, because IsActive starts false and a plain Disable would return without
			// hiding anything.
			Disable(true);

			if (animator != null) {
				// Clears the Hide trigger set by the forced Disable, so the first Show is not
				// followed by a queued Hide.
				animator.ResetTrigger("Hide");
			}

			ScreenHandler.AddOverlay(this);
		}

		public void Enable() {
			if (IsActive) {
				return;
			}

			if (animator != null) {
				animator.SetTrigger("Show");
			}
			else {
				CanvasGroup.Enable(true, Interactable);
			}

			// The raycaster is on only for Interactable overlays, so a non-interactive overlay
			// does not take clicks.
			EnableRaycaster(Interactable);

			// Enable contents
			foreach (var content in DisableContents) {
				content.gameObject.SetActive(true);
			}

			IsActive = true;
		}

		public void Disable() {
			Disable(false);
		}

		public void Disable(bool force) {
			if (!IsActive && !force) {
				return;
			}

			if (animator != null) {
				animator.SetTrigger("Hide");
			}
			else {
				CanvasGroup.Enable(false);
			}

			EnableRaycaster(false);

			// Disable contents
			foreach (var content in DisableContents) {
				content.gameObject.SetActive(false);
			}

			IsActive = false;
		}

		void EnableRaycaster(bool enable) {
			if (Raycaster == null) {
				return;
			}

			Raycaster.enabled = enable;
		}

		/// <summary>
		/// Called by ScreenHandler after a transition, for overlays that match the new screen.
		/// </summary>
		public void CheckOverlayItems() {
			foreach (var item in overlayItems) {
				item.Check();
			}
		}
	}

}
