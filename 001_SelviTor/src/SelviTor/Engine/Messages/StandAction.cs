/*
 * Battle message carrying a BattleMonsterId for standing.
 */
namespace SelviTor.Engine.Messages {
	public class StandAction : BattleAction {
		public BattleMonsterId MonsterId;
	}
}
