/*
 * Battle message naming a hero, a monster and a target hero for a combo ability.
 */
namespace SelviTor.Engine.Messages {
	public class UseComboAbilityAction : BattleAction {
		public BattleHeroId HeroId;
		public BattleMonsterId MonsterId;
		public BattleHeroId TargetHeroId;
	}
}
