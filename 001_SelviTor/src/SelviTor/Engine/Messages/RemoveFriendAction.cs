/*
 * Message type derived from OOBAction carrying a single FriendId value.
 */
using SelviTor.Engine;

namespace SelviTor.Engine.Messages
{
	public class RemoveFriendAction : OOBAction
	{
		public FriendId FriendId;
	}
}
