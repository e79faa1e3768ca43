/*
 * The same bit-flag tests and lowest-bit-first Enumerate as ElementsExts, applied to
 * SpecialSkills.
 */
using System.Collections.Generic;

namespace SelviTor.Engine {
	public static class SpecialSkillsExts {
		/// <summary>
		/// HasAny and HasAll differ when b has several bits. With b of 3 and a of 1, HasAny is true
		/// and HasAll is false.
		/// </summary>
		public static bool HasAny(this SpecialSkills a, SpecialSkills b) { return (a & b) != 0; }
		public static bool HasAll(this SpecialSkills a, SpecialSkills b) { return (a & b) == b; }
		public static bool LacksAny(this SpecialSkills a, SpecialSkills b) { return (a & b) != b; }
		public static bool LacksAll(this SpecialSkills a, SpecialSkills b) { return (a & b) == 0; }

		public static IEnumerable<SpecialSkills> Enumerate(this SpecialSkills lst) {
			while (lst != SpecialSkills.None) {
				// rightmost bit in x
				var e = (SpecialSkills)((int)lst & -(int)lst);
				yield return e;
				lst = lst & ~e;
			}
		}
	}
}
