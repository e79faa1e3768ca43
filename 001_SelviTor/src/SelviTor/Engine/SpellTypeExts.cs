namespace SelviTor.Engine {
	public static class SpellTypeExts {
		/// <summary>
		/// OffensiveSingle counts as offensive here, alongside the area and transferring types.
		/// </summary>
		public static bool IsOffensive(this SpellType st) {return st == SpellType.OffensiveArea || st == SpellType.OffensiveSingle || st == SpellType.TransferringSingle || st == SpellType.OffDefArea;	}
		/// <summary>
		/// OffDefArea counts as both area and offensive.
		/// </summary>
		public static bool IsArea(this SpellType st) {return st == SpellType.OffensiveArea || st == SpellType.DefensiveArea || st == SpellType.OffDefArea;}
	}
}
