/*
 * Integer axis-aligned boxes in two and three dimensions, each stored as a minimum corner plus a
 * size, with the exclusive and inclusive maximum corners derived from those two. Factory methods
 * build a box from min and size, or from min and either maximum, and intersection, expansion and
 * the float conversions all go back through those factories. Each box type carries a struct
 * enumerator, so foreach visits every integer cell without boxing.
 */
using System;
using TorvaRio.UniMath;

namespace TorvaRio.Math
{
  public struct IntRect: IEquatable<IntRect>
  {
    /// <summary>
    /// Empty has its min at 2^29 and a size of -2^30, so its ExclMax of -2^29 lies below its min on
    /// each axis. Full spans [-2^29, 2^29) on each axis.
    /// </summary>
    public static IntRect Empty { get { return new IntRect(IntVec2.one * (1 << 29), IntVec2.one * -(1 << 30)); } }
    public static IntRect Full { get { return new IntRect(IntVec2.one * -(1 << 29), IntVec2.one * (1 << 30)); } }
    public IntVec2 Min { get { return min; } }
    public IntVec2 Size { get { return size; } }
    public IntVec2 ExclMax { get { return min + size; } }
    public IntVec2 InclMax { get { return min + size - IntVec2.one; } }
    public Vector2 Center { get { return (Vector2) min + size * 0.5f; } }

    readonly IntVec2 min;
    readonly IntVec2 size;

    IntRect(IntVec2 origin, IntVec2 size)
    {
      this.min = origin;
      this.size = size;
    }

    public static IntRect MinSize(IntVec2 min, IntVec2 size)
    {
      return new IntRect(min, size);
    }

    public static IntRect MinExclMax(IntVec2 min, IntVec2 emax)
    {
      return new IntRect(min, emax - min);
    }

    public static IntRect MinInclMax(IntVec2 min, IntVec2 imax)
    {
      return new IntRect(min, imax + IntVec2.one - min);
    }

    public bool Intersects(IntRect another)
    {
      // This is a half-open test, so boxes that only share an edge, such as x-ranges [0,2) and
      // [2,4), do not intersect.
      return
        ExclMax.x > another.min.x &&
        min.x < another.ExclMax.x &&
        ExclMax.y > another.min.y &&
        min.y < another.ExclMax.y;
    }

    public IntRect Intersection(IntRect b)
    {
      // The overlap runs from the larger min to the smaller ExclMax. For disjoint rectangles the
      // size comes out zero or negative on some axis: x-ranges [0,2) and [5,7) give min 5 and size
      // -3, so check Intersects first when that matters.
      return MinExclMax(
        IntVecExt.Max(min, b.min),
        IntVecExt.Min(ExclMax, b.ExclMax)
      );
    }

    public override string ToString()
    {
      return $"{{ origin: {Min}; size: {Size} }}";
    }

    public bool Equals(IntRect another)
    {
      return
        Min.Equals(another.Min) &&
        Size.Equals(another.Size);
    }

    public Enumerator GetEnumerator() { return new Enumerator(this); }

    public struct Enumerator
    {
      public IntVec2 Current { get { return new IntVec2(x, y); } }

      public Enumerator(IntRect b)
      {
        x0 = b.Min.x;
        y0 = b.Min.y;
        x1 = x0 + b.Size.x;
        y1 = y0 + b.Size.y;
        // The enumerator starts one column before x0 with y at the end, so the first MoveNext
        // wraps y to y0 and steps x to x0. y runs innermost and x outermost.
        x = x0 - 1;
        y = y1;
      }

      public bool MoveNext()
      {
        int y_plus;
        y = y_plus = y + 1; // y plus one
        if (y_plus >= y1)
        {
          y = y0;
          if (y >= y1) return false;
          x = y_plus= x + 1; // x plus one
          // y_plus is reused here to hold the new x.
          if (y_plus >= x1) return false;
        }
        return true;
      }

      int x, y;
      readonly int x1, y1, x0, y0;
    }
  }

  public struct IntBounds3: IEquatable<IntBounds3>
  {
    /// <summary>
    /// These are the same magnitudes as IntRect.Empty and Full: 536870912 is 2^29 and 1073741824 is
    /// 2^30.
    /// </summary>
    public static IntBounds3 Empty { get { return new IntBounds3(536870912 * IntVec3.one, -1073741824 * IntVec3.one); } }
    public static IntBounds3 Full { get { return new IntBounds3(-536870912 * IntVec3.one, 1073741824 * IntVec3.one); } }
    public IntVec3 Min { get { return min; } }
    public IntVec3 Size { get { return size; } }
    public IntVec3 ExclMax { get { return min + size; } }
    public IntVec3 InclMax { get { return min + size - IntVec3.one; } }
    public Vector3 Center { get { return (Vector3) min + size * 0.5f; } }

    readonly IntVec3 min;
    readonly IntVec3 size;

    IntBounds3(IntVec3 origin, IntVec3 size)
    {
      this.min = origin;
      this.size = size;
    }

    public static IntBounds3 MinSize(IntVec3 min, IntVec3 size)
    {
      return new IntBounds3(min, size);
    }

    public static IntBounds3 MinExclMax(IntVec3 min, IntVec3 emax)
    {
      return new IntBounds3(min, emax - min);
    }

    public static IntBounds3 MinInclMax(IntVec3 min, IntVec3 imax)
    {
      return new IntBounds3(min, imax + IntVec3.one - min);
    }

    /// <summary>
    /// The center is min plus half the size, so the Bounds spans exactly min to ExclMax: min
    /// (0,0,0) with size (2,4,6) gives center (1,2,3) and max (2,4,6).
    /// </summary>
    public static implicit operator Bounds(IntBounds3 ib) { return new Bounds(ib.Center, (Vector3) ib.size); }

    public static IntBounds3 operator+(IntBounds3 b, IntVec3 off)
    {
      return new IntBounds3(b.min + off, b.Size);
    }

    public static IntBounds3 operator-(IntBounds3 b, IntVec3 off)
    {
      return new IntBounds3(b.min - off, b.Size);
    }

    public bool Intersects(IntBounds3 another)
    {
      return
        ExclMax.x > another.min.x &&
        min.x < another.ExclMax.x &&
        ExclMax.y > another.min.y &&
        min.y < another.ExclMax.y &&
        ExclMax.z > another.min.z &&
        min.z < another.ExclMax.z;
    }

    public IntBounds3 Intersection(IntBounds3 b)
    {
      return MinExclMax(
        min.Max(b.min),
        ExclMax.Min(b.ExclMax)
      );
    }

    public override string ToString()
    {
      return $"{{ origin: {Min}; size: {Size} }}";
    }

    public Enumerator GetEnumerator() { return new Enumerator(this); }

    public bool Equals(IntBounds3 another)
    {
      return
        Min.Equals(another.Min) &&
        Size.Equals(another.Size);
    }

    public override bool Equals(object another)
    {
      return 
        another is IntBounds3 &&
        Equals((IntBounds3) another);
    }

    public override int GetHashCode()
    {
      // Multiplication binds tighter than XOR, so only the size hash is scaled by 431 before the
      // two are combined.
      return Min.GetHashCode() ^ Size.GetHashCode() * 431;
    }

    /// <summary>
    /// Each axis is clamped to the inclusive range Min..InclMax: a box with min (0,0,0) and size
    /// (4,4,4) maps (5,-3,1) to (3,0,1).
    /// </summary>
    public IntVec3 ClosestPointInside(IntVec3 point)
    {
      return new IntVec3(
        point.x.Clamp(Min.x, InclMax.x),
        point.y.Clamp(Min.y, InclMax.y),
        point.z.Clamp(Min.z, InclMax.z)
      );
    }

    public struct Enumerator
    {
      public IntVec3 Current { get { return new IntVec3(x, y, z); } }

      public Enumerator(IntBounds3 b)
      {
        x0 = b.Min.x;
        y0 = b.Min.y;
        z0 = b.Min.z;
        x1 = x0 + b.Size.x;
        y1 = y0 + b.Size.y;
        z1 = z0 + b.Size.z;
        // This follows the same scheme as the IntRect enumerator with one more level: z runs
        // innermost, then y, then x. Any axis with zero or negative size yields nothing.
        x = x0 - 1;
        y = y1;
        z = z1;
      }

      public bool MoveNext()
      {
        int z_plus;
        z = z_plus = z + 1;
        if (z_plus >= z1)
        {
          z = z0;
          if (z >= z1) return false;
          y = z_plus = y + 1;
          if (z_plus >= y1)
          {
            y = y0;
            if (y >= y1) return false;
            x = z_plus = x + 1;
            if (z_plus >= x1) return false;
          }
        }
        return true;
      }

      int x, y, z;
      readonly int x1, y1, z1, x0, y0, z0;
    }
  }

  public static class IntBoundsExt
  {
    public static IntBounds3 ExpandToInt(this Bounds b)
    {
      // Flooring the min and ceiling the max makes the integer box cover the whole float box: min
      // 0.5 and max 2.1 on an axis become [0, 3).
      return IntBounds3.MinExclMax(b.min.FloorToInt(), b.max.CeilToInt());
    }

    public static IntBounds3 RoundToInt(this Bounds b)
    {
      // Both corners are rounded, so an axis can shrink, and its size is zero when min and max
      // round to the same whole number.
      return IntBounds3.MinExclMax(b.min.RoundToInt(), b.max.RoundToInt());
    }

    /// <summary>
    /// Starting from Empty, the first pos p gives Min = min(2^29, p) = p and InclMax = max(-2^29 -
    /// 1, p) = p. The result is a single-cell box, so Empty can seed a loop that grows the bounds
    /// point by point.
    /// </summary>
    public static IntBounds3 ExpandToPos(this IntBounds3 b, IntVec3 pos)
    {
      return IntBounds3.MinInclMax(
        b.Min.Min(pos),
        b.InclMax.Max(pos)
      );
    }

    public static IntBounds3 ExpandSize(this IntBounds3 b, IntVec3 amount)
    {
      // Each face moves outward by amount, so the size grows by twice amount on each axis.
      return IntBounds3.MinExclMax(b.Min - amount, b.ExclMax + amount);
    }

    public static bool Contains(this IntBounds3 b, IntVec3 pos)
    {
      // This tests against the inclusive corners, which is the same as the half-open range
      // Min..ExclMax.
      return pos.IsWithin(b.Min, b.InclMax);
    }
  }
}
