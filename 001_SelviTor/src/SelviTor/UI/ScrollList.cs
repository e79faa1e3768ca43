/*
 * Lays out RectTransform items in a single row or column inside ScrollContent, sizes that content
 * to fit them, and can snap, cull and curve-shape the items as the user scrolls. Adding, removing
 * or replacing an item only sets resetSize; Update then resizes the content, positions each item
 * from Margin and Spacing, and refreshes curves in one pass, and the centring coroutines wait for
 * that flag to clear. Pointer down stops snapping and records the nearest item, and pointer up
 * re-enables snapping and runs Snap. Snap centres an item gradually through coroutines that share
 * currentCenterItem and currentItem. When GridList is assigned, most item operations are handed to
 * it and only its GridContent is kept in this list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SelviTor.Utility;
using SelviTor.Client;
using System;

namespace SelviTor.UI
{

    public class ScrollList : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler,
    IPointerDownHandler
    {
        #region Events

        /// <summary>
        /// Raised with the item's index in addedItems when a centring starts on an item other than
        /// currentItem.
        /// </summary>
        public delegate void SnapAction(int index);

        public SnapAction OnSnap;

        /// <summary>
        /// Raised alongside OnSnap, with the item itself instead of its index.
        /// </summary>
        public delegate void SnapActionItem(RectTransform item);

        public SnapActionItem OnSnapItem;

        /// <summary>
        /// Chooses what Snap does: NEAREST centres whichever item is closest, and THRESHOLD steps
        /// to a neighbour only once it is close enough relative to Threshold.
        /// </summary>
        public enum SnappingType
        {
            NEAREST,
            THRESHOLD,
        };

        #endregion

        #region Variables

        private RectTransform _rectTransform;

        /// <summary>
        /// Cached reference to this RectTransform (for better performance).
        /// </summary>
        public RectTransform rectTransform
        {
            get
            {
                // Fetched on first use and kept afterwards.
                if (_rectTransform == null)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }
                return _rectTransform;
            }
        }

        private ScrollRect _scrollRect;

        /// <summary>
        /// Cached reference to the ScrollRect component (for better performance).
        /// </summary>
        public ScrollRect scrollRect
        {
            get
            {
                if (_scrollRect == null)
                {
                    _scrollRect = GetComponent<ScrollRect>();
                }
                return _scrollRect;
            }
        }

        /// <summary>
        /// Margin pads both ends of the content and Spacing separates neighbouring items, both in
        /// the content's local units.
        /// </summary>
        public float Margin = 10f;
        public float Spacing = 10f;
        /// <summary>
        /// Currently this must be set before runtime.
        /// AFAIK all attempts to change it during runtime have caused an error for this item.
        /// </summary>
        public ScrollListDirection ScrollOrientation;
        public RectTransform ScrollContent;

        /// <summary>
        /// When true, the content is never made smaller than this list's own width or height along
        /// the scroll axis.
        /// </summary>
        public bool StretchContent = false;

        public bool SnapToItems;
        public SnappingType SnapType;
        /// <summary>
        /// Passed as the speed argument to MoveTowardsAnchored on each frame of a centring.
        /// </summary>
        public float SnapSpeed = 1f;
        /// <summary>
        /// When above zero, a nearest-item snap waits until scroll velocity drops to this value or
        /// below; zero snaps at once.
        /// </summary>
        public float VelocitySnapThreshold = 0;

        private ClientHandler clientHandler
        {
            get
            {
                return ClientHandler.Instance;
            }
        }

        /// <summary>
        /// Scales how far a neighbour may be from the centre and still be chosen in THRESHOLD
        /// snapping; only SnapWithThreshold reads it.
        /// </summary>
        [HideInInspector][SerializeField]
        private float threshold = .5f;
        [ExposeProperty]
        public float Threshold
        {
            get
            {
                return threshold;
            }

            set
            {
                // Setting 1.5 stores 1, and setting -0.2 stores 0.
                threshold = Mathf.Clamp(value, 0, 1);
            }
        }

        /// <summary>
        /// Items laid out by this list, in display order; the order here drives positions, page
        /// counting and snapping.
        /// </summary>
        protected List<RectTransform> addedItems = new List<RectTransform>();
        /// <summary>
        /// With a GridList, callers see the grid's items instead of this list's own, which then
        /// holds only the grid content.
        /// </summary>
        public List<RectTransform> GetAddedItems
        {
            get
            {
                if (GridList != null)
                    return GridList.GetAddedItems;
                return addedItems;
            }
        }

        /// <summary>
        /// Set by any change to the items; Update consumes it, so several changes in one frame
        /// cause a single relayout.
        /// </summary>
        internal bool resetSize = false;

        public bool CullItems = false;

        /// <summary>
        /// Looked up in Awake from the parents; culling is skipped while its alpha is zero.
        /// </summary>
        private CanvasGroup canvasGroup;

        public PageCounterMain PageCounter;

        public GridList GridList;

        /// <summary>
        /// Each curve below is sampled in RefreshScale with a factor computed from the item's
        /// distance to this list's centre, and the result is multiplied by the matching offset or
        /// multiplier.
        /// </summary>
        public float PositionOffset = 0;
        public AnimationCurve PositionCurve = AnimationCurve.Linear(0, 0, 1, 0);

        public float RotationOffset = 0;
        public AnimationCurve RotationCurve = AnimationCurve.Linear(0, 0, 1, 0);
        /// <summary>
        /// Multiplies the curve rotation per axis, so (0, 0, 1) with RotationOffset 30 tilts an
        /// item 30 degrees about Z where the curve reaches 1.
        /// </summary>
        public Vector3 RotationAxisCoefficients = Vector3.zero;

        public AnimationCurve ScaleCurve = AnimationCurve.Linear(0, 1, 1, 1);
        public float ScaleMultiplier = 1f;

        /// <summary>
        /// Scaled by the item count and rounded to a sibling index, so drawing order can follow
        /// position.
        /// </summary>
        public AnimationCurve SortingCurve = AnimationCurve.Linear(0, 0, 1, 0);

        #endregion

        #region Monobehviour

        protected virtual void Awake()
        {
            // Kept so Cull can skip work while the surrounding group is fully transparent.
            canvasGroup = GetComponentInParent<CanvasGroup>();

            if (scrollRect != null && scrollRect.horizontalScrollbar != null)
            {
                // Refreshes curves only while canSnap is false, which holds from pointer down
                // until pointer up; during a centring, the loop itself calls RefreshScale.
                scrollRect.horizontalScrollbar.onValueChanged.AddListener((float f) =>
                {
                    if (!canSnap)
                        RefreshScale();
                });
            }
        }
        // Use this for initialization
        protected virtual void Start()
        {
            // Anchors are set before the first layout, since AlignScrollItems measures positions
            // from ScrollContent's rect.
            SetScrollContentAnchors();

            // Items added before Start are kept as they are. Otherwise the list adopts the
            // children already under ScrollContent or, with a GridList, takes the grid's content
            // as its single item.
            if (addedItems.Count == 0)
            {
                //fill with the initial content
                if (GridList == null)
                    AddStartItems();
                else
                    AddItem(GridList.GridContent);
            }

            // Lays out immediately rather than waiting for the next Update.
            if (addedItems.Count > 0)
                SetScrollAreaSize();
        }

        // Update is called once per frame
        protected virtual void Update()
        {
            //resets the scroll area size for items on next update. This way we avoid problems when many items are added
            //in the same frame.
            if (resetSize)
            {
                // With a GridList, the relayout waits until the grid has finished its own pending
                // resize, and resetSize stays set until then.
                if (GridList == null || !GridList.GetResetSize)
                {
                    SetScrollAreaSize();
                    RefreshScale();
                    resetSize = false;
                }
            }

            // The page counter follows the nearest item only while the pointer is over the list.
            if (isHovering && PageCounter != null)
                RefreshPageCounter();

            // After HideItems, culling and curve updates stop until ShowItems.
            if (Hidden)
                return;

            Cull();

            if (scrollRect != null)
            {
                // Curves are recomputed on every frame the ScrollRect is still moving, including
                // inertia after release.
                if (scrollRect.velocity.magnitude > 0)
                {
                    RefreshScale();
                }
            }
        }

        private void OnEnable()
        {
            // Changes may have been made while the list was inactive, so a relayout is requested,
            // items are re-sorted and curves are refreshed.
            resetSize = true;
            Sort();
            RefreshScale();
        }

        #endregion

        /// <summary>
        /// Public way to request the deferred relayout that Update performs.
        /// </summary>
        public void ResetSize()
        {
            resetSize = true;
        }

        #region INTERNAL METHODS

        private void AddStartItems()
        {
            // Children are gathered first and only then passed to AddItem, which calls SetParent
            // on each.
            List<RectTransform> toAdd = new List<RectTransform>();

            //fetches all the items of the list view that are not controlled externally
            foreach (RectTransform child in ScrollContent)
            {
                // Children already tracked are skipped, so a second call does not duplicate
                // entries.
                if (addedItems.Contains(child))
                    continue;
                
                toAdd.Add(child);
            }

            foreach (RectTransform item in toAdd)
            {
                AddItem(item);
            }
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Reset all items.
        /// Clears all the children from the ScrollContent
        /// </summary>
        public void Reset()
        {
            // With a GridList, the grid clears its own items. Otherwise each tracked item is
            // despawned or destroyed through the Destroy helper, and the list is emptied.
            if (GridList != null)
            {
                GridList.Reset();
            }
            else
            {
                //first deletes manually added items..
                foreach (RectTransform item in addedItems)
                {
                    Destroy(item);
                }
                addedItems.Clear();
            }
            
            resetSize = true;
        }

        /// <summary>
        /// Add a new item to the list.
        /// </summary>
        public void AddItem(RectTransform item)
        {
            // Items go to the GridList unless the item is the grid's own content, which is
            // parented here like any other item. worldPositionStays false keeps the item's local
            // layout values.
            if (GridList != null && item != GridList.GridContent)
                GridList.AddItem(item);
            else
            {
                item.SetParent(ScrollContent, false);
                addedItems.Add(item);
            }
                
            resetSize = true;
        }

        public void ReplaceItem(RectTransform oldItem, RectTransform item)
        {
            if (GridList != null && item != GridList.GridContent)
                GridList.ReplaceItem(oldItem, item);
            else
            {
                // Looks the old item up by reference and replaces it in place, keeping its
                // position in the order.
                int index = addedItems.IndexOf(oldItem);
                ReplaceItemAt(index, item);
            }
        }

        /// <summary>
        /// Replace item at index with given item.
        /// </summary>
        public void ReplaceItemAt(int index, RectTransform item)
        {
            if (GridList != null && item != GridList.GridContent)
                GridList.ReplaceItemAt(index, item);
            else
            {
                RectTransform old = addedItems[index];
                // The old item is released through the Destroy helper before the new one takes its
                // slot, so the index and the order of the others are unchanged.
                Destroy(old);
                item.SetParent(ScrollContent, false);

                addedItems[index] = item;
                resetSize = true;
            }
        }

        /// <summary>
        /// Removes the given item from the list.
        /// </summary>
        public void RemoveItem(int index)
        {
            RemoveItem(index, true);
        }
        /// <summary>
        /// With a GridList, the index refers to the grid's item list, not to addedItems.
        /// </summary>
        public void RemoveItem(int index, bool destroy)
        {
            RectTransform item;
            if (GridList != null)
                item = GridList.GetAddedItems[index];
            else
                item = addedItems[index];

            RemoveItem(item, destroy);
        }

        public void RemoveItem(RectTransform item)
        {
            RemoveItem(item, true);
        }

        /// <summary>
        /// Removes the given item from the list.
        /// </summary>
        public void RemoveItem(RectTransform item, bool destroy)
        {
            if (GridList != null && item != GridList.GridContent)
                GridList.RemoveItem(item, destroy);
            else
            {
                // The item is detached from the list before the optional destroy, so with destroy
                // false it stays alive for the caller but no longer shows here.
                item.SetParent(null, false);
                addedItems.Remove(item);
                if (destroy)
                    Destroy(item);
            }
            
            resetSize = true;
        }

        /// <summary>
        /// Returns an item to its pool when it carries a PooledInstance and otherwise destroys its
        /// GameObject; Reset, ReplaceItemAt and RemoveItem call this overload.
        /// </summary>
        void Destroy (RectTransform item)
        {
            var pooledItem = item.gameObject.GetComponent<PooledInstance>();
            if (pooledItem != null)
                pooledItem.Despawn();
            else
                Destroy(item.gameObject);
        }

        /// <summary>
        /// Sorts items.
        /// </summary>
        public void Sort()
        {
            if (GridList != null)
                GridList.Sort();
            else
            {
                // SortInternal does nothing here and is for subclasses to reorder addedItems;
                // AlignScrollItems then repositions items in the new order.
                SortInternal();
                AlignScrollItems();
            }
        }

        protected virtual void SortInternal() { }

        /// <summary>
        /// Gets an item from list.
        /// </summary>
        public RectTransform GetItem(int index, bool autoClamp = true)
        {
            // Returns null when the list is empty. With autoClamp, index 5 in a three-item list
            // yields item 2 and -1 yields item 0; without it, both return null.
            if (addedItems.Count == 0) //check if we have any items
                return null;

            //check if we need to clear the index
            if (autoClamp)
                index = Mathf.Clamp(index, 0, addedItems.Count - 1);
            else
            {
                if (index >= addedItems.Count || index < 0)
                    return null;
            }

            return addedItems[index];
        }

        /// <summary>
        /// Gets the index of an item. Returns -1 if it doesn't exist.
        /// </summary>
        public int GetIndex(RectTransform item)
        {
            // Searches addedItems only, so with a GridList the grid's items are not found.
            int index = addedItems.IndexOf(item);

            return index;
        }

        /// <summary>
        /// Resize the area for scrolling content according to the number of available items.
        /// Also manually sets items anchored position.
        /// </summary>
        private void SetScrollAreaSize()
        {
            // Entries whose objects were destroyed compare equal to null under Unity's equality,
            // and the first one found triggers a single rebuild of the list without them.
            foreach (RectTransform child in addedItems)
            {
                if (child == null)
                {
                    addedItems = addedItems.Where(i => i != null).ToList();
                    break;
                }
            }

            if (addedItems.Count > 0)
            {
                if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
                {
                    // Three 100-wide items with Margin 10 and Spacing 10 give 2*10 + 2*10 + 300 =
                    // 340; with StretchContent and a 400-wide list, the content becomes 400.
                    float totalWidth = 0;
                    if (addedItems.Count > 0)
                    {
                        totalWidth += Margin * 2.0f;
                        totalWidth += (addedItems.Count - 1) * Spacing;
                    }

                    foreach (RectTransform child in addedItems)
                    {
                        totalWidth += child.rect.width;
                    }

                    // Only the scroll-axis size is set; the other component stays zero, so the
                    // content follows its stretch anchors.
                    ScrollContent.sizeDelta = new Vector2(StretchContent ? Mathf.Max(totalWidth, rectTransform.rect.width) : totalWidth, 0);

                    AlignScrollItems();
                }
                else if (ScrollOrientation == ScrollListDirection.VERTICAL)
                {
                    float totalHeight = 0;
                    if (addedItems.Count > 0)
                    {
                        totalHeight += Margin * 2.0f;
                        totalHeight += (addedItems.Count - 1) * Spacing;
                    }

                    foreach (RectTransform child in addedItems)
                    {
                        totalHeight += child.rect.height;
                    }

                    ScrollContent.sizeDelta = new Vector2(0, StretchContent ? Mathf.Max(totalHeight, rectTransform.rect.height) : totalHeight);

                    AlignScrollItems();
                }
                else
                    throw new InvalidOperationException("Unknown/unimplemented ScrollOrientation " + ScrollOrientation);
            }
            else
                ScrollContent.sizeDelta = new Vector2(0, 0);
        }

        /// <summary>
        /// Anchors the content at the centre of the scroll axis and stretches it across the other
        /// axis, matching the centred coordinates AlignScrollItems uses. The vertical case changes
        /// anchors only when a ScrollRect is present.
        /// </summary>
        private void SetScrollContentAnchors()
        {
            if (ScrollContent != null)
            {
                if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
                {
                    ScrollContent.anchorMin = new Vector2(.5f, 0);
                    ScrollContent.anchorMax = new Vector2(.5f, 1);
                    ScrollContent.sizeDelta = new Vector2(0, 100f);
                }
                else if (ScrollOrientation == ScrollListDirection.VERTICAL)
                {
                    if (scrollRect != null)
                    {
                        ScrollContent.anchorMin = new Vector2(0, .5f);
                        ScrollContent.anchorMax = new Vector2(1, .5f);
                    }
                }
                else
                    throw new InvalidOperationException("Unknown/unimplemented ScrollOrientation " + ScrollOrientation);

                // A zero size delta makes the content match its parent across the stretched axis
                // and leaves it empty along the scroll axis until SetScrollAreaSize runs.
                ScrollContent.sizeDelta = new Vector2(0, 0);
            }

        }

        /// <summary>
        /// Manually set the anchor position for each item conting from top to bottom. This way we prevent any wrong
        /// placing caused by constant anchor adjustment.
        /// </summary>
        private void AlignScrollItems()
        {
            if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
            {
                RectTransform prevChild = null;
                for (int i = 0; i < addedItems.Count; i++)
                {
                    if (i == 0)
                    {
                        // The first item's centre is placed Margin in from the content's left
                        // edge. With content 340 wide and a centred pivot, xMax is 170, so a
                        // 100-wide item sits at -170 + 10 + 50 = -110 and the next at -110 + 50 + 10
                        // + 50 = 0.
                        addedItems[i].anchoredPosition = new Vector2(-ScrollContent.rect.xMax + Margin + addedItems[i].rect.width / 2.0f, 0);
                    }
                    else
                    {
                        // Each later centre is the previous centre plus both half-widths and
                        // Spacing, so items never overlap whatever their widths.
                        addedItems[i].anchoredPosition = new Vector2(prevChild.anchoredPosition.x + prevChild.rect.width / 2.0f + Spacing + addedItems[i].rect.width / 2.0f, 0);
                    }

                    prevChild = addedItems[i];
                }
            }
            else if (ScrollOrientation == ScrollListDirection.VERTICAL)
            {
                RectTransform prevChild = null;
                for (int i = 0; i < addedItems.Count; i++)
                {
                    if (i == 0)
                    {
                        // Vertical items run downward from the top: the first centre sits Margin
                        // plus half its height below yMax, and each next one sits half the
                        // previous height, Spacing and half its own height lower.
                        addedItems[i].anchoredPosition = new Vector2(0, ScrollContent.rect.yMax - Margin - addedItems[i].rect.height / 2.0f);
                    }
                    else
                    {
                        addedItems[i].anchoredPosition = new Vector2(0, prevChild.anchoredPosition.y - prevChild.rect.height / 2.0f - Spacing - addedItems[i].rect.height / 2.0f);
                    }

                    prevChild = addedItems[i];
                }
            }
        }

        /// <summary>
        /// Scrolls back to the start of the list: the left end when horizontal, the top when
        /// vertical.
        /// </summary>
        public void ResetScrollPosition()
        {
            ResetScrollPosition(new Vector2(0f, 1f));
        }

        public void ResetScrollPosition(Vector2 position)
        {
            // With a GridList the grid does the scrolling; otherwise a coroutine applies the
            // position.
            if (GridList == null)
                Coroutines.Start(ResetScrollRectPosition(position));
            else
                GridList.ResetScrollPosition(position);
        }
        private IEnumerator ResetScrollRectPosition (Vector2 position) { yield return Coroutines.Start(ResetScrollRectPosition(scrollRect, position)); }
        private IEnumerator ResetScrollRectPosition (ScrollRect scrollRect, Vector2 position)
        {
            var horizontal = GetComponent<ScrollList>().ScrollOrientation == ScrollListDirection.HORIZONTAL;

            var approx = false;
            do
            {
                // Each pass waits a frame first, and passes are skipped while this component is
                // inactive or disabled.
                yield return null;

                if (!isActiveAndEnabled)
                    continue;

                //positions the scroll view to the given normalized position
                if (horizontal)
                {
                    scrollRect.horizontalNormalizedPosition = position.x;
                }
                else
                {
                    scrollRect.verticalNormalizedPosition = position.y;
                }

                // The loop repeats until the read-back position matches the request, the user
                // presses on the list, or a centring coroutine has currentCenterItem set.
                approx = horizontal ? Mathf.Approximately(scrollRect.horizontalNormalizedPosition, position.x)
                    : Mathf.Approximately(scrollRect.verticalNormalizedPosition, position.y);

            } while (!approx && !pointerDown && currentCenterItem == null);
        }

        /// <summary>
        /// Moves and centers the given item item into the center of this scroll list.
        /// </summary>
        public void CenterToItem(int index)
        {
            // Centring runs through a coroutine so it can wait for a pending relayout.
            Coroutines.Start(WaitBeforeCenter(index));
        }

        public void CenterToItem(RectTransform item)
        {
            Coroutines.Start(WaitBeforeCenter(item));
        }

        #region Gradual centering method

        private IEnumerator WaitBeforeCenter (int index)
        {
            // Waits until Update has cleared resetSize, so the item positions used for distances
            // are current.
            while (resetSize)
                yield return null;

            yield return Coroutines.Start(CenterToItemGradual(index));
        }
        private IEnumerator WaitBeforeCenter(RectTransform item)
        {
            while (resetSize)
                yield return null;

            yield return Coroutines.Start(CenterToItemGradual(item));
        }

        private IEnumerator CenterToItemGradual (int index)
        {
            // An empty list does nothing, and an index past the end centres the last item.
            if (addedItems.Count == 0)
                yield break;
            
            if (index >= addedItems.Count)
                index = addedItems.Count - 1;

            yield return Coroutines.Start(CenterToItemGradual(addedItems[index]));
        }
        private RectTransform currentCenterItem;
        private RectTransform currentItem;

        private IEnumerator CenterToItemGradual(RectTransform item)
        {
            if (item == null)
                yield break;

            // A request for the item already being centred is ignored. A request for another item
            // replaces currentCenterItem, which makes the older loop stop at its next check.
            if (currentCenterItem == item)
                yield break;

            currentCenterItem = item;

            float minDistance;
            if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
            {
                // minDistance is half the list's own width or height, the distance from its centre
                // to its edge.
                minDistance = GetComponent<RectTransform>().rect.width / 2f;
            }
            else
            {
                minDistance = GetComponent<RectTransform>().rect.height / 2f;
            }


            // With 100-wide items, Margin 10 and Spacing 10, the first item has shortest 60. In a
            // 200-wide list minDistance is 100, so the offset is 40, and the first item stops 40
            // from the centre with the content's edge at the list's edge.
            float shortest = GetShortestDistance(item);
            float offset = 0;

            if (shortest < minDistance)
            {
                offset = minDistance - shortest;
                // GetRelativeDirection supplies the sign of the offset.
                offset *= GetRelativeDirection(item);
            }

            int index = addedItems.IndexOf(item);

            // Snap events fire only when the target differs from currentItem, which OnPointerDown
            // and SnapWithThreshold set.
            if (item != currentItem)
            {
                if (OnSnap != null)
                    OnSnap(index);
                if (OnSnapItem != null)
                    OnSnapItem(item);
            }
            yield return null; //wait for onsnap to finish or else current center item might go null

            // A listener may have removed or destroyed the item during that frame.
            if (item == null)
                yield break;

            if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
            {
                // Horizontal centring targets a content x of -item.x + offset; with the item at
                // -110 and offset 0, the content moves to 110, and the loop ends within 1 unit of
                // that.
                float distance = ScrollContent.anchoredPosition.x + item.anchoredPosition.x - offset;
                distance = Mathf.Abs(distance);

                // canSnap turns false on pointer down, so a press ends the glide on its next
                // frame.
                while (distance > 1f && canSnap)
                {
                    if (item == null || currentCenterItem != item)
                        yield break;

                    ScrollContent.MoveTowardsAnchored(new Vector2(-item.anchoredPosition.x + offset, ScrollContent.anchoredPosition.y), Vector2.zero, 1f, SnapSpeed);

                    distance = ScrollContent.anchoredPosition.x + item.anchoredPosition.x - offset;
                    distance = Mathf.Abs(distance);
                    RefreshScale();
                    yield return null;
                }
            }
            else if (ScrollOrientation == ScrollListDirection.VERTICAL)
            {
                // The vertical check compares magnitudes and stops within 0.2 units.
                float distance = Mathf.Abs(ScrollContent.anchoredPosition.y) - Mathf.Abs(item.anchoredPosition.y - offset);
                distance = Mathf.Abs(distance);

                while (distance > 0.2f && canSnap)
                {
                    if (item == null || currentCenterItem != item)
                        yield break;

                    ScrollContent.MoveTowardsAnchored(new Vector2(ScrollContent.anchoredPosition.x, -item.anchoredPosition.y + offset), Vector2.zero, 1f, SnapSpeed);
                    
                    distance = Mathf.Abs(ScrollContent.anchoredPosition.y) - Mathf.Abs(item.anchoredPosition.y - offset);
                    distance = Mathf.Abs(distance);

                    RefreshScale();

                    yield return null;
                }
            }
            // Reached when the target is reached or canSnap turned false. The early exits above
            // leave currentCenterItem to the newer request.
            currentCenterItem = null;
        }

        /// <summary>
        /// Measures from the item's centre to the nearer content end by summing Margin, the full
        /// sizes and Spacing of the items before it, and half its own size. With three 100-wide
        /// items, Margin 10 and Spacing 10, item 0 gives 60 from the left and 280 from the right,
        /// so 60.
        /// </summary>
        private float GetShortestDistance(RectTransform item)
        {
            float left = Margin;
            float right = left;

            for (int i = 0; i < addedItems.Count; i++)
            {
                if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
                {
                    if (addedItems[i] == item)
                    {
                        left += addedItems[i].rect.width / 2;
                        break;
                    }

                    left += addedItems[i].rect.width;

                }
                else
                {
                    if (addedItems[i] == item)
                    {
                        left += addedItems[i].rect.height / 2;
                        break;
                    }

                    left += addedItems[i].rect.height;
                }
                if (i != addedItems.Count - 1)
                    left += Spacing;
            }

            for (int i = addedItems.Count - 1; i >= 0; i--)
            {
                if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
                {
                    if (addedItems[i] == item)
                    {
                        right += addedItems[i].rect.width / 2;
                        break;
                    }

                    right += addedItems[i].rect.width;
                }
                else
                {
                    if (addedItems[i] == item)
                    {
                        right += addedItems[i].rect.height / 2;
                        break;
                    }

                    right += addedItems[i].rect.height;
                }
                if (i != 0)
                    right += Spacing;
            }

            return left < right ? left : right;
        }

        #endregion
        
        #endregion

        #region Snap and centering methods.

        /// <summary>
        /// Base method for snapping. Chooses the correct snap method according to <see cref="SnapType"/>
        /// </summary>
        public void Snap()
        {
            switch (SnapType)
            {
                case SnappingType.NEAREST:
                    SnapToNearest();
                    break;
                case SnappingType.THRESHOLD:
                    SnapWithThreshold();
                    break;
            }
        }

        /// <summary>
        /// Moves and centers the nearest item to the center of this scroll list.
        /// </summary>
        public void SnapToNearest()
        {
            // Does nothing unless SnapToItems is set.
            if (!SnapToItems)
                return;
            
            Coroutines.Start(SnapToNearestRoutine());
        }

        private IEnumerator SnapToNearestRoutine()
        {
            // A VelocitySnapThreshold of zero skips the wait.
            while (VelocitySnapThreshold > 0 && Mathf.Abs(scrollRect.velocity.magnitude) > VelocitySnapThreshold)
                yield return null;

            RectTransform nearest = NearestItem;

            if (nearest != null)
            {
                // Stops the ScrollRect's inertia so it does not keep moving the content during the
                // centring.
                scrollRect.StopMovement();
                Coroutines.Start(CenterToItemGradual(nearest));
            }
        }

        /// <summary>
        /// Returns the closest item to the center of the scrollview.
        /// </summary>
        /// <returns></returns>
        public RectTransform NearestItem
        {
            get
            {
                RectTransform result = null;
                float nearestDistance = float.MaxValue;

                // The smallest absolute distance wins, and on a tie the earlier item stays; with
                // no items the result is null.
                foreach (RectTransform child in addedItems)
                {
                    float distance = Mathf.Abs(GetDistanceToItem(child));
                    if (distance < nearestDistance)
                    {
                        result = child;
                        nearestDistance = distance;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Compares the content position with the negated item position, because content at -item.x
        /// puts that item at the centre; content 110 against an item at -110 gives 0. The result is
        /// never negative.
        /// </summary>
        public float GetDistanceToItem(RectTransform item)
        {
            float currentContentPos;
            if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
                currentContentPos = scrollRect.content.anchoredPosition.x;
            else
                currentContentPos = scrollRect.content.anchoredPosition.y;

            float distance;
            if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
            {
                float itemPos = item.anchoredPosition.x * -1;
                if (currentContentPos >= itemPos)
                    distance = currentContentPos - itemPos;
                else
                    distance = itemPos - currentContentPos;
            }
            else
            {
                float itemPos = item.anchoredPosition.y * -1;
                if (currentContentPos >= itemPos)
                    distance = currentContentPos - itemPos;
                else
                    distance = itemPos - currentContentPos;
            }

            return distance;
        }

        /// <summary>
        /// Returns 1 when the content position exceeds the negated item position, -1 when it is
        /// below, and 0 when they are equal; content 150 against an item at -110 gives 1.
        /// </summary>
        public int GetRelativeDirection(RectTransform item)
        {
            float currentContentPos;
            if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
                currentContentPos = scrollRect.content.anchoredPosition.x;
            else
                currentContentPos = scrollRect.content.anchoredPosition.y;

            int direction = 0;
            if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
            {
                float itemPos = item.anchoredPosition.x * -1;
                if (currentContentPos > itemPos)
                    direction = 1;
                else if (currentContentPos < itemPos)
                    direction = -1;
            }
            else
            {
                float itemPos = item.anchoredPosition.y * -1;
                if (currentContentPos > itemPos)
                    direction = 1;
                else if (currentContentPos < itemPos)
                    direction = -1;
            }


            return direction;
        }

        public void SnapWithThreshold()
        {
            RectTransform nearest = NearestItem;
            // When the nearest item differs from the one recorded at pointer down, that item is
            // centred and becomes currentItem. Otherwise the list decides between a neighbour and
            // the current item by Threshold.
            if (nearest != currentItem)
            {
                Coroutines.Start(CenterToItemGradual(nearest));
                currentItem = nearest;
                return;
            }

            if (nearest == null)
                return;

            int index = GetIndex(nearest);

            // Neighbours outside the list come back null and get float.MaxValue as their distance,
            // so they are never chosen.
            RectTransform prev = GetItem(index - 1, false);
            RectTransform next = GetItem(index + 1, false);
            float distanceToCurrent = Mathf.Abs(GetDistanceToItem(currentItem));

            float distToPrev = prev != null ? Mathf.Abs(GetDistanceToItem(prev)) : float.MaxValue;
            float distToNext = next != null ? Mathf.Abs(GetDistanceToItem(next)) : float.MaxValue;

            int direction = GetRelativeDirection(currentItem);

            RectTransform targetItem;
            float targetDistance;

            // A positive direction picks prev; zero or negative picks next.
            if (direction > 0)
            {
                targetItem = prev;
                targetDistance = distToPrev;
            }
            else
            {
                targetItem = next;
                targetDistance = distToNext;
            }

            // The neighbour wins when its distance times 2 times Threshold is at most the current
            // item's distance. With Threshold 0.5, current 60 and next 40, 40 ≤ 60, so next is
            // centred; with Threshold 1 it would need 80 ≤ 60, so the current item is re-centred.
            if (targetItem != null && (targetDistance * 2 * Threshold) <= distanceToCurrent)
            {
                Coroutines.Start(CenterToItemGradual(targetItem));
            }
            else
            {
                Coroutines.Start(CenterToItemGradual(currentItem));
            }
            
        }

        #region Page counter

        public void RefreshPageCounter()
        {
            var item = NearestItem;
            
            // The counter ends at the nearest item's index, or at the item count when there is no
            // nearest item.
            var counter = 0;
            foreach (var i in addedItems)
            {
                if (i == item)
                    break;

                counter++;
            }

            if (PageCounter != null)
            {
                PageCounter.SetCounter(counter);
            }
        }

        #endregion

        //controlling the snapping:

        protected bool pointerDown;
        /// <summary>
        /// False from pointer down to pointer up; the centring loops and the scrollbar listener
        /// read it.
        /// </summary>
        protected bool canSnap = true;

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            InfoClient.Instance.ProcessTouch();

            if (scrollRect == null)
                return;

            pointerDown = true;
            canSnap = false;
            currentItem = NearestItem;
            // StopAllCoroutines affects coroutines run by this component, and glides already in
            // progress also stop because canSnap is now false.
            StopAllCoroutines();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (scrollRect == null)
                return;

            // canSnap must be true before Snap, or the started centring would exit at once;
            // pointerDown is cleared afterwards.
            canSnap = true;
            Snap();
            pointerDown = false;
        }

        private bool isHovering;
        public virtual void OnPointerEnter(PointerEventData eventData) { isHovering = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { isHovering = false; }

        #endregion

        #region Culling items

        public void Cull()
        {
            if (!CullItems)
                return;

            // Skipped while the parent CanvasGroup is fully transparent.
            if (canvasGroup != null && canvasGroup.alpha == 0)
                return;

            Cull(false);
        }

        private void Cull(bool force)
        {
            for (int i = 0; i < GetAddedItems.Count; i++)
            {
                RectTransform item = GetAddedItems[i];
                CullItem(item, force);
            }
        }

        private void CullItem(RectTransform item, bool force = false)
        {
            // The offset is the world-space gap from this list's centre along the scroll axis,
            // divided by clientHandler.CanvasScale.
            float dif = ScrollOrientation == ScrollListDirection.HORIZONTAL ? item.position.x - rectTransform.position.x : item.position.y - rectTransform.position.y;
            float offset = dif * (1f / clientHandler.CanvasScale);

            offset = Mathf.Abs(offset);

            // An item is hidden once that gap exceeds half this list's size plus the item's full
            // size; a 400-wide list keeps a 100-wide item active up to 300.
            if (offset > ((ScrollOrientation == ScrollListDirection.HORIZONTAL ? rectTransform.GetTrueSize().x / 2f + item.GetTrueSize().x : rectTransform.GetTrueSize().y / 2f + item.GetTrueSize().y)))
            {
                // The active state changes only when it differs, unless force is set.
                if (item.gameObject.activeSelf || force)
                    item.gameObject.SetActive(false);
            }
            else
            {
                if (!item.gameObject.activeSelf || force)
                    item.gameObject.SetActive(true);
            }
        }

        bool Hidden;
        public void HideItems()
        {
            for (int i = 0; i < GetAddedItems.Count; i++)
            {
                RectTransform item = GetAddedItems[i];
                item.gameObject.SetActive(false);
            }
            
            Hidden = true;
        }

        public void ShowItems()
        {
            // Forced culling reactivates items in view and deactivates the rest, regardless of
            // their current state.
            Cull(true);
            
            RefreshScale();

            Hidden = false;
        }

        #endregion

        #region Curve formatting

        public bool UseCurves = false;

        #region Scale
        public void RefreshScale(bool force = false)
        {
            // Curves are not applied when a GridList is in use, nor when UseCurves is off.
            if (GridList != null)
                return;

            if (!UseCurves)
                return;

            for (int i = 0; i < GetAddedItems.Count; i++)
            {
                RectTransform item = GetAddedItems[i];

                // Inactive items are skipped unless force is set.
                if (!force && !item.gameObject.activeInHierarchy)
                    continue;
                
                RefreshScale(item);
            }
        }

        private void RefreshScale(RectTransform item)
        {
            float dif = ScrollOrientation == ScrollListDirection.HORIZONTAL ? item.position.x - rectTransform.position.x : item.position.y - rectTransform.position.y;
            float offset = dif * (1f / clientHandler.CanvasScale);

            Vector2 trueSize = rectTransform.GetTrueSize();

            //local factor between [-1, 1]
            float factor = 0.5f + offset / (ScrollOrientation == ScrollListDirection.HORIZONTAL ? trueSize.x + item.rect.width : trueSize.y + item.rect.height);

            #region scale

            // The default ScaleCurve is constant 1, so scale equals ScaleMultiplier everywhere.
            float scale = ScaleCurve.Evaluate(factor) * ScaleMultiplier;
            item.localScale = new Vector3(scale, scale, scale);

            #endregion

            #region rotate

            float rotation = RotationCurve.Evaluate(factor);
            rotation *= RotationOffset;           

            item.localEulerAngles = new Vector3(RotationAxisCoefficients.x * rotation, RotationAxisCoefficients.y * rotation, RotationAxisCoefficients.z * rotation);

            #endregion

            #region position

            float pos = PositionCurve.Evaluate(factor);
            pos *= PositionOffset;

            if (ScrollOrientation == ScrollListDirection.HORIZONTAL)
            {
                // The curve offsets the item across the scroll axis only, leaving the along-axis
                // position from AlignScrollItems untouched.
                item.localPosition = new Vector3(item.localPosition.x, pos, item.localPosition.z);
            }
            else
            {
                item.localPosition = new Vector3(pos, item.localPosition.y, item.localPosition.z);
            }

            #endregion

            #region sorting order

            float sortValue = SortingCurve.Evaluate(factor);
            int siblingCount = GetAddedItems.Count;

            sortValue = siblingCount * sortValue;
            // The curve value times the item count is rounded and clamped to 0..count, so 0.5 with
            // 6 items gives sibling index 3.
            int sortingIndex = Mathf.Clamp(Mathf.RoundToInt(sortValue), 0, siblingCount);
            if (item.GetSiblingIndex() != sortingIndex)
                item.SetSiblingIndex(sortingIndex);
            #endregion
        }

        #endregion

        #endregion
    }
}
