/*
 * Message type derived from OOBAction that declares no fields of its own.
 */
using SelviTor.Engine;

namespace SelviTor.Engine.Messages
{
	public class CollectGemMineAction : OOBAction
	{
	}
}
