/*
 * Message type derived from OOBAction with one ScreenType field, ExitScreen.
 */
using SelviTor.Engine;

namespace SelviTor.Engine.Messages
{
	public class GiveUpDungeonAction : OOBAction
	{
		/// <summary>
		/// Defaults to MainMenu whenever the creator of the message leaves it unset.
		/// </summary>
		public SelviTor.Client.ScreenType ExitScreen = SelviTor.Client.ScreenType.MainMenu;
	}
}
