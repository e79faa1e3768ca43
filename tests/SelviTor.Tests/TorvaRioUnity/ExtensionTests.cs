/*
 * Checks the Unity extensions on Bounds, Rect and Matrix4x4: strict fitting, projecting a box onto
 * its coordinate planes, growing a rect on each side with sizes clamped at zero, and reading the
 * rotation back from TRS matrices.
 */
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.TorvaRioUnity
{
  public class ExtensionTests
  {
    [Fact]
    public void BoundsFitExpandAndProject()
    {
      var box = new Bounds(new Vector3(1, 2, 3), new Vector3(2, 4, 6));
      Assert.True(box.FitsIn(box.ExpandSize(new Vector3(0.1f, 0.1f, 0.1f))));
      // Upper bounds are strict: a box does not fit in itself.
      Assert.False(box.FitsIn(box));
      // Centre (1, 2, 3) and size (2, 4, 6) put min at the origin, so each projection starts at
      // (0, 0).
      Assert.Equal(new Rect(0, 0, 2, 4), box.ToRectXY());
      Assert.Equal(new Rect(0, 0, 2, 6), box.ToRectXZ());
      Assert.Equal(new Rect(0, 0, 4, 6), box.ToRectYZ());
    }

    [Fact]
    public void RectExpandsOnEachSideAndNeverBelowZero()
    {
      var r = new Rect(0, 0, 10, 4);
      Assert.Equal(new Rect(-1, -2, 12, 8), r.ExpandSize(new Vector2(1, 2)));
      // The width 10 - 16 is clamped to 0 at the centre x = 5; the height 4 - 2 = 2 starts at y =
      // 1.
      Assert.Equal(new Rect(5, 1, 0, 2), r.ExpandSize(new Vector2(-8, -1)));
    }

    [Theory]
    [InlineData(0, 30, 0)]
    [InlineData(180, 0, 0)]
    [InlineData(0, 180, 0)]
    [InlineData(0, 0, 180)]
    public void RotationIsRecoveredFromATrsMatrix(float x, float y, float z)
    {
      var q = Quaternion.Euler(x, y, z);
      var m = Matrix4x4.TRS(new Vector3(5, 6, 7), q, new Vector3(1, 1, 1));
      var back = m.GCGetRotation();
      // Unity's Quaternion equality compares by dot product within a small tolerance, so float
      // error in the recovered matrix rotation still passes.
      Assert.True(q == back, $"{q} != {back}");
    }
  }
}
