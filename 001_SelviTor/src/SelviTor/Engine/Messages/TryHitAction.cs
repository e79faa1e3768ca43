/*
 * Payload-free battle message for trying a hit.
 */
namespace SelviTor.Engine.Messages {
	public class TryHitAction : BattleAction {
	}
}
