using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMaster
{
	/// <summary>
	/// A dungeon object contains a set of tiles that will form a visual path for a player to follow which is
	/// created using a Bezier Spline. The Dungeon class handles all interactions with the dungeon object and its
	/// path from start to end.
	/// </summary>

	[Serializable]
	public class Dungeon : MonoBehaviour
	{
		#region Inspector Declarations

		[SerializeField]
		private List<Tile> tiles; // List of tiles for our dungeon path

		[HideInInspector]
		[SerializeField]
		private List<TilePair> tilePairs; // List of general to exact tile pairs

		// The dungeon theme which dicated (skybox, tiles, monster types, music etc.)
		[SerializeField]
		private string themeName = "None";

		// The resolution for drawing the Bezier Spline.
		[SerializeField]
		private int bezierPointCount = 100;

		// Store our scene lighting settings so we can restore it when we load the scene back in. This is necessary
		// and different from just using the LightingSettings class because we need to save multiple fields in the editor
		// and only use the SceneSettings instance at runtime.
		[HideInInspector]
		[SerializeField]
		private SceneSettings sceneSettings;

		private static Dungeon currentDungeon; // Only one dungeon can be available at a time
		private static BezierCamera dungeonCamera; // The dungeon camera which is always in scene and used to traverse dungeon

        #endregion

        #region Accessor Properties

        public static Dungeon Current
		{
			get { return currentDungeon; }
		}

		public static BezierCamera Camera
		{
			get { return dungeonCamera; }
		}

		public string CurrentThemeName
		{
			get { return themeName; }
			set { themeName = value; }
		}

		public List<Tile> Tiles
		{
			get { return tiles; }
		}

		public List<Bezier> BezierCurves
		{
			get
			{
				// Create a list for our curves. Every bezier curve should represent a room, so if there are multiple rooms
				// then there should be multiple beziers for multiple rooms where the last node of one curve and the first
				// of another should be the same position to ensure they are connected.
				var bCurves = new List<Bezier>();
				var tmpCurve = new Bezier();
				var tileNodes = GetTileNodes();

				for (int n = 0; n < tileNodes.Count; n++)
				{
					// Each BezierNode is pointed back at its owning Node so whoever walks the
					// curve can reach that node's events and room transform.
					tileNodes[n].BezierNode.connectedNode = tileNodes[n];
					tmpCurve.AddNode(tileNodes[n].BezierNode);

					// A room node ends the current curve and also starts the next one, so each
					// curve spans the path up to one room. With nodes A, B, R1, C, R2 the curves
					// are [A, B, R1] and [R1, C, R2].
					if (tileNodes[n].NodeType == NodeType.Room)
					{
						bCurves.Add(tmpCurve);
						tmpCurve = new Bezier();

						// We want to make sure the last point of the last curve is the same as the first of the next.
						tmpCurve.AddNode(tileNodes[n].BezierNode);
					}
				}

				// If there is a leftover curve thats usable but has no room node, we should still include it.
				if (tmpCurve != null && tmpCurve.Count > 1)
				{
					bCurves.Add(tmpCurve);
				}

				return bCurves;
			}
		}

		/// <summary>
		/// Returns the clone side of every pair in pair order, not the order of the tiles list. The
		/// list is rebuilt on each read.
		/// </summary>
		public List<Tile> TileClones
		{
			get
			{
				var originalTiles = new List<Tile>();

				foreach (var pair in tilePairs)
				{
					originalTiles.Add(pair.clone);
				}

				return originalTiles;
			}
		}

        #endregion

        #region Initialization

        private void Awake()
		{
			if (currentDungeon != null)
			{
				Debug.LogError("There are atleast two dungeons currently in the game at the same time! This should not happen.");
			}

			currentDungeon = this;
		}

		private void Start()
		{
			dungeonCamera = FindObjectOfType<BezierCamera>();

			LoadSceneLighting(); // Restore the scene lighting to the settings saved in our dungeon instance
		}

        /// <summary>
        /// Initialize the dungeon with a newly setup list of tiles.
        /// </summary>
        public void Initialize()
		{
			tiles = new List<Tile>();
			tilePairs = new List<TilePair>();
		}

		/// <summary>
		/// Initialize the dungeon with a newly setup list of tiles and a theme name.
		/// </summary>
		public void Initialize(string theme)
		{
			Initialize();
			themeName = theme;
		}

        #endregion

        #region Behavior

        /// <summary>
        /// Add a new tile into the dungeon tile set and add it at the end of the bezier path (very end, not where the
        /// end point is). Normally, bezier paths are supposed to stop and start at transform points. However, since
        /// instantiating a tile simply instantiates a prefab and bringing it into the scene, we will have to do this
        /// afterwards/manually via script or in editor.
        /// </summary>
        /// <param name="prefab">Tile Prefab</param>
        /// <param name="controlID">The control ID for the node handle.</param>
        public void AddTile(Tile prefab, int controlID = 0)
		{
			if (tiles == null)
			{
				tiles = new List<Tile>();
			}

			Tile newTile = null;

			// Instantiate our new tile instance and parent it to the dungeon object
			if (Application.isPlaying)
			{
				newTile = Instantiate(prefab);
			}

			if (newTile == null)
			{
				return;
			}

			newTile.transform.parent = transform;

			// Set the place of this tile at the end of the bezier path if it were just a straight line (assumed to be
			// at 0,0,0) and set its forward direction facing in the Z-axis.
			float tmpLenSum = 0.0f;

			foreach (var tile in tiles)
			{
				tmpLenSum += tile.TileLength;
			}

            // Assume that the tiles are built in a straight line along the forward (z-axis) direction in Unity,
            // therefore as we add to our list of tiles, add their total lengths and place the new tile 1 forward
            // unit after the end unit.
            newTile.transform.localPosition = Vector3.forward * tmpLenSum;
			
			tiles.Add(newTile);
			ResetTilePositions();
		}

		public int GetRoomCount()
		{
			if (TileClones == null)
			{
				return 0;
			}

			int roomCount = 0;

			// TileClones builds a new list on every access, so this loop rebuilds it several times
			// for each node checked.
			for (int i = 0; i < TileClones.Count; ++i)
			{
				if (TileClones[i].Nodes == null)
				{
					continue;
				}

				for (int j = 0; j < TileClones[i].Nodes.Count; ++j)
				{
					if (TileClones[i].Nodes[j].NodeType == NodeType.Room)
					{
						roomCount++;
					}
				}
			}

			return roomCount;
		}

		/// <summary>
		/// Only one room callback is held at a time. A second call before arrival replaces the
		/// first callback, which is then never called.
		/// </summary>
		public void MoveToNextRoom(Action<Transform> _onEnteredRoom)
		{
			onEnteredRoom = _onEnteredRoom;
			dungeonCamera.MoveToNextRoom();
		}

		private Action<Transform> onEnteredRoom;

		public void DestroyDungeon()
		{
			// Every DungeonObject in the scene is destroyed, not only those under this dungeon.
			var dungeonObjects = FindObjectsOfType<DungeonObject>();

			if (dungeonObjects != null)
			{
				for (int i = 0; i < dungeonObjects.Length; i++)
				{
					Destroy(dungeonObjects[i].gameObject);
				}
			}

			// Clearing the static lets the next dungeon's Awake register without logging the
			// duplicate error.
			currentDungeon = null;
		}

		/// <summary>
		/// The callback is cleared after it runs, so each MoveToNextRoom gets at most one room
		/// notification.
		/// </summary>
		public void OnEnteredRoom(Transform roomTf)
		{
			if (onEnteredRoom != null)
			{
				onEnteredRoom(roomTf);
			}

			onEnteredRoom = null;
		}

		/// <summary>
		/// The index counts room nodes only, in path order, starting at zero. Null is returned when
		/// the index is past the last room.
		/// </summary>
		public Node GetRoomNode(int index)
		{
			var nodes = GetTileNodes();
			var roomCount = 0;

			for (int n = 0; n < nodes.Count; n++)
			{
				if (nodes[n].NodeType == NodeType.Room)
				{
					if (roomCount == index)
					{
						return nodes[n];
					}

					roomCount++;
				}
			}

			return null;
		}

		/// <summary>
		/// Removes a tile's gameobject from the scene. Mainly used in the editor to try to clean up clones if
		/// the script was closed or if the tile was deleted from the tile list.
		/// </summary>
		/// <param name="tile">The original tile which was registered with the dungeon.</param>
		public void RemoveCloneTile(Tile tile)
		{
			if (tile == null)
			{
				return;
			}

			// Find gives only the first pair whose original matches this tile.
			var tilePair = tilePairs.Find(p => p.original == tile);

			if (tilePair != null)
			{
				DestroyImmediate(tilePair.clone.gameObject);
			}
		}

		/// <summary>
		/// Reset the Beziers' connecting nodes' heights to a specific height.
		/// </summary>
		/// <param name="y">The height to set to all nodes which are at the beginning or end of all tiles.</param>
		public void SetConnectorNodesToHeight(float y)
		{
			// This searches every Tile in the scene, clones included, not only the tiles of this
			// dungeon.
			var scripts = new List<Tile>();
			scripts.AddRange(FindObjectsOfType<Tile>());

			if (scripts.Count == 0)
			{
				return;
			}

			foreach (var script in scripts)
			{
				if (script.Nodes != null)
				{
					int i = 0;

					// If there is only one node on the tile, the tile will only be updated once, so we can also update
					// the second node in case there is one.
					if (script.Nodes.Count > 0)
					{
						// Only the first and last nodes of each tile are moved, since those are
						// the points that meet neighbouring tiles. With one node both steps change
						// the same node.
						script.Nodes[i].BezierNode.Position = new Vector3(script.Nodes[i].BezierNode.Position.x,
							y, script.Nodes[i].BezierNode.Position.z);
					}

					i = script.Nodes.Count - 1;

					// This is usually the second node of the tile, make sure its position is at the y we specified.
					if (i >= 0)
					{
						script.Nodes[i].BezierNode.Position = new Vector3(script.Nodes[i].BezierNode.Position.x,
							y, script.Nodes[i].BezierNode.Position.z);
					}
				}
			}
		}

		/// <summary>
		/// A method to reset all tile positions on this dungeon.
		/// </summary>
		/// <param name="destroyOldNodes">Should this also destroy nodes in its children clone dungeon?</param>
		[ContextMenu("Reset Tile Positions")]
		public void ResetTilePositions(bool destroyOldNodes = false)
		{
			float tmpLenSum = 0.0f;

			// Get all the tiles under this dungeon exluding the cloned pairs
			var tilesUnderDungeon = new List<Tile>();
			var underDungeonTiles = GetComponentsInChildren<Tile>();

			for (int i = 0; i < underDungeonTiles.Length; i++)
			{
				// Children under the "Clones" holder are the dungeon's copies. Leaving them out
				// keeps them from being counted as originals.
				if (underDungeonTiles[i].transform.parent.name != "Clones")
				{
					tilesUnderDungeon.Add(underDungeonTiles[i]);
				}
			}

			// Initialize our tile list if its null and we just created our dungeon, or if we previously removed a tile from under this dungeon
			if (tiles == null || tilesUnderDungeon.Count != tiles.Count)
			{
				// Order the list by ascending z position to make sure they are connected in the correct order.
				tilesUnderDungeon.Sort((t1, t2) => t1.transform.localPosition.z.CompareTo(t2.transform.localPosition.z));
				tiles = tilesUnderDungeon;
			}

			var tiledClones = transform.FindChild("Clones");

			// Destroy our cloned tile parent if we want to clear all old nodes to avoid memory leaks in editor.
			if (tiledClones != null && destroyOldNodes)
			{
				// After DestroyImmediate the local reference compares equal to null in Unity, so
				// the next check builds a new, empty holder.
				DestroyImmediate(tiledClones.gameObject);
			}

			// Create our cloned tile parent if it doesn't exist
			if (tiledClones == null)
			{
				tiledClones = (new GameObject("Clones")).transform;
				tiledClones.SetParent(transform);
				tiledClones.localPosition = Vector3.zero;
				tiledClones.localScale = Vector3.one;
			}

			// Get the current tile clones just in case there are any leftover objects from a previous deleted dungeon script instance
			var tileClones = new List<Tile>();
			var clones = tiledClones.GetComponentsInChildren<Tile>();

			if (clones.Length > 0)
			{
				tileClones.AddRange(clones);
			}

			// Each original ends up with exactly one clone. Clones that are still matched are
			// taken off the leftover list so they survive the cleanup below.
			foreach (var tile in tiles)
			{
				var pair = tilePairs.Find(t => t.original == tile);

				if (pair == null)
				{
					// CloneTile already adds its own pair, so this line adds a second entry for
					// the same original. The loop below removes the repeat.
					tilePairs.Add(new TilePair(tile, CloneTile(tile)));
				}
				else
				{
					if (tileClones.Contains(pair.clone))
					{
						// Get rid of the clone from the tile clone list since the tile pair cleared.
						tileClones.Remove(pair.clone);
					}
					else
					{
						// CloneTile also adds a new pair here, and the duplicate pass below
						// removes it, keeping the first entry.
						pair.clone = CloneTile(tile);
					}
				}
			}

			// Get rid of any old tile pairs where the original and clone is no longer being used in this list
			var latestTileOriginals = new List<Tile>();

			// Stepping the index back after RemoveAt keeps the entry that moved into the freed
			// slot from being skipped.
			for (int i = 0; i < tilePairs.Count; i++)
			{
				// Remove the tile pair if its original is not in the tiles list
				if (!tiles.Contains(tilePairs[i].original))
				{
					tilePairs.RemoveAt(i);
					i--;
				}
				else if (!latestTileOriginals.Contains(tilePairs[i].original))
				{
					// Confirm this original is not used in another tile pair entry
					latestTileOriginals.Add(tilePairs[i].original);
				}
				else
				{
					// Remove the next repeat tile pair entry if its already being used here.
					tilePairs.RemoveAt(i);
					i--;
				}
			}

			// Get rid of the old clone tiles which aren't being used anymore starting with the last since they are
			// probably the last created
			for (int i = tileClones.Count - 1; i >= 0; i--)
			{
				// Anything still in this list had no pair that claimed it.
				DestroyImmediate(tileClones[i]);
			}

			// The pair cleanup above ensures every tile has a pair here. A tile with no pair would
			// throw on the next line.
			foreach (var tile in tiles)
			{
				var tilePair = tilePairs.Find(t => t.original == tile);
				var clone = tilePair.clone; 

				// Order by heirarchy position in scene
				clone.transform.SetAsLastSibling();
				tile.transform.SetAsLastSibling();

				// Place the original in the Zpos by the Z length sum
				tile.transform.localPosition = Vector3.forward * tmpLenSum;

				// Place the clone at the starting world position on Z to match the clone
				clone.transform.localPosition = tile.transform.localPosition;

				// Advance our Zpos sum by the length of our original tile
				tmpLenSum += tile.TileLength;
			}
		}

        /// <summary>
        /// Clones a specific tile and parents it to the dungeon clone parent object under this dungeon for organization.
        /// </summary>
		private Tile CloneTile(Tile _original)
		{
			var tileClones = transform.FindChild("Clones");

			// Create our cloned tile parent if it doesn't exist
			if (tileClones == null)
			{
				tileClones = (new GameObject("Clones")).transform;
				tileClones.SetParent(transform);
				tileClones.localPosition = Vector3.zero;
				tileClones.localScale = Vector3.one;
			}

			// Child indices line up with the original only while nothing has been removed.
			// Children are walked from the end, and each removal only affects indices above the
			// current one, so GetChild(i) on the original still points at the matching child.
			var clonedGo = Instantiate(_original.gameObject) as GameObject;
			var clone = clonedGo.GetComponent<Tile>();

			// Remove all non-node children gameobjects in the cloned tiles
			for (int i = clonedGo.transform.childCount - 1; i >= 0; i--)
			{
				var childTf = clonedGo.transform.GetChild(i);
				var node = childTf.GetComponent<Node>();

				// Copy the events from each of the nodes to their cloned versions
				if (node != null && node.Events != null)
				{
					var originalTf = _original.transform.GetChild(i);
					var origNode = originalTf.GetComponent<Node>();

					if (origNode != null)
					{
						// The clone's node shares the same event list instance as the original's
						// node, so changes made through either one show in both.
						node.Events = origNode.Events;
					}
				}

				if (!childTf.GetComponent<Node>())
				{
					DestroyImmediate(childTf.gameObject);
				}
			}

			// With SetParent's default worldPositionStays the clone keeps its world pose.
			// ResetTilePositions later sets its local position.
			clone.transform.SetParent(tileClones);

			if (tilePairs == null)
			{
				tilePairs = new List<TilePair>();
			}

			// Every call adds a pair, including calls that replace the clone of an existing pair.
			// Callers that already hold a pair can leave a duplicate behind.
			tilePairs.Add(new TilePair(_original, clone));

			return clone;
		}

        /// <summary>
        /// A special method to be used only on the clone dungeon object. It will create a new list of nodes by using the
        /// references in our tile pairs list
        /// </summary>
		private List<Node> GetTileNodes()
		{
			var tileNodes = new List<Node>();
			Node prevTailNode = null;

			for (int t = 0; t < tiles.Count; t++)
			{
				var original = tiles[t];
				var tilePair = tilePairs.Find(p => p.original == original);

				if (tilePair == null)
				{
					continue;
				}

				if (tilePair.clone == null)
				{
					tilePair.clone = CloneTile(tilePair.original);
				}

				var tileClone = tilePair.clone;
				var orderedNodesList = new List<Node>();
				var nodeChildren = tileClone.GetComponentsInChildren<Node>();

				if (nodeChildren.Length == 0)
				{
					continue;
				}

				orderedNodesList.AddRange(nodeChildren);
				// Nodes are ordered by local z, not by hierarchy order, so the path runs from the
				// front of the tile to the back.
				orderedNodesList.Sort((n1, n2) => n1.transform.localPosition.z.CompareTo(n2.transform.localPosition.z));

				// Connect the beziers of two tile objects by adjusting the first node in the next tile and last node in
				// the previous tile to use a free tangent to rotate, and position them to be the same using a third node
				// as a middle point to ease into the new direction. The next node tangent should point in the opposite
				// world direction of the previous node.

                // Add the nodes and connect them with the previous tile
				if (prevTailNode != null && t < tiles.Count)
				{
					var newHeadNode = orderedNodesList[0].BezierNode;
					var oldTailNode = prevTailNode.BezierNode;

					newHeadNode.BackwardTangentType = BezierNode.TangentType.Free;
					newHeadNode.ForwardTangentType = BezierNode.TangentType.Free;
					oldTailNode.BackwardTangentType = BezierNode.TangentType.Free;
					oldTailNode.ForwardTangentType = BezierNode.TangentType.Free;

					float dist = Vector3.Distance(oldTailNode.Position, newHeadNode.Position);
					// Each seam tangent is 30% of the gap length and points opposite the node's
					// other tangent. A gap of 10 gives tangents of length 3.
					newHeadNode.BackwardTangent = -newHeadNode.ForwardTangent.normalized * dist * 0.3f;
					oldTailNode.ForwardTangent = -oldTailNode.BackwardTangent.normalized * dist * 0.3f;
				}

                // We always assume the last node is always at the end of the tile
                prevTailNode = orderedNodesList[orderedNodesList.Count - 1];

				// Finally, add it to our list of connected nodes
				tileNodes.AddRange(orderedNodesList);
			}

			return tileNodes;
		}

        #endregion

        #region Scene Lighting

		public void SaveSceneLighting(Light directionalLight)
		{
			// The first save builds the settings object. Later saves overwrite it in place, so the
			// light reference is kept when a later call passes null.
			if (sceneSettings == null)
			{
				sceneSettings = new SceneSettings(directionalLight);
			}
			else
			{
				sceneSettings.SaveSceneLighting(directionalLight);
			}
		}

		/// <summary>
        /// Restores the scene lighting to the settings saved in this dungeon instance.
        /// </summary>
		public void LoadSceneLighting()
		{
			if (sceneSettings == null)
			{
				return;
			}

            sceneSettings.SetSceneLighting();
		}

        #endregion

        /// <summary>
        /// A method to set a game object layer. Best used when the use of the enum: UnityEngine.LayerMask.NameToLayer is required.
        /// </summary>
        /// <param name="target">Target gameobject.</param>
        /// <param name="layer">New target layer.</param>
        /// <param name="recursive">Should this layer be applied recursively to all this's gameobject's children?</param>
        public static void SetLayer(GameObject target, int layer, bool recursive = false)
		{
			if (target == null)
			{
				return;
			}

			// Change the root target's layer.
			target.layer = layer;

			// If recursive was enabled, apply the layer to all this gameobject's children.
			if (recursive)
			{
				var childTransforms = target.GetComponentsInChildren<Transform>();

				for (int i = 0; i < childTransforms.Length; i++)
				{
					childTransforms[i].gameObject.layer = layer;
				}
			}
		}

        #region Editor Gizmos

        private void OnDrawGizmos()
		{
			Gizmos.color = Color.green;
			var beziers = BezierCurves;

			// The number of line segments per curve is bezierPointCount. Zero or less draws
			// nothing, and 100 draws 100 segments per curve.
			for (int beziersIndex = 0; beziersIndex < beziers.Count; beziersIndex++)
			{
				Vector3 p0 = beziers[beziersIndex].GetPoint(0f, false, transform.position);

				for (int i = 1; i <= bezierPointCount; i++)
				{
					float t = i / (float)bezierPointCount;
					Vector3 p1 = beziers[beziersIndex].GetPoint(t, false, transform.position);
					Gizmos.DrawLine(p0, p1);
					p0 = p1;
				}
			}
		}

        #endregion

        #region Inner Classes

		[Serializable]
		class SceneSettings
		{
			[SerializeField]
			private Light directionalLight; // Reference to the light which handles general directional lights

			// Stored details about the light for directional light in scene
			[SerializeField]
			private Color directionalColor;
			[SerializeField]
			private float directionalIntensity;
			[SerializeField]
			private float directionalBounceIntensity;

			// Stored lighting settings for the scene
			[SerializeField]
			private Color ambientLight;
			[SerializeField]
			private float ambientIntensity;

			// Stored skybox material for the scene
			[SerializeField]
			private Material skybox;

			// Stored fog settings for the scene
			[SerializeField]
			private bool fog;
			[SerializeField]
			private Color fogColor;
			[SerializeField]
			private FogMode fogMode;
			[SerializeField]
			private float fogStartDistance;
			[SerializeField]
			private float fogEndDistance;
			[SerializeField]
			private float fogDensity;

			public SceneSettings(Light originalDirectionalLight = null)
			{
				SaveSceneLighting(originalDirectionalLight);
			}

			public void SaveSceneLighting(Light originalDirectionalLight = null)
			{
				// With a null light the earlier light and its values stay as they were, and only
				// the RenderSettings values are captured again.
				if (originalDirectionalLight != null)
				{
					directionalLight = originalDirectionalLight;
					directionalColor = originalDirectionalLight.color;
					directionalIntensity = originalDirectionalLight.intensity;
					directionalBounceIntensity = originalDirectionalLight.bounceIntensity;
				}

				ambientLight = RenderSettings.ambientLight;
				ambientIntensity = RenderSettings.ambientIntensity;
				skybox = RenderSettings.skybox;
				fog = RenderSettings.fog;
				fogColor = RenderSettings.fogColor;
				fogMode = RenderSettings.fogMode;
				fogStartDistance = RenderSettings.fogStartDistance;
				fogEndDistance = RenderSettings.fogEndDistance;
				fogDensity = RenderSettings.fogDensity;
			}

			/// <summary>
			/// Set the scene lighting to the settings stored in this dungeon instance.
			/// </summary>
			public void SetSceneLighting()
			{
				if (directionalLight != null)
				{
					directionalLight.color = directionalColor;
					directionalLight.intensity = directionalIntensity;
					directionalLight.bounceIntensity = directionalBounceIntensity;
				}

				RenderSettings.ambientLight = ambientLight;
				RenderSettings.ambientIntensity = ambientIntensity;
				RenderSettings.skybox = skybox;
				RenderSettings.fog = fog;
				RenderSettings.fogColor = fogColor;
				RenderSettings.fogMode = fogMode;
				RenderSettings.fogStartDistance = fogStartDistance;
				RenderSettings.fogEndDistance = fogEndDistance;
				RenderSettings.fogDensity = fogDensity;
			}
		}

		[Serializable]
		class TilePair
		{
			public Tile original;
			public Tile clone;

			public TilePair() { }

			public TilePair(Tile _original, Tile _clone)
			{
				original = _original;
				clone = _clone;
			}
		}

        #endregion

    }
}
