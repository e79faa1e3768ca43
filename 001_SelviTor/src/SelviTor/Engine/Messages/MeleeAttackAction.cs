/*
 * Battle message pairing a BattleHeroId with a BattleMonsterId for a melee attack.
 */
namespace SelviTor.Engine.Messages {
	public class MeleeAttackAction : BattleAction {
		public BattleHeroId HeroId;
		public BattleMonsterId MonsterId;
	}
}
