/*
 * Payload-free OOBAction subtype for starting the tutorial.
 */
namespace SelviTor.Engine.Messages {
	public class StartTutorialAction : OOBAction {
	}
}
