/*
 * Message type derived from OOBAction whose only payload is one HeroId value.
 */
using SelviTor.Engine;

namespace SelviTor.Engine.Messages
{
	public class AddToPartyAction : OOBAction
	{
		public HeroId HeroId;
	}
}
