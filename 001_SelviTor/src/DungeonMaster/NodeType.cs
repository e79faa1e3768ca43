/*
 * Two node kinds with explicit values: Normal is 0 and Room is 1.
 */
namespace DungeonMaster
{
	public enum NodeType
	{
		Normal = 0, 
		Room = 1,
	}
}
