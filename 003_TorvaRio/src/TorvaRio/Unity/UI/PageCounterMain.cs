/*
 * Drives the PageCounter children so that only the one at a given index is lit, starting with the
 * first.
 */
using UnityEngine;

namespace TorvaRio.Unity.UI
{
    public class PageCounterMain : MonoBehaviour
    {
        private PageCounter[] counters;

        private void Awake()
        {
            counters = new PageCounter[transform.childCount];
            for (int i = 0; i < transform.childCount; i++)
            {
                // Only direct children count, in sibling order; a child without a PageCounter
                // leaves a null slot.
                var counter = transform.GetChild(i).GetComponent<PageCounter>();
                this.counters[i] = counter;
            }
        }

        private void Start()
        {
            this.SetCounter(0);
        }

        public void SetCounter(int index)
        {
            for (int i = 0; i < this.counters.Length; i++)
            {
                // An index outside the range turns every counter off.
                if (i == index) this.counters[i].Activate();
                else this.counters[i].Deactivate();
            }
        }
    }
}
