using Cue;
using SelviTor.Engine;
using SelviTor.Engine.Adventure;
using SelviTor.Net;

namespace SelviTor.Engine.Messages
{
	public class RemoveFromPartyAction : OOBAction
	{
		/// <summary>
		/// Removes one hero by id, the counterpart of AddToPartyAction.
		/// </summary>
		public HeroId HeroId;
	}
}
