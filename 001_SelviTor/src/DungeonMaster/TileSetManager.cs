using System.Collections.Generic;
using UnityEngine;

namespace DungeonMaster
{
	/// <summary>
	/// Singleton class to keep track of the tiles in this set and their aspects when playing.
	/// </summary>
	[System.Serializable]
	[ExecuteInEditMode]
	public class TileSetManager : MonoBehaviour
	{
		// Theme name of this tile set which dictates the visual style of all the tiles.
		[SerializeField]
		private string themeName = "None";

		public string CurrentThemeName
		{
			get { return themeName; }
			set { themeName = value; }
		}

		public void ResetTilePositions()
		{
			var scripts = new List<Tile>();
			scripts.AddRange(FindObjectsOfType<Tile>());

			if (scripts.Count == 0)
			{
				return;
			}

			// Make sure the scripts are ordered by their names.
			scripts.Sort((t1, t2) => string.Compare(t1.name, t2.name));

			// Sum their lengths and reset the direction and rotation of the objects before placing them in the dungeon
			float zPos = 0.0f;

			foreach (var script in scripts)
			{
				script.transform.SetAsLastSibling();
				script.transform.localPosition = Vector3.forward * zPos;
				zPos += script.TileLength;

				// Set the tile to be inside the world layer.
				Dungeon.SetLayer(script.gameObject, LayerMask.NameToLayer("World"), true);
			}
		}

		private static TileSetManager instance = null;

        public static TileSetManager Current
		{
			get { return instance; }
			set { instance = value; }
		}
	}
}
