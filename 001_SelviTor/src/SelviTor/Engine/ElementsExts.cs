/*
 * Bit-flag tests on Elements, plus Enumerate, which splits a combined value into its single-bit
 * parts.
 */
using System.Collections.Generic;

namespace SelviTor.Engine {
	public static class ElementsExts {
		public static bool HasAny(this Elements a, Elements b) { return (a & b) != 0; }
		public static bool HasAll(this Elements a, Elements b) { return (a & b) == b; }
		public static bool LacksAny(this Elements a, Elements b) { return (a & b) != b; }
		public static bool LacksAll(this Elements a, Elements b) { return (a & b) == 0; }
		
		public static IEnumerable<Elements> Enumerate(this Elements lst) {
			while (lst != Elements.None) {
				// rightmost bit in x
				var e = (Elements)((int)lst & -(int)lst);
				yield return e;
				lst = lst & ~e;
			}
		}
	}
}
