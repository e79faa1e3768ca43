// Stand-in for the Unity engine: Input, Screen, SystemInfo and the enums they take. There is no
// device: a host presses keys with Input.Press and the screen has a fixed size.
using System.Collections.Generic;

namespace UnityEngine
{
  public enum KeyCode
  {
    None = 0, Escape = 27, RightArrow = 275,
  }

  public enum SendMessageOptions
  {
    RequireReceiver = 0, DontRequireReceiver = 1,
  }

  [System.Flags]
  public enum HideFlags
  {
    None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
  }

  public static class Input
  {
    static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> pressedThisFrame = new HashSet<KeyCode>();

    public static bool GetKey(KeyCode key) { return held.Contains(key); }
    public static bool GetKeyDown(KeyCode key) { return pressedThisFrame.Contains(key); }
    public static void ResetInputAxes() { held.Clear(); pressedThisFrame.Clear(); }

    /// <summary>
    /// Stand-in API for the host: the key is down until Release, and GetKeyDown answers true until
    /// EndFrame.
    /// </summary>
    public static void Press(KeyCode key) { held.Add(key); pressedThisFrame.Add(key); }
    public static void Release(KeyCode key) { held.Remove(key); }
    public static void EndFrame() { pressedThisFrame.Clear(); }
  }

  public struct Resolution
  {
    public int width, height, refreshRate;
  }

  public static class Screen
  {
    static Resolution resolution = new Resolution { width = 1280, height = 720, refreshRate = 60 };

    public static int width { get { return resolution.width; } }
    public static int height { get { return resolution.height; } }
    public static float dpi { get { return 160f; } }
    public static Resolution currentResolution { get { return resolution; } }

    public static void SetResolution(int width, int height, bool fullscreen)
    {
      resolution.width = width;
      resolution.height = height;
    }
  }

  public static class SystemInfo
  {
    public static int systemMemorySize { get { return (int) (System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    public static string graphicsDeviceName { get { return "Null Device"; } }
    public static string deviceModel { get { return System.Environment.MachineName; } }
  }

  public static class LayerMask
  {
    static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

    /// <summary>
    /// The built-in layers come first; any other name gets the next free layer on first ask.
    /// </summary>
    public static int NameToLayer(string layerName)
    {
      var i = layers.IndexOf(layerName);
      if (i >= 0) return i;
      layers.Add(layerName);
      return layers.Count - 1;
    }
  }
}
