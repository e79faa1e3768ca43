/*
 * Float 2D vector value with arithmetic and dot product; VectorExt produces it by dropping one
 * axis of a Vector3.
 */
using System;

namespace TorvaRio.UniMath
{
  /// <summary>
  /// Unity-free float 2D vector with the members of UnityEngine.Vector2 that TorvaRio uses.
  /// </summary>
  public struct Vector2
  {
    public float x, y;

    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public float sqrMagnitude { get { return x * x + y * y; } }
    /// <summary>
    /// Square root in single precision through Mathf: (3, 4) gives 5; compare sqrMagnitude instead
    /// when only the order of lengths matters.
    /// </summary>
    public float magnitude { get { return Mathf.Sqrt(sqrMagnitude); } }

    public static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }

    public static Vector2 operator+(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
    public static Vector2 operator-(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
    public static Vector2 operator-(Vector2 a) { return new Vector2(-a.x, -a.y); }
    public static Vector2 operator*(Vector2 a, float b) { return new Vector2(a.x * b, a.y * b); }
    public static Vector2 operator*(float a, Vector2 b) { return new Vector2(a * b.x, a * b.y); }
    /// <summary>
    /// Float division: dividing by zero gives infinities or NaN rather than an exception.
    /// </summary>
    public static Vector2 operator/(Vector2 a, float b) { return new Vector2(a.x / b, a.y / b); }

    /// <summary>
    /// One decimal each: (1.26, 2) prints as (1.3, 2.0).
    /// </summary>
    public override string ToString() { return string.Format("({0:F1}, {1:F1})", x, y); }
  }
}
