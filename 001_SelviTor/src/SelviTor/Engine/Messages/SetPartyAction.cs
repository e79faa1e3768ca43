/*
 * Message derived from OOBAction carrying a HeroId sequence, one separate HeroId and a flag.
 */
using SelviTor.Engine;

namespace SelviTor.Engine.Messages
{
	public class SetPartyAction : OOBAction
	{
		/// <summary>
		/// Typed as IEnumerable, so a lazy sequence is not evaluated until something enumerates it.
		/// </summary>
		public System.Collections.Generic.IEnumerable<HeroId> Party;
		public HeroId PartyFriend;
		/// <summary>
		/// Internal, so only code in the same assembly can set it, and it is false unless set.
		/// </summary>
		internal bool Save;
	}
}
