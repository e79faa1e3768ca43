/*
 * Per-rarity float tables for a rune's secondary bonus, with one set for the first roll and one
 * for increases. The INoiseVal passed in makes the pick, so the caller owns the random source and
 * this class keeps no random state.
 */
using SelviTor.Engine.Impl;

namespace SelviTor.Engine.Config
{

	public class RuneSecondaryProgressData : GlobalData
	{
		public float[] CommonRandom;
		public float[] RareRandom;
		public float[] EpicRandom;
		public float[] LegendaryRandom;
		public float[] CommonIncrease;
		public float[] RareIncrease;
		public float[] EpicIncrease;
		public float[] LegendaryIncrease;
		
		/// <summary>
		/// Maps the rarity to its Random table and returns whatever random.PickOne yields from it,
		/// so the result depends entirely on the supplied INoiseVal.
		/// </summary>
		public float GetRandomSecondaryBonus(RuneRarity rarity, INoiseVal random)
		{
			switch (rarity) {
				case RuneRarity.Common:
					return random.PickOne(CommonRandom);
				case RuneRarity.Rare:
					return random.PickOne(RareRandom);
				case RuneRarity.Epic:
					return random.PickOne(EpicRandom);
				case RuneRarity.Legendary:
					return random.PickOne(LegendaryRandom);
				// -1.0f is returned for rarities that have no table here.
				default:
					return -1.0f;
			}
		}
		
		/// <summary>
		/// Uses the same rarity mapping as GetRandomSecondaryBonus, but reads the Increase tables.
		/// </summary>
		public float GetRandomSecondaryBonusIncrease(RuneRarity rarity, INoiseVal random)
		{
			switch (rarity) {
				case RuneRarity.Common:
					return random.PickOne(CommonIncrease);
				case RuneRarity.Rare:
					return random.PickOne(RareIncrease);
				case RuneRarity.Epic:
					return random.PickOne(EpicIncrease);
				case RuneRarity.Legendary:
					return random.PickOne(LegendaryIncrease);
				default:
					return -1.0f;
			}
		}
	}
}
