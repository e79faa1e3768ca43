/*
 * Animation event target that asks the IDeathTrigger on this object, or else on an ancestor, to
 * trigger death.
 */
using UnityEngine;
using SelviTor.Client.Battle;

namespace SelviTor.Client.UI 
{
	public class Triggers : MonoBehaviour 
	{
		public void TriggerDeath()
		{
			IDeathTrigger deathTrigger = (IDeathTrigger)gameObject.GetComponent(typeof(IDeathTrigger));
			if (deathTrigger == null) {
				deathTrigger = (IDeathTrigger)gameObject.GetComponentInParent(typeof(IDeathTrigger));
			}

			// With no IDeathTrigger on the object or any ancestor, the call does nothing.
			if (deathTrigger != null) {
				deathTrigger.TriggerDeath();
			}
		}
	}
}
