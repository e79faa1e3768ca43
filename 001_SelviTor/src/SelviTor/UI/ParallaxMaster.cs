/*
 * Moves a set of UI elements vertically as a ScrollRect scrolls, so each one follows the scroll
 * content at its own rate. Awake scales and places the content and hooks the scroll's change
 * event. After that, every scroll change, Offset change or Init call recomputes each item's height
 * from the content's current y.
 */
using SelviTor.Client;
using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.UI
{
	[RequireComponent(typeof(ScrollRect))]
	public class ParallaxMaster : BaseBehaviour
	{
		public ParallaxItem[] Items;

		[SerializeField, HideInInspector]
		private float _offset;
		public float StartOffset;

		public bool UseLimits;
		public float TopLimit;
		public float BottomLimit;

		[ExposeProperty]
		public float ScaleMultiplier
		{
			get { return _scaleMultiplier; }
			set
			{
				_scaleMultiplier = value;
				// Init re-applies the content scale and also resets the content y to StartOffset,
				// so changing the scale jumps the scroll back.
				Init();
			}
		}
		[SerializeField, HideInInspector]
		private float _scaleMultiplier = 2;

		[ExposeProperty]
		public float Offset
		{
			get { return _offset; }
			set
			{
				_offset = value;
				UpdateParallax();
			}
		}

		private ScrollRect scrollRect;
		
		public void Awake()
		{
			Init();
		}

		public void Start()
		{
			UpdateParallax();
		}

		private void Init()
		{
			// The listener is added only on the first call, so repeated Init calls through
			// ScaleMultiplier do not stack handlers.
			if (scrollRect == null)
			{
				scrollRect = GetComponent<ScrollRect>();
				scrollRect.onValueChanged.AddListener((pos) =>
				    {
					    UpdateParallax();
				    });
			}

			scrollRect.content.localScale = new Vector3(1, ScaleMultiplier, 1);

			scrollRect.content.localPosition = new Vector3(scrollRect.content.localPosition.x, StartOffset, scrollRect.content.localPosition.z);

			UpdateParallax();
		}

		public void UpdateParallax()
		{
			// Offset can be set before Awake has run. Until then there is no ScrollRect to read
			// and the call does nothing.
			if (scrollRect == null)
				return;

			if (UseLimits)
			{
				scrollRect.content.localPosition = new Vector3(scrollRect.content.localPosition.x,
				                                              Mathf.Clamp(scrollRect.content.localPosition.y, BottomLimit, TopLimit),
				                                              scrollRect.content.localPosition.z);
			}

			foreach (ParallaxItem item in Items)
			{
				UpdateItemPosition(item);
			}
		}

		private void UpdateItemPosition(ParallaxItem item)
		{
			// y = StartPosition + Multiplier × content y + Offset, so 10 + 0.5 × -200 + 5 gives
			// -85. The item's x and z are kept.
			Vector3 newPosition = new Vector3(item.rectTransform.localPosition.x,
				item.StartPosition + (item.Multiplier * scrollRect.content.localPosition.y) + Offset,
				item.rectTransform.localPosition.z);
			
			item.rectTransform.localPosition = newPosition;
		}
	}
}
