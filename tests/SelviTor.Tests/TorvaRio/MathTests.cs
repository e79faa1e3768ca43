/*
 * Checks the integer vector, rect and bounds types and the AllafenMath helpers against hand-worked
 * values. The tests cover vector arithmetic and parsing, floor division with a non-negative
 * remainder, cell enumeration and intersection, and easing. They also cover medians, stable index
 * sorts, distances, and raycasts against planes, spheres and boxes.
 */
using System.Collections.Generic;
using TorvaRio.Math;
using TorvaRio.UniMath;
using Xunit;

namespace SelviTor.Tests.TorvaRio
{
  public class MathTests
  {
    [Fact]
    public void IntVectorsAddScaleSwizzleAndParse()
    {
      var a = new IntVec2(3, -4);
      Assert.Equal(new IntVec2(4, -3), a + IntVec2.one);
      // 3² + (-4)² = 25.
      Assert.Equal(25, a.sqrMagnitude);
      IntVec3 widened = a;
      Assert.Equal(new IntVec3(3, -4, 0), widened);
      // _x0y puts x first, 0 in the middle and y last.
      Assert.Equal(new IntVec3(3, 0, -4), a._x0y());
      Assert.Equal(new IntVec4(1, 2, 3, 4), new IntVec4(new IntVec2(1, 2), new IntVec2(3, 4)));
      Assert.Equal(new IntVec3(2, 6, 12), new IntVec3(1, 2, 3).NScale(new IntVec3(2, 3, 4)));
      // 7 is clamped to 5, -2 to 0, and 1 is kept.
      Assert.Equal(new IntVec3(5, 0, 1), new IntVec3(7, -2, 1).Clamp(IntVec3.zero, new IntVec3(5, 5, 5)));
      Assert.Equal(new IntVec2(3, -4), IntVec2.Parse("[3; -4]"));
      // A failed parse returns false and leaves the output zero.
      Assert.False(IntVec2.TryParse("no numbers", out var none));
      Assert.Equal(IntVec2.zero, none);
      Vector3 scaled = new IntVec3(1, 2, 3) * 0.5f;
      Assert.Equal(1.5f, scaled.z);
    }

    [Fact]
    public void PartitionFloorsNegativesAndKeepsRemainderPositive()
    {
      // Partition floors: -1/4 = -0.25 becomes -1, and -5/4 = -1.25 becomes -2.
      Assert.Equal(-1, (-1).Partition(4));
      Assert.Equal(-1, (-4).Partition(4));
      Assert.Equal(-2, (-5).Partition(4));
      // -7 = 3 × -3 + 2, so the remainder is 2 and stays non-negative.
      Assert.Equal(-3, (-7).Partition(3, out int r));
      Assert.Equal(2, r);
      // Per component: -3 = 4 × -1 + 1 and 7 = 3 × 2 + 1.
      Assert.Equal(new IntVec2(-1, 2), new IntVec2(-3, 7).Partition(new IntVec2(4, 3), out IntVec2 rem));
      Assert.Equal(new IntVec2(1, 1), rem);
      // The float remainder is also kept positive: -1 mod 3 gives 2.
      Assert.Equal(2f, (-1f).Fmod(3f));
      Assert.Equal(1, 1.7f.SmallerInt());
      Assert.Equal(-2, (-1.2f).LargerInt());
      Assert.Equal(2, 2.5f.RoundToInt());
    }

    [Fact]
    public void RectsAndBoundsEnumerateIntersectAndClamp()
    {
      // The max (1, 2) is inclusive, giving 2 × 3 = 6 cells, with x outer and y inner.
      var rect = IntRect.MinInclMax(new IntVec2(0, 0), new IntVec2(1, 2));
      var cells = new List<IntVec2>();
      foreach (var c in rect) cells.Add(c);
      Assert.Equal(new[] { new IntVec2(0, 0), new IntVec2(0, 1), new IntVec2(0, 2), new IntVec2(1, 0), new IntVec2(1, 1), new IntVec2(1, 2) }, cells);
      Assert.Equal(new IntVec2(1, 2), new IntVec2(9, 9).ClampToRect(rect));
      // The exclusive max (2, 3) lies outside the rect.
      Assert.False(rect.ExclMax.IsInRect(rect));

      // Size 2 on each axis gives 2³ = 8 cells.
      var box = IntBounds3.MinSize(IntVec3.zero, new IntVec3(2, 2, 2));
      int count = 0;
      foreach (var c in box) { Assert.True(box.Contains(c)); count++; }
      Assert.Equal(8, count);
      Assert.False(box.Contains(box.ExclMax));
      // On each axis [0, 2) meets [1, 6) in [1, 2).
      Assert.Equal(IntBounds3.MinExclMax(IntVec3.one, new IntVec3(2, 2, 2)), box.Intersection(IntBounds3.MinSize(IntVec3.one, new IntVec3(5, 5, 5))));
      // Only x grows, to an inclusive max of 3; y and z keep an inclusive max of 1.
      Assert.Equal(IntBounds3.MinInclMax(IntVec3.zero, new IntVec3(3, 1, 1)), box.ExpandToPos(new IntVec3(3, 0, 0)));

      // Converting to Unity Bounds and back gives the same integer box.
      Bounds floatBox = box;
      Assert.Equal(box, floatBox.ExpandToInt());
    }

    [Fact]
    public void EmptyRectsAndBoundsEnumerateNothingAndIntersectNothing()
    {
      // Zero height yields no cells.
      foreach (var c in IntRect.MinSize(IntVec2.zero, new IntVec2(3, 0))) Assert.Fail("zero height");
      foreach (var c in IntBounds3.Empty) Assert.Fail("empty bounds");
      Assert.False(IntRect.Empty.Intersects(IntRect.Full));
      Assert.False(IntBounds3.Empty.Intersects(IntBounds3.Full));
      // The max is exclusive, so [0, 1) and [1, 2) only touch and do not intersect.
      Assert.False(IntRect.MinSize(IntVec2.zero, IntVec2.one).Intersects(IntRect.MinSize(new IntVec2(1, 0), IntVec2.one)));
    }

    [Fact]
    public void EasingRunsFromStartToStartPlusChange()
    {
      // Arguments read as time, start, change and duration: halfway, the linear ease gives 10 + 20
      // × 5/10 = 20. At time 10 of 10 the curve ends at 30, and at time 0 it starts at 10.
      Assert.Equal(20f, AllafenMath.EaseLinear(5, 10, 20, 10));
      Assert.Equal(30f, AllafenMath.EaseExpoOut(10, 10, 20, 10));
      Assert.Equal(10f, AllafenMath.EaseExpoIn(0, 10, 20, 10));
      Assert.Equal(30f, AllafenMath.EaseBounceOut(10, 10, 20, 10), 3);
      Assert.Equal(20f, AllafenMath.EaseQuadInOut(5, 10, 20, 10), 3);
      // Odd count: the middle of 1..5 is 3. Even count: the average of 2 and 3.
      Assert.Equal(3f, AllafenMath.Median(5, 1, 3, 2, 4));
      Assert.Equal(2.5f, AllafenMath.Median(4, 1, 3, 2));
      // The two 1s keep their order (indices 1, 2) before the 3 at index 0.
      Assert.Equal(new[] { 1, 2, 0 }, AllafenMath.CreateSortedIndexStable(new[] { 3, 1, 1 }, v => v));
    }

    [Fact]
    public void GeometryAndRaycasts()
    {
      // The point (1, 1) is 1 above the segment on y = 0.
      Assert.Equal(1f, AllafenMath.DistLinePoint(new Vector2(0, 0), new Vector2(2, 0), new Vector2(1, 1)), 4);
      // x = 3 is 2 beyond the rect's right edge at x = 1.
      Assert.Equal(2f, AllafenMath.DistRectPoint(new Rect(0, 0, 1, 1), new Vector2(3, 1)), 4);
      Assert.True(AllafenMath.IntersectionGetRects(new Rect(0, 0, 2, 2), new Rect(1, 1, 2, 2), out var overlap));
      Assert.Equal(1f, overlap.width);
      Assert.False(AllafenMath.IntersectionGetRects(new Rect(0, 0, 1, 1), new Rect(2, 2, 1, 1), out _));

      var down = new Ray(new Vector3(0, 5, 0), new Vector3(0, -2, 0));
      // Unity's Ray normalises (0, -2, 0), so the ray from y = 5 reaches the plane at y = 1 after
      // 4.
      var plane = AllafenMath.RaycastPlane(down, new Vector3(0, 1, 0), new Vector3(0, 1, 0));
      Assert.Equal(4f, plane.Value.distance, 4);
      // A ray going up, away from the plane, gives no hit.
      Assert.Null(AllafenMath.RaycastPlane(new Ray(new Vector3(0, 5, 0), new Vector3(0, 1, 0)), new Vector3(0, 1, 0), new Vector3(0, 1, 0)));

      // Coming from above, the ray meets the unit sphere at its top, y = 1.
      var sphere = AllafenMath.RaycastSphere(down, Vector3Zero(), 1, true, false);
      Assert.Equal(1f, sphere.Value.point.y, 4);
      // Starting at the centre, the hit is where the ray leaves the sphere, at x = 1.
      var inside = AllafenMath.RaycastSphere(new Ray(Vector3Zero(), new Vector3(1, 0, 0)), Vector3Zero(), 1, true, true);
      Assert.Equal(1f, inside.Value.point.x, 4);

      var box = new Bounds(Vector3Zero(), new Vector3(2, 2, 2));
      // A box of size 2 has its top face at y = 1, with the normal pointing up.
      var hit = AllafenMath.RaycastBounds(down, box, true, false);
      Assert.Equal(1f, hit.Value.point.y, 4);
      Assert.Equal(1f, hit.Value.normal.y);
      Assert.Equal(0f, AllafenMath.DistBoundsPoint(box, Vector3Zero()));
      // The point is 2 beyond the face at x = 1.
      Assert.Equal(2f, AllafenMath.DistBoundsPoint(box, new Vector3(3, 0, 0)), 4);
    }

    [Fact]
    public void FloatBoundsContainFitExpandAndProject()
    {
      var box = new Bounds(new Vector3(5, 0, 0), new Vector3(4, 2, 2));
      Assert.True(box.Contains(new Vector3(7, 1, 1)));
      // Upper bounds are strict, so a box does not fit in itself.
      Assert.False(box.FitsIn(box));
      Assert.True(box.FitsIn(box.ExpandSize(new Vector3(2, 2, 2))));
      // Centre 5, size 4 gives min.x 3; adding 2 to the x size moves min.x to 2.
      Assert.Equal(2f, box.ExpandSize(new Vector3(2, 0, 0)).min.x);
      // The rect's x is the box's min.x, 5 - 2 = 3.
      Assert.Equal(3f, box.ToRectXY().x);
      // ToRect and ToRectXZ both take the box's x size, 4.
      Assert.Equal(box.ToRect().width, box.ToRectXZ().width);

      var identity = new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };
      // An identity matrix yields the identity rotation, with w = 1.
      Assert.Equal(1f, identity.GCGetRotation().w);
    }

    static Vector3 Vector3Zero() { return new Vector3(0, 0, 0); }
  }
}
