/*
 * Lays out a row of LayoutElement children in a HorizontalLayoutGroup, giving each a width in
 * proportion to its FieldElement's Size out of this field's Size and scaling its visual to match.
 * Whatever share of Size the elements leave unused becomes spacing. AddElement registers each
 * element with its FieldElement, and Reposition needs that registration for every entry in
 * Elements. Runs in edit mode too.
 */
using SelviTor.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.Client.UI
{
	[ExecuteInEditMode]
	public class ElementField : MonoBehaviour
	{
		[HideInInspector][SerializeField] private bool preview;
		[SerializeField][HideInInspector] private int size = 100;

		public List<LayoutElement> Elements = new List<LayoutElement>();
		private Dictionary<LayoutElement, FieldElement> fieldElements = new Dictionary<LayoutElement, FieldElement>();

		[ExposeProperty]
		public int Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
				Reposition();
			}
		}

		[ExposeProperty]
		public bool Preview
		{
			get
			{
				return preview;
			}
			set
			{
				preview = value;
				RefreshElements();
			}
		}


		/// <summary>
		/// Empties the field, returning pooled elements to their pool and destroying the rest, then
		/// clears both collections.
		/// </summary>
		public void Init()
		{
			for (int i = 0; i < Elements.Count; i++)
			{
				var element = Elements[i];
				if (element != null)
				{
					var pooledElement = element.GetComponent<PooledInstance>();
					if (pooledElement != null)
					{
						pooledElement.Despawn();
					}
					else
					{
						Destroy(element.gameObject);
					}
				}
			}
			Elements.Clear();
			fieldElements.Clear();
		}


		private void RefreshElements()
		{
		}

		public void AddElement(LayoutElement element)
		{
			AddElement(element, true);
		}

		public void AddElement(LayoutElement element, bool reposition)
		{
			element.transform.SetParent(transform, false);
			RectTransform rectTransform = element.GetComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2(0.5f, 0f);
			rectTransform.anchorMax = new Vector2(0.5f, 0f);
			rectTransform.anchoredPosition = new Vector3(0f, 0f, 0f);
			Elements.Add(element);

			// Takes the first FieldElement among the element's children, inactive ones included;
			// an element without one throws here, and adding the same element twice throws on the
			// dictionary Add.
			var fieldElement = element.GetComponentsInChildren<FieldElement>(true)[0];
			fieldElements.Add(element, fieldElement);

			if (reposition)
			{
				Reposition();
			}
		}

		/// <summary>
		/// Removes the element from Elements and its fieldElements entry.
		/// </summary>
		public void RemoveElement(LayoutElement element)
		{
			// Nothing is despawned or laid out again here.
			Elements.Remove(element);
			fieldElements.Remove(element);
		}


		public void Reposition()
		{
			var rectTransform = GetComponent<RectTransform>();
			float width = rectTransform.rect.width;

			float totalSize = 0f;
			for (int i = 0; i < Elements.Count; i++)
			{
				var element = Elements[i];
				FieldElement fieldElement = fieldElements[element];
				totalSize += fieldElement.Size;
				element.ignoreLayout = false;

				// Example: a width of 1000, a Size of 100 and two elements of Size 30 give each a
				// width of 300 and a scale of 1.5 against an OriginalWidth of 200, so minHeight
				// becomes 300. The unused 40 becomes a margin of 400, split into a spacing of 200.
				float elementWidth = (width / Size) * fieldElement.Size;
				element.minWidth = elementWidth;
				var field = fieldElement.GetComponent<RectTransform>();
				float scale = elementWidth / fieldElement.OriginalWidth;
				element.minHeight = fieldElement.OriginalHeight * scale;
				field.localScale = new Vector3(scale, scale, scale);
			}

			float remainingSize = Size - totalSize;

			float margin = width * (remainingSize / Size);

			if (Elements.Count > 0)
			{
				var layout = GetComponent<HorizontalLayoutGroup>();
				layout.spacing = margin / Elements.Count;
				layout.SetLayoutHorizontal();
			}
		}
	}
}
