namespace TorvaRio.UniMath
{
  /// <summary>
  /// Float maths in single precision, as UnityEngine.Mathf has it.
  /// </summary>
  public static class Mathf
  {
    public static int Max(int a, int b) { return a > b ? a : b; }
    public static int Min(int a, int b) { return a < b ? a : b; }
    public static float Max(float a, float b) { return a > b ? a : b; }
    public static float Min(float a, float b) { return a < b ? a : b; }

    public static float Sqrt(float f) { return (float) System.Math.Sqrt(f); }
    public static float Pow(float f, float p) { return (float) System.Math.Pow(f, p); }
    public static float Sin(float f) { return (float) System.Math.Sin(f); }
    public static float Cos(float f) { return (float) System.Math.Cos(f); }
    public static float Acos(float f) { return (float) System.Math.Acos(f); }

    public static int FloorToInt(float f) { return (int) System.Math.Floor(f); }
    public static int CeilToInt(float f) { return (int) System.Math.Ceiling(f); }
    /// <summary>
    /// Halves go to the even neighbour, as in Unity: 2.5 gives 2, 3.5 gives 4.
    /// </summary>
    public static int RoundToInt(float f) { return (int) System.Math.Round(f); }
  }
}
