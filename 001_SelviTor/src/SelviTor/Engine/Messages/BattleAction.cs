/*
 * Base type for battle messages, deriving from GameAction with no members of its own.
 */
namespace SelviTor.Engine.Messages {
	public class BattleAction : GameAction {
	}
}
