/*
 * Message type derived from OOBAction carrying an array of HeroId values.
 */
using SelviTor.Engine.Messages;

namespace SelviTor.Engine.Messages
{
	public class SellHeroesAction : OOBAction
	{
		/// <summary>
		/// Stays null unless assigned, and nothing here rejects an empty array or repeated ids.
		/// </summary>
		public HeroId[] HeroIds;
	}
}
