/*
 * Hides sibling objects by name, either siblings of this object or siblings of its parent.
 */
using UnityEngine;

namespace SelviTor.Client
{
	public class DisableObject : MonoBehaviour 
	
	{	
		public void DisableSibling(string name)
		{
			Transform sibling = transform.parent.FindChild(name);
			// The self check keeps a call with this object's own name from deactivating itself.
			if (sibling != null && sibling != this.transform) {
				sibling.gameObject.SetActive(false);
			}
		}

		public void DisableParentSibling(string name)
		{
			Transform sibling = transform.parent.parent.FindChild(name);
			if (sibling != null) {
				sibling.gameObject.SetActive(false);
			}
		}
	}
}
