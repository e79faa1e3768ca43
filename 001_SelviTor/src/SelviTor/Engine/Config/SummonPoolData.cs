/*
 * Pairs a summon pool id with the hero ids it holds.
 */
namespace SelviTor.Engine.Config
{
	public class SummonPoolData
	{
		public SummonPoolDataId Id;
		public HeroDataId[] HeroIds;
	}
}
