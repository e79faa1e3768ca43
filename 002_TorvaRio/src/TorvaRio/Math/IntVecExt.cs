/*
 * Component-wise helpers for IntVec2, IntVec3 and IntVec4: offsets, clamping, scaling,
 * partitioning, absolute value, min/max, swizzles, and rectangle or bounds tests. Every method
 * builds a new vector from independent per-axis results, so no axis affects another. Most hand
 * each axis to a scalar helper (the int Clamp and Abs extensions, ArithmExt.Partition, Mathf.Max
 * and Mathf.Min), so those helpers' edge cases carry over axis by axis. The rectangle and bounds
 * helpers mix inclusive and exclusive maxima.
 */
using System;
using System.Linq;

using TorvaRio.UniMath;
using Mathf = TorvaRio.UniMath.Mathf;

namespace TorvaRio.Math
{
	public static class IntVecExt
	{

		/// <summary>
		/// Offsets by loose scalars, so the caller builds no vector first; e.g. (3,4).Plus(1,-2) is
		/// (4,2), and Minus subtracts the same way.
		/// </summary>
		public static IntVec2 Plus (this IntVec2 a, int x, int y) { return new IntVec2(a.x + x, a.y + y); }
		public static IntVec2 Minus(this IntVec2 a, int x, int y) { return new IntVec2(a.x - x, a.y - y); }
		public static IntVec3 Plus (this IntVec3 a, int x, int y, int z) { return new IntVec3(a.x + x, a.y + y, a.z + z); }
		public static IntVec3 Minus(this IntVec3 a, int x, int y, int z) { return new IntVec3(a.x - x, a.y - y, a.z - z); }
		public static IntVec4 Plus (this IntVec4 a, int x, int y, int z, int w) { return new IntVec4(a.x + x, a.y + y, a.z + z, a.w + w); }
		public static IntVec4 Minus(this IntVec4 a, int x, int y, int z, int w) { return new IntVec4(a.x - x, a.y - y, a.z - z, a.w - w); }

		/// <summary>
		/// Each axis is clamped only against its own pair of mi and ma components through the
		/// scalar Clamp extension.
		/// </summary>
		public static IntVec2 Clamp(this IntVec2 a, IntVec2 mi, IntVec2 ma) { return new IntVec2(a.x.Clamp(mi.x, ma.x), a.y.Clamp(mi.y, ma.y)); }
		public static IntVec3 Clamp(this IntVec3 a, IntVec3 mi, IntVec3 ma) { return new IntVec3(a.x.Clamp(mi.x, ma.x), a.y.Clamp(mi.y, ma.y), a.z.Clamp(mi.z, ma.z)); }
		public static IntVec4 Clamp(this IntVec4 a, IntVec4 mi, IntVec4 ma) { return new IntVec4(a.x.Clamp(mi.x, ma.x), a.y.Clamp(mi.y, ma.y), a.z.Clamp(mi.z, ma.z), a.w.Clamp(mi.w, ma.w)); }

		/// <summary>
		/// Component-wise (Hadamard) product, not a dot product, e.g. (2,3) NScale (4,5) is (8,15);
		/// products are int and can overflow.
		/// </summary>
		public static IntVec2 NScale(this IntVec2 a, IntVec2 b) { return new IntVec2(a.x * b.x, a.y * b.y); }
		public static IntVec3 NScale(this IntVec3 a, IntVec3 b) { return new IntVec3(a.x * b.x, a.y * b.y, a.z * b.z); }
		public static IntVec4 NScale(this IntVec4 a, IntVec4 b) { return new IntVec4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w); }
		/// <summary>
		/// Same component-wise product with the factors given as separate scalars.
		/// </summary>
		public static IntVec2 NScale(this IntVec2 a, int x, int y) { return new IntVec2(a.x * x, a.y * y); }
		public static IntVec3 NScale(this IntVec3 a, int x, int y, int z) { return new IntVec3(a.x * x, a.y * y, a.z * z); }
		public static IntVec4 NScale(this IntVec4 a, int x, int y, int z, int w) { return new IntVec4(a.x * x, a.y * y, a.z * z, a.w * w); }

		/// <summary>
		/// Pairs each axis of a with the same axis of b, passes each pair to ArithmExt.Partition,
		/// and packs the results in x, y, z, w order.
		/// </summary>
		public static IntVec2 Partition(this IntVec2 a, IntVec2 b) { return new IntVec2(ArithmExt.Partition(a.x, b.x), ArithmExt.Partition(a.y, b.y)); }
		public static IntVec3 Partition(this IntVec3 a, IntVec3 b) { return new IntVec3(ArithmExt.Partition(a.x, b.x), ArithmExt.Partition(a.y, b.y), ArithmExt.Partition(a.z, b.z)); }
		public static IntVec4 Partition(this IntVec4 a, IntVec4 b) { return new IntVec4(ArithmExt.Partition(a.x, b.x), ArithmExt.Partition(a.y, b.y), ArithmExt.Partition(a.z, b.z), ArithmExt.Partition(a.w, b.w)); }
		/// <summary>
		/// Also collects each axis's out value from ArithmExt.Partition into r, in the same
		/// component order as the returned vector.
		/// </summary>
		public static IntVec2 Partition(this IntVec2 a, IntVec2 b, out IntVec2 r) { int x, y; var p = ArithmExt.Partition(a.x, b.x, out x); var q = ArithmExt.Partition(a.y, b.y, out y); r = new IntVec2(x, y); return new IntVec2(p, q); }
		public static IntVec3 Partition(this IntVec3 a, IntVec3 b, out IntVec3 r) { int x, y, z; var p = ArithmExt.Partition(a.x, b.x, out x); var q = ArithmExt.Partition(a.y, b.y, out y); var s = ArithmExt.Partition(a.z, b.z, out z); r = new IntVec3(x, y, z); return new IntVec3(p, q, s); }
		public static IntVec4 Partition(this IntVec4 a, IntVec4 b, out IntVec4 r) { int x, y, z, w; var p = ArithmExt.Partition(a.x, b.x, out x); var q = ArithmExt.Partition(a.y, b.y, out y); var s = ArithmExt.Partition(a.z, b.z, out z); var t = ArithmExt.Partition(a.w, b.w, out w); r = new IntVec4(x, y, z, w); return new IntVec4(p, q, s, t); }

		/// <summary>
		/// Absolute value per component through the scalar Abs extension.
		/// </summary>
		public static IntVec2 Abs(this IntVec2 a) { return new IntVec2(a.x.Abs(), a.y.Abs()); }
		public static IntVec3 Abs(this IntVec3 a) { return new IntVec3(a.x.Abs(), a.y.Abs(), a.z.Abs()); }
		public static IntVec4 Abs(this IntVec4 a) { return new IntVec4(a.x.Abs(), a.y.Abs(), a.z.Abs(), a.w.Abs()); }

		/// <summary>
		/// Picks per axis through Mathf.Max, so the result can take some components from a and
		/// others from b.
		/// </summary>
		public static IntVec2 Max(this IntVec2 a, IntVec2 b) { return new IntVec2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y)); }
		public static IntVec3 Max(this IntVec3 a, IntVec3 b) { return new IntVec3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z)); }
		public static IntVec4 Max(this IntVec4 a, IntVec4 b) { return new IntVec4(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z), Mathf.Max(a.w, b.w)); }
		/// <summary>
		/// Per-axis counterpart of Max through Mathf.Min.
		/// </summary>
		public static IntVec2 Min(this IntVec2 a, IntVec2 b) { return new IntVec2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y)); }
		public static IntVec3 Min(this IntVec3 a, IntVec3 b) { return new IntVec3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z)); }
		public static IntVec4 Min(this IntVec4 a, IntVec4 b) { return new IntVec4(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z), Mathf.Min(a.w, b.w)); }

		/// <summary>
		/// In each swizzle name, the letters after the underscore list which source component fills
		/// each result slot in order, and 0 or 1 writes that constant, e.g. _zxy of (1,2,3) is
		/// (3,1,2).
		/// </summary>
		public static IntVec3 _x0z(this IntVec3 v) { return new IntVec3(v.x,     0, v.z    ); }
		public static IntVec3 _xy0(this IntVec3 v) { return new IntVec3(v.x, v.y,     0); }
		/// <summary>
		/// Lifts a 2D point into 3D with its y moved to z and y set to 0, e.g. (4,7) becomes
		/// (4,0,7).
		/// </summary>
		public static IntVec3 _x0y(this IntVec2 v) { return new IntVec3(v.x,     0, v.y    ); }
		public static IntVec3 _xy0(this IntVec2 v) { return new IntVec3(v.x, v.y,     0); }
		public static IntVec4 _xyz0(this IntVec3 v) { return new IntVec4(v.x, v.y, v.z,     0); }
		public static IntVec4 _xyz1(this IntVec3 v) { return new IntVec4(v.x, v.y, v.z,     1); }
		public static IntVec3 _yzx(this IntVec3 v) { return new IntVec3(v.y, v.z, v.x    ); }
		public static IntVec3 _zxy(this IntVec3 v) { return new IntVec3(v.z, v.x, v.y    ); }
		public static IntVec2 _xy(this IntVec3 v) { return new IntVec2(v.x, v.y    ); }
		public static IntVec2 _xz(this IntVec3 v) { return new IntVec2(v.x,     v.z); }
		public static IntVec2 _yx(this IntVec3 v) { return new IntVec2(v.y, v.x    ); }
		public static IntVec2 _yz(this IntVec3 v) { return new IntVec2(v.y,     v.z); }
		public static IntVec2 _zx(this IntVec3 v) { return new IntVec2(v.z, v.x    ); }
		public static IntVec2 _zy(this IntVec3 v) { return new IntVec2(v.z, v.y    ); }

		/// <summary>
		/// Clamps each axis to the inclusive range Min to InclMax, while IsInRect tests against
		/// ExclMax, so the two helpers use different upper limits.
		/// </summary>
		public static IntVec2 ClampToRect  (this IntVec2 v, IntRect rect)    { return new IntVec2(v.x.Clamp(rect.Min.x, rect.InclMax.x), v.y.Clamp(rect.Min.y, rect.InclMax.y)); }
		public static IntVec3 ClampToBounds(this IntVec3 v, IntBounds3 bounds) { return new IntVec3(v.x.Clamp(bounds.Min.x, bounds.InclMax.x), v.y.Clamp(bounds.Min.y, bounds.InclMax.y), v.z.Clamp(bounds.Min.z, bounds.InclMax.z)); }
		/// <summary>
		/// Half-open test on both axes: Min inclusive, ExclMax exclusive.
		/// </summary>
		public static bool    IsInRect     (this IntVec2 v, IntRect rect)    { return v.x >= rect.Min.x && v.x < rect.ExclMax.x && v.y >= rect.Min.y && v.y < rect.ExclMax.y; }
		public static bool    IsInBounds   (this IntVec3 v, IntBounds3 bounds) { return v.x >= bounds.Min.x && v.x < bounds.ExclMax.x && v.y >= bounds.Min.y && v.y < bounds.ExclMax.y && v.z >= bounds.Min.z && v.z < bounds.ExclMax.z; }

	}

}
