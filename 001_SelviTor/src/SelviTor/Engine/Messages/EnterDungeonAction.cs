using Cue;
using SelviTor.Core;
using SelviTor.Net;
using SelviTor.Engine;
using static SelviTor.Utils;
using SelviTor.Curves;
using SelviTor.Engine.Adventure;
using SelviTor.Logic;
using SelviTor.Module;
using SelviTor.Rng;
using SelviTor.Encounters;

namespace SelviTor.Engine.Messages
{
	/// <summary>
	/// Carries only the id of the dungeon to enter.
	/// </summary>
	public class EnterDungeonAction : OOBAction
	{
		public DungeonId DungeonId;
	}
}
