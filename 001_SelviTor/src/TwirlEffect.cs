/*
 * Each rendered frame is twirled by handing angle, center and radius together with the inherited
 * material to ImageEffects.RenderDistortion, also in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Image Effects/Displacement/Twirl")]
[ExecuteInEditMode]
public class TwirlEffect : ImageEffectBase {

	public Vector2 radius = new Vector2(0.3f, 0.3f);
	public float angle = 50;
	public Vector2 center = new Vector2(0.5f, 0.5f);
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
	}
}
