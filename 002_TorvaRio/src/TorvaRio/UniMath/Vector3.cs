/*
 * Float 3D vector value with arithmetic, dot product and a normalized copy; IntVec3 casts and
 * scales into it, and VectorExt rounds it back to grid coordinates.
 */
using System;

namespace TorvaRio.UniMath
{
  /// <summary>
  /// Unity-free float 3D vector with the members of UnityEngine.Vector3 that TorvaRio uses.
  /// </summary>
  public struct Vector3
  {
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public float sqrMagnitude { get { return x * x + y * y + z * z; } }
    public float magnitude { get { return Mathf.Sqrt(sqrMagnitude); } }
    /// <summary>
    /// A zero vector stays zero instead of dividing by zero.
    /// </summary>
    public Vector3 normalized { get { var m = magnitude; return m > 1e-5f ? this / m : new Vector3(0, 0, 0); } }

    /// <summary>
    /// Zero for perpendicular vectors: Dot((1, 0, 0), (0, 1, 0)) is 0; a vector with itself gives
    /// its sqrMagnitude.
    /// </summary>
    public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

    public static Vector3 operator+(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator-(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator-(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
    public static Vector3 operator*(Vector3 a, float b) { return new Vector3(a.x * b, a.y * b, a.z * b); }
    public static Vector3 operator*(float a, Vector3 b) { return new Vector3(a * b.x, a * b.y, a * b.z); }
    public static Vector3 operator/(Vector3 a, float b) { return new Vector3(a.x / b, a.y / b, a.z / b); }

    public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
  }
}
