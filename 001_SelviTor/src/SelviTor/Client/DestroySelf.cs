/*
 * Animator state behaviour that, when its timed trigger fires, deactivates an object and then
 * returns it to its pool or destroys it.
 */
using UnityEngine;
using SelviTor.UI;
using SelviTor.Utility;

namespace SelviTor.Client 
{
	public class DestroySelf : TimedBehaviour 
	{
		public int ParentLevel = 0;

		protected override void Trigger (Animator animator)
		{
			base.Trigger(animator);

			GameObject obj = animator.gameObject;
			// Walks up ParentLevel parents from the animator's object; 0 targets the animator's
			// own object.
			for (int i = 0; i < ParentLevel; i++) {
				obj = obj.transform.parent.gameObject;
			}

			// Deactivated first so the object disappears immediately, even during the 0.1 second
			// destroy delay.
			obj.SetActive(false);
			PooledInstance pool = obj.GetComponent<PooledInstance>();
			if (pool != null) {
				pool.Despawn();
			} else {
				Destroy(obj, 0.1f);
			}
		}
	}
}
