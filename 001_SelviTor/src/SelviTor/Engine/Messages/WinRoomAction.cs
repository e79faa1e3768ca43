/*
 * Payload-free battle message for winning a room, internal to its assembly since it has no access
 * modifier.
 */
namespace SelviTor.Engine.Messages {
	class WinRoomAction : BattleAction {
	}
}
