/*
 * Extension helpers on Unity Bounds: a containment test, uniform growth, and projections onto the
 * XY, XZ and YZ planes as a Rect.
 */
using UnityEngine;

namespace TorvaRio.UniMath
{
  public static class BoundsExt
  {
    public static bool FitsIn(this Bounds b, Bounds another)
    {
      // Min edges are inclusive and max edges exclusive, so bounds identical to another do not fit
      // in it.
      return b.min.x >= another.min.x && b.max.x < another.max.x &&
             b.min.y >= another.min.y && b.max.y < another.max.y &&
             b.min.z >= another.min.z && b.max.z < another.max.z;
    }

    public static Bounds ExpandSize(this Bounds b, Vector3 amount)
    {
      // Amount is added to the full size, so each face moves out by half of it: size 2 plus 1
      // gives 3.
      return new Bounds(b.center, b.size + amount);
    }

    public static Rect ToRectXY(this Bounds b)
    {
      // A Rect starts at its min corner: a center of 1 with size 4 gives x = -1 and width 4.
      return new Rect(
        b.center.x - b.size.x * 0.5f,
        b.center.y - b.size.y * 0.5f,
        b.size.x,
        b.size.y);
    }

    public static Rect ToRectXZ(this Bounds b)
    {
      return new Rect(
        b.center.x - b.size.x * 0.5f,
        b.center.z - b.size.z * 0.5f,
        b.size.x,
        b.size.z);
    }

    public static Rect ToRectYZ(this Bounds b)
    {
      return new Rect(
        b.center.y - b.size.y * 0.5f,
        b.center.z - b.size.z * 0.5f,
        b.size.y,
        b.size.z);
    }
  }
}
