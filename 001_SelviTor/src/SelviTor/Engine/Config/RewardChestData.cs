/*
 * Global chest settings whose ToString flattens both chance arrays into text through two private
 * helpers.
 */
using SelviTor.Utility;

namespace SelviTor.Engine.Config
{

	public class RewardChestData : GlobalData
	{
		public int MimicChance;

		public float[] ItemCountChances;
		
		public int[] GIRChances;

		public override string ToString ()
		{
			return Str.Format("[RewardChestData: MimicChance = {0}, ItemCountChances = {1}, GIRChances = {2}]",
				MimicChance, ItemCountChancesString(), GIRChancesString());
		}
		
		private string ItemCountChancesString()
		{
			string fChance = string.Empty;
			// Each pass puts the text so far before the next value, so {0.5, 0.3} gives ", 0.5,
			// 0.3"; a null array throws in the foreach.
			foreach (float chance in ItemCountChances) {
				fChance = Str.Format("{0}, {1}", fChance, chance);
			}
			return fChance;
		}
		
		private string GIRChancesString()
		{
			string girChance = string.Empty;
			// Same build for the int array: {10, 20} gives ", 10, 20".
			foreach (int chance in GIRChances) {
				girChance = Str.Format("{0}, {1}", girChance, chance);
			}
			return girChance;
		}
	}
}
