/*
 * Payload-free battle message with no access modifier, so it is internal to its assembly.
 */
namespace SelviTor.Engine.Messages {
	class BlackjackAction : BattleAction {
	}
}
