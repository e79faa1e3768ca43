/*
 * Config record holding only an array of evolve costs.
 */
namespace SelviTor.Engine.Config {
	public class EvolveCostTrackData {
		public int[] EvolveCosts;
	}
}
