/*
 * Image effect that blends the camera's frame through the Hidden/BWDiffuse shader using intensity
 * as _bwBlend. It copies frames unchanged when intensity is zero and also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ZoomEffect : MonoBehaviour {

    public float intensity;

    private Material material;

    private void Awake() {
        material = new Material(Shader.Find("Hidden/BWDiffuse"));
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination) {
        if (intensity == 0) {
            Graphics.Blit(source, destination);
            return;
        }

        material.SetFloat("_bwBlend", intensity);
        Graphics.Blit(source, destination, material);
    }
}
