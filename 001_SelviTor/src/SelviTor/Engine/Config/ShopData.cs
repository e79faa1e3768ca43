/*
 * Plain record of one shop entry: gems gained, costs in gems, gold and honor, and its text.
 */
namespace SelviTor.Engine.Config
{
	public class ShopData
	{
		public ShopDataId Id;
		public int GemGain;
		public int GemCost;
		public int GoldCost;
		public int HonorCost;
		public string Description;
	}
}
