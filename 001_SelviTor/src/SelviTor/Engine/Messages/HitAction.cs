/*
 * Payload-free battle message for a hit.
 */
namespace SelviTor.Engine.Messages {
	public class HitAction : BattleAction {
	}
}
