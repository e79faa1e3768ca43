/*
 * Lays out RectTransform items in a grid inside GridContent, at most ColumnCount wide and RowCount
 * tall, and sizes GridContent to fit them. The public add, replace and remove methods set
 * resetSize, and Update then recomputes the content size and positions through SetScrollAreaSize
 * and AlignGridItems. Items that leave the grid go back to their pool when they carry a
 * PooledInstance and are destroyed otherwise. Subclasses supply the order through SortInternal.
 * When a ScrollRect sits on the same object, a coroutine restores the scroll position after the
 * component is enabled again.
 */
namespace SelviTor.UI
{
    #region usings
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using SelviTor.Client;
    using SelviTor.Utility;

    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    #endregion

    public class GridList : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler, IPointerDownHandler
    {
        #region fields
        public RectTransform GridContent;

        /// <summary>
        /// When set, ResizeItem fits each added or replacing item to ItemWidth by ItemHeight,
        /// either through sizeDelta or, with UseScaleResize, through localScale.
        /// </summary>
        public bool ResizeItems;

        public bool UseScaleResize;

        /// <summary>
        /// Maximum columns per row; AlignGridItems resets a value of zero or less to 1.
        /// </summary>
        public int ColumnCount = 5;

        /// <summary>
        /// Items beyond this many rows are neither sized for nor positioned; AlignGridItems resets
        /// a value of zero or less to 1.
        /// </summary>
        public int RowCount = 5;

        /// <summary>
        /// Subtracted twice from the content width in SetScrollAreaSize.
        /// </summary>
        public float Margin = 10f;

        public float Spacing = 10f;

        public bool MaintainRatio = true;

        /// <summary>
        /// When set, the content width always spans ColumnCount columns, even with fewer items.
        /// </summary>
        public bool FixedContentWidth;

        public int ItemWidth = 100;

        public int ItemHeight = 100;

        protected List<RectTransform> addedItems = new List<RectTransform>();

        /// <summary>
        /// Dirty flag that Update consumes at most once per frame.
        /// </summary>
        private bool resetSize;

        /// <summary>
        /// Lets AddItem set up GridContent's anchors and size itself when it runs before Start.
        /// </summary>
        private bool anchorsSet;

        /// <summary>
        /// Last position given to ResetScrollPosition, applied again in OnEnable; starts at (0, 0).
        /// </summary>
        private Vector2 resetPosition;

        /// <summary>
        /// True between pointer down and up; it ends the scroll-position restore loop early, so the
        /// user's touch takes over.
        /// </summary>
        protected bool pointerDown;
        #endregion

        #region properties

        #region public properties
        public bool GetResetSize
        {
            get
            {
                return this.resetSize;
            }
        }

        public List<RectTransform> GetAddedItems
        {
            get
            {
                return this.addedItems;
            }
        }
        #endregion
        #endregion

        #region public methods
        /// <summary>
        /// Resets the size of the scroll area
        /// </summary>
        public void ResetSize()
        {
            this.resetSize = true;
        }

        /// <summary>
        /// Add an Item to the GridList
        /// </summary>
        /// <param name="item">GameObject which should be added</param>
        public void AddItem(RectTransform item)
        {
            if (!this.anchorsSet)
            {
                this.SetScrollContentAnchors();
            }

            item.SetParent(this.GridContent, false);
            item.anchorMin = new Vector2(0.5f, this.GridContent.anchorMin.y);
            item.anchorMax = new Vector2(0.5f, this.GridContent.anchorMax.y);

            this.ResizeItem(item);

            this.addedItems.Add(item);
            this.resetSize = true;

            // A ScrollList on the same object keeps its own resize flag, so it is told to
            // recompute as well.
            var l = this.GetComponent<ScrollList>();
            if (l != null)
            {
                l.resetSize = true;
            }
        }

        /// <summary>
        /// Replaces an GridList Item
        /// </summary>
        /// <param name="oldItem">Item which should be replaced</param>
        /// <param name="item">Replace Item</param>
        public void ReplaceItem(RectTransform oldItem, RectTransform item)
        {
            // IndexOf gives -1 for an item not in the list, and the indexer in ReplaceItemAt then
            // throws.
            int index = this.addedItems.IndexOf(oldItem);
            this.ReplaceItemAt(index, item);
        }

        /// <summary>
        /// Replaces an GridList Item at a given index
        /// </summary>
        /// <param name="index">Index of the item</param>
        /// <param name="item">Replace item</param>
        public void ReplaceItemAt(int index, RectTransform item)
        {
            // The old item is pooled or destroyed before the new one takes its slot, so the order
            // of the other items is kept.
            var oldItem = this.addedItems[index];
            this.Destroy(oldItem);

            item.SetParent(this.GridContent, false);
            this.ResizeItem(item);

            this.addedItems[index] = item;
            this.resetSize = true;

            var l = this.GetComponent<ScrollList>();
            if (l != null)
            {
                l.resetSize = true;
            }
        }

        /// <summary>
        /// Removes an GridList item at a given index and destroy/despawn it
        /// </summary>
        /// <param name="index">Index of the item</param>
        public void RemoveItem(int index)
        {
            this.RemoveItem(index, true);
        }

        /// <summary>
        /// Adjustable removal of an GridList item at a given index
        /// </summary>
        /// <param name="index">Index of the item</param>
        /// <param name="destroy">Determines if/how the item should be removed from the scene</param>
        public void RemoveItem(int index, bool destroy)
        {
            this.RemoveItem(this.addedItems[index], destroy);
        }

        /// <summary>
        /// Remove a given Item and Destroy it
        /// </summary>
        /// <param name="item">Item which should be removed</param>
        public void RemoveItem(RectTransform item)
        {
            this.RemoveItem(item, true);
        }

        /// <summary>
        /// Adjustable removal of a given Item
        /// </summary>
        /// <param name="item">Item which should be removed</param>
        /// <param name="destroy">Determines if/how the item should be removed from the scene</param>
        public void RemoveItem(RectTransform item, bool destroy)
        {
            // Removing an item not in the list leaves the list as it is, but still centres the
            // item's anchors and, if asked, destroys it.
            this.addedItems.Remove(item);

            // this is needed to get the correct scroll area
            item.anchorMin = new Vector2(0.5f, 0.5f);
            item.anchorMax = new Vector2(0.5f, 0.5f);

            if (destroy)
            {
                this.Destroy(item);
            }

            this.resetSize = true;
        }

        /// <summary>
        /// The Destroy call inside takes a GameObject, so it resolves to Unity's Object.Destroy,
        /// not to this overload.
        /// </summary>
        private void Destroy(RectTransform item)
        {
            PooledInstance pool = item.gameObject.GetComponent<PooledInstance>();
            if (pool != null)
            {
                pool.Despawn();
            }
            else
            {
                Destroy(item.gameObject);
            }
        }

        /// <summary>
        /// Sorts and aligns all GridList items based on criteria set in derived (child) classes.
        /// </summary>
        public void Sort()
        {
            // Items are reordered first so AlignGridItems places them in the new order.
            this.SortInternal();
            this.AlignGridItems();
        }
        #endregion

        #region methods
        #region event handling methods
        private void Start()
        {
            // Anchors are set before AddStartItems, so children already placed under GridContent
            // are adopted like any added item.
            this.SetScrollContentAnchors();
            this.AddStartItems();
            if (this.addedItems.Count > 0)
            {
                this.SetScrollAreaSize();
            }
        }

        private void Update()
        {
            if (this.resetSize)
            {
                this.SetScrollAreaSize();
                this.resetSize = false;
            }
        }

        private void OnEnable()
        {
            // Enabling again re-sorts the items and reapplies the last stored scroll position.
            this.resetSize = true;

            //maintain scroll rect position
            this.Sort();
            this.ResetScrollPosition(this.resetPosition);
        }

        private void AddStartItems()
        {
            // Children are collected first, so AddItem does not run while GridContent's children
            // are being enumerated.
            List<RectTransform> waiting = new List<RectTransform>();
            foreach (RectTransform item in this.GridContent) // maybe the GridContent already has children on Start
            {
                if (this.addedItems.Contains(item))
                {
                    continue;
                }

                waiting.Add(item);
            }

            foreach (var w in waiting)
            {
                this.AddItem(w);
            }
        }

        /// <summary>
        /// Every item is despawned or destroyed and the list cleared; the next Update then sets
        /// GridContent's size to zero.
        /// </summary>
        public void Reset()
        {
            foreach (var item in this.addedItems)
            {
                this.Destroy(item);
            }

            this.addedItems.Clear();
            this.resetSize = true;
        }
        #endregion

        #region non-public methods

        protected virtual void SortInternal()
        {
        }

        public void SetScrollAreaSize()
        {
            // for editor play mode stuff
            RectTransform[] items = this.addedItems.ToArray();
            // Items destroyed elsewhere compare equal to null in Unity, so the list is filtered
            // once as soon as one is found.
            foreach (var i in items)
            {
                if (i == null)
                {
                    this.addedItems = this.addedItems.Where(i2 => i2 != null).ToList();
                    break;
                }
            }

            if (this.addedItems.Count > 0)
            {
                float width = 0.0f, height = 0.0f;

                // add side margins
                if (this.addedItems.Count > 0)
                {
                    width -= this.Margin * 2;

                    // the height is like it is always, so no need to change it here (it would be otherwise
                    // to bind the scroll area to the content, you would have to balance the margins here)
                    height = 0;

                    // Example with 7 items of 100 by 100, ColumnCount 5, RowCount 5, Spacing 10
                    // and Margin 10: columns 5 and rows ceil(7 / 5) = 2, so width is -20 + 40 +
                    // 500 = 520 and height is 10 + 200 = 210.
                    int columns = this.addedItems.Count < this.ColumnCount && !this.FixedContentWidth
                                      ? this.addedItems.Count
                                      : this.ColumnCount;
                    width += (columns - 1) * this.Spacing;

                    int rows = Mathf.CeilToInt(this.addedItems.Count / (float)this.ColumnCount);
                    // Rows are clamped to between 1 and RowCount, so items past RowCount rows add
                    // no height.
                    rows = rows < this.RowCount ? Mathf.Max(1, rows) : this.RowCount;
                    height += (rows - 1) * this.Spacing;

                    // Every cell is sized from the first item's scaled size.
                    var size = this.GetTrueItemSize(this.addedItems[0]);

                    width += columns * size.x;
                    height += rows * size.y;
                }

                this.GridContent.sizeDelta = new Vector2(width, height);
                // Items are positioned after the size is set because AlignGridItems reads
                // GridContent.rect for the top and left edges.
                this.AlignGridItems();
            }
            else
            {
                this.GridContent.sizeDelta = new Vector2(0, 0);
            }
        }

        private void SetScrollContentAnchors()
        {
            // Centred anchors are set only when a ScrollRect is on this object; sizeDelta is
            // zeroed either way.
            if (this.GetComponent<ScrollRect>() != null)
            {
                this.GridContent.anchorMin = new Vector2(0.5f, 0.5f);
                this.GridContent.anchorMax = new Vector2(0.5f, 0.5f);
            }

            this.GridContent.sizeDelta = new Vector2(0, 0);
            this.anchorsSet = true;
        }

        /// <summary>
        /// Places the item centres row by row. The first row's top edge meets the content's top,
        /// and each later row sits below the previous row's first item by that item's scaled height
        /// plus Spacing. In a row, the first item's left edge meets the content's left side, and
        /// each next item sits right of the one before by its scaled width plus Spacing. Example
        /// with a centred pivot, content 520 wide and items 100 wide: x runs -210, -100, 10.
        /// </summary>
        private void AlignGridItems()
        {
            RectTransform left = null;
            RectTransform top = null;

            if (this.RowCount <= 0)
            {
                this.RowCount = 1;
            }

            if (this.ColumnCount <= 0)
            {
                this.ColumnCount = 1;
            }

            int itemIndex = 0;
            for (int row = 0; row < this.RowCount; row++)
            {
                if (itemIndex >= this.addedItems.Count)
                {
                    break;
                }

                float y;
                if (row == 0)
                {
                    // align to top
                    y = this.GridContent.rect.yMax
                        - (this.addedItems[itemIndex].rect.height
                           / 2f * this.addedItems[itemIndex].localScale.y);
                }
                else
                {
                    // start below the top item plus spacing
                    y = top.anchoredPosition.y
                        - (top.rect.height * top.transform.localScale.y)
                        - this.Spacing;
                }

                top = this.addedItems[itemIndex];

                for (int column = 0; column < this.ColumnCount; column++)
                {
                    if (itemIndex >= this.addedItems.Count)
                    {
                        break;
                    }

                    float x;
                    if (column == 0)
                    {
                        // align to left
                        x = -this.GridContent.rect.xMax
                            + (this.addedItems[itemIndex].rect.width
                               / 2f * this.addedItems[itemIndex].localScale.x); // weird swap, don't delete
                    }
                    else
                    {
                        // start right of the left item plus spacing
                        x = left.anchoredPosition.x
                            + (left.rect.width * left.transform.localScale.x)
                            + this.Spacing;
                    }

                    this.addedItems[itemIndex].anchoredPosition = new Vector2(x, y);
                    left = this.addedItems[itemIndex];

                    itemIndex++;
                }
            }
        }

        private Vector2 GetTrueItemSize(RectTransform item)
        {
            var s = new Vector2(item.rect.width * item.localScale.x, item.rect.height * item.localScale.y);
            return s;
        }

        /// <summary>
        /// The restore starts only while active and enabled, but the position is always stored so
        /// OnEnable can apply it later.
        /// </summary>
        public void ResetScrollPosition(Vector2 position)
        {
            if (this.isActiveAndEnabled)
            {
                Coroutines.Start(this.ResetScrollRectPosition(position));
            }

            this.resetPosition = position;
        }

        private IEnumerator ResetScrollRectPosition(Vector2 position)
        {
            yield return Coroutines.Start(
                this.ResetScrollRectPosition(this.GetComponent<ScrollRect>(), position));
        }

        /// <summary>
        /// Each frame applies the normalized position along the ScrollList's orientation again,
        /// until it reads back as approximately the target or the pointer goes down.
        /// </summary>
        private IEnumerator ResetScrollRectPosition(ScrollRect scrollRect, Vector2 position)
        {
            if (scrollRect == null)
            {
                yield break;
            }

            bool horizontal = this.GetComponent<ScrollList>().ScrollOrientation == ScrollListDirection.HORIZONTAL;
            bool approx = true;
            do
            {
                yield return null;
                if (!this.isActiveAndEnabled)
                {
                    continue;
                }

                if (horizontal)
                {
                    scrollRect.horizontalNormalizedPosition = position.x;
                }
                else
                {
                    scrollRect.verticalNormalizedPosition = position.y;
                }

                approx = horizontal
                             ? Mathf.Approximately(scrollRect.horizontalNormalizedPosition, position.x)
                             : Mathf.Approximately(scrollRect.verticalNormalizedPosition, position.y);
            }
            while (!approx && !this.pointerDown);
        }
        #endregion
        #endregion

        #region pointer handling methods
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            InfoClient.Instance.ProcessTouch();

            // Setting this ends a running scroll-position restore loop at its next check.
            this.pointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            this.pointerDown = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }
        #endregion

        #region resizing stuff
        /// <summary>
        /// With UseScaleResize the scale comes from the item's current sizeDelta: ItemWidth 100 on
        /// a 200-wide item gives a scale of 0.5. That value also serves as height scale when
        /// MaintainRatio is set; otherwise height scale is ItemHeight over the item's height.
        /// </summary>
        private void ResizeItem(RectTransform item)
        {
            if (this.ResizeItems)
            {
                if (!this.UseScaleResize)
                {
                    item.sizeDelta = new Vector2(this.ItemWidth, this.ItemHeight);
                }
                else
                {
                    // only necessary to calculate once for regular party panel, but always necessary for results screen
                    float w = this.ItemWidth / item.sizeDelta.x;
                    float h = this.MaintainRatio ? w : this.ItemHeight / item.sizeDelta.y;

                    item.localScale = new Vector3(w, h);
                }
            }
        }
        #endregion
    }
}
