using UnityEngine;
using System.Collections.Generic;
using System;

namespace DungeonMaster
{
	/// <summary>
	/// A tile object is used as a collection of points (nodes) generated as a bezier spline or as boundaries for
	/// placing a tile into the dungeon area. Each tile will generally contain a model inside to represent a room to
	/// enter, or a hall to walk in (no walk through walls or other obstacles). The bezier spline will be used as the
	/// path that the player can walk on though a dolly mechanism.
	/// </summary>
	[Serializable]
	public class Tile : MonoBehaviour
	{
		public const int DEFAULT_WIDTH = 80;
		public const int DEFAULT_LENGTH = 80;
		public const int DEFAULT_HEIGHT = 30;

		[SerializeField]
		[HideInInspector]
		private int tileLength = DEFAULT_LENGTH;

		[SerializeField]
		[HideInInspector]
		private int tileWidth = DEFAULT_WIDTH;

		[HideInInspector]
		[SerializeField]
		private int tileHeight = DEFAULT_HEIGHT;

		[SerializeField]
		private List<Node> nodes;

		private Vector3 ghostNode = Vector3.zero;
		private bool showGhost;
		private float ghostNodeSize;

		public Bezier BezierCurve
		{
			get
			{
				var bCurve = new Bezier();

				if (nodes == null)
				{
					return bCurve;
				}

				for (int i = 0; i < nodes.Count; i++)
				{
					bCurve.AddNode(nodes[i].BezierNode);
				}

				return bCurve;
			}
		}

		public int TileWidth
		{
			get { return tileWidth; }
			set { tileWidth = value; }
		}

		public int TileLength
		{
			get { return tileLength; }
			set { tileLength = value; }
		}

		public int TileHeight
		{
			get { return tileHeight; }
			set { tileHeight = value; }
		}

		public List<Node> Nodes
		{
			get { return nodes; }
		}

		public Bounds Bounds
		{
			get
			{
				// The tile's origin is its back edge, so the box centre sits half a length
				// forward. With length 80 the centre is at z plus 40.
				return new Bounds(transform.position + Vector3.forward * tileLength * 0.5f,
					new Vector3(TileWidth, TileHeight, TileLength));
			}
		}

		public void InitNodes()
		{
			nodes = new List<Node>();

			var node1 = new GameObject("Node0", typeof(Node)).GetComponent<Node>();
			node1.Init();
			node1.transform.parent = transform;
			// The end nodes sit 1 unit inside each edge and 3 units up. This matches the z values
			// RefreshNodes forces on the first and last nodes.
			node1.transform.localPosition = new Vector3(0.0f, 3.0f, 1.0f);

			var node2 = new GameObject("Node1", typeof(Node)).GetComponent<Node>();
			node2.Init();
			node2.transform.parent = transform;
			node2.transform.localPosition = new Vector3(0.0f, 3.0f, TileLength - 1.0f);

			nodes.Add(node1);
			nodes.Add(node2);
		}

		/// <summary>
		/// Gets the total number of rooms in this tile.
		/// </summary>
		/// <returns>The room count.</returns>
		public int GetRoomCount()
		{
			if (nodes == null)
			{
				return 0;
			}

			int roomCount = 0;

			for (int i = 0; i < nodes.Count; ++i)
			{
				if (nodes[i].NodeType == NodeType.Room)
				{
					roomCount++;
				}
			}

			return roomCount;
		}

		/// <summary>
		/// Add a new node to the tile and shuffle its forward and backward tangents to connect with the tile's other
		/// nodes.
		/// </summary>
		/// <param name="worldPos">The location of the node in the worldspace.</param>
		public Node AddNode(Vector3 worldPos = default(Vector3))
		{
			showGhost = false;

			if (nodes == null)
			{
				nodes = new List<Node>();
			}

			var newNode = new GameObject("Node" + nodes.Count.ToString(), typeof(Node)).GetComponent<Node>();
			newNode.Init();
			newNode.transform.parent = transform;

			// A zero vector means no position was given. A node asked for at the world origin
			// therefore lands at the tile's local zero.
			if (worldPos != default(Vector3))
			{
				newNode.transform.localPosition = transform.InverseTransformPoint(worldPos);
			}
			else
			{
				// If for some reason the node was placed in the center of the tile, place it at index 0 (start)
				newNode.transform.localPosition = Vector3.zero;
			}

			nodes.Add(newNode);
			RefreshNodes();

			return newNode;
		}

		/// <summary>
		/// Refreshes the nodes by resorting them in ascending z value positions. Useful when waypoint gizmos are
		/// changed and we need to reapply the z position sorting to the array. Also forces first and last nodes to exist
		/// and be at 0 z and max tile length z respectively so the bezier splines can connect the next tile in the path.
		/// </summary>
		public void RefreshNodes()
		{
			nodes = new List<Node>();

			var tfNodes = GetComponentsInChildren<Node>();

			// With no Node children the list stays empty and InitNodes is never reached, because
			// the count check after AddRange can never be zero.
			if (tfNodes.Length == 0)
			{
				return;
			}

			nodes.AddRange(tfNodes);

			if (nodes.Count == 0)
			{
				InitNodes();
			}

			nodes.Sort((n1, n2) => n1.transform.localPosition.z.CompareTo(n2.transform.localPosition.z));

			for (int i = 0; i < nodes.Count; i++)
			{
				var node = nodes[i];
				// Moving each node to the end in sorted order makes the hierarchy order match the
				// z order.
				node.transform.SetAsLastSibling();
				
				// Ensure that the heads and tails of the waypoint positions are locked in place to alawys be at 0 on the
				// Z-axis and max tile length on the Z-axis.

                if (i == 0)
				{
					// The first and last nodes are pinned 1 unit inside the tile ends. With length
					// 80 that is z 1 and z 79, and with a single node the last rule wins.
					node.transform.localPosition = new Vector3(node.transform.localPosition.x, node.transform.localPosition.y, 1f);
				}

				if (i == nodes.Count - 1)
				{
					node.transform.localPosition = new Vector3(
						node.transform.localPosition.x, 
						node.transform.localPosition.y, 
						tileLength - 1f);
				}
			}
		}

		/// <summary>
		/// Deletes the node (and the associated gameobject with it) from the tile's node list as well as connecting
		/// backward and forward nodes to avoid having them loop onto the node which is in the process of being deleted.
		/// </summary>
		/// <param name="_node">The node to delete.</param>
		public void DeleteNode(Node _node)
		{
			if (_node == null || _node.gameObject == null)
			{
				return;
			}

			// DestroyImmediate runs before the refresh, so the removed node is already gone when
			// children are collected again.
			DestroyImmediate(_node.gameObject);
			RefreshNodes();
		}

		public void DeleteAllNodes()
		{
			if (nodes == null)
			{
				return;
			}

			for (int i = 0; i < nodes.Count; i++)
			{
				if (nodes[i] && nodes[i].gameObject)
				{
					DestroyImmediate(nodes[i].gameObject);
				}
			}

			// The list is nulled before InitNodes, which builds a fresh pair of end nodes, so the
			// tile always has two nodes afterwards.
			nodes = null;
			InitNodes();
		}

		/// <summary>
		/// Show a visual guide in the dungeon editor where a node will be placed if a new node was inserted. If this
		/// method was not called the node would be placed in the center of the tile.
		/// </summary>
		/// <param name="atPos">The location of the node in the world.</param>
		/// <param name="handleSize">The size of the hint node.</param>
		public void ShowGhostNode(Vector3 atPos, float handleSize)
		{
			showGhost = true;
			ghostNode = atPos;
			ghostNodeSize = handleSize;
		}

		/// <summary>
		/// Hide the hint node set in the dungeon editor.
		/// </summary>
		public void HideGhostNode()
		{
			showGhost = false;
		}
	}
}
