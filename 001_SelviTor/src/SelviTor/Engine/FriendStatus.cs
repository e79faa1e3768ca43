/*
 * Friend relationship states, from None at 0 to Acquaintance at 4.
 */
namespace SelviTor.Engine
{
	public enum FriendStatus
	{
		None = 0,
		Invited,
		Inviting,
		Friend,
		Acquaintance
	}
}
