// Stand-in for Unity's Standard Assets image effects (ImageEffectBase, global namespace): the base of a camera effect that renders through a material made from its shader.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ImageEffectBase : MonoBehaviour
{
  /// <summary>The shader of the effect; without one the effect turns itself off.</summary>
  public Shader shader;

  private Material m_Material;

  protected virtual void Start()
  {
    if (shader == null)
    {
      enabled = false;
    }
  }

  /// <summary>The effect's material, made from the shader on first use.</summary>
  protected Material material
  {
    get
    {
      if (m_Material == null)
      {
        m_Material = new Material(shader);
      }
      return m_Material;
    }
  }

  protected virtual void OnDisable()
  {
    if (m_Material != null)
    {
      DestroyImmediate(m_Material);
    }
  }
}
