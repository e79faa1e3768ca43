// Stand-in for the Unity engine: renderers, Light, RenderSettings, Graphics and Gizmos. Nothing is
// drawn; what the code sets (materials, sorting, colours, lighting) is kept and read back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Renderer : Component
  {
    // Renderers without a material of their own share Unity's default material.
    private static Material s_DefaultMaterial;

    [SerializeField] private Material m_SharedMaterial;
    [SerializeField] private int m_SortingLayerID;
    [SerializeField] private int m_SortingOrder;
    [NonSerialized] private bool m_MaterialInstanced;

    /// <summary>The material asset, shared with every renderer that uses it.</summary>
    public Material sharedMaterial
    {
      get
      {
        if (m_SharedMaterial == null)
        {
          if (s_DefaultMaterial == null)
            s_DefaultMaterial = new Material { name = "Default-Material" };
          m_SharedMaterial = s_DefaultMaterial;
        }
        return m_SharedMaterial;
      }
      set
      {
        m_SharedMaterial = value;
        m_MaterialInstanced = false;
      }
    }

    /// <summary>This renderer's own material: the first read copies the shared one and uses the copy.</summary>
    public Material material
    {
      get
      {
        if (!m_MaterialInstanced)
        {
          var shared = sharedMaterial;
          m_SharedMaterial = new Material(shared) { name = shared.name + " (Instance)" };
          m_MaterialInstanced = true;
        }
        return m_SharedMaterial;
      }
      set
      {
        m_SharedMaterial = value;
        m_MaterialInstanced = true;
      }
    }

    public int sortingLayerID
    {
      get { return m_SortingLayerID; }
      set { m_SortingLayerID = value; }
    }

    public string sortingLayerName
    {
      get { return SortingLayers.NameOf(m_SortingLayerID); }
      set { m_SortingLayerID = SortingLayers.IdOf(value); }
    }

    public int sortingOrder
    {
      get { return m_SortingOrder; }
      set { m_SortingOrder = value; }
    }
  }

  /// <summary>
  /// The project's sorting layers: "Default" has id 0, and each other name gets the next id the
  /// first time it is used.
  /// </summary>
  internal static class SortingLayers
  {
    private static readonly List<string> s_Names = new List<string> { "Default" };

    internal static int IdOf(string name)
    {
      int id = s_Names.IndexOf(name);
      if (id < 0)
      {
        s_Names.Add(name);
        id = s_Names.Count - 1;
      }
      return id;
    }

    internal static string NameOf(int id)
    {
      return id >= 0 && id < s_Names.Count ? s_Names[id] : "";
    }
  }

  public class SpriteRenderer : Renderer
  {
    [SerializeField] private Color m_Color = Color.white;

    public Color color
    {
      get { return m_Color; }
      set { m_Color = value; }
    }
  }

  public class MeshRenderer : Renderer
  {
  }

  public class SkinnedMeshRenderer : Renderer
  {
  }

  public class Light : Behaviour
  {
    public Color color = Color.white;
    public float intensity = 1f;
    public float bounceIntensity = 1f;
  }

  public enum FogMode
  {
    Linear = 1,
    Exponential = 2,
    ExponentialSquared = 3,
  }

  /// <summary>The scene's lighting and fog, with Unity's defaults for a new scene.</summary>
  public static class RenderSettings
  {
    public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
    public static float ambientIntensity = 1f;
    public static Material skybox;
    public static bool fog;
    public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    public static FogMode fogMode = FogMode.ExponentialSquared;
    public static float fogStartDistance = 0f;
    public static float fogEndDistance = 300f;
    public static float fogDensity = 0.01f;
  }

  /// <summary>Image copies between render textures: there are no pixels here, so nothing is copied.</summary>
  public static class Graphics
  {
    public static void Blit(Texture source, RenderTexture dest)
    {
    }

    public static void Blit(Texture source, RenderTexture dest, Material mat)
    {
    }
  }

  /// <summary>Editor drawing aids: nothing is drawn; the colour is kept.</summary>
  public static class Gizmos
  {
    public static Color color = Color.white;

    public static void DrawLine(Vector3 from, Vector3 to)
    {
    }

    public static void DrawSphere(Vector3 center, float radius)
    {
    }
  }
}
