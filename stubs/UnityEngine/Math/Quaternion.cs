// Stand-in for the Unity engine: Quaternion (rotations; Euler angles in degrees, applied z, then x, then y).
using System;

namespace UnityEngine
{
  public struct Quaternion : IEquatable<Quaternion>
  {
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

    public static Quaternion Euler(float x, float y, float z) { return Euler(new Vector3(x, y, z)); }
    public static Quaternion Euler(Vector3 e)
    {
      return AngleAxis(e.y, Vector3.up) * AngleAxis(e.x, Vector3.right) * AngleAxis(e.z, Vector3.forward);
    }

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
      var half = angle * Mathf.Deg2Rad * 0.5f;
      var n = axis.normalized * Mathf.Sin(half);
      return new Quaternion(n.x, n.y, n.z, Mathf.Cos(half));
    }

    public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
      var f = forward.normalized;
      if (f.sqrMagnitude < 1e-10f) return identity;
      var r = Vector3.Cross(upwards, f).normalized;
      if (r.sqrMagnitude < 1e-10f) r = Vector3.right;
      var u = Vector3.Cross(f, r);
      // Columns r, u, f of the rotation matrix.
      float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z;
      float tr = m00 + m11 + m22;
      if (tr > 0)
      {
        var s = Mathf.Sqrt(tr + 1f) * 2f;
        return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
      }
      if (m00 > m11 && m00 > m22)
      {
        var s = Mathf.Sqrt(1f + m00 - m11 - m22) * 2f;
        return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
      }
      if (m11 > m22)
      {
        var s = Mathf.Sqrt(1f + m11 - m00 - m22) * 2f;
        return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
      }
      var t = Mathf.Sqrt(1f + m22 - m00 - m11) * 2f;
      return new Quaternion((m02 + m20) / t, (m12 + m21) / t, 0.25f * t, (m10 - m01) / t);
    }

    public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

    public Vector3 eulerAngles
    {
      get
      {
        // Inverse of Euler's y * x * z order.
        float sinX = 2f * (w * x - y * z);
        float ex = Mathf.Abs(sinX) >= 1f ? Mathf.Sign(sinX) * 90f : (float) Math.Asin(sinX) * Mathf.Rad2Deg;
        float ey = Mathf.Atan2(2f * (w * y + x * z), 1f - 2f * (x * x + y * y)) * Mathf.Rad2Deg;
        float ez = Mathf.Atan2(2f * (w * z + x * y), 1f - 2f * (x * x + z * z)) * Mathf.Rad2Deg;
        return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
      }
      set { this = Euler(value); }
    }

    static float Wrap(float a) { a %= 360f; return a < 0 ? a + 360f : a; }

    public static Quaternion operator*(Quaternion a, Quaternion b)
    {
      return new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    public static Vector3 operator*(Quaternion q, Vector3 v)
    {
      var u = new Vector3(q.x, q.y, q.z);
      var t = 2f * Vector3.Cross(u, v);
      return v + q.w * t + Vector3.Cross(u, t);
    }

    /// <summary>
    /// The Abs makes q and -q, which give the same rotation, compare equal here; Unity's ==
    /// compares the plain dot product with 1 - 1e-6, so q == -q is false there.
    /// </summary>
    public static bool operator==(Quaternion a, Quaternion b) { return Mathf.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 1f - 1e-6f; }
    public static bool operator!=(Quaternion a, Quaternion b) { return !(a == b); }

    public bool Equals(Quaternion o) { return x == o.x && y == o.y && z == o.z && w == o.w; }
    public override bool Equals(object o) { return o is Quaternion && Equals((Quaternion)o); }
    public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
    public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
  }
}
