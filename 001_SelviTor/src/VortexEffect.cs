/*
 * Each rendered frame is distorted through ImageEffects.RenderDistortion with this component's
 * angle, center and radius, in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Image Effects/Displacement/Vortex")]
[ExecuteInEditMode]
public class VortexEffect : ImageEffectBase {

	/// <summary>
	/// The same call as the twirl effect, which defaults this radius to 0.3 instead.
	/// </summary>
	public Vector2 radius = new Vector2(0.4f, 0.4f);
	public float angle = 50;
	public Vector2 center = new Vector2(0.5f, 0.5f);
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
	}
}
