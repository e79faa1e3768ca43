/*
 * Plays the MasterAudio custom event named by SnapEventName, at this object's position, whenever
 * the required ScrollList on the same object reports that an item snapped. The handler is
 * subscribed in Awake.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

namespace SelviTor.UI {
    [RequireComponent(typeof(ScrollList))]
    public class ScrollListEventProxy : MonoBehaviour {
        private ScrollList scrollList;
        public string SnapEventName = "ScrollListSnap";

        void Awake() {
            scrollList = GetComponent<ScrollList>();
            InitEvents();
        }

        private void InitEvents() {
            scrollList.OnSnapItem += OnSnap;
        }

        public void OnSnap(RectTransform item) {
            MasterAudio.FireCustomEvent(SnapEventName, transform.position, true);
        }
    }
}
