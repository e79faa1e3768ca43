/*
 * Holds a row of UI items placed under PositionArea, or under its own RectTransform, and each
 * frame sets every item's scale, rotation and height from curves read at its horizontal place.
 * AddItem accepts or discards an item according to CanAdd. Items leave through clicks, RemoveItem,
 * RemoveLastItem or Clear, and discarded items are despawned through PooledInstance when present
 * or destroyed otherwise. A click reports through OnRemoveItem and OnRemoveItemResult when they
 * are set, instead of removing the item.
 */
using System;
using System.Collections.Generic;
using SelviTor.Client;
using SelviTor.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelviTor.UI
{
	public class DragTarget : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerDownHandler
	{
		public delegate void ItemAction(RectTransform item);
		public delegate void ItemResultAction(RectTransform item, bool success);

		public ItemAction OnAddItem;
		public ItemResultAction OnAddItemResult;
		public ItemAction OnRemoveItem;
		public ItemResultAction OnRemoveItemResult;

		RectTransform _rectTransform;
		HorizontalLayoutGroup _layoutGroup;

		List<RectTransform> items = new List<RectTransform>();

		public RectTransform PositionArea;
		public float Spacing, PositionOffset, RotationOffset;
		public AnimationCurve PositionCurve = AnimationCurve.Linear(0, 0, 1, 0);
		public AnimationCurve RotationCurve = AnimationCurve.Linear(0, 0, 1, 0);
		public Vector3 RotationAxisCoefficients = Vector3.zero;
		public AnimationCurve ScaleCurve = AnimationCurve.Linear(0, 1, 1, 1);
		public float ScaleMultiplier = 1;
		public bool CanAdd = true;

		public RectTransform rectTransform
		{
			get
			{
				if (_rectTransform == null)
				{
					_rectTransform = GetComponent<RectTransform>();
				}

				return _rectTransform;
			}
		}

		public HorizontalLayoutGroup layoutGroup
		{
			get
			{
				if (_layoutGroup == null)
				{
					_layoutGroup = GetComponent<HorizontalLayoutGroup>();
				}

				return _layoutGroup;
			}
		}

		public RectTransform[] GetItems
		{
			get
			{
				return items.ToArray();
			}
		}

		public int ItemCount
        {
			get
            {
				return items.Count;
            }
        }


		ClientHandler clientHandler
		{
			get
			{
				return ClientHandler.Instance;
			}
		}

		void Awake()
		{
			items = new List<RectTransform>();
		}

		// Update is called once per frame
		void Update()
		{
			RefreshScale();
		}

		/// <summary>
		/// When CanAdd is false the item is despawned or destroyed instead, and OnAddItemResult
		/// still fires with false, so it reports every call.
		/// </summary>
		public void AddItem(RectTransform item)
		{
			if (CanAdd)
			{
				// Kept inactive while it is reparented and reset, then shown after spacing is
				// updated.
				item.gameObject.SetActive(false);
				item.SetParent(PositionArea != null ? PositionArea : rectTransform, false);
				item.localPosition = Vector3.zero;
				item.localScale = Vector3.one;
				items.Add(item);
				RefreshSpacing();
				item.gameObject.SetActive(true);

				if (OnAddItem != null)
				{
					OnAddItem(item);
				}
			}
			else
			{
				var pooledInstance = item.GetComponent<PooledInstance>();
				if (pooledInstance != null)
				{
					pooledInstance.Despawn();
				}
				else
				{
					Destroy(item.gameObject);
				}
			}
			

			if (OnAddItemResult != null)
			{
				OnAddItemResult(item, CanAdd);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			RemoveLastItemInternal();
		}

		void RemoveLastItemInternal()
		{
			// An empty row reports a failed removal with a null item.
			if (items.Count == 0)
			{
				if (OnRemoveItemResult != null)
				{
					OnRemoveItemResult(null, false);
				}

				return;
			}

			var lastIndex = items.Count - 1;
			RemoveItemInternal(lastIndex);

		}

		/// <summary>
		/// Unlike a click, this removes directly without any remove callbacks and does nothing on
		/// an empty row.
		/// </summary>
		public void RemoveLastItem()
        {
			if (items.Count == 0)
			{
				return;
			}

			var lastIndex = items.Count - 1;
			RemoveItem(lastIndex);
		}

		/// <summary>
		/// If either remove callback is set, the item stays in the list; only with neither set is
		/// it removed here.
		/// </summary>
		void RemoveItemInternal(int index)
		{
			var item = items[index];
			var performedAction = false;

			if (OnRemoveItem != null)
			{
				OnRemoveItem(item);
				performedAction = true;
			}

			if (OnRemoveItemResult != null)
			{
				OnRemoveItemResult(item, true);
				performedAction = true;
			}

			if (!performedAction)
			{
				RemoveItem(index);
			}
		}

		public void RemoveItem(int index)
		{
			Debug.Log("REMOVE LAST ITEM: " + index);
			var item = items[index];
			items.RemoveAt(index);

			var pooledInstance = item.GetComponent<PooledInstance>();
			if (pooledInstance != null)
			{
				pooledInstance.Despawn();
			}
			else
			{
				Destroy(item.gameObject);
			}

			RefreshSpacing();
		}

		/// <summary>
		/// The item must be in the list: IndexOf returns -1 otherwise, and items[-1] throws.
		/// </summary>
		public void RemoveItem(RectTransform item)
        {
			var index = items.IndexOf(item);
			RemoveItem(index);
        }

		/// <summary>
		/// Discards every item without calling any callbacks.
		/// </summary>
		public void Clear()
		{
			foreach (var item in items)
			{
				var pooledInstance = item.GetComponent<PooledInstance>();
				if (pooledInstance != null)
				{
					pooledInstance.Despawn();
				}
				else
				{
					Destroy(item.gameObject);
				}
			}
			items.Clear();

			RefreshSpacing();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
		}

		public void OnPointerDown(PointerEventData eventData)
		{
		}

		public void RefreshSpacing()
		{
			if (layoutGroup != null)
			{
				// Example: Spacing -20 with 4 items sets the layout spacing to -60.
				layoutGroup.spacing = Spacing * (items.Count - 1);
			}
		}

		public void RefreshScale()
		{
			for (var i = 0; i < items.Count; i++)
			{
				var item = items[i];

				// Inactive items keep their current scale, rotation and height.
				if(!item.gameObject.activeInHierarchy)
                {
					continue;
                }

				RefreshScale(item);
			}
		}

		void RefreshScale(RectTransform item)
		{
			var parentRect = PositionArea != null ? PositionArea : rectTransform;

			// World x offset from the parent's center, divided by CanvasScale before it is
			// compared with the sizes from GetTrueSize.
			var distanceFromCenter = item.position.x - parentRect.position.x;
			var distanceFromCenterTrue = distanceFromCenter * (1f / clientHandler.CanvasScale);
			var parentSize = parentRect.GetTrueSize();
			var itemSize = item.GetTrueSize();

			var width = parentSize.x + itemSize.x;
			// Maps the offset to a curve input around 0.5: parent width 400, item width 100 and
			// offset 125 give 0.5 + 125/500 = 0.75, and a centered item reads 0.5.
			var xT = 0.5f + distanceFromCenterTrue / width;
			var scaleVariance = ScaleCurve.Evaluate(xT) * ScaleMultiplier;

			item.localScale = new Vector3(scaleVariance, scaleVariance, scaleVariance);

			var rotationOffset = RotationCurve.Evaluate(xT);
			rotationOffset *= RotationOffset;

			// RotationAxisCoefficients choose which axes turn; the default zero vector leaves
			// items unrotated.
			item.localEulerAngles = new Vector3(RotationAxisCoefficients.x * rotationOffset, RotationAxisCoefficients.y * rotationOffset, RotationAxisCoefficients.z * rotationOffset);

			var yOffset = PositionCurve.Evaluate(xT);
			yOffset *= PositionOffset;

			// Only y is replaced; x and z stay as they are.
			item.localPosition = new Vector3(item.localPosition.x, yOffset, item.localPosition.z);
		}
	}
}
