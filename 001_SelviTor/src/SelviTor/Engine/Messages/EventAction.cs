/*
 * Payload-free OOBAction subtype for events.
 */
namespace SelviTor.Engine.Messages {
	public class EventAction : OOBAction {
	}
}
