/*
 * An immutable 2D integer vector with value equality, arithmetic against ints and floats,
 * conversions to float vectors and to and from IntVec3, and text parsing. Parse and TryParse share
 * one regex that is built on first use and cached in a static field. Multiplying or dividing by a
 * float yields a float Vector2 rather than truncating.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TorvaRio.UniMath;

namespace TorvaRio.Math
{
  public struct IntVec2: IEquatable<IntVec2>
  {
    public readonly int x, y;

    public bool IsZero { get { return x == 0 && y == 0; } }
    public int sqrMagnitude { get { return x * x + y * y; } }

    public IntVec2(int a, int b) { x = a; y = b; }

    public static bool operator==(IntVec2 a, IntVec2 b) { return a.Equals(b); }
    public static bool operator!=(IntVec2 a, IntVec2 b) { return !a.Equals(b); }

    public static implicit operator Vector2 (IntVec2 p) { return new Vector2(p.x, p.y); }

    public static IntVec2 operator+(IntVec2 a, IntVec2 b) { return new IntVec2(a.x + b.x, a.y + b.y); }
    public static IntVec2 operator-(IntVec2 a, IntVec2 b) { return new IntVec2(a.x - b.x, a.y - b.y); }
    public static IntVec2 operator*(IntVec2 a, int b) { return new IntVec2(a.x * b, a.y * b); }
    /// <summary>
    /// Integer division truncates toward zero, unlike ArithmExt.Partition: (-3, 3)/2 gives (-1, 1).
    /// </summary>
    public static IntVec2 operator/(IntVec2 a, int b) { return new IntVec2(a.x / b, a.y / b); }
    public static IntVec2 operator*(int a, IntVec2 b) { return new IntVec2(a * b.x, a * b.y); }
    public static Vector2 operator*(IntVec2 a, float b) { return new Vector2(a.x * b, a.y * b); }
    public static Vector2 operator/(IntVec2 a, float b) { return new Vector2(a.x / b, a.y / b); }
    public static Vector2 operator*(float a, IntVec2 b) { return new Vector2(a * b.x, a * b.y); }

    public static readonly IntVec2 zero = new IntVec2(0, 0);
    public static readonly IntVec2 one  = new IntVec2(1, 1);

    /// <summary>
    /// x runs outermost and y innermost, and a count of zero or less on either axis yields nothing.
    /// </summary>
    public static IEnumerable<IntVec2> Range(IntVec2 start, IntVec2 count)
    {
      var end = start + count;
      for (int x = start.x; x < end.x; ++x)
        for (int y = start.y; y < end.y; ++y)
          yield return new IntVec2(x, y);
    }

    public static IntVec2 Parse(string str)
    {
      IntVec2 rv;
      // The TryParse result is ignored, so unparseable text returns (0, 0).
      TryParse(str, out rv);
      return rv;
    }

    public bool Equals(IntVec2 o)
    {
      return o.x == x && o.y == y;
    }

    public override bool Equals(object o)
    {
      return (o is IntVec2) ? Equals((IntVec2)o) : false;
    }

    public override string ToString()
    {
      return string.Format("({0}, {1})", x, y);
    }

    static Regex parseRegex = null;
    public static bool TryParse(string str, out IntVec2 v)
    {
      // The pattern accepts two signed integers separated by a comma or semicolon, optionally
      // wrapped in brackets or parentheses. It is not anchored and only the first match is used,
      // so "pos=(3; -4) end" gives (3, -4).
      Regex regex = parseRegex ?? (parseRegex = new Regex(@"\s*[\[\(]?\s*(\-?[0-9]+)\s*[,;]\s*(\-?[0-9]+)\s*[\]\)]?"));

      MatchCollection matches = regex.Matches(str);

      if (matches.Count > 0)
      {
        Match match = matches[0];

        int x, y;

        bool ok1 = int.TryParse(match.Groups[1].Value, out x);
        bool ok2 = int.TryParse(match.Groups[2].Value, out y);

        // int.TryParse fails when a digit string overflows int, and that case falls through to
        // returning false.
        if (ok1 && ok2)
        {
          v = new IntVec2(x, y);
          return true;
        }
      }
      v = default(IntVec2);
      return false;
    }

    public override int GetHashCode()
    {
      return x * 31 + y;
    }

    public static explicit operator UnityEngine.Vector2 (IntVec2 i) { return new UnityEngine.Vector2(i.x, i.y); }
    public static explicit operator UnityEngine.Vector3 (IntVec2 i) { return new UnityEngine.Vector3(i.x, i.y, 0); }
    /// <summary>
    /// Widening to IntVec3 sets z to 0 implicitly, while narrowing back drops z and must be written
    /// explicitly.
    /// </summary>
    public static implicit operator IntVec3 (IntVec2 i) { return new IntVec3(i.x, i.y, 0); }
    public static explicit operator IntVec2 (IntVec3 i) { return new IntVec2(i.x, i.y); }
  }
}
