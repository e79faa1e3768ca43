/*
 * Once, at Start, moves every renderer on this object and its descendants, inactive ones included,
 * onto the named sorting layer. It also sets their sorting order when OverrideSortingOrder is on.
 * Renderers added after Start are not changed.
 */
using UnityEngine;

namespace SelviTor.Client {
    public class SelectSortingLayer : MonoBehaviour {
        public bool OverrideSortingOrder;
        public int SortingOrder;
        public string SortingLayerName = "Background";
        
        void Start() {
            Renderer[] renderers = this.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renderers)
            {
                renderer.sortingLayerName = SortingLayerName;
                if (OverrideSortingOrder)
                {
                    renderer.sortingOrder = SortingOrder;
                }
            }
        }
    }
}
