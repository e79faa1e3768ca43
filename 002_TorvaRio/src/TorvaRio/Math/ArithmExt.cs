/*
 * Extension methods that give int, long and float small arithmetic helpers: clamping, floored
 * division, rounding toward or away from zero, sign, absolute value and multi-argument min and
 * max. The rounding, min, max and power helpers pass straight through to UniMath.Mathf, while the
 * rest are computed inline with no shared state.
 */
using System;
using System.Runtime.CompilerServices;
using TorvaRio.UniMath;
using UnityEngine;

namespace TorvaRio.Math
{
  public static class ArithmExt
  {
    public static int Clamp(this int a, int mi, int ma)
    {
      return a < mi ? mi : a > ma ? ma : a;
    }

    public static float Clamp(this float a, float mi, float ma)
    {
      return a < mi ? mi : a > ma ? ma : a;
    }
    
    // division with flooring rounding
    public static int Partition(this int a, int b)
    {
      // C# division truncates toward zero, so a negative a is shifted up by one before dividing
      // and the quotient is then lowered by one. With a = -7 and b = 2 this gives (-6)/2 - 1 = -4,
      // the floor of -3.5. The result is the floor only for positive b.
      return a < 0 ? (a+1)/b - 1 : a/b;
    }

    public static int Partition(this int a, int b, out int r)
    {
      // For positive b the remainder is normalised into [0, b), so the quotient is exact floored
      // division: a = -7, b = 3 gives r = 2 and (-7 - 2)/3 = -3.
      r = (((a % b) + b) % b);
      return (a - r) / b;
    }
    
    public static int SmallerInt(this float a) // return closest whole to zero
    {
      // 2.7 gives 2 and -2.7 gives -2.
      return a > 0 ? UniMath.Mathf.FloorToInt(a) : UniMath.Mathf.CeilToInt(a);
    }

    public static int LargerInt(this float a) // return furthest whole from zero
    {
      // 2.3 gives 3 and -2.3 gives -3.
      return a > 0 ? UniMath.Mathf.CeilToInt(a) : UniMath.Mathf.FloorToInt(a);
    }

    public static int FloorToInt(this float a) { return UniMath.Mathf.FloorToInt(a); }
    public static int CeilToInt(this float a) { return UniMath.Mathf.CeilToInt(a); }
    public static int RoundToInt(this float a) { return UniMath.Mathf.RoundToInt(a); }

    public static float Max(this float a, float b, float c, float d) { return UniMath.Mathf.Max(UniMath.Mathf.Max(a, b), UniMath.Mathf.Max(c, d)); }
    public static float Max(this float a, float b, float c) { return UniMath.Mathf.Max(UniMath.Mathf.Max(a, b), c); }
    public static float Max(this float a, float b) { return UniMath.Mathf.Max(a, b); }
    
    public static long Max(this long a, long b) { return System.Math.Max(a, b); }
    
    public static int Max(this int a, int b, int c, int d) { return UniMath.Mathf.Max(UniMath.Mathf.Max(a, b), UniMath.Mathf.Max(c, d)); }
    public static int Max(this int a, int b, int c) { return UniMath.Mathf.Max(UniMath.Mathf.Max(a, b), c); }
    public static int Max(this int a, int b) { return UniMath.Mathf.Max(a, b); }

    public static float Min(this float a, float b) { return UniMath.Mathf.Min(a, b); }
    public static int   Min(this int a, int b)     { return UniMath.Mathf.Min(a, b); }
    
    /// <summary>
    /// The remainder is taken against the floor of v/m, so it carries the sign of m: v = -1, m = 3
    /// gives -1 - (-1)(3) = 2.
    /// </summary>
    public static float Fmod(this float v, float m) { return v - (v / m).FloorToInt() * m; }
    
    public static float Pow(this float f, float pow) { return UniMath.Mathf.Pow(f, pow); }

    public static int Sgn(this int a)
    {
      if (a < 0) return -1;
      if (a > 0) return +1;
      return 0;
    }
    
    public static float Sgn(this float a)
    {
      if (a < 0) return -1;
      if (a > 0) return +1;
      return 0;
    }

    public static int Abs(this int a)
    {
      return a < 0 ? -a : a;
    }

    public static float Abs(this float a)
    {
      return a < 0 ? -a : a;
    }
  }
}
