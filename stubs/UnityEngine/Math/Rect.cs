// Stand-in for the Unity engine: Rect, RectOffset, Bounds and Matrix4x4.
using System;

namespace UnityEngine
{
  public struct Rect : IEquatable<Rect>
  {
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

    public static Rect zero { get { return new Rect(0, 0, 0, 0); } }

    public float xMin { get { return x; } set { width += x - value; x = value; } }
    public float yMin { get { return y; } set { height += y - value; y = value; } }
    public float xMax { get { return x + width; } set { width = value - x; } }
    public float yMax { get { return y + height; } set { height = value - y; } }
    public Vector2 position { get { return new Vector2(x, y); } set { x = value.x; y = value.y; } }
    public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
    public Vector2 center { get { return new Vector2(x + width * 0.5f, y + height * 0.5f); } }
    public Vector2 min { get { return new Vector2(xMin, yMin); } }
    public Vector2 max { get { return new Vector2(xMax, yMax); } }

    /// <summary>
    /// The min edges are inside, the max edges outside.
    /// </summary>
    public bool Contains(Vector2 p) { return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax; }
    public bool Contains(Vector3 p) { return Contains((Vector2) p); }

    public static bool operator==(Rect a, Rect b) { return a.Equals(b); }
    public static bool operator!=(Rect a, Rect b) { return !a.Equals(b); }
    public bool Equals(Rect o) { return x == o.x && y == o.y && width == o.width && height == o.height; }
    public override bool Equals(object o) { return o is Rect && Equals((Rect)o); }
    public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
    public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
  }

  [Serializable]
  public class RectOffset
  {
    public int left, right, top, bottom;

    public RectOffset() { }
    public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

    public int horizontal { get { return left + right; } }
    public int vertical { get { return top + bottom; } }
  }

  public struct Bounds
  {
    public Vector3 center;
    public Vector3 extents;

    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

    public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
    public Vector3 min { get { return center - extents; } }
    public Vector3 max { get { return center + extents; } }

    public bool Contains(Vector3 p)
    {
      var mi = min; var ma = max;
      return p.x >= mi.x && p.x <= ma.x && p.y >= mi.y && p.y <= ma.y && p.z >= mi.z && p.z <= ma.z;
    }

    public bool Intersects(Bounds b)
    {
      return min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
    }

    public override string ToString() { return string.Format("Center: {0}, Extents: {1}", center, extents); }
  }

  /// <summary>
  /// mRC is row R, column C; points are column vectors.
  /// </summary>
  public struct Matrix4x4
  {
    public float m00, m01, m02, m03;
    public float m10, m11, m12, m13;
    public float m20, m21, m22, m23;
    public float m30, m31, m32, m33;

    public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
    {
      var x = q * new Vector3(s.x, 0, 0);
      var y = q * new Vector3(0, s.y, 0);
      var z = q * new Vector3(0, 0, s.z);
      return new Matrix4x4
      {
        m00 = x.x, m01 = y.x, m02 = z.x, m03 = pos.x,
        m10 = x.y, m11 = y.y, m12 = z.y, m13 = pos.y,
        m20 = x.z, m21 = y.z, m22 = z.z, m23 = pos.z,
        m33 = 1
      };
    }
  }
}
