/*
 * Global rune settings: per-step upgrade arrays for success rate, shard type, shard count and
 * gold, plus removal cost, secondary bonus tables and disenchant yields.
 */
namespace SelviTor.Engine.Config
{
	public class RuneGlobalData : GlobalData 
	{
		public float[] UpgradeSuccessRates;
		public RuneShardType[] UpgradeShardTypes;
		public int[] UpgradeShardRequirements;
		public int[] UpgradeGoldRequirements;
		public int RemoveCost;
		public float[] SecondaryBonusChances;
		public int[] MaxSecondaryBonusCounts;
		public RuneShardType DisenchantShardType;
		public int MinDisenchantShardGain;
		public int MaxDisenchantShardGain;
		public int DisenchantGoldGain;
	}
}
