/*
 * Holds a layout weight, Size, clamped to at least 1, plus the unscaled width and height that
 * ElementField uses to scale the element to its share.
 */
using SelviTor.Utility;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.Client.UI
{
    public class FieldElement : MonoBehaviour
    {
        [HideInInspector][SerializeField]
        private int size = 30;

        public float OriginalWidth = 200;
        public float OriginalHeight = 200;

        [ExposeProperty]
        public int Size
        {
            get { return size; }
            set
            {
                size = Mathf.Max(1, value);
            }
        }

    }
}
