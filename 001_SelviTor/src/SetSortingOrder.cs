/*
 * At Start, moves only the skinned mesh renderers on this object and its descendants, inactive
 * ones included, onto the named sorting layer.
 */
using UnityEngine;

public class SetSortingOrder : MonoBehaviour {
	private Renderer[] renderers;
	public string SortingLayerName = "Foreground";
	
	void Start() {
		renderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
		foreach (Renderer item in renderers) {
			item.sortingLayerName = SortingLayerName;
		}
	}
}
