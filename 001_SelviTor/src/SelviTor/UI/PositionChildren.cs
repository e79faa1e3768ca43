/*
 * Stacks the active RectTransform children from top to bottom every frame, in sibling order. The
 * child list is rebuilt on Start, on enable and whenever the hierarchy's children change. Update
 * then places each listed child below the previous one.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SelviTor.UI
{
	public class PositionChildren : MonoBehaviour 
	{
		private RectTransform rectTransform;
		private RectTransform[] children;
		public float Spacing;

		public RectTransform RectTransform
		{
			get
			{
				if (rectTransform == null)
				{
					rectTransform = GetComponent<RectTransform>();
				}

				return rectTransform;
			}
		}

		void Start () 
		{
			RefreshChildren();
		}

		void OnEnable () 
		{
			RefreshChildren();
		}
		
		void OnTransformChildrenChanged () 
		{
			RefreshChildren();
		}
		
		public void RefreshChildren()
		{
			List<RectTransform> rectTransformChildren = new List<RectTransform>();
			
			foreach (Transform child in transform)
			{
				// The active state is checked only here, so toggling a child does not change the
				// list until the next refresh.
				if (!child.gameObject.activeSelf)
					continue;

				RectTransform rect = child.GetComponent<RectTransform>();
				if (rect != null)
				{
					rectTransformChildren.Add(rect);
				}
			}

			children = rectTransformChildren.ToArray();
		}

		private void Update()
		{
			Position();
		}

		public void Position()
		{
			for (int i = 0; i < children.Length; i++)
			{
				RectTransform child = children[i];
				if (i == 0)
				{
					child.anchoredPosition = new Vector2(child.anchoredPosition.x, 0);
				}
				else
				{
					RectTransform prevChild = children[i - 1];
					// Each child sits below the previous one by the previous child's height times
					// this child's y scale. A previous child at -50 with height 30, and this child
					// at scale 2, gives -110.
					float newY = prevChild.anchoredPosition.y - (prevChild.rect.height * child.localScale.y);
					child.anchoredPosition = new Vector2(child.anchoredPosition.x, newY);
				}
			}
		}
	}
}
