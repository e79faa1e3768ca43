using Cue;
using SelviTor.Net;
using SelviTor.Engine;
using static SelviTor.Utils;

namespace SelviTor.Engine.Messages
{
	/// <summary>
	/// No fields: sending this type is the whole request.
	/// </summary>
	public class CollectGemMineAction : OOBAction
	{
	}
}
