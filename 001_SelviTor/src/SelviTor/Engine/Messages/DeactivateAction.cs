/*
 * Battle message carrying the BattleHeroId to deactivate.
 */
namespace SelviTor.Engine.Messages {
	public class DeactivateAction : BattleAction {
		public BattleHeroId HeroId;
	}
}
