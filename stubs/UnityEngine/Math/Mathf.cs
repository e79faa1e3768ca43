// Stand-in for the Unity engine: Mathf (single-precision maths) and Random.
using System;

namespace UnityEngine
{
  public static class Mathf
  {
    public const float PI = (float) Math.PI;
    public const float Deg2Rad = PI / 180f;
    public const float Rad2Deg = 180f / PI;
    public static readonly float Epsilon = float.Epsilon;

    public static float Abs(float f) { return Math.Abs(f); }
    public static int Abs(int i) { return Math.Abs(i); }
    public static float Max(float a, float b) { return a > b ? a : b; }
    public static int Max(int a, int b) { return a > b ? a : b; }
    /// <summary>
    /// An empty array throws IndexOutOfRangeException here, in this and the int overload; Unity's
    /// Max returns 0 when given no values.
    /// </summary>
    public static float Max(params float[] values) { var m = values[0]; foreach (var v in values) m = Max(m, v); return m; }
    public static int Max(params int[] values) { var m = values[0]; foreach (var v in values) m = Max(m, v); return m; }
    public static float Min(float a, float b) { return a < b ? a : b; }
    public static int Min(int a, int b) { return a < b ? a : b; }
    /// <summary>
    /// An empty array throws IndexOutOfRangeException here, in this and the int overload; Unity's
    /// Min returns 0 when given no values.
    /// </summary>
    public static float Min(params float[] values) { var m = values[0]; foreach (var v in values) m = Min(m, v); return m; }
    public static int Min(params int[] values) { var m = values[0]; foreach (var v in values) m = Min(m, v); return m; }
    public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
    public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
    public static float Clamp01(float v) { return Clamp(v, 0, 1); }
    public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    public static bool Approximately(float a, float b) { return Abs(b - a) < Max(1e-6f * Max(Abs(a), Abs(b)), Epsilon * 8); }

    public static float Sqrt(float f) { return (float) Math.Sqrt(f); }
    public static float Pow(float f, float p) { return (float) Math.Pow(f, p); }
    public static float Sin(float f) { return (float) Math.Sin(f); }
    public static float Cos(float f) { return (float) Math.Cos(f); }
    public static float Tan(float f) { return (float) Math.Tan(f); }
    public static float Atan2(float y, float x) { return (float) Math.Atan2(y, x); }
    public static float Acos(float f) { return (float) Math.Acos(f); }
    public static float Sign(float f) { return f >= 0 ? 1f : -1f; }

    /// <summary>
    /// Halves go to the even neighbour, as in Unity: 2.5 gives 2, 3.5 gives 4.
    /// </summary>
    public static float Round(float f) { return (float) Math.Round(f); }
    public static int RoundToInt(float f) { return (int) Math.Round(f); }
    public static int FloorToInt(float f) { return (int) Math.Floor(f); }
    public static int CeilToInt(float f) { return (int) Math.Ceiling(f); }
  }

  public static class Random
  {
    static readonly System.Random random = new System.Random();

    /// <summary>
    /// The float range includes max; the int range excludes it.
    /// </summary>
    public static float Range(float min, float max) { return min + (float) random.NextDouble() * (max - min); }
    public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
    public static float value { get { return (float) random.NextDouble(); } }
    public static Vector2 insideUnitCircle
    {
      get
      {
        var angle = Range(0, 2 * Mathf.PI);
        var radius = Mathf.Sqrt(value);
        return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
      }
    }
  }
}
