/*
 * Lays out RectTransform items in one row or column under a content RectTransform, sizes that
 * content to fit them, and can scroll the parent ScrollRect so that one item ends up centred.
 * Items come from the content's own children at Start, from AddItem, or, when a GridList is set,
 * its GridContent becomes the only laid-out item and other items are handed to the GridList. Every
 * change only sets resetSize, and Update redoes size and positions once no GridList resize is
 * pending. Pressing the pointer stops any running snap and records the nearest item. Releasing it
 * calls Snap, whose coroutine moves the content a step each frame until the target is reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorvaRio.Unity.UI {

    /// <summary>
    /// The axis along which items are stacked; the sizing and anchoring methods throw for any other
    /// value.
    /// </summary>
    public enum ScrollListDirection { HORIZONTAL, VERTICAL }

    /// <summary>
    /// This class is designed to manage a UI list.
    /// This could be used as a master class to a inventory system.
    /// </summary>
    public class ScrollList : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler {

        

        #region Public variables
        /// <summary>
        /// Orientation of the scroll view
        /// </summary>
        public ScrollListDirection ScrollOrientation = ScrollListDirection.HORIZONTAL;

        /// <summary>
        /// The margin of the scroll view ends
        /// </summary>
        public float Margin = 10f;

        /// <summary>
        /// The space between scroll view nodes
        /// </summary>
        public float Spacing = 10f;

        /// <summary>
        /// Defines if the scrollview should snap and center the nearest addedItems when the scrolling ends
        /// </summary>
        public bool SnapToItems = false;

        /// <summary>
        /// NEAREST centres whichever item is closest; THRESHOLD weighs the item recorded at pointer
        /// down against its neighbours, using Threshold.
        /// </summary>
        public enum SnappingType { NEAREST, THRESHOLD }
        public SnappingType SnapType = SnappingType.NEAREST;
        /// <summary>
        /// Invoked with the target's list index by CenterToItemGradual, once per snap and before
        /// any movement, only when the target differs from currentItem.
        /// </summary>
        public delegate void SnapAction(int index);
        public SnapAction OnSnap;
        /// <summary>
        /// Invoked at the same moment as OnSnap, with the target item itself.
        /// </summary>
        public delegate void SnapActionItem(RectTransform item);
        public SnapActionItem OnSnapItem;

        /// <summary>
        /// Passed as the last argument to ExtensionsUtils.MoveTowardsAnchored on every frame of a
        /// snap.
        /// </summary>
        public float SnapSpeed = 1f;

        /// <summary>
        /// Backing field for Threshold; a value written straight into this serialized field does
        /// not pass through the property's clamp.
        /// </summary>
        [SerializeField]
        private float threshold = 0.5f;   
        /// <summary>
        /// In SnapWithThreshold a neighbour wins when its distance * 2 * Threshold &lt;= the
        /// distance to the current item. At 0.5 the neighbour must be no farther than the current
        /// item; at 0.25 it may be twice as far; at 0 the neighbour always wins.
        /// </summary>
        public float Threshold {
            get{
                return threshold;
            }
            set {
                threshold = Mathf.Clamp(value, 0f, 1f);
            }
        }

        /// <summary>
        /// Parent of the laid-out items; this component rewrites its anchors and sizeDelta and
        /// moves its anchoredPosition while snapping.
        /// </summary>
        public RectTransform ScrollContent;
        /// <summary>
        /// Dirty flag for the layout, set by OnEnable, ResetSize, Reset and AddItem, and cleared
        /// only in Update after relayout. WaitBeforeCenter polls it.
        /// </summary>
        internal bool resetSize;

        /// <summary>
        /// Optional; it is only refreshed while the pointer is over the list.
        /// </summary>
        public PageCounterMain PageCounter;
        /// <summary>
        /// When set, AddItem forwards every item except GridContent to it, and Reset delegates to
        /// it instead of destroying items.
        /// </summary>
        public GridList GridList;
        #endregion

        #region Private variables
        /// <summary>
        /// False between pointer down and pointer up; both centring loops test it every frame, so a
        /// new press halts a snap in progress.
        /// </summary>
        private bool canSnap = true;

        /// <summary>
        /// List of all added addedItems in the scroll view
        /// </summary>
        private List<RectTransform> addedItems = new List<RectTransform>();
        /// <summary>
        /// The currently center selected node
        /// </summary>
        //or selected by the user by interacting with the node
        private RectTransform currentItem;
        /// <summary>
        /// Gets a value indicating whether or not the cursor is hovering the scroll list
        /// </summary>
        /// <value><c>true</c> if is hovering; otherwise, <c>false</c>.</value>
        private bool isHovering = false;

        #endregion

        #region Public properties
        /// <summary>
        /// Returns the list of added addedItems as a list of <see cref="RectTransform"/> objects
        /// </summary>
        /// <value>The get added addedItems.</value>
        public List<RectTransform> GetAddedItems { get { return addedItems; } }
        #endregion

        /// <summary>
        /// On start, the scroll view initialization starts
        /// </summary>
        void Start() {
            // Anchors are set first, so the sizing below and in Update works against the
            // axis-centred, cross-axis-stretched anchors.
            SetScrollContentAnchors();

            // Only when nothing was added before Start; items added earlier by other code prevent
            // the children from being collected.
            if (addedItems.Count == 0) {
                if (GridList == null)
                    AddStartItems();
                else
                    AddItem(GridList.GridContent);
            }

            // Lays out immediately; Update will also lay out again because AddItem set resetSize.
            if (addedItems.Count > 0) {
                SetScrollAreaSize();
            }
        }

        /// <summary>
        /// With a GridList, relayout waits until GridList.GetResetSize is false, so GridContent is
        /// measured after its own size has settled.
        /// </summary>
        void Update() {
            if (resetSize && (GridList == null || !GridList.GetResetSize)) {
                SetScrollAreaSize();
                resetSize = false;
            }

            // Recomputes the nearest item every frame only while hovered, since the page counter
            // only needs to be current when the user can scroll.
            if (isHovering && PageCounter != null) {
                RefreshPageCounter();
            }
        }

        /// <summary>
        /// Marks the layout dirty, so the next Update measures and positions the items again.
        /// </summary>
        void OnEnable() {
            resetSize = true;
        }

        /// <summary>
        /// Requests a relayout on the next Update instead of doing it now.
        /// </summary>
        public void ResetSize() {
            resetSize = true;
        }

        /// <summary>
        /// Adds the predefined items in the scroll view.
        /// This would usually be used when the scroll view is created on scene start.
        /// </summary>
        private void AddStartItems() {
            // Children are copied first and added afterwards, so AddItem's SetParent calls do not
            // run while the transform's children are enumerated. Items already in addedItems are
            // skipped.
            List<RectTransform> localItems = new List<RectTransform>();
            // Enumerating a Transform yields its direct children in sibling order; each must be a
            // RectTransform or the foreach cast throws.
            foreach (RectTransform item in ScrollContent) {
                if (addedItems.Contains(item))
                    continue;

                localItems.Add(item);
            }

            foreach (RectTransform item in localItems) {
                AddItem(item);
            }
        }
        
        /// <summary>
        /// With a GridList only GridList.Reset runs and addedItems, holding GridContent, is kept.
        /// Otherwise every item is destroyed and the list emptied.
        /// </summary>
        public void Reset() {
            if (GridList != null) {
                this.GridList.Reset();
            }
            else {
                foreach (RectTransform item in addedItems) {
                    // Destroy takes effect at the end of the frame, while the list is cleared at
                    // once. The next relayout therefore sees no items and shrinks the content to
                    // zero.
                    Destroy(item.gameObject);
                }
                addedItems.Clear();
            }
            
            resetSize = true;
        }

        /// <summary>
        /// Adds a item to the scroll view
        /// </summary>
        /// <param name="item">Item to add in the scrollview.</param>
        public void AddItem(RectTransform item) {
            // Only GridContent, or every item when no GridList exists, is parented under
            // ScrollContent and recorded. SetParent with false keeps local values, so
            // AlignScrollItems later sets the position. Duplicates are not checked, so an item
            // added twice is counted twice.
            if (GridList != null && item != GridList.GridContent) {
                this.GridList.AddItem(item);
            }
            else {
                item.SetParent(ScrollContent, false);
                addedItems.Add(item);
            }
            // Set in both branches so that a GridList addition also resizes this list.
            resetSize = true;
        }

        /// <summary>
        /// Gets the item at the index position.
        /// </summary>
        /// <returns>The item.</returns>
        /// <param name="index">Index.</param>
        public RectTransform GetItem(int index, bool autoClamp = true) {
            // An empty list yields null whatever autoClamp says.
            if (addedItems.Count == 0)
                return null;

            // With autoClamp on 4 items, -3 becomes 0 and 99 becomes 3. Without it, out-of-range
            // indices return null, which SnapWithThreshold relies on at the list ends.
            if (autoClamp)
                index = Mathf.Clamp(index, 0, addedItems.Count - 1);
            else
            if (index < 0 || index >= addedItems.Count)
                return null;

            return addedItems[index];
        }

        /// <summary>
        /// Gets the index of the added item
        /// </summary>
        /// <returns>The index.</returns>
        /// <param name="item">Item.</param>
        public int GetIndex(RectTransform item) {
            // List.IndexOf returns -1 for an item not in the list.
            int index = addedItems.IndexOf(item);
            return index;
        }
        
        /// <summary>
        /// Sets the size of the scroll area.
        /// </summary>
        private void SetScrollAreaSize() {

            //Sets the scroll content size to match the addedItems.
            //Also positions the addedItems to fit the scroll content size.
            if (addedItems.Count > 0) {
                RectTransform lastItem = addedItems[addedItems.Count - 1];

                // Width = 2*Margin + (n-1)*Spacing + sum of scaled widths. Example: three items
                // 100 wide at scale 1, Margin 10 and Spacing 10 give 20 + 20 + 300 = 340.
                if (ScrollOrientation == ScrollListDirection.HORIZONTAL) {
                    float width = 0;
                    if (addedItems.Count > 0) {
                        width += Margin * 2;
                        width += (addedItems.Count - 1) * Spacing;
                    }
                    foreach (RectTransform item in addedItems) {
                        width += item.rect.width * item.transform.localScale.x;
                    }
                    // A zero height with anchors stretched from 0 to 1 vertically makes the
                    // content as tall as its parent. Alignment follows the resize because it reads
                    // ScrollContent.rect.
                    ScrollContent.sizeDelta = new Vector2(width, 0f);
                    AlignScrollItems();
                }
                else if (ScrollOrientation == ScrollListDirection.VERTICAL) {
                    // Mirrors the horizontal case; the zero width below fills the parent
                    // horizontally because the anchors stretch on x.
                    float height = 0;
                    if (addedItems.Count > 0) {
                        height += Margin * 2;
                        height += (addedItems.Count - 1) * Spacing;
                    }
                    foreach (RectTransform item in addedItems) {
                        height += item.rect.height * item.transform.localScale.y;
                    }
                    ScrollContent.sizeDelta = new Vector2(0f, height);
                    AlignScrollItems();
                }
                else
                    throw new Exception("Unknown/unimplemented ScrollOrientation " + ScrollOrientation);
            }
            else {
                // With no items the content collapses to zero size.
                ScrollContent.sizeDelta = new Vector2(0f, 0f);
            }
        }

        /// <summary>
        /// Sets the scroll content anchors to be resized automatically
        /// </summary>
        private void SetScrollContentAnchors() {
            // Nothing happens without ScrollContent. Horizontal pins x to the parent's centre and
            // stretches y; vertical does the reverse.
            if (ScrollContent != null) {
                if (ScrollOrientation == ScrollListDirection.HORIZONTAL) {
                    ScrollContent.anchorMin = new Vector2(0.5f, 0f);
                    ScrollContent.anchorMax = new Vector2(0.5f, 1f);
                    ScrollContent.sizeDelta = new Vector2(0f, 100f);
                }
                else if (ScrollOrientation == ScrollListDirection.VERTICAL) {
                    ScrollContent.anchorMin = new Vector2(0f, 0.5f);
                    ScrollContent.anchorMax = new Vector2(1f, 0.5f);
                }
                else
                    throw new Exception("Unknown/unimplemented ScrollOrientation " + ScrollOrientation);
                // Starts at zero size until SetScrollAreaSize measures the items.
                ScrollContent.sizeDelta = new Vector2(0f, 0f);
            }
        }

        /// <summary>
        /// Aligns the scroll addedItems next to each other
        /// </summary>
        private void AlignScrollItems() {
            //Aligns the addedItems next to each other in the scroll view.
            if (ScrollOrientation == ScrollListDirection.HORIZONTAL) {
                // The first centre is -xMax + Margin + half its scaled width; each following one
                // adds both half-widths and Spacing. With the 340-wide example and a centred
                // pivot, xMax is 170 and the centres are -110, 0 and 110.
                RectTransform prev = null;
                for (int i = 0; i < addedItems.Count; i++) {
                    if (i == 0) {
                        addedItems[i].anchoredPosition = new Vector2(-ScrollContent.rect.xMax + Margin + (addedItems[i].rect.width / 2f) * addedItems[i].localScale.x, 0f);
                    }
                    else {
                        // Each following item is placed from the previous item's position plus half
                        // of each item's scaled size and Spacing.
                        addedItems[i].anchoredPosition = new Vector2(prev.anchoredPosition.x + (prev.rect.width / 2f) * prev.transform.localScale.x + Spacing + (addedItems[i].rect.width / 2f) * addedItems[i].localScale.x, 0f);
                    }
                    prev = addedItems[i];
                }
            }
            else if (ScrollOrientation == ScrollListDirection.VERTICAL) {
                // The first item's centre sits Margin plus half its scaled height below the top
                // (yMax); each next item is placed further down.
                RectTransform prev = null;
                for (int i = 0; i < addedItems.Count; i++) {
                    if (i == 0) {
                        addedItems[i].anchoredPosition = new Vector2(0f, ScrollContent.rect.yMax - Margin - (addedItems[i].rect.height / 2f) * addedItems[i].localScale.y);
                    }
                    else {
                        addedItems[i].anchoredPosition = new Vector2(0f, prev.anchoredPosition.y - (prev.rect.height / 2f) * prev.transform.localScale.y - Spacing - (addedItems[i].rect.height / 2f) * addedItems[i].localScale.y);
                    }
                    prev = addedItems[i];
                }
            }
        }

        /// <summary>
        /// Gets the true size of a item when the item is scaled.
        /// </summary>
        /// <returns>The true size of the item</returns>
        /// <param name="item">The item as a <see cref="RectTransform"/></param>
        private Vector2 GetTrueItemSize(RectTransform item) {
            // Scales the rect by local scale on each axis, e.g. 100x50 at scale 2 gives 200x100.
            Vector2 size = new Vector2(item.rect.width * item.localScale.x, item.rect.height * item.localScale.y);
            return size;
        }

        /// <summary>
        /// Resets the position of the scroll view.
        /// </summary>
        public void ResetScrollPosition(Vector2 position) {
            // A coroutine is used so the assignment happens a frame later, after at least one
            // Update and any relayout it performed.
            StartCoroutine(ResetScrollRectPosition(position));
        }
        private IEnumerator ResetScrollRectPosition(Vector2 position) {
            // The ScrollRect is taken from this same GameObject.
            yield return StartCoroutine(ResetScrollRectPosition(GetComponent<ScrollRect>(), position));
        }
        private IEnumerator ResetScrollRectPosition(ScrollRect scrollRect, Vector2 position) {
            yield return null;
            // ScrollRect.normalizedPosition runs from 0 to 1 on each axis.
            scrollRect.normalizedPosition = position;
        }

        /// <summary>
        /// Scrolls to the item at index position.
        /// </summary>
        /// <param name="index"></param>
        public void CenterToItem(int index) {
            // Centring is deferred until resetSize is cleared, so it measures positions from a
            // finished layout; with a GridList still resizing this can take several frames.
            StartCoroutine(WaitBeforeCenter(index));
        }
        private IEnumerator WaitBeforeCenter(int index) {
            while (resetSize) {
                yield return null;
            }
            yield return StartCoroutine(CenterToItemGradual(index));
        }
        private IEnumerator CenterToItemGradual(int index) {
            // An empty list does nothing, and an index past the end is lowered to the last item.
            // The index must not be negative.
            if (addedItems.Count == 0)
                yield break;

            if (index >= addedItems.Count)
                index = addedItems.Count - 1;

            yield return StartCoroutine(CenterToItemGradual(addedItems[index]));
        }
        /// <summary>
        /// Returns at once for a missing item.
        /// </summary>
        private IEnumerator CenterToItemGradual(RectTransform item) {
            if (item == null)
                yield break;
            // Half the viewport's length along the scroll axis, taken from this object's
            // RectTransform.
            float scrollSize;
            if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
                scrollSize = GetComponent<RectTransform>().rect.width / 2f;
            else
                scrollSize = GetComponent<RectTransform>().rect.height / 2f;

            // If the item is closer to a content end than half the viewport, it cannot reach the
            // centre, so the target is shifted by the difference. With a 300-wide viewport,
            // scrollSize is 150, and an item 60 from the start gives a correction of 90, signed by
            // GetRelativeDirection.
            float shortestDistance = GetShortestDistance(item);
            float correction = 0;
            if (shortestDistance < scrollSize) {
                correction = scrollSize - shortestDistance;
                correction *= GetRelativeDirection(item);
            }

            // currentItem is not updated here, so the callbacks fire again on a later snap to the
            // same target unless something else updates currentItem.
            int index = addedItems.IndexOf(item);
            if (item != currentItem) {
                if (OnSnap != null)
                    OnSnap(index);
                if (OnSnapItem != null)
                    OnSnapItem(item);
            }

            // Waits one frame before moving.
            yield return null;

            ScrollRect scrollRect = GetComponent<ScrollRect>();
            if (ScrollOrientation == ScrollListDirection.HORIZONTAL) {
                // The target content x is -item.x + correction, so this is the remaining signed
                // gap. Each frame the content steps towards it until within 0.1, until canSnap
                // turns false, or until the item is destroyed.
                float remaining = ScrollContent.anchoredPosition.x + item.anchoredPosition.x - correction;

                remaining = Mathf.Abs(remaining);
                while (remaining > 0.1f && canSnap) {
                    if (item == null)
                        yield break;
                    
                    ExtensionsUtils.MoveTowardsAnchored(ScrollContent, new Vector2(-item.anchoredPosition.x + correction, ScrollContent.anchoredPosition.y), Vector2.zero, 1f, SnapSpeed);
                    remaining = ScrollContent.anchoredPosition.x + item.anchoredPosition.x - correction;
                    remaining = Mathf.Abs(remaining);

                    yield return null;
                }
            }
            else if (ScrollOrientation == ScrollListDirection.VERTICAL) {
                // Vertically the loop compares the magnitudes of content y and item y minus
                // correction, and stops when they are within 0.1.
                float remaining = Mathf.Abs(ScrollContent.anchoredPosition.y) - Mathf.Abs(item.anchoredPosition.y - correction);

                remaining = Mathf.Abs(remaining);
                while (remaining > 0.1f && canSnap) {
                    if (item == null)
                        yield break;
                    
                    ExtensionsUtils.MoveTowardsAnchored(ScrollContent, new Vector2(ScrollContent.anchoredPosition.x, -item.anchoredPosition.y + correction), Vector2.zero, 1f, SnapSpeed);

                    remaining = Mathf.Abs(ScrollContent.anchoredPosition.y) - Mathf.Abs(item.anchoredPosition.y - correction);
                    remaining = Mathf.Abs(remaining);
                    
                    yield return null;
                }
            }
        }


        /// <summary>
        /// trailing is Margin, plus every item and Spacing before the target, plus half the target;
        /// leading counts the same from the far end. The smaller is returned. Three 100-wide items
        /// with Margin 10 and Spacing 10 give 60 for the first item and 170 for the middle one.
        /// </summary>
        private float GetShortestDistance(RectTransform item) {
            float trailing = Margin;            
            float leading = trailing;

            for(int i = 0; i < addedItems.Count; i++) {
                if (ScrollOrientation == ScrollListDirection.HORIZONTAL) {
                    if (addedItems[i] == item) {
                        trailing += addedItems[i].rect.width / 2f;
                        break;
                    }
                    trailing += addedItems[i].rect.width;
                }
                else {
                    if(addedItems[i] == item) {
                        trailing += addedItems[i].rect.height / 2f;
                        break;
                    }
                    trailing += addedItems[i].rect.height;
                }
                if (i != addedItems.Count - 1)
                    trailing += Spacing;
            }
            for (int i = addedItems.Count - 1; i >= 0; i--) {
                if (ScrollOrientation == ScrollListDirection.HORIZONTAL) {
                    if (addedItems[i] == item) {
                        leading += addedItems[i].rect.width / 2f;
                        break;
                    }
                    leading += addedItems[i].rect.width;
                }
                else {
                    if (addedItems[i] == item) {
                        leading += addedItems[i].rect.height / 2f;
                        break;
                    }
                    leading += addedItems[i].rect.height;
                }
                if(i != 0)
                    leading += Spacing;
            }
            // These sums use unscaled rect sizes. An item not in the list sums the whole list on
            // both sides, 330 in the example.
            return trailing < leading ? trailing : leading;
        }

        /// <summary>
        /// Only NEAREST mode checks SnapToItems; THRESHOLD snaps regardless.
        /// </summary>
        public void Snap() {
            switch (SnapType) {
                case SnappingType.NEAREST:
                    SnapToNearest();
                    break;
                case SnappingType.THRESHOLD:
                    SnapWithThreshold();
                    break;
            }
        }

        public void SnapToNearest() {
            if (!SnapToItems)
                return;

            // GetNearestItem returns null for an empty list, and then nothing starts.
            RectTransform item = GetNearestItem();
            if (item != null)
                StartCoroutine(CenterToItemGradual(item));            
        }

        /// <summary>
        /// Picks the item with the smallest distance from GetDistanceToItem; with the strict
        /// comparison, a tie keeps the earlier item.
        /// </summary>
        public RectTransform GetNearestItem() {
            RectTransform closest = null;
            float closestDistance = float.MaxValue;

            float contentPosition;
            if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
                contentPosition = GetComponent<ScrollRect>().content.anchoredPosition.x;
            else
                contentPosition = GetComponent<ScrollRect>().content.anchoredPosition.y;

            foreach (var item in addedItems) {
                float distance = Mathf.Abs(GetDistanceToItem(item));

                if (distance < closestDistance) {
                    closest = item;
                    closestDistance = distance;
                }
            }
            return closest;
        }

        /// <summary>
        /// An item is centred when the content position equals minus the item's position, so this
        /// returns their absolute gap. Content x -110 and item x 110 give 0.
        /// </summary>
        public float GetDistanceToItem(RectTransform item) {
            float position;
            if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
                position = GetComponent<ScrollRect>().content.anchoredPosition.x;
            else
                position = GetComponent<ScrollRect>().content.anchoredPosition.y;

            if (ScrollOrientation == ScrollListDirection.HORIZONTAL) {
                float itemPosition = item.anchoredPosition.x * -1;
                float correction;
                if (position >= itemPosition)
                    correction = position - itemPosition;
                else
                    correction = itemPosition - position;
                return correction;
            }
            else {
                float itemPosition = item.anchoredPosition.y * -1;
                float correction;
                if (position >= itemPosition)
                    correction = position - itemPosition;
                else
                    correction = itemPosition - position;
                return correction;
            }
        }

        /// <summary>
        /// Returns +1 when the content position is greater than minus the item's position, -1 when
        /// it is smaller and 0 when equal. CenterToItemGradual uses it as the sign of its
        /// correction.
        /// </summary>
        public int GetRelativeDirection(RectTransform item) {
            float position;
            if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
                position = GetComponent<ScrollRect>().content.anchoredPosition.x;
            else
                position = GetComponent<ScrollRect>().content.anchoredPosition.y;

            int direction = 0;
            if (ScrollOrientation == ScrollListDirection.HORIZONTAL) {
                float itemPosition = item.anchoredPosition.x * -1;
                if (position > itemPosition)
                    direction = 1;
                else if (position < itemPosition)
                    direction = -1;
            }
            else {
                float itemPosition = item.anchoredPosition.y * -1;
                if (position > itemPosition)
                    direction = 1;
                else if (position < itemPosition)
                    direction = -1;
            }
            return direction;
        }

        /// <summary>
        /// Stays on the item recorded at pointer down while it is still the nearest; otherwise
        /// chooses only between that item and its adjacent neighbours, so one release moves at most
        /// one step.
        /// </summary>
        public void SnapWithThreshold() {
            RectTransform closest = GetNearestItem();

            if (closest == currentItem) {
                StartCoroutine(CenterToItemGradual(closest));
                currentItem = closest;
            }
            else {
                int currentIndex = GetIndex(currentItem);

                // The neighbours are taken around the current item without clamping. At either end
                // of the list the missing side becomes null and counts as infinitely far.
                RectTransform prev = GetItem(currentIndex - 1, false);
                RectTransform next = GetItem(currentIndex + 1, false);

                float distanceToCurrent = Mathf.Abs(GetDistanceToItem(currentItem));
                float distanceToPrev = prev != null ? Mathf.Abs(GetDistanceToItem(prev)) : float.MaxValue;
                float distanceToNext = next != null ? Mathf.Abs(GetDistanceToItem(next)) : float.MaxValue;

                RectTransform closestSide;
                float closestSideDistance;
                // On equal distances the next item is chosen.
                if (distanceToPrev < distanceToNext) {
                    closestSide = prev;
                    closestSideDistance = distanceToPrev;
                }
                else {
                    closestSide = next;
                    closestSideDistance = distanceToNext;
                }

                // Worked through in the Threshold property's comment.
                if (closestSideDistance * 2f * Threshold <= distanceToCurrent) {
                    StartCoroutine(CenterToItemGradual(closestSide));
                }
                else
                    StartCoroutine(CenterToItemGradual(currentItem));

            }
        }

        /// <summary>
        /// Finds the list index of the nearest item by linear search. An empty list leaves the
        /// index at 0.
        /// </summary>
        public void RefreshPageCounter() {
            RectTransform closest = GetNearestItem();
            int index = 0;
            foreach(var item in addedItems) {
                if (item == closest)
                    break;
                index++;
            }
            if (PageCounter != null)
                PageCounter.SetCounter(index);
        }

        /// <summary>
        /// Halts running snap loops and records the nearest item as the reference for threshold
        /// snapping. An override that skips this base method leaves both unchanged.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) {
            canSnap = false;
            currentItem = GetNearestItem();
        }

        /// <summary>
        /// Re-enables snapping before starting the new snap, since its loop exits while canSnap is
        /// false.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) {
            canSnap = true;
            Snap();
        }

        /// <summary>
        /// Enables the per-frame page-counter refresh in Update.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData) {
            isHovering = true;
        }

        /// <summary>
        /// Stops the per-frame page-counter refresh.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData) {
            isHovering = false;
        }
    }

}
