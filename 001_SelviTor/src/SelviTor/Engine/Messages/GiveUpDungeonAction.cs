using Cue;
using SelviTor.Engine.Adventure;
using SelviTor.Net;
using SelviTor.Logic;
using SelviTor.Engine;
using DataSheets;

namespace SelviTor.Engine.Messages
{
	public class GiveUpDungeonAction : OOBAction
	{
		/// <summary>
		/// Defaults to the main menu when the sender leaves it unset.
		/// </summary>
		public SelviTor.Client.ScreenType ExitScreen = SelviTor.Client.ScreenType.MainMenu;
	}
}
