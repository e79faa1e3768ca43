using UnityEngine;
using System.Collections.Generic;
using System;

namespace DungeonMaster
{
	/// <summary>
	/// A class to model the bezier waypoints as nodes as we know them in visual mode (lines, dots, arrows, etc.).
	/// This class also handles the events for this particular waypoint node.
	/// </summary>
	[Serializable]
	public class Node : MonoBehaviour
	{
		#region Public Editor Hooks

		[SerializeField]
		private NodeType nodeType; // The type of waypoint this node is

		[SerializeField]
		private RectTransform enemyPosition;

        [SerializeField]
		private BezierNode bezierNode; // The bezier node reference/instance

		[SerializeField]
		private float speed; // The speed at which the bezier walker should traverse from this node to the next

		[SerializeField]
		private List<NodeEvent> events; // List of events assigned to this node (Mostly used when a room node is generated).

		#endregion

		#region Accessor Properties

		public float Speed
		{
			get { return speed; }
			set { speed = value; }
		}

		public int ControlID
		{
			get { return controlID; }
		}

		public List<NodeEvent> Events
		{
			get { return events; }
			set { events = value; }
		}

		public BezierNode BezierNode
		{
			// The transform is set again on every read, so a node that moves with its tile gives
			// current positions without an extra sync step.
			get
			{
				// Make sure we always update the node's transform being worked on in the tile to make sure we can shift the
				// whole tile through the dungeon editor.
				bezierNode.Transform = transform;
                return bezierNode;
			}

			set { bezierNode = value; }
		}

		public NodeType NodeType
		{
			get { return nodeType; }
			set { nodeType = value; }
		}
		#endregion

		#region Behaviors

		/// <summary>
		/// Minus one means no handle ID has been set. The value is not serialized, so it is back to
		/// minus one after a reload.
		/// </summary>
		private int controlID = -1; // the unique control ID for the node handle (set by dungeon editor)

		/// <summary>
		/// Initialize the node (usually used for resetting a room node in the tile manually).
		/// </summary>
		public void Init()
		{
			speed = 0f;
			// The node's forward direction and its negative are passed as the starting tangents.
			// Then a fixed forward tangent of 4 units along local z is set.
			bezierNode = new BezierNode(transform, transform.forward, -transform.forward);
			bezierNode.BackwardTangentType = BezierNode.TangentType.Mirrored;
			bezierNode.ForwardTangentType = BezierNode.TangentType.Free;
			bezierNode.ForwardTangent = Vector3.forward * 4.0f;
		}

		public Transform GetRoomTransform()
		{
			return transform.FindChild("Room");
		}

		/// <summary>
		/// Add an event to this node.
		/// </summary>
		/// <param name="newEvent">The new event to add.</param>
		public void AddEvent(NodeEvent newEvent)
		{
			if (events == null)
			{
				events = new List<NodeEvent>();
			}

			events.Add(newEvent);
		}

		/// <summary>
		/// Execute all of the events in this list (should be called once upon arriving at the room node).
		/// </summary>
		public void ExecuteEvents()
		{
			if (events != null)
			{
				for (int i = 0; i < events.Count; i++)
				{
					if (events[i] != null)
					{
						events[i].Execute();
					}
				}
			}
		}

		/// <summary>
		/// Reset all of the events in this list (usually only when restarting the dungeon).
		/// </summary>
		public void ResetEvents()
		{
			if (events != null)
			{
				for (int i = 0; i < events.Count; i++)
				{
					if (events[i] != null)
					{
						events[i].Reset();
					}
				}
			}
		}

		/// <summary>
		/// Set the control ID for a node handle to this node to ensure it stays the same across
		/// different parents of this node.
		/// </summary>
		/// <param name="newControlID">The new control ID.</param>
		public void SetControlID(int newControlID)
		{
			controlID = newControlID;
		}
		#endregion
	}
}
