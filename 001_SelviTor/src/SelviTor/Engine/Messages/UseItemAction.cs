/*
 * Battle message for using an item. The target hero and the item default to Empty instead of null.
 */
namespace SelviTor.Engine.Messages {
	public class UseItemAction : BattleAction {
		public BattleHeroId TargetHeroId = BattleHeroId.Empty;
		public ItemDataId ItemId = ItemDataId.Empty;
	}
}
