/*
 * Lays out the children of GridContent in a grid of ColumnCount by RowCount cells, left to right
 * and top to bottom, and sizes GridContent to fit them. Items enter through AddItem, either at
 * Start for children already present or later from other code. Adding or resetting only sets a
 * flag, and Update then sizes and aligns everything in one pass. A coroutine sets the normalized
 * position of a ScrollRect on this same object one frame after it is asked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

namespace TorvaRio.Unity.UI
{
    public class GridList : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {

        #region Editor Variables

        public int ColumnCount = 5;
        public int RowCount = 5;
        public float Margin = 10f;
        public float Spacing = 10f;
        public bool ResizeItems = false;
        public bool UseScaleResize = false;
        public int ItemWidth = 100;
        public int ItemHeight = 100;

        #endregion

        public RectTransform GridContent;

        // list stuff
        private List<RectTransform> addedItems = new List<RectTransform>();
        private bool resetSize;
        public bool GetResetSize
        {
            get { return this.resetSize; }
        }
        public List<RectTransform> GetAddedItems
        {
            get { return this.addedItems; }
        }

        // mouse hover
        private bool isHovering = false;

        void Start()
        {
            this.SetScrollContentAnchors();
            this.AddStartItems();
            if (addedItems.Count > 0)
                this.SetScrollAreaSize();
        }

        void Update()
        {
            // Deferring the resize to here means many AddItem calls in one frame cost a single
            // layout pass.
            if (this.resetSize)
            {
                this.SetScrollAreaSize();
                this.resetSize = false;
            }
        }

        void OnEnable()
        {
            // Every enable flags a layout pass, because Update does not run while the object is
            // inactive.
            this.resetSize = true;
        }

        public void ResetSize()
        {
            this.resetSize = true;
        }

        void AddStartItems()
        {
            List<RectTransform> items = new List<RectTransform>();
            // Children that are already tracked are skipped, so an item is never added twice.
            foreach (RectTransform rt in this.GridContent)
                if (!this.addedItems.Contains(rt))
                    items.Add(rt);

            foreach (RectTransform item in items)
                this.AddItem(item);
        }

        public void Reset()
        {
            foreach (RectTransform rt in this.addedItems)
                UnityEngine.Object.Destroy(rt.gameObject);
            this.addedItems.Clear();
            this.resetSize = true;
        }

        public void AddItem(RectTransform item)
        {
            // Passing false keeps the item's local layout values rather than its world position
            // when it moves under GridContent.
            item.SetParent(this.GridContent, false);
            // resize
            if (this.ResizeItems)
            {
                if (!this.UseScaleResize)
                    item.sizeDelta = new Vector2(this.ItemWidth, this.ItemHeight);
                else
                {
                    // Scale is the target size over the current size: a 200 by 50 item with a 100
                    // by 100 target gets a scale of 0.5 by 2.
                    var widthRatio = ItemWidth / item.sizeDelta.x;
                    var heightRatio = ItemHeight / item.sizeDelta.y;
                    item.localScale = new Vector3(widthRatio, heightRatio);
                }
            }
            this.addedItems.Add(item);
            this.resetSize = true;

            // Also flags a ScrollList on this same object, if there is one, to resize.
            var listItem = this.GetComponent<ScrollList>();
            if (listItem != null)
                listItem.resetSize = true;
        }

        void SetScrollAreaSize()
        {
            if (this.addedItems.Count > 0)
            {
                //calculate new extents
                RectTransform first = this.addedItems[this.addedItems.Count - 1];

                float width = 0f;
                float height = 0f;

                if (this.addedItems.Count > 0)
                {
                    // Margin counts on both sides of each dimension. Example: Margin 10, Spacing
                    // 10, 5 columns, 7 items of 100 by 100 at scale 1. That gives 5 columns and a
                    // width of 20 + 40 + 500 = 560, and 2 rows with a height of 20 + 10 + 200 =
                    // 230.
                    width += this.Margin * 2;
                    height = width;
                    if (this.ColumnCount <= 0) this.ColumnCount = 1;
                    var columns = addedItems.Count < this.ColumnCount ? addedItems.Count : this.ColumnCount;
                    width += (columns - 1) * this.Spacing;
                    int rows = (addedItems.Count / ColumnCount);
                    // Integer division counts the full rows, one more row is added for the
                    // remainder, and the total is capped at RowCount.
                    rows = rows < RowCount ? Mathf.Max(1, rows + 1) : RowCount;
                    height += (rows - 1) * Spacing;
                    // Every cell is sized from the first item's scaled rect, so all items are
                    // treated as one size.
                    RectTransform firstItem = this.addedItems[0];
                    width += columns * (firstItem.rect.width * firstItem.transform.localScale.x);
                    height += rows * (firstItem.rect.height * firstItem.transform.localScale.y);
                }

                this.GridContent.sizeDelta = new Vector2(width, height);
                this.AlignGridItems();
            }
            else
            {
                this.GridContent.sizeDelta = new Vector2(0f, 0f);
            }
        }

        /// <summary>
        /// Centers the grid scroll content anchors and clears its size
        /// </summary>
        void SetScrollContentAnchors()
        {
            this.GridContent.anchorMin = new Vector2(0.5f, 0.5f);
            this.GridContent.anchorMax = new Vector2(0.5f, 0.5f);
            this.GridContent.sizeDelta = new Vector2(0f, 0f);
        }

        /// <summary>
        /// Aligns grid items in the grid
        /// </summary>
        void AlignGridItems()
        {
            RectTransform previous = null;
            RectTransform rowPrevious = null;
            // Guards the loops below against a zero column or row count.
            if (this.RowCount <= 0) this.RowCount = 1;
            if (this.ColumnCount <= 0) this.ColumnCount = 1;
            int index = 0;
            // The first row starts at the top of GridContent's rect less the margin. Each later
            // row steps down by the scaled height of the previous row's first item plus Spacing,
            // and each item steps right by the previous item's scaled width plus Spacing. Items
            // beyond RowCount times ColumnCount are not moved.
            for (var row = 0; row < RowCount; row++)
            {
                if (index >= addedItems.Count)
                    return;
                float rowY;
                if (row == 0)
                    rowY = this.GridContent.rect.yMax - this.Margin - (addedItems[index].rect.height / 2) * addedItems[index].localScale.y;
                else
                    rowY = rowPrevious.anchoredPosition.y - rowPrevious.rect.height * rowPrevious.transform.localScale.y - this.Spacing;
                rowPrevious = addedItems[index];
                // Columns 
                for (int col = 0; col < ColumnCount; col++)
                {
                    if (index >= addedItems.Count)
                        break;
                    float x;
                    if (col == 0)
                        x = -this.GridContent.rect.xMax + this.Margin + (addedItems[index].rect.width / 2) * addedItems[index].localScale.x;
                    else
                        x = previous.anchoredPosition.x + previous.rect.width * previous.transform.localScale.x + this.Spacing;
                    addedItems[index].anchoredPosition = new Vector2(x, rowY);
                    previous = addedItems[index];
                    index++;
                }
            }

        }

        Vector2 GetTrueItemSize(RectTransform item)
        {
            // The size as drawn is the rect size times the local scale.
            var result = new Vector2(item.rect.width * item.transform.localScale.x,
                item.rect.height * item.transform.localScale.y);
            return result;
        }

        public void ResetScrollPosition(Vector2 position)
        {
            StartCoroutine(ResetScrollRectPosition(position));
        }

        IEnumerator ResetScrollRectPosition(Vector2 position)
        {
            // Looks up the ScrollRect on this same object and runs the delayed setter to
            // completion.
            yield return StartCoroutine(ResetScrollRectPosition(this.GetComponent<ScrollRect>(), position));
        }

        IEnumerator ResetScrollRectPosition(ScrollRect scrollRect, Vector2 position)
        {
            // Waiting one frame lets Update apply any pending resize before the position is set.
            yield return null;
            scrollRect.normalizedPosition = position;
        }

        #region Event Interfaces

        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        #endregion

        public void OnPointerEnter(PointerEventData eventData)
        {
            this.isHovering = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.isHovering = false;
        }
    }
}
