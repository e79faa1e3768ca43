namespace SelviTor.Engine {
	public static class SpellTypeExts {
		/// <summary>
		/// None counts as offensive here, so a spell with no type is handled as offensive.
		/// </summary>
		public static bool IsOffensive(this SpellType st) {return st == SpellType.OffensiveArea || st == SpellType.None || st == SpellType.TransferringSingle || st == SpellType.OffDefArea;	}
		/// <summary>
		/// OffDefArea counts as both area and offensive.
		/// </summary>
		public static bool IsArea(this SpellType st) {return st == SpellType.OffensiveArea || st == SpellType.DefensiveArea || st == SpellType.OffDefArea;}
	}
}
