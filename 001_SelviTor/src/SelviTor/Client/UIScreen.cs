/*
 * Controls the lifecycle of one UI screen: lazy initialization, enabling, disabling, and the
 * callbacks and coroutines tied to each change. Awake caches the Canvas, GraphicRaycaster,
 * CanvasGroup and the ScrollLists this screen owns, forces a silent hidden state and registers the
 * screen with the ScreenHandler. Activate runs EnableRoutine, which initializes on demand behind
 * the Loading overlay, shows list items, fires audio events, runs enable callbacks and then the
 * queued enable routines; turning the canvas on is left to the internal Enable. Disable runs
 * pre-disable callbacks, hides the canvas and contents, and, except when called from Awake, fires
 * disable audio and callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using SelviTor.UI;
using SelviTor.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.Client {

    public class UIScreen : MonoBehaviour {

        public bool InstantiateOnStart;
        public ScreenType ScreenType;
        public ActivationType Activation;

        public ScreenType ParentType;
        /// <summary>
        /// Child transforms set active during enabling and set inactive by Disable.
        /// </summary>
        public Transform[] DisableContents;
        public bool DisableSelfOnExit;
        public bool UseOverlays = true;
        public bool ActAsOverlay;
        public ScreenType[] DisableScreenTypes;

        [EnumFlag]
        public OverlayTypes Overlay;

        public bool IsWindow;
        public bool ActAsSubscreen;

        /// <summary>
        /// Becomes true only at the end of Activate, after all enable work, and false in Disable;
        /// EnableRoutine checks it to skip a repeat activation.
        /// </summary>
        public bool IsActive { get; private set; }

        private CanvasGroup CanvasGroup;
        private Canvas Canvas;
        private GraphicRaycaster Raycaster;

        private Animator animator;
        public CustomAudioEventNames AudioEventNames;

        /// <summary>
        /// Persistent callbacks run on every transition; the OneShot lists below run once and are
        /// then cleared.
        /// </summary>
        private List<System.Action> EnableCallbacks = new List<System.Action>();
        private List<System.Action> DisableCallbacks = new List<System.Action>();
        private List<System.Action> PreDisableCallbacks = new List<System.Action>();

        private List<System.Action> OneShotPreDisableCallbacks = new List<System.Action>();
        private List<System.Action> OneShotEnableCallbacks = new List<System.Action>();
        private List<System.Action> OneShotDisableCallbacks = new List<System.Action>();

        /// <summary>
        /// Run at the end of enabling. Unlike the callbacks, both routine lists are emptied after
        /// they run, because an IEnumerator can be iterated only once.
        /// </summary>
        private List<IEnumerator> EnableRoutines = new List<IEnumerator>();
        private List<IEnumerator> OneShotEnableRoutines = new List<IEnumerator>();

        /// <summary>
        /// Run in order by Initialize; a screen with none counts as initialized (see
        /// IsInitialized).
        /// </summary>
        private List<IEnumerator> initializationRoutines = new List<IEnumerator>();
        private bool initializing;
        public bool Initializing { get { return initializing; } }

        private bool isInitialized;
        /// <summary>
        /// True when no initialization routines are registered; otherwise true only after
        /// Initialize has finished them.
        /// </summary>
        public bool IsInitialized {
            get {
                if (initializationRoutines.Count > 0) {
                    return isInitialized;
                }
                else {
                    return true;
                }
            }
        }

        private ClientHandler clientHandler { get { return ClientHandler.Instance; } }

        private ScrollList[] scrollLists = new ScrollList[0];

        /// <summary>
        /// The field starts as an empty array, not null, so the lazy lookup runs only after the
        /// field is set to null; Awake fills the field explicitly.
        /// </summary>
        protected ScrollList[] ScrollLists {
            get {
                if (scrollLists == null) {
                    scrollLists = GetComponentsInChildren<ScrollList>(true);
                }

                return scrollLists;
            }
            set {
                scrollLists = value;
            }
        }

        private void Awake() {
            if (CanvasGroup == null) {
                CanvasGroup = GetComponentInChildren<CanvasGroup>(true);
            }

            if (Canvas == null) {
                Canvas = GetComponent<Canvas>();
            }

            if (Raycaster == null) {
                Raycaster = GetComponent<GraphicRaycaster>();
            }

            ScrollLists = GetComponentsInChildren<ScrollList>(true);
            ValidateScrollLists();

            // Forces the hidden state even though IsActive is still false, and skips audio and
            // disable callbacks, so a new screen starts hidden without firing events.
            Disable(true, false);

            if (animator != null) {
                animator.ResetTrigger("Hide");
            }

            // Registers after hiding, so the ScreenHandler receives the screen already inactive.
            clientHandler.ScreenHandler.AddScreen(this);
        }

        // make sure found lists are direct children of this screen and not further down the hierarchy
        private void ValidateScrollLists() {
            List<ScrollList> validScrollLists = new List<ScrollList>();

            foreach (var scrollList in ScrollLists) {
                // GetComponentInParent searches upward from the list's own object, so a list
                // inside a nested UIScreen resolves to that nearer screen and is dropped here.
                if (scrollList.GetComponentInParent<UIScreen>() == this) {
                    validScrollLists.Add(scrollList);
                }
            }

            ScrollLists = validScrollLists.ToArray();
        }

        /// <summary>
        /// Only ActivationType.Enable does any work; Toggle just logs an error. IsActive becomes
        /// true in both cases once the switch ends.
        /// </summary>
        public IEnumerator Activate() {
            switch (Activation) {
                case ActivationType.Enable:
                    yield return Coroutines.Start(EnableRoutine());
                    break;
                case ActivationType.Toggle:
                    ClientHandler.LogError(this, "Deprecated activation type! Toggle screens are not supported for now.", this);
                    break;
            }

            IsActive = true;
        }

        private IEnumerator EnableRoutine() {
            if (ScreenType == ScreenType.None) {
                ClientHandler.LogWarning(this, "Enabling Screen with type 'None': {0}", this);
            }

            // An already active screen skips the whole enable pass, so its callbacks and routines
            // do not run twice.
            if (IsActive) {
                yield break;
            }

            yield return Coroutines.Start(PreEnableRoutine());
            yield return Coroutines.Start(PostEnableRoutine());
        }

        /// <summary>
        /// When initialization is pending, shows the Loading overlay and yields one frame so the
        /// overlay can draw. It then runs Initialize, or, if another caller already started it,
        /// polls each frame until it finishes.
        /// </summary>
        private IEnumerator PreEnableRoutine() {
            ScreenHandler screenHandler = clientHandler.ScreenHandler;

            // initialize if necessary
            if (!IsInitialized) {
                screenHandler.EnableOverlay(OverlayTypes.Loading);

                yield return null;

                if (!Initializing) {
                    yield return Coroutines.Start(Initialize());
                }
                else {
                    // wait for initialization to finish
                    while (!IsInitialized) {
                        yield return null;
                    }
                }

                screenHandler.DisableOverlay(OverlayTypes.Loading);
            }

            foreach (Transform content in DisableContents) {
                content.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Makes the screen visible and interactive. When an Animator is set, showing uses its Show
        /// trigger; otherwise the CanvasGroup is turned on directly.
        /// </summary>
        internal void Enable() {
            EnableCanvas(true);
            EnableRaycaster(true);

            // play animation
            if (animator != null) {
                animator.SetTrigger("Show");
            }
            else {
                CanvasGroup.Enable(true);
            }

            foreach (Transform content in DisableContents) {
                content.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Runs after PreEnableRoutine. Persistent callbacks fire before one-shot ones, and all
        /// callbacks fire before any routine.
        /// </summary>
        private IEnumerator PostEnableRoutine() {
            // show ui items of this screen's lists
            foreach (var list in ScrollLists) {
                list.ShowItems();
            }

            AudioEventNames.FireEnableEvents(transform.position);

            foreach (var callback in EnableCallbacks) {
                callback();
            }

            foreach (var callback in OneShotEnableCallbacks) {
                callback();
            }

            OneShotEnableCallbacks.Clear();

            // With no routines queued, returns without touching the Loading overlay.
            if (OneShotEnableRoutines.Count == 0 && EnableRoutines.Count == 0) {
                yield break;
            }

            // The Loading overlay covers the routines, and the one-frame yield lets it appear
            // first. One-shot routines run before persistent ones, and each routine is awaited to
            // completion.
            clientHandler.ScreenHandler.EnableOverlay(OverlayTypes.Loading);
            yield return null;

            foreach (var routine in OneShotEnableRoutines) {
                yield return Coroutines.Start(routine);
            }

            OneShotEnableRoutines.Clear();

            foreach (var routine in EnableRoutines) {
                yield return Coroutines.Start(routine);
            }

            EnableRoutines.Clear();

            clientHandler.ScreenHandler.DisableOverlay(OverlayTypes.Loading);
        }

        /// <summary>
        /// Public path: always fires events, and force hides even a screen that is not active.
        /// </summary>
        public void Disable(bool force = false) {
            Disable(force, true);
        }

        // force means disable even if not attivo
        private void Disable(bool force, bool callEvents) {
            // An inactive screen is left as it is unless forced.
            if (!IsActive && !force) {
                return;
            }

            foreach (var callback in PreDisableCallbacks) {
                callback();
            }

            foreach (var callback in OneShotPreDisableCallbacks) {
                callback();
            }

            OneShotPreDisableCallbacks.Clear();

            EnableCanvas(false);
            EnableRaycaster(false);

            if (animator != null) {
                animator.SetTrigger("Hide");
            }
            else {
                CanvasGroup.Enable(false);
            }

            IsActive = false;

            foreach (Transform content in DisableContents) {
                content.gameObject.SetActive(false);
            }

            foreach (var list in ScrollLists) {
                list.HideItems();
            }

            // Awake's silent disable stops here, after the visual reset and before audio and
            // disable callbacks.
            if (!callEvents) {
                return;
            }

            AudioEventNames.FireDisableEvents(transform.position);

            foreach (var callback in DisableCallbacks) {
                callback();
            }

            foreach (var callback in OneShotDisableCallbacks) {
                callback();
            }

            OneShotDisableCallbacks.Clear();
        }

        /// <summary>
        /// Canvas and raycaster are optional; without them, showing and hiding rely on the
        /// CanvasGroup or the animator.
        /// </summary>
        private void EnableCanvas(bool enable) {
            if (Canvas == null) return;

            Canvas.enabled = enable;
        }

        private void EnableRaycaster(bool enable) {
            if (Raycaster == null) return;

            Raycaster.enabled = enable;
        }

        /// <summary>
        /// Persistent callbacks are appended even when already present, so registering the same
        /// delegate twice runs it twice. One-shot lists skip duplicates.
        /// </summary>
        public void AddEnableCallback(System.Action[] actions, bool oneShot = false) {
            if (!oneShot) {
                foreach (var action in actions) {
                    EnableCallbacks.Add(action);
                }
            }
            else {
                foreach (var action in actions) {
                    if (!OneShotEnableCallbacks.Contains(action)) {
                        OneShotEnableCallbacks.Add(action);
                    }
                }
            }
        }

        public void AddEnableCallback(System.Action action, bool oneShot = false) {
            AddEnableCallback(new System.Action[] { action }, oneShot);
        }

        /// <summary>
        /// Both routine lists skip a routine object that is already queued.
        /// </summary>
        public void AddEnableRoutine(IEnumerator routine, bool oneShot = false) {
            if (!oneShot) {
                if (!EnableRoutines.Contains(routine))
                    EnableRoutines.Add(routine);
            }
            else {
                if (!OneShotEnableRoutines.Contains(routine))
                    OneShotEnableRoutines.Add(routine);
            }
        }

        public void AddDisableCallback(System.Action[] actions, bool oneShot = false) {
            if (!oneShot) {
                foreach (var action in actions) {
                    DisableCallbacks.Add(action);
                }
            }
            else {
                foreach (var action in actions) {
                    if (!OneShotDisableCallbacks.Contains(action)) {
                        OneShotDisableCallbacks.Add(action);
                    }
                }
            }
        }

        public void AddDisableCallback(System.Action action, bool oneShot = false) {
            AddDisableCallback(new System.Action[] { action }, oneShot);
        }

        public void AddPreDisableCallback(System.Action[] actions, bool oneShot = false) {
            if (!oneShot) {
                foreach (var action in actions) {
                    PreDisableCallbacks.Add(action);
                }
            }
            else {
                foreach (var action in actions) {
                    if (!OneShotPreDisableCallbacks.Contains(action)) {
                        OneShotPreDisableCallbacks.Add(action);
                    }
                }
            }
        }

        /// <summary>
        /// Clears only the one-shot enable and disable callbacks; one-shot pre-disable callbacks
        /// and one-shot routines are kept.
        /// </summary>
        public void ClearOneshotCallbacks() {
            OneShotEnableCallbacks.Clear();
            OneShotDisableCallbacks.Clear();
        }

        public void AddInitializationRoutine(IEnumerator routine) {
            initializationRoutines.Add(routine);
        }

        /// <summary>
        /// A second caller that arrives while initialization is in progress waits for it to finish
        /// and does not run the routines again. Between routines, the loop waits on
        /// Coroutines.WaitIfLowFrameRate.
        /// </summary>
        public IEnumerator Initialize() {
            if (initializing) {
                while (initializing) {
                    yield return null;
                }

                yield break;
            }

            ClientHandler.Log(this, "Initializing {0}", this);
            initializing = true;

            foreach (var routine in initializationRoutines) {
                yield return Coroutines.Start(routine);
                yield return Coroutines.WaitIfLowFrameRate();
            }

            initializing = false;
            isInitialized = true;

            yield return null;
        }

        /// <summary>
        /// MasterAudio custom event names, fired at the screen's position on enable and on disable.
        /// Nothing fires until the playlist controller reports it is ready, and null or empty names
        /// are skipped.
        /// </summary>
        [System.Serializable]
        public class CustomAudioEventNames {

            public string[] EnableEvents;
            public string[] DisableEvents;

            public void FireEnableEvents(Vector3 position) {
                if (!MasterAudio.OnlyPlaylistController.ControllerIsReady) return;

                foreach (var eventName in EnableEvents) {
                    if (!string.IsNullOrEmpty(eventName)) {
                        MasterAudio.FireCustomEvent(eventName, position, true);
                    }
                }
            }

            public void FireDisableEvents(Vector3 position) {
                if (!MasterAudio.OnlyPlaylistController.ControllerIsReady) return;

                foreach (var eventName in DisableEvents) {
                    if (!string.IsNullOrEmpty(eventName)) {
                        MasterAudio.FireCustomEvent(eventName, position, true);
                    }
                }
            }
        }

        public enum ActivationType {
            Enable,
            Toggle,
        }
    }
}
