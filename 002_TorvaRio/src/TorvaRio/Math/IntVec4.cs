/*
 * Four-component integer vector used as a value key. Component-wise equality backs ==, != and the
 * hash. Integer arithmetic stays in IntVec4, while multiplying or dividing by a float yields a
 * Vector4. Range enumerates every lattice point in a box.
 */
using System;
using System.Collections.Generic;

using TorvaRio.UniMath;

namespace TorvaRio.Math
{
	public struct IntVec4 : IEquatable<IntVec4>
	{

		public int x, y, z, w;

		public readonly static IntVec4 zero = new IntVec4(0, 0, 0, 0);
		public readonly static IntVec4 one = new IntVec4(1, 1, 1, 1);
		/// <summary>
		/// Computed in int with no square root, e.g. (1,2,2,4) gives 1+4+4+16 = 25.
		/// </summary>
		public int sqrMagnitude { get { return x * x + y * y + z * z + w * w; } }

		public IntVec4(int a, int b, int c, int d) { x = a; y = b; z = c; w = d; }
		public IntVec4(IntVec2 ab, int c, int d) { x = ab.x; y = ab.y; z = c; w = d; }
		public IntVec4(int a, IntVec2 bc, int d) { x = a; y = bc.x; z = bc.y; w = d; }
		public IntVec4(int a, int b, IntVec2 cd) { x = a; y = b; z = cd.x; w = cd.y; }
		public IntVec4(IntVec2 ab, IntVec2 cd) { x = ab.x; y = ab.y; z = cd.x; w = cd.y; }
		public IntVec4(IntVec3 abc, int d) { x = abc.x; y = abc.y; z = abc.z; w = d; }
		public IntVec4(int a, IntVec3 bcd) { x = a; y = bcd.x; z = bcd.y; w = bcd.z; }

		public static bool operator == (IntVec4 a, IntVec4 b) { return a.Equals(b); }
		public static bool operator != (IntVec4 a, IntVec4 b) { return !a.Equals(b); }

		public static implicit operator Vector4(IntVec4 p)
		{
			return new Vector4(p.x, p.y, p.z, p.w);
		}

		public static IntVec4 operator + (IntVec4 a, IntVec4 b) { return new IntVec4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
		public static IntVec4 operator - (IntVec4 a, IntVec4 b) { return new IntVec4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w); }
		public static IntVec4 operator * (IntVec4 a, int    b) { return new IntVec4(a.x * b, a.y * b, a.z * b, a.w * b); }
		/// <summary>
		/// Integer division truncates toward zero per component, so (7,-7,3,0)/2 gives (3,-3,1,0);
		/// a divisor of 0 throws DivideByZeroException.
		/// </summary>
		public static IntVec4 operator / (IntVec4 a, int    b) { return new IntVec4(a.x / b, a.y / b, a.z / b, a.w / b); }
		public static IntVec4 operator * (int    a, IntVec4 b) { return new IntVec4(a * b.x, a * b.y, a * b.z, a * b.w); }
		public static Vector4 operator * (IntVec4 a, float  b) { return new Vector4(a.x * b, a.y * b, a.z * b, a.w * b); }
		public static Vector4 operator / (IntVec4 a, float  b) { return new Vector4(a.x / b, a.y / b, a.z / b, a.w / b); }
		public static Vector4 operator * (float  a, IntVec4 b) { return new Vector4(a * b.x, a * b.y, a * b.z, a * b.w); }

		/// <summary>
		/// Lazily yields points with w varying fastest and x slowest, e.g. start zero with count
		/// (2,1,1,2) yields (0,0,0,0), (0,0,0,1), (1,0,0,0), (1,0,0,1); any count component of 0 or
		/// less yields nothing.
		/// </summary>
		public static IEnumerable<IntVec4> Range(IntVec4 start, IntVec4 count)
		{
			var end = start + count;
			for (int t = start.x; t < end.x; t++)
				for (int u = start.y; u < end.y; u++)
					for (int v = start.z; v < end.z; v++)
						for (int w = start.w; w < end.w; w++)
							yield return new IntVec4(t, u, v, w);  
		}

		/// <summary>
		/// Polynomial in 31 (29791 = 31³, 961 = 31²), so equal vectors hash equally; overflow wraps
		/// in the default unchecked context.
		/// </summary>
		public override int GetHashCode() { return x * 29791 + y * 961 + z * 31 + w; }
		public bool Equals(IntVec4 o) { return o.x == x && o.y == y && o.z == z && o.w == w; }
		/// <summary>
		/// Returns false for null or any object that is not a boxed IntVec4.
		/// </summary>
		public override bool Equals(object o) { return o is IntVec4 ? Equals((IntVec4)o) : false; }
		/// <summary>
		/// Half-open box from the origin: every component must be at least 0 and strictly below
		/// i1's.
		/// </summary>
		public bool IsWithin(IntVec4 i1) { return x >= 0 && y >= 0 && z >= 0 && w >= 0 && x < i1.x && y < i1.y && z < i1.z && w < i1.w; }
		/// <summary>
		/// Lower bound i0 inclusive, upper bound i1 exclusive; if any i1 component is not above
		/// i0's, the result is always false.
		/// </summary>
		public bool IsWithin(IntVec4 i0, IntVec4 i1) { return x >= i0.x && y >= i0.y && z >= i0.z && w >= i0.w && x < i1.x && y < i1.y && z < i1.z && w < i1.w; }
		public override string ToString() { return string.Format("({0}, {1}, {2}, {3})", x, y, z, w); }

	}

}
