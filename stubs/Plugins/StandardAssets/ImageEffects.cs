// Stand-in for Unity's Standard Assets image effects (ImageEffects, global namespace): helpers that set a distortion material's parameters and render through it.
using UnityEngine;

public class ImageEffects
{
  /// <summary>Sets the twirl/vortex shader's centre, radius and angle (radians) on the material, then copies source to destination through it.</summary>
  public static void RenderDistortion(Material material, RenderTexture source, RenderTexture destination, float angle, Vector2 center, Vector2 radius)
  {
    material.SetVector("_CenterRadius", new Vector4(center.x, center.y, radius.x, radius.y));
    material.SetFloat("_Angle", angle * Mathf.Deg2Rad);
    Graphics.Blit(source, destination, material);
  }
}
