/*
 * Highlights one page indicator among the direct children. Each child's PageCounter is collected
 * once in Awake, and the first one is highlighted at Start.
 */
using UnityEngine;

namespace SelviTor.UI
{
	public class PageCounterMain : MonoBehaviour
	{
		private PageCounter[] counters;

		private void Awake()
		{
			counters = new PageCounter[transform.childCount];
			for (int i = 0; i < transform.childCount; i++)
			{
				PageCounter counter = transform.GetChild(i).GetComponent<PageCounter>();
				counters[i] = counter;
			}
		}

		private void Start()
		{
			SetCounter(0);
		}

		public void SetCounter(int index)
		{
			// Only the counter at index is activated. An index outside the range leaves every
			// counter deactivated.
			for (int i = 0; i < counters.Length; i++)
			{
				if (i == index)
					counters[i].Activate();
				else
					counters[i].Deactivate();
			}
		}
	}
}
