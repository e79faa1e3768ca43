// Stand-in for the Unity engine: the art assets (Material, Shader, textures, Sprite, Font). The
// art itself is missing, so each is a blank object that keeps only what the code sets on it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  /// <summary>A shader by name; with no shader sources here, every name finds a blank one.</summary>
  public class Shader : Object
  {
    internal Shader()
    {
    }

    public static Shader Find(string name)
    {
      return new Shader { name = name };
    }
  }

  /// <summary>A shader with its property values, kept by property name.</summary>
  public class Material : Object
  {
    // -1: the shader's queue, which for the blank stand-in shader is the geometry queue.
    private const int ShaderRenderQueue = 2000;

    [SerializeField] private int m_RenderQueue = -1;
    [NonSerialized] private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
    [NonSerialized] private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
    [NonSerialized] private readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
    [NonSerialized] private readonly Dictionary<string, Vector2> m_TextureOffsets = new Dictionary<string, Vector2>();

    internal Material()
    {
    }

    public Material(Shader shader)
    {
      this.shader = shader;
    }

    /// <summary>A copy: same shader, queue and property values.</summary>
    public Material(Material source)
    {
      name = source.name;
      shader = source.shader;
      m_RenderQueue = source.m_RenderQueue;
      m_Floats = new Dictionary<string, float>(source.m_Floats);
      m_Colors = new Dictionary<string, Color>(source.m_Colors);
      m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
      m_TextureOffsets = new Dictionary<string, Vector2>(source.m_TextureOffsets);
    }

    public Shader shader { get; set; }

    public int renderQueue
    {
      get { return m_RenderQueue >= 0 ? m_RenderQueue : ShaderRenderQueue; }
      set { m_RenderQueue = value; }
    }

    public void SetFloat(string name, float value)
    {
      m_Floats[name] = value;
    }

    public void SetColor(string name, Color color)
    {
      m_Colors[name] = color;
    }

    public void SetVector(string name, Vector4 vector)
    {
      m_Vectors[name] = vector;
    }

    /// <summary>Where the texture property's image starts: (0.5, 0) shifts it half its width.</summary>
    public void SetTextureOffset(string name, Vector2 offset)
    {
      m_TextureOffsets[name] = offset;
    }
  }

  public class Texture : Object
  {
    internal Texture()
    {
    }
  }

  public class Texture2D : Texture
  {
    internal Texture2D()
    {
    }
  }

  public class RenderTexture : Texture
  {
    internal RenderTexture()
    {
    }
  }

  public sealed class Sprite : Object
  {
    internal Sprite()
    {
    }
  }

  public sealed class Font : Object
  {
    internal Font()
    {
    }
  }
}
