using Cue;
using SelviTor.Encounters;
using SelviTor.Curves;
using SelviTor.Net;
using SelviTor.Engine.Adventure;
using SelviTor.Engine;
using SelviTor.Logic;
using static SelviTor.Utils;
using SelviTor.Module;
using SelviTor.Core;
using SelviTor.Rng;

namespace SelviTor.Engine.Messages
{
	/// <summary>
	/// No fields: the room is not named in the message.
	/// </summary>
	public class EnterRoomAction : OOBAction
	{
	}
}
