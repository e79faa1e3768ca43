/*
 * Runs coroutines through one shared scene component and throttles work by frame rate. Static
 * helpers reach the component via Instance, which finds it lazily. A frame-rate check gives
 * callers a one-frame pause when rendering is slow. Editor routines are queued in a static list
 * and stepped manually.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace SelviTor.Client
{
    [ExecuteInEditMode]
    public class Coroutines : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake, or by the first Instance access if no Awake has run yet; Awake always
        /// overwrites it with the latest awakened component.
        /// </summary>
        static Coroutines instance = null;
        public static Coroutines Instance {
            get {
                if (instance == null) {
                    instance = FindObjectOfType<Coroutines>();
                }
                return instance;
            }
        }

        static List<IEnumerator> editorRoutines = new List<IEnumerator>();
        void Awake() {
            instance = this;
        }

        void OnEnable() {
        }
        void OnDisable() {
        }

        public static void StartEditor(IEnumerator editorRoutine) {
            editorRoutines.Add(editorRoutine);
        }

        public static Coroutine Start(IEnumerator routine) {
            return Instance.StartCoroutine(routine);
        }

        public static Coroutine WaitIfLowFrameRate() {
            return WaitIfLowFrameRate(ClientHandler.MinFrameRate);
        }
        /// <summary>
        /// Unity runs the routine, so the returned Coroutine can be yielded on to wait at most one
        /// frame.
        /// </summary>
        public static Coroutine WaitIfLowFrameRate(float minFps) {
            return Start(WaitIfLowFrameRateRoutine(minFps));
        }

        public static IEnumerator WaitIfLowFrameRateRoutine() {
            yield return Start(WaitIfLowFrameRateRoutine(ClientHandler.MinFrameRate));
        }
        public static IEnumerator WaitIfLowFrameRateRoutine(float minFps) {
            // Worked example: deltaTime 0.05 gives 20 fps; with minFps 30 this waits one frame,
            // otherwise it ends immediately.
            if (IsLowFrameRate(minFps) && Application.isPlaying) {
                yield return null;
            }
        }

        public static bool IsLowFrameRate() {
            return IsLowFrameRate(ClientHandler.MinFrameRate);
        }
        public static bool IsLowFrameRate(float minFps) {
            return GetCurrentFPS() <= minFps;
        }

        static float GetCurrentFPS() {
            // A deltaTime of zero yields positive infinity, which never counts as low.
            float current = 1.0f / Time.deltaTime;
            return current;
        }

        /// <summary>
        /// Advances each remaining routine once per frame and removes finished ones from the
        /// caller's list. Values the routines yield are not passed to Unity, so a yielded wait does
        /// not delay them.
        /// </summary>
        public static IEnumerator YieldAllConcurrent(List<IEnumerator> routines) {
            List<IEnumerator> finishedRoutines = new List<IEnumerator>();
            while (routines.Count > 0) {
                foreach (var routine in routines) {
                    if (!routine.MoveNext()) {
                        finishedRoutines.Add(routine);
                    }
                }
                // Removal happens after enumeration because changing a List while enumerating it
                // throws InvalidOperationException.
                foreach (var routine in finishedRoutines) {
                    routines.Remove(routine);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Steps every queued editor routine once, then drops those that finished.
        /// </summary>
        void OnEditorUpdate() {
            List<IEnumerator> finishedRoutines = new List<IEnumerator>();
            foreach (var editorRoutine in editorRoutines) {
                if (!editorRoutine.MoveNext()) {
                    finishedRoutines.Add(editorRoutine);
                }
            }
            foreach (var finished in finishedRoutines) {
                editorRoutines.Remove(finished);
            }
        }
    }
}
