/*
 * Per-element parallax settings that ParallaxMaster reads, with the RectTransform fetched once and
 * then cached.
 */
using UnityEngine;
using SelviTor.Client;

namespace SelviTor.UI
{
	public class ParallaxItem : BaseBehaviour 
	{
		public float StartPosition;
		public float Multiplier = 1;

		private RectTransform _rectTransform;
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
	}
}
