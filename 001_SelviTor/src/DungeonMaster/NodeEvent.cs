using UnityEngine;

namespace DungeonMaster
{
    /// <summary>
    /// Base class for all events which will be called on specific nodes in the tile. This should always be inherited
    /// because it doesn't execute anything by default.
    /// </summary>
	public class NodeEvent : MonoBehaviour
	{
        /// <summary>
        /// Events such as firing, playing effect, generating content (monsters, spawnpoints, etc.). The tile event will
        /// execute when the bezier walker hits the node.
        /// </summary>
        public virtual void Execute()
		{

		}

        /// <summary>
        /// Returns the event to its initial state (usually when restarting the dungeon).
        /// </summary>
		public virtual void Reset()
		{

		}
	}
}
