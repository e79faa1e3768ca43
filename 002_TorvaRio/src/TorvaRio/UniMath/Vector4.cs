/*
 * Plain float four-component vector storing x, y, z, w with no arithmetic; ToString shows one
 * decimal each.
 */
namespace TorvaRio.UniMath
{
  public struct Vector4
  {
    public float x, y, z, w;

    public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
  }
}
