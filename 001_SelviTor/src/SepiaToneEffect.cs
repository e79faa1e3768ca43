/*
 * Copies each rendered frame through the inherited material's shader, in edit mode as well as in
 * play mode.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Image Effects/Color Adjustments/Sepia Tone")]
[ExecuteInEditMode]
public class SepiaToneEffect : ImageEffectBase {
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		Graphics.Blit (source, destination, material);
	}
}
