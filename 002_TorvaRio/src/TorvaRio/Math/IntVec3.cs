/*
 * Integer grid coordinate with component-wise arithmetic, value equality and a hash that matches
 * it, so it can serve as a dictionary or set key; a float scale or the explicit cast leads to
 * Vector3.
 */
using System;
using System.Collections.Generic;

using TorvaRio.UniMath;

namespace TorvaRio.Math
{
	/// <summary>
	/// Integer 3D vector; equality is by component value.
	/// </summary>
	public struct IntVec3 : IEquatable<IntVec3>
	{

		public int x, y, z;

		public readonly static IntVec3 zero = new IntVec3(0, 0, 0);
		public readonly static IntVec3 one = new IntVec3(1, 1, 1);
		public int sqrMagnitude { get { return x * x + y * y + z * z; } }

		public IntVec3(int a, int b, int c) { x = a; y = b; z = c; }

		public static bool operator == (IntVec3 a, IntVec3 b) { return a.Equals(b); }
		public static bool operator != (IntVec3 a, IntVec3 b) { return !a.Equals(b); }

		public static explicit operator Vector3(IntVec3 p) { return new Vector3(p.x, p.y, p.z); }

		public static IntVec3 operator + (IntVec3 a, IntVec3 b) { return new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static IntVec3 operator - (IntVec3 a, IntVec3 b) { return new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static IntVec3 operator * (IntVec3 a, int    b) { return new IntVec3(a.x * b, a.y * b, a.z * b); }
		public static IntVec3 operator * (int    a, IntVec3 b) { return new IntVec3(a * b.x, a * b.y, a * b.z); }
		/// <summary>
		/// Multiplies in float, so the result leaves the grid: (1, 2, 3) * 0.5f is (0.5, 1, 1.5).
		/// </summary>
		public static Vector3 operator * (IntVec3 a, float  b) { return new Vector3(a.x * b, a.y * b, a.z * b); }

		/// <summary>
		/// Weights x by 31 squared and y by 31: (1, 2, 3) hashes to 961 + 62 + 3 = 1026; distinct
		/// vectors can share a hash, such as (0, 1, 0) and (0, 0, 31), and Equals tells them apart.
		/// </summary>
		public override int GetHashCode() { return x * 961 + y * 31 + z; }
		public bool Equals(IntVec3 o) { return o.x == x && o.y == y && o.z == z; }
		/// <summary>
		/// Only a boxed IntVec3 can be equal; null or any other type gives false.
		/// </summary>
		public override bool Equals(object o) { return o is IntVec3 ? Equals((IntVec3)o) : false; }
		/// <summary>
		/// Both i0 and i1 are inclusive, as IntBoundsExt.Contains passes Min and InclMax.
		/// </summary>
		public bool IsWithin(IntVec3 i0, IntVec3 i1) { return x >= i0.x && y >= i0.y && z >= i0.z && x <= i1.x && y <= i1.y && z <= i1.z; }
		public override string ToString() { return string.Format("({0}, {1}, {2})", x, y, z); }

	}

}
