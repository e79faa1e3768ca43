/*
 * Marks UI Graphic meshes dirty each frame so the canvas rebuilds them, either always or only
 * while an animation is running. Update decides whether an update is needed. It then optionally
 * dirties the graphics under this object and those under each direct child, recursing further when
 * UpdateGrandchildren is set.
 */
using UnityEngine;

namespace SelviTor.Utility {
    public class ForceUpdateUIElements : MonoBehaviour {
        public Animator AnimatorToTrack;
        public Animation AnimationToTrack;
        public bool UpdateSelf;
        public bool UpdateGrandchildren;
        public bool OnlyDuringAnimation = true;

        private void Update() {
            bool updateRequired = false;

            if (OnlyDuringAnimation) {
                // A tracked Animation counts only while it is playing. An assigned Animator counts
                // on every frame, whatever its state.
                if (AnimationToTrack != null || AnimatorToTrack != null) {
                    if (AnimationToTrack != null && AnimationToTrack.isPlaying) {
                        updateRequired = true;
                    }
                    if (AnimatorToTrack != null) {
                        updateRequired = true;
                    }
                } else {
                    // Without tracked components, any playing legacy Animation on this object or
                    // its descendants, inactive ones included, triggers the update.
                    Animation[] animations = this.transform.GetComponentsInChildren<Animation>(true);
                    foreach (Animation animation in animations) {
                        if (animation.isPlaying) {
                            updateRequired = true;
                            break;
                        }
                    }
                }
            }

            if (OnlyDuringAnimation && !updateRequired) {
                return;
            }

            if (UpdateSelf) {
                ForceUpdateElement(GetComponent<RectTransform>());
            }

            ForceUpdateChildren();
        }

        private void ForceUpdateChildren() {
            ForceUpdateChildren(this.transform);
        }

        private void ForceUpdateChildren(Transform parent) {
            foreach (Transform child in parent) {
                RectTransform childElement = child.GetComponent<RectTransform>();
                if (childElement != null) {
                    ForceUpdateElement(childElement);
                    if (UpdateGrandchildren) {
                        ForceUpdateChildren(childElement.transform);
                    }
                }
            }
        }

        /// <summary>
        /// Dirties every Graphic on the element and its descendants, inactive ones included.
        /// SetVerticesDirty makes the canvas regenerate that graphic's mesh on its next update.
        /// </summary>
        private void ForceUpdateElement(RectTransform element) {
            UnityEngine.UI.Graphic[] graphics = element.GetComponentsInChildren<UnityEngine.UI.Graphic>(true);
            foreach (UnityEngine.UI.Graphic graphic in graphics) {
                graphic.SetVerticesDirty();
            }
        }
    }
}
