/*
 * Manages the UI screens and overlays that live under the client's Canvas, keyed by ScreenType and
 * OverlayTypes. InitLoading must run first: it finds the Canvas and builds only the loading screen
 * and loading overlay. The InstantiateUI coroutine then creates the remaining screen and overlay
 * prefabs from the UI asset folders. GoToScreen starts a coroutine that creates and initializes
 * the target screen and its parent if needed, activates them, and hides the previous screen. It
 * then sets overlays, pending notifications and tutorial slides. Routines and callbacks registered
 * for a screen that does not exist yet are queued, then handed over when
 * InstantiateScreen(ScreenType) creates it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


using UnityEngine;
using UnityEngine.UI;

using SelviTor.Engine;
using SelviTor.Client.Tracking;
using SelviTor.Utility;

namespace SelviTor.Client {
	public class ScreenHandler : BaseBehaviour {

		/// <summary>
		/// The last non-window screen reached by GoToScreenRoutine. It is updated only after the
		/// new screen is activated, so during a transition it still names the previous screen.
		/// </summary>
		ScreenType currentScreen;
		public ScreenType CurrentScreen {
			get { return currentScreen; }
		}

		/// <summary>
		/// Holds at most one instance per ScreenType; AddScreen enforces this, and ScreenType.None
		/// is never stored.
		/// </summary>
		Dictionary<ScreenType, UIScreen> screens = new Dictionary<ScreenType, UIScreen>();
		internal UIScreen[] Screens => screens.Values.ToArray();
		Dictionary<OverlayTypes, UIOverlay> overlays = new Dictionary<OverlayTypes, UIOverlay>();

		private ClientHandler clientHandler { get { return ClientHandler.Instance; } }

		private Transform Canvas;

		private GameObject[] screenPrefabs;

		/// <summary>
		/// These three queues hold registrations for screen types that have no instance yet.
		/// InstantiateScreen(ScreenType) replays them onto the new screen. The prefab overload and
		/// the InstantiateOnStart path in InstantiateScreens do not read them.
		/// </summary>
		private Dictionary<ScreenType, List<IEnumerator>> initializationRoutines = new Dictionary<ScreenType, List<IEnumerator>>();
		private Dictionary<ScreenType, List<Action[]>> enableCallbacks = new Dictionary<ScreenType, List<Action[]>>();
		private Dictionary<ScreenType, List<IEnumerator>> enableRoutines = new Dictionary<ScreenType, List<IEnumerator>>();

		// Init.
		public void InitLoading(GameObject uiObject) {
			// Instantiate screens from assets
			var UIObject = clientHandler.UI;

			// Resets the handler to an empty state, so this must run before any screen is
			// instantiated or visited.
			currentScreen = ScreenType.None;

			// Canvas must be set before InstantiateScreen or InstantiateOverlay, which both search
			// under it by child name.
			Canvas = UIObject.transform.FindChild("Canvas");

			screens = new Dictionary<ScreenType, UIScreen>();

			// Loading Screen
			GameObject loadingScreenPrefab = clientHandler.GetAsset<GameObject>("LoadingScreen", "UI/Screens/");
			// Registered directly from the prefab so the loading screen exists before the rest of
			// the UI is loaded.
			InstantiateScreen(loadingScreenPrefab);

			// CurrentScreen is None at this point, so the routine does not try to enable the
			// Loading overlay, which is only created below. Going to Loading also never sets
			// screenChangeInProgress, so it does not block a later transition.
			GoToScreen(ScreenType.Loading);

			// Overlays
			overlays = new Dictionary<OverlayTypes, UIOverlay>();

			// Loading Overlay
			GameObject loadingOverlayPrefab = clientHandler.GetAsset<GameObject>("LoadingOverlay", "UI/Overlays/");
			InstantiateOverlay(loadingOverlayPrefab);
		}

		/// <summary>
		/// Second loading stage after InitLoading: all screens first, then all overlays, with
		/// WaitIfLowFrameRate pauses between the steps.
		/// </summary>
		public IEnumerator InstantiateUI(GameObject uiObject) {
			yield return Coroutines.WaitIfLowFrameRate();

			// Instantiate Screens

			yield return Coroutines.Start(InstantiateScreens());

			yield return Coroutines.WaitIfLowFrameRate();

			clientHandler.UpdateLoadMessage("Initializing Overlays");

			// Instantiate Overlays

			yield return Coroutines.Start(InstantiateOverlays());

			yield return Coroutines.WaitIfLowFrameRate();
		}

		/// <summary>
		/// Creates every screen prefab flagged InstantiateOnStart except the loading screen, then,
		/// in a second pass, moves subscreens under their parent's "SubScreens" child.
		/// </summary>
		public IEnumerator InstantiateScreens() {
			yield return null;
			screenPrefabs = clientHandler.GetAssets<GameObject>("UI/Screens/");
			clientHandler.UpdateLoadMessage("Screen prefabs loaded");
			yield return Coroutines.WaitIfLowFrameRate();

			// screenCount includes the skipped loading prefab, which does not advance index.
			int index = 0;
			int screenCount = screenPrefabs.Length;

			foreach (var screenPrefab in screenPrefabs) {
				if (screenPrefab.name == "LoadingScreen") {
					continue;
				}

				var screen = screenPrefab.GetComponent<UIScreen>();

				if (screen.InstantiateOnStart) {
					InstantiateScreen(screenPrefab);
				}

				index++;
				// Progress is index/screenCount shown as a whole percentage; for example, 3 of 10
				// gives 30 percent.
				clientHandler.UpdateLoadMessage("Instantiating screens... {0:P0}".Form((float)index / screenCount));

				yield return Coroutines.WaitIfLowFrameRate();
			}

			// The reparenting runs only after all start screens exist, so a parent created in the
			// same loop is found rather than built twice. The values are copied to a list because
			// InstantiateScreen below can add parents to the dictionary during the loop.
			var screenKeys = screens.Values.ToArray();
			var screenList = new List<UIScreen>(screenKeys);
			foreach (UIScreen screen in screenList) {
				if (screen.ActAsSubscreen && screen.ParentType != ScreenType.None) {
					UIScreen parentScreen;
					if (!TryGetScreen(screen.ParentType, out parentScreen)) {
						parentScreen = InstantiateScreen(screen.ParentType);
						if (screen.ParentType == ScreenType.HeroMenu) {
							ClientHandler.LogError("Derp!");
						}
					}
					// The subscreen is placed at the parent's origin with unit scale and zero
					// anchor offsets, so it lays out relative to the SubScreens container.
					var subScreenParent = parentScreen.transform.FindRecursiveBreadthFirst("SubScreens");
					screen.transform.SetParent(subScreenParent, false);
					screen.transform.localPosition = Vector3.zero;
					screen.GetComponent<RectTransform>().localScale = Vector3.one;
					screen.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
					screen.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
				}
			}
		}

		/// <summary>
		/// Returns the existing instance with a warning if one is registered. Otherwise it scans
		/// the screen prefabs for the first one whose UIScreen has this ScreenType, instantiates
		/// it, and attaches it to its parent if it is a subscreen. The parent may be created
		/// recursively first. Afterwards it replays any queued initialization routines, enable
		/// callbacks and enable routines for that type.
		/// </summary>
		public UIScreen InstantiateScreen(ScreenType screenType) {
			UIScreen screen;
			if (screens.TryGetValue(screenType, out screen)) {
				ClientHandler.LogWarning("Trying to instantiate screen of type {0} when it already exists!", screenType);
				return screen;
			}

			// The prefab list is loaded lazily here so this method also works if
			// InstantiateScreens has not run.
			if (screenPrefabs == null || screenPrefabs.Length == 0) {
				screenPrefabs = clientHandler.GetAssets<GameObject>("UI/Screens/");
			}

			foreach (var screenPrefab in screenPrefabs) {
				if (screenPrefab.name == "LoadingScreen") {
					continue;
				}

				var comp = screenPrefab.GetComponent<UIScreen>();
				if (comp == null || comp.ScreenType != screenType) {
					continue;
				}

				screen = InstantiateScreen(screenPrefab);

				if (Application.isPlaying) {
					if (screen.ActAsSubscreen && screen.ParentType != ScreenType.None) {
						UIScreen parentScreen;
						if (!TryGetScreen(screen.ParentType, out parentScreen)) {
							parentScreen = InstantiateScreen(screen.ParentType);
						}
						var subScreenParent = parentScreen.transform.FindRecursiveBreadthFirst("SubScreens");
						screen.transform.SetParent(subScreenParent, false);
						screen.transform.localPosition = Vector3.zero;
						screen.GetComponent<RectTransform>().localScale = Vector3.one;
						screen.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
						screen.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
					}
				}
				// Only the first matching prefab is used.
				break;
			}

			List<IEnumerator> routines;
			if (initializationRoutines.TryGetValue(screenType, out routines)) {
				foreach (var routine in routines) {
					screen.AddInitializationRoutine(routine);
				}
			}

			List<Action[]> callbacks;
			if (enableCallbacks.TryGetValue(screenType, out callbacks)) {
				foreach (var callback in callbacks) {
					screen.AddEnableCallback(callback, true);
				}
			}

			List<IEnumerator> coroutines;
			if (enableRoutines.TryGetValue(screenType, out coroutines)) {
				foreach (var coroutine in coroutines) {
					screen.AddEnableRoutine(coroutine, true);
				}
			}

			return screen;
		}

		/// <summary>
		/// While playing, top-level screens go under the Canvas child named "Screens"; otherwise
		/// the parent is null.
		/// </summary>
		UIScreen InstantiateScreen(GameObject prefab) {
			Transform screenParent;
			if (Application.isPlaying) {
				screenParent = Canvas.FindRecursiveBreadthFirst("Screens");
			}
			else {
				screenParent = null;
			}

			return InstantiateScreen(prefab, screenParent);
		}

		UIScreen InstantiateScreen(GameObject prefab, Transform screenParent) {
			GameObject instance = null;

			if (Application.isPlaying) {
				instance = Instantiate(prefab);
			}

			var screen = instance.GetComponent<UIScreen>();
			// Subscreens are not parented here; callers move them under their parent's
			// "SubScreens" child afterwards.
			if (!screen.ActAsSubscreen) {
				instance.transform.SetParent(screenParent);
				instance.transform.localPosition = Vector3.zero;
				instance.GetComponent<RectTransform>().localScale = Vector3.one;
				instance.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
				instance.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
			}

			// Removes Unity's clone suffix. For "Shop(Clone)", the first TrimEnd strips trailing
			// characters from ")enolC" and stops at "(", giving "Shop(". The second TrimEnd
			// removes the "(", giving "Shop".
			instance.name = instance.name.TrimEnd("Clone)".ToCharArray());
			instance.name = instance.name.TrimEnd("(".ToCharArray());

			// New screens start hidden and are registered right away, so GoToScreen can find them.
			instance.GetComponent<CanvasGroup>().Enable(false);
			AddScreen(screen);
			return screen;
		}

		/// <summary>
		/// Creates every overlay prefab except the loading overlay, which InitLoading already made,
		/// and updates the progress text as it goes.
		/// </summary>
		public IEnumerator InstantiateOverlays() {
			var overlayPrefabs = clientHandler.GetAssets<GameObject>("UI/Overlays/");
			clientHandler.UpdateLoadMessage("Overlay prefabs loaded");
			yield return Coroutines.WaitIfLowFrameRate();

			int index = 0;
			int overlayCount = overlayPrefabs.Length;

			foreach (var prefab in overlayPrefabs) {
				if (prefab.name == "LoadingOverlay") {
					continue;
				}

				InstantiateOverlay(prefab);

				index++;
				clientHandler.UpdateLoadMessage("Instantiating overlays... {0:P0}".Form((float)index / overlayCount));

				yield return Coroutines.WaitIfLowFrameRate();
			}

			yield return null;
		}

		/// <summary>
		/// Overlays always go under the Canvas child named "Overlays", start hidden, and are
		/// stretched the same way as screens.
		/// </summary>
		void InstantiateOverlay(GameObject prefab) {
			var overlayParent = Canvas.FindRecursiveBreadthFirst("Overlays");

			GameObject instance = null;

			instance = Instantiate(prefab);

			instance.transform.SetParent(overlayParent);
			instance.transform.localPosition = Vector3.zero;
			instance.GetComponent<RectTransform>().localScale = Vector3.one;
			instance.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			instance.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

			instance.name = instance.name.TrimEnd("Clone)".ToCharArray());
			instance.name = instance.name.TrimEnd("(".ToCharArray());

			instance.GetComponent<CanvasGroup>().Enable(false);

			var overlay = instance.GetComponent<UIOverlay>();

			// UIOverlay.Awake also calls AddOverlay during Instantiate, so this call is skipped by
			// the ContainsValue check when Awake has already registered the overlay.
			AddOverlay(overlay);
		}

		public void AddScreen(UIScreen screen) {
			// Ignores None, a type that is already registered, and an instance stored under
			// another key.
			if (screen.ScreenType == ScreenType.None || screens.ContainsKey(screen.ScreenType) || screens.ContainsValue(screen)) {
				return;
			}

			screens.Add(screen.ScreenType, screen);
		}

		public void AddOverlay(UIOverlay overlay) {
			// Ignores None and an instance that is already stored; this check is by instance, not
			// by type.
			if (overlay.OverlayType == OverlayTypes.None || overlays.ContainsValue(overlay)) {
				return;
			}

			overlays.Add(overlay.OverlayType, overlay);
		}

		public void RemoveScreen(UIScreen screen) {
			screens.Remove(screen.ScreenType);
		}

		public void ResetDictionaries() {
			screens.Clear();
			overlays.Clear();
		}

		public UIOverlay GetOverlay(OverlayTypes overlayType) {
			UIOverlay overlay;
			if (overlays.TryGetValue(overlayType, out overlay)) {
				return overlay;
			}
			return null;
		}

		public UIScreen GetScreen(ScreenType screenType) {
			UIScreen screen;
			if (screens.TryGetValue(screenType, out screen)) {
				return screen;
			}
			return null;
		}

		/// <summary>
		/// Returns false for a type that has no instance.
		/// </summary>
		public bool IsScreenInitialized(ScreenType screenType) {
			UIScreen screen;
			if (screens.TryGetValue(screenType, out screen))
				return screen.IsInitialized;
			return false;
		}

		public bool TryGetScreen(ScreenType screenType, out UIScreen screen) {
			if (screens.TryGetValue(screenType, out screen)) {
				return true;
			}
			return false;
		}

		public void GoToScreen(ScreenType screen, float delay = 0.0f) {
			GoToScreen(screen, false, delay);
		}

		public void GoToScreenInstant(ScreenType screen) {
			GoToScreen(screen, false, instant: true);
		}

		/// <summary>
		/// The transition runs as a coroutine, so the screen change completes over later frames,
		/// not when this returns. Passing force lets it start while another transition is still
		/// running.
		/// </summary>
		public void GoToScreen(ScreenType screen, bool force, float delay = 0f, bool instant = false) {
			Coroutines.Start(GoToScreenRoutine(screen, force, delay, instant));
		}

		IEnumerator GoToScreenRoutine(ScreenType screenType, bool force, float delay = 0f, bool instant = false) {
			if (InfoClient.Instance) {
				InfoClient.Instance.ProcessTouch();
			}

			// Does nothing if the target is already the current screen or the open window, or if a
			// transition is running and force is false.
			if (screenType == currentScreen || (screenChangeInProgress && !force) || currentWindowScreen == screenType) {
				yield break;
			}

			// The Loading screen never sets the in-progress flag, so showing it cannot block a
			// later transition.
			if (screenType != ScreenType.Loading) {
				screenChangeInProgress = true;
			}

			if (!instant && delay > 0f) {
				yield return new WaitForSeconds(delay);
			}

			// Clears input so a tap that started the transition is not read again by the new
			// screen.
			Input.ResetInputAxes();

			// Any open window screen is closed first, whatever the target is.
			DisableWindow();

			if (!instant && CurrentScreen != ScreenType.None) {
				EnableOverlay(OverlayTypes.Loading);
			}

			bool instantiateScreenInitialize = false;

			// Enable screen

			UIScreen screen;

			// A screen without an instance is created, hidden, and marked so that it is
			// initialized below even if it reports being initialized.
			if (!TryGetScreen(screenType, out screen)) {
				yield return null;

				screen = InstantiateScreen(screenType);

				screen.Disable(false);

				instantiateScreenInitialize = true;

				yield return Coroutines.WaitIfLowFrameRate();
			}

			// Window screens take a short path: they are activated and enabled on top, tracked in
			// currentWindowScreen, and leave currentScreen unchanged.
			if (screen.IsWindow) {
				yield return Coroutines.Start(screen.Activate());

				screen.Enable();

				currentWindowScreen = screenType;

				DisableOverlay(OverlayTypes.Loading);

				screenChangeInProgress = false;

				yield break;
			}

			// Init parent
			ScreenType parent = screen.ParentType;
			// The parent is created and initialized before the child, so the child's
			// initialization can rely on it.
			UIScreen parentScreen = null;
			if (parent != ScreenType.None) {
				if (!screens.TryGetValue(parent, out parentScreen)) {
					yield return null;

					parentScreen = InstantiateScreen(parent);

					yield return Coroutines.WaitIfLowFrameRate();

					yield return Coroutines.Start(InitializeScreen(parentScreen));
				}

				if (!parentScreen.IsInitialized) {
					yield return null;
					yield return Coroutines.Start(InitializeScreen(parentScreen));
				}
			}

			// Init actual screen
			if (instantiateScreenInitialize || !screen.IsInitialized) {
				yield return null;
				yield return Coroutines.Start(InitializeScreen(screen));
			}

			// Activate parent before screen
			if (parentScreen != null) {
				// The parent is activated before the screen. Both are enabled only later, after
				// the previous screen has been hidden.
				yield return Coroutines.Start(parentScreen.Activate());
			}

			// Analytics
			Analytics.Instance.TrackFTUE("screen_" + screenType);
			yield return Coroutines.Start(screen.Activate());

			if (CurrentScreen != ScreenType.None) {
				DisableOverlay(OverlayTypes.Loading);
			}

			// Disable screens which aren't used anymore
			ScreenType[] disableScreens = screen.DisableScreenTypes;
			foreach (var disableScreenType in disableScreens) {
				UIScreen disableScreen;
				if (screens.TryGetValue(disableScreenType, out disableScreen)) {
					disableScreen.Disable(false);
				}
			}

			var thisScreen = screen;

			// CurrentScreen still holds the previous screen here. The screen variable is reused
			// for it and restored to the new screen afterwards.
			if (screens.TryGetValue(CurrentScreen, out screen)) {
				if (!thisScreen.ActAsOverlay && screen.DisableSelfOnExit) {
					// The previous screen is hidden unless the new screen acts as an overlay, or
					// the previous screen is not a subscreen while the new one is. Its parent is
					// also hidden when the parent changes. For example, moving between two
					// subscreens of the same parent keeps that parent visible.
					if (!thisScreen.ActAsSubscreen || screen.ActAsSubscreen) {
						screen.Disable(false);

						if (!thisScreen.ActAsSubscreen || thisScreen.ParentType != screen.ParentType) {
							UIScreen previousParent;
							if (screen.ActAsSubscreen && screens.TryGetValue(screen.ParentType, out previousParent)) {
								previousParent.Disable(false);
							}
						}
					}
				}
			}

			screen = thisScreen;

			// Custom callbacks for screens
			switch (screenType) {
				case ScreenType.Shop:
					// Captured before currentScreen is updated, so the Shop's close button returns
					// to the screen that was shown before the Shop.
					var prevScreenType = currentScreen;

					var closeButton = screen.transform.FindRecursiveBreadthFirst("CloseButton").GetComponent<Button>();
					closeButton.onClick.RemoveAllListeners();
					clientHandler.SetBackListener(closeButton, 200, () => {
						GoToScreen(prevScreenType, 0f);
						GetScreen(ScreenType.Shop).Disable(false);
					});
					break;
			}

			// The new screen only becomes current here, after activation and after the previous
			// screen has been hidden.
			currentScreen = screenType;

			if (parentScreen != null) {
				parentScreen.Enable();
			}

			screen.Enable();

			// With UseOverlays, each registered overlay is enabled or disabled according to its
			// type against the screen's Overlay value. The loop below then rechecks the items of
			// the matching overlays whether or not UseOverlays is set.
			if (screen.UseOverlays) {
				EnableScreenOverlays(screen);
			}

			// Check overlays
			foreach (OverlayTypes overlay in overlays.Keys) {
				if (overlay.IsFlagSet(screen.Overlay)) {
					overlays[overlay].CheckOverlayItems();
				}
			}

			yield return null;

			// Validate screen.
			{
				if (clientHandler.NotificationHandler != null) {
					Notification notification;
					// Shows every pending notification queued for the new screen, until
					// TryGetPendingNotification returns false.
					while (clientHandler.NotificationHandler.TryGetPendingNotification(currentScreen, out notification)) {
						notification.gameObject.SetActive(true);
						notification.Show();
					}
				}

				if (clientHandler.MetaClient != null) {
					switch (currentScreen) {
						case ScreenType.MainMenu:
							clientHandler.MetaClient.TutorialClient.OpenSlide((TutorialSlideDataId)"storyslide6");
							break;
						case ScreenType.DungeonReward:
							clientHandler.MetaClient.TutorialClient.OpenSlide((TutorialSlideDataId)"RewardScreen");
							break;
						case ScreenType.HeroRune:
							clientHandler.MetaClient.TutorialClient.OpenSlide((TutorialSlideDataId)"RuneUI");
							break;
					}

					// Tutorial Slides
					if (clientHandler.MetaClient.TutorialClient != null) {
						TutorialSlideDataId slide;
						// After any fixed slide for the screen, one pending tutorial slide for the
						// screen is opened if there is one.
						if (clientHandler.MetaClient.TutorialClient.TryGetPendingSlide(currentScreen, out slide)) {
							clientHandler.MetaClient.TutorialClient.OpenSlide(slide);
						}
					}
				}
			}

			yield return null;

			// Cleared only at the very end, so other GoToScreen calls without force are ignored
			// until notifications and slides are handled.
			screenChangeInProgress = false;
		}

		public bool InitializingScreen { get { return initializingScreen; } }

		/// <summary>
		/// Set for the length of a GoToScreenRoutine, except when the target is Loading or the
		/// transition stops at the early guard.
		/// </summary>
		bool screenChangeInProgress;
		bool initializingScreen;

		/// <summary>
		/// Starts the screen's Initialize unless another caller has already started it. In that
		/// case it waits each frame until Initializing turns false, so a screen is never
		/// initialized twice at once.
		/// </summary>
		IEnumerator InitializeScreen(UIScreen screen) {
			// Init screen
			if (!screen.Initializing) {
				initializingScreen = true;
				yield return Coroutines.Start(screen.Initialize());
				initializingScreen = false;
			}
			else {
				while (screen.Initializing) {
					yield return null;
				}
			}
		}

		/// <summary>
		/// Each overlay is enabled when its type IsFlagSet against the screen's Overlay value and
		/// disabled otherwise.
		/// </summary>
		void EnableScreenOverlays(UIScreen screen) {
			foreach (var overlayType in overlays.Keys) {
				if (overlayType.IsFlagSet(screen.Overlay)) {
					overlays[overlayType].Enable();
				}
				else {
					overlays[overlayType].Disable();
				}
			}
		}

		/// <summary>
		/// The overlay type must already be registered, since GetOverlay returns null for an
		/// unknown type.
		/// </summary>
		public void EnableOverlay(OverlayTypes overlayType) {
			GetOverlay(overlayType).Enable();
		}

		public void DisableOverlay(OverlayTypes overlayType) {
			GetOverlay(overlayType).Disable();
		}

		public void DisableOverlays() {
			foreach (var overlayType in overlays.Keys) {
				UIOverlay overlay;
				if (overlays.TryGetValue(overlayType, out overlay)) {
					overlay.Disable();
				}
			}
		}

		/// <summary>
		/// Hides the open window screen, if any, and clears the window tracking.
		/// </summary>
		public void DisableWindow() {
			if (currentWindowScreen == ScreenType.None) return;

			UIScreen windowScreen;
			if (TryGetScreen(currentWindowScreen, out windowScreen)) {
				windowScreen.Disable(false);
			}

			currentWindowScreen = ScreenType.None;
		}

		/// <summary>
		/// The window screen opened by the last transition; it is tracked apart from currentScreen.
		/// </summary>
		ScreenType currentWindowScreen;

		/// <summary>
		/// If the screen exists, the routine goes straight to it; otherwise it is queued until
		/// InstantiateScreen(ScreenType) creates the screen.
		/// </summary>
		public void AddInitializationRoutine(ScreenType screenType, IEnumerator routine) {
			UIScreen screen;
			if (TryGetScreen(screenType, out screen)) {
				screen.AddInitializationRoutine(routine);
			}
			else {
				if (!initializationRoutines.ContainsKey(screenType)) {
					initializationRoutines.Add(screenType, new List<IEnumerator>());
				}

				initializationRoutines[screenType].Add(routine);
			}
		}

		/// <summary>
		/// Same pattern as AddInitializationRoutine: the screen receives the callbacks directly if
		/// it exists, otherwise they are queued per type.
		/// </summary>
		public void AddEnableCallback(ScreenType screenType, Action[] actions) {
			UIScreen screen;
			if (TryGetScreen(screenType, out screen)) {
				screen.AddEnableCallback(actions, true);
			}
			else {
				if (!enableCallbacks.ContainsKey(screenType)) {
					enableCallbacks.Add(screenType, new List<Action[]>());
				}

				enableCallbacks[screenType].Add(actions);
			}
		}

		public void AddEnableCallback(ScreenType screenType, Action action) {
			AddEnableCallback(screenType, new Action[] { action });
		}

		/// <summary>
		/// Same pattern again, for enable routines.
		/// </summary>
		public void AddEnableRoutine(ScreenType screenType, IEnumerator routine) {
			UIScreen screen;
			if (TryGetScreen(screenType, out screen)) {
				screen.AddEnableRoutine(routine, true);
			}
			else {
				if (!enableRoutines.ContainsKey(screenType)) {
					enableRoutines.Add(screenType, new List<IEnumerator>());
				}

				enableRoutines[screenType].Add(routine);
			}
		}
	}
}
