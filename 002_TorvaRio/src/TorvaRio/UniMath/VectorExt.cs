/*
 * Extension helpers over UniMath vectors: a containment test against Rect, component-wise min and
 * max, dropping one axis to a Vector2, and floor, ceiling or rounding of each component to an
 * IntVec3.
 */
using TorvaRio.Math;

namespace TorvaRio.UniMath
{
  public static class VectorExt
  {
    /// <summary>
    /// Both edges count as inside.
    /// </summary>
    public static bool IsInRect(this Vector2 v, Rect rect)
    {
      return v.x >= rect.xMin && v.x <= rect.xMax && v.y >= rect.yMin && v.y <= rect.yMax;
    }

    /// <summary>
    /// Each component is chosen separately, so the result can match neither input: (1, 5) and (3,
    /// 2) give (1, 2).
    /// </summary>
    public static Vector2 Min(this Vector2 a, Vector2 b) { return new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y)); }
    public static Vector2 Max(this Vector2 a, Vector2 b) { return new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y)); }
    public static Vector3 Min(this Vector3 a, Vector3 b) { return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z)); }
    public static Vector3 Max(this Vector3 a, Vector3 b) { return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z)); }

    /// <summary>
    /// Each keeps the two named components in that order; _xz drops y and puts z in the Vector2's
    /// y.
    /// </summary>
    public static Vector2 _xy(this Vector3 v) { return new Vector2(v.x, v.y); }
    public static Vector2 _xz(this Vector3 v) { return new Vector2(v.x, v.z); }
    public static Vector2 _yz(this Vector3 v) { return new Vector2(v.y, v.z); }

    /// <summary>
    /// For (-1.5, 2.5, 0.5) FloorToInt gives (-2, 2, 0), CeilToInt gives (-1, 3, 1), and
    /// RoundToInt, sending halves to even, gives (-2, 2, 0).
    /// </summary>
    public static IntVec3 FloorToInt(this Vector3 v) { return new IntVec3(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y), Mathf.FloorToInt(v.z)); }
    public static IntVec3 CeilToInt(this Vector3 v) { return new IntVec3(Mathf.CeilToInt(v.x), Mathf.CeilToInt(v.y), Mathf.CeilToInt(v.z)); }
    public static IntVec3 RoundToInt(this Vector3 v) { return new IntVec3(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z)); }
  }
}
