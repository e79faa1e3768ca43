/*
 * Message type derived from OOBAction carrying a single DungeonId value.
 */
using SelviTor.Engine;

namespace SelviTor.Engine.Messages
{
	public class EnterDungeonAction : OOBAction
	{
		public DungeonId DungeonId;
	}
}
