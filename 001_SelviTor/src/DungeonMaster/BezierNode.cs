using UnityEngine;

namespace DungeonMaster
{
	/// <summary>
	/// One point of a bezier curve: the position of its transform and two tangents, kept as offsets
	/// from that position. A mirrored tangent follows the opposite of the other one whenever that
	/// one is set.
	/// </summary>
	[System.Serializable]
	public class BezierNode
	{
		public enum TangentType
		{
			Free,
			Mirrored,
		}

		[SerializeField]
		private Transform transform;

		[SerializeField]
		private Vector3 forwardTangent;

		[SerializeField]
		private Vector3 backwardTangent;

		[SerializeField]
		private TangentType forwardTangentType = TangentType.Free;

		[SerializeField]
		private TangentType backwardTangentType = TangentType.Free;

		[System.NonSerialized]
		public Node connectedNode; // The dungeon node this point belongs to (set when the dungeon builds its curves)

		public BezierNode(Transform _transform, Vector3 _forwardTangent, Vector3 _backwardTangent)
		{
			transform = _transform;
			forwardTangent = _forwardTangent;
			backwardTangent = _backwardTangent;
		}

		public Transform Transform
		{
			get { return transform; }
			set { transform = value; }
		}

		public Vector3 Position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Vector3 ForwardTangent
		{
			get { return forwardTangent; }
			set
			{
				forwardTangent = value;

				if (backwardTangentType == TangentType.Mirrored)
				{
					backwardTangent = -value;
				}
			}
		}

		public Vector3 BackwardTangent
		{
			get { return backwardTangent; }
			set
			{
				backwardTangent = value;

				if (forwardTangentType == TangentType.Mirrored)
				{
					forwardTangent = -value;
				}
			}
		}

		public TangentType ForwardTangentType
		{
			get { return forwardTangentType; }
			set { forwardTangentType = value; }
		}

		public TangentType BackwardTangentType
		{
			get { return backwardTangentType; }
			set { backwardTangentType = value; }
		}
	}
}
