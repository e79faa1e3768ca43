/*
 * Payload-free battle message for dealing.
 */
namespace SelviTor.Engine.Messages {
	public class DealAction : BattleAction {
	}
}
