/*
 * Lays out this RectTransform's children in a single horizontal row every frame, in the editor as
 * well as in play mode. Update first refreshes the cached child list, which it rebuilds only when
 * the child count changes or a cached entry was destroyed. It then sets each child's local
 * position according to the chosen alignment. If Resize is set, it also scales the children to the
 * container's height while keeping their aspect ratio. Resizing runs after positioning, so new
 * sizes only affect positions on the next frame.
 */
using UnityEngine;
using SelviTor.Utility;

namespace SelviTor.Client.Battle {
    [RequireComponent(typeof(RectTransform))]
    [ExecuteInEditMode]
    public class HorizontalLayoutPosition : MonoBehaviour {
        public PositionAlignment Alignment;
        public bool Resize;
        public string[] IgnoreStrings;

        private RectTransform[] childrenRects;
        /// <summary>
        /// -1 can never equal transform.childCount, so the first refresh always rebuilds the list.
        /// </summary>
        private int childCount = -1;

        public enum PositionAlignment {
            Left, Middle, Right
        }

        void Start() {
        }

        void Update() {
            RefreshChildren();
            RepositionChildren();
            if (Resize) {
                ResizeChildren();
            }
        }

        /// <summary>
        /// An unset list forces an immediate rebuild. A destroyed child leaves a null entry in the
        /// cached array, and that forces another rebuild even when the child count has not changed.
        /// </summary>
        public void RefreshChildren() {
            bool force = false;
            if (childrenRects == null) {
                RefreshChildren(true);
            }

            foreach (RectTransform child in childrenRects) {
                if (child == null) {
                    force = true;
                }
            }

            RefreshChildren(force);
        }

        public void RefreshChildren(bool force) {
            if (childCount != transform.childCount || force) {
                RectTransform[] children = transform.GetComponentsInChildren<RectTransform>(IgnoreStrings);
                childrenRects = children;
                childCount = transform.childCount;
            }
        }

        /// <summary>
        /// Children are placed in array order. Index 0 takes the leftmost slot for Left and Middle,
        /// and the rightmost slot for Right.
        /// </summary>
        private void RepositionChildren() {
            int count = childrenRects.Length;

            RectTransform selfRect = GetComponent<RectTransform>();

            float childWidth = 0.0f;
            float anchorX = 0.0f;

            int index = 0;
            foreach (RectTransform rect in childrenRects) {
                Rect childRect = rect.rect;
                Rect parentRect = selfRect.rect;

                switch (Alignment) {
                    case PositionAlignment.Left:
                        // When the children's combined width exceeds the parent's, each step
                        // shrinks by the excess share so the row fits. For example, a parent 300
                        // wide with four 100-wide children gives (400-300)/4 = 25, so each step is
                        // 75 from the left edge at -150, and the first centre sits at -150 + 100/2
                        // = -100. Otherwise each step is the child's own width.
                        float widthLeftOver = (childRect.width * count - parentRect.width) / count;
                        if (widthLeftOver > 0) {
                            childWidth = childRect.width - widthLeftOver;
                        } else {
                            childWidth = childRect.width;
                        }
                        anchorX = -(parentRect.width / 2.0f);

                        rect.localPosition = new Vector2(anchorX + childWidth * index + rect.sizeDelta.x / 2.0f, 0.0f);
                        break;
                    case PositionAlignment.Middle:
                        // Middle splits the parent into equal slots and centres each child in one.
                        // For example, a width of 300 with three children gives centres at -100, 0
                        // and 100.
                        childWidth = parentRect.width / count;
                        anchorX = -(parentRect.width / 2.0f);
                        rect.localPosition = new Vector2(anchorX + childWidth * index + childWidth / 2.0f, 0.0f);
                        break;
                    case PositionAlignment.Right:
                        float widthRightOver = (childRect.width * count - parentRect.width) / count;
                        if (widthRightOver > 0) {
                            childWidth = childRect.width - widthRightOver;
                        } else {
                            childWidth = childRect.width;
                        }
                        // Right mirrors Left: it starts at the right edge and steps leftward by
                        // the same clamped width.
                        anchorX = parentRect.width / 2.0f;

                        rect.localPosition = new Vector2(anchorX - childWidth * index - rect.sizeDelta.x / 2.0f, 0.0f);
                        break;
                }

                ++index;
            }
        }

        /// <summary>
        /// The height comes from the container and the width from each child's current sizeDelta
        /// ratio. For example, a 50x100 child in an 80-high container becomes 40x80.
        /// </summary>
        private void ResizeChildren() {
            foreach (RectTransform child in childrenRects) {
                Vector2 currentSize = child.sizeDelta;
                float aspectRatio = currentSize.x / currentSize.y;

                float newHeight = GetComponent<RectTransform>().rect.height;
                float newWidth = newHeight * aspectRatio;

                Vector2 newSize = new Vector2(newWidth, newHeight);

                child.sizeDelta = newSize;
            }
        }
    }
}
