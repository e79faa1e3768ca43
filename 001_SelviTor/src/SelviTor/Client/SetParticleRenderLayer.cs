/*
 * At Start, makes the first particle system found on this object or its children draw on the same
 * sorting layer and order as a nearby sprite renderer. The sprite renderer is looked up on this
 * object, then up the parent chain, then anywhere under the parent. If no particle system or no
 * sprite renderer is found, nothing changes.
 */
using UnityEngine;

namespace SelviTor.Client {
	public class SetParticleRenderLayer : MonoBehaviour {
		void Start() {
			SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
			ParticleSystem particle = GetComponentInChildren<ParticleSystem>();
			if (particle == null) {
				return;
			}
			
			if (spriteRenderer == null) {
				spriteRenderer = transform.GetComponentInParent<SpriteRenderer>();
			}
			if (spriteRenderer == null && transform.parent != null) {
				spriteRenderer = transform.parent.GetComponentInChildren<SpriteRenderer>();
			}
			if (spriteRenderer == null) {
				return;
			}
			
			particle.GetComponent<Renderer>().sortingLayerID = spriteRenderer.sortingLayerID;
			particle.GetComponent<Renderer>().sortingOrder = spriteRenderer.sortingOrder;
		}
	}
}
