using Cue;
using SelviTor.Engine;
using SelviTor.Net;
using static SelviTor.Utils;

namespace SelviTor.Engine.Messages
{
	/// <summary>
	/// Names the friend to remove by id.
	/// </summary>
	public class RemoveFriendAction : OOBAction
	{
		public FriendId FriendId;
	}
}
