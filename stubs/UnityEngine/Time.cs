// Stand-in for the Unity engine: Time, advanced by the frame loop (Host.RunFrame), not by the clock.
namespace UnityEngine
{
  public static class Time
  {
    /// <summary>Scaled seconds at the start of this frame.</summary>
    public static float time { get; internal set; }

    /// <summary>Scaled seconds of the last frame.</summary>
    public static float deltaTime { get; internal set; }

    public static float unscaledTime { get; internal set; }

    internal static float unscaledDeltaTime { get; set; }

    /// <summary>Unscaled seconds of the frames run so far.</summary>
    public static float realtimeSinceStartup { get { return unscaledTime; } }

    public static float timeScale { get; set; } = 1f;

    internal static int frameCount { get; set; }

    internal static void Reset()
    {
      time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
      timeScale = 1f;
      frameCount = 0;
    }
  }
}
