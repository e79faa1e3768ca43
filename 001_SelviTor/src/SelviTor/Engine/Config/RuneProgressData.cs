/*
 * Per-rarity float tables indexed by rune level and read through GetProgressData.
 */
namespace SelviTor.Engine.Config
{

	public class RuneProgressData : GlobalData
	{
		public float[] Common;
		public float[] Rare;
		public float[] Epic;
		public float[] Legendary;
		public float[] Unique;
		
		public float GetProgressData(RuneRarity rarity, int level)
		{
			switch (rarity) {
				case RuneRarity.Common:
					// Levels are 1-based: level 1 reads index 0 and level 3 reads index 2, while
					// level 0 or a level past the array's end throws IndexOutOfRangeException.
					return Common[level - 1];
				case RuneRarity.Rare:
					return Rare[level - 1];
				case RuneRarity.Epic:
					return Epic[level - 1];
				case RuneRarity.Legendary:
					return Legendary[level - 1];
				// Rarities with no case here return -1.0f without reading any table.
				default:
					return -1.0f;
			}
		}
	}
}
