/*
 * HeroSellTrackData gives a sell amount for each star count at one level. HeroCustomSellTrackData
 * has the same five columns with no level.
 */
namespace SelviTor.Engine.Config {
	public class HeroSellTrackData{
		public int Level;
		public int SellOneStar;
		public int SellTwoStar;
		public int SellThreeStar;
		public int SellFourStar;
		public int SellFiveStar;
	}
	
	public class HeroCustomSellTrackData {
		public int SellOneStar;
		public int SellTwoStar;
		public int SellThreeStar;
		public int SellFourStar;
		public int SellFiveStar;
	}
}
