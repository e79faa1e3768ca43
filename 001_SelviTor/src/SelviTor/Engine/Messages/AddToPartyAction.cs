using Cue;
using SelviTor.Engine;
using SelviTor.Engine.Adventure;
using SelviTor.Net;

namespace SelviTor.Engine.Messages
{
	public class AddToPartyAction : OOBAction
	{
		/// <summary>
		/// Adds one hero by id; the rest of the party is not sent.
		/// </summary>
		public HeroId HeroId;
	}
}
