/*
 * Battle message naming a hero, a monster and a target hero for a special ability.
 */
namespace SelviTor.Engine.Messages {
	public class UseSpecialAbilityAction : BattleAction {
		public BattleHeroId HeroId;
		public BattleMonsterId MonsterId;
		public BattleHeroId TargetHeroId;
	}
}
