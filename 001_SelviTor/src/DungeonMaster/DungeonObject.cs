using UnityEngine;

namespace DungeonMaster
{
	/// <summary>
	/// Script attached to gameobjects to mark them as dungeon objects for easier searching. Common objects which
	/// would have this attached would be pooled objects like spawned monsters, spawnpoints, dungeon chests, etc.
	/// </summary>
	public class DungeonObject : MonoBehaviour
	{
		
	}
}
