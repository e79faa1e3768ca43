/*
 * Battle messages with no payload for continuing, forfeiting or restarting the dungeon.
 */
namespace SelviTor.Engine.Messages {
	public class BattleStateAction : BattleAction {
	}

	public class ContinueAction : BattleStateAction {
	}

	public class ForfeitAction : BattleStateAction {
	}

	public class RestartDungeonAction : BattleStateAction {
	}
}
