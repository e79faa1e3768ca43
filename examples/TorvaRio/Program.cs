/*
 * Calls TorvaRio helpers once, in order, and logs each result: integer rectangle and grid math,
 * each cell of a small 3D bounds, a downward ray against it, a bounce easing value, and a failing
 * Dbg.Assert whose exception is caught.
 */
using System;
using TorvaRio.Debug;
using TorvaRio.Math;
using TorvaRio.UniMath;

// The TorvaRio library as a caller uses it: integer vectors and bounds, AllafenMath, Dbg.
static class Program
{
  static int Main()
  {
    Dbg.InitConsoleOutputLogger();
    var log = Dbg.GetLogger("example");

    var room = IntRect.MinSize(new IntVec2(-2, -1), new IntVec2(4, 3));
    log.Info($"room {room}, center {room.Center}, (5, 5) clamped into it: {new IntVec2(5, 5).ClampToRect(room)}");
    log.Info($"tile of (-3, 7) on a 4x4 grid: {new IntVec2(-3, 7).Partition(new IntVec2(4, 4))}");

    var level = IntBounds3.MinSize(IntVec3.zero, new IntVec3(2, 1, 2));
    foreach (var cell in level)
      log.Info($"cell {cell}");

    var hit = AllafenMath.RaycastBounds(new Ray(new Vector3(1, 5, 1), new Vector3(0, -1, 0)), level, true, false);
    log.Info($"ray from above hits the level at {hit.Value.point}, normal {hit.Value.normal}");
    log.Info($"ease-out-bounce halfway from 0 to 100: {AllafenMath.EaseBounceOut(0.5f, 0, 100, 1)}");

    try
    {
      // The point lies outside the level, so the assert fails; the catch logs it as a warning and
      // Main still returns 0.
      Dbg.Assert(level.Contains(new IntVec3(5, 0, 0)), "(5, 0, 0) is outside the level");
    }
    catch (AssertionFailureException e)
    {
      log.Warning($"assertion failed: {e.Message}");
    }
    return 0;
  }
}
