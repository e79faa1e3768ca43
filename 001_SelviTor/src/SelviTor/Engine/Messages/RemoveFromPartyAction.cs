/*
 * Message type derived from OOBAction carrying a single HeroId value.
 */
using SelviTor.Engine;

namespace SelviTor.Engine.Messages
{
	public class RemoveFromPartyAction : OOBAction
	{
		public HeroId HeroId;
	}
}
