/*
 * Moves a camera along a chain of Bezier curves taken from the current Dungeon, one curve per
 * stretch between rooms, and turns it toward the room it is heading for. RefreshCameraBeziers
 * samples each curve into a table from travelled length to curve parameter. Each LateUpdate,
 * FrameUpdate advances a length along the current curve, converts it through that table, eases
 * speed by node speeds and start and stop curves, and steps the transform toward that point. When
 * the camera settles at a curve's end it reports the entered room and moves on to the next curve,
 * looping back to the first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace DungeonMaster
{
	[System.Serializable]
	public class BezierCamera : MonoBehaviour {

		[System.Serializable]
		public class CameraBezier
		{
			public Bezier bezierCurve;
			/// <summary>
			/// Maps travelled length in thousandths of a unit, truncated, to the curve parameter t
			/// reached there.
			/// </summary>
			public Dictionary<int, float> distanceForTLUT;
			public int LUTResolution = 1000;
			
			/// <summary>
			/// Sum of straight-line gaps between consecutive samples, an estimate of the curve's
			/// length.
			/// </summary>
			public float totalBezierDistance;
		}

		private List<CameraBezier> cameraBeziers;

		private bool cameraIsPlaying;
		/// <summary>
		/// Set once the distance passes the curve's end; while set, SetCameraAtCurrentDistance
		/// clears cameraIsPlaying when the step becomes negligible, which triggers arrival handling
		/// in FrameUpdate.
		/// </summary>
		private bool cameraIsStopping;
	
		public float cameraSpeed = 1f;
	
		/// <summary>
		/// Outside play mode FrameUpdate advances by the real time elapsed since this stamp.
		/// </summary>
		private float						lastFrameTime;
	
		public float stopDistance = 2;
		public float globalCameraSpeed = 5;

		private Vector3						lookAtTarget = Vector3.zero;
		private Vector3						lookAtPosition = Vector3.zero;
	
		private Transform					cachedTransform;
		public bool							stopAtRooms;
	
		public bool IsPlaying
		{
			get{return cameraIsPlaying;}
			set{cameraIsPlaying = value;}
		}
	
		public float	targetCameraSpeed;

		/// <summary>
		/// startDistance and stopDistance are lengths from the curve's start and end over which the
		/// easing curves scale speed; values at or below 0.01 disable them.
		/// </summary>
		public float			startDistance;
		public float			currentBezierDistance;
		/// <summary>
		/// Holds the curve parameter t from 0 to 1 looked up from currentBezierDistance, not a
		/// length.
		/// </summary>
		public float			currentBezierDistanceClamped;
		public int				currentBezierIndex;
		
		/// <summary>
		/// Last node index seen, so a node's events run once, when the camera enters its segment.
		/// </summary>
		public int currentBezierNodeIndex;

		public AnimationCurve	accelerationCurve;
		public AnimationCurve	decelerationCurve;

		private float TimeSinceStartUp { get {return Time.realtimeSinceStartup; } }
		private float DeltaTime { get {return Time.deltaTime; } }
	
		void		Awake()
		{
			stopAtRooms = true;
			currentBezierIndex = 0;
			Init();
		}
	
	
		void		Start()
		{
			if (Application.isPlaying)
			{
				RefreshCameraBeziers();
				// Index 1 with distance 0 makes SetCameraToPrevCurve step back to curve 0 and snap
				// to its start.
				currentBezierIndex = 1;
			
				currentBezierDistance = 0f;
				SetCameraToPrevCurve();
			}
		}
	
		void		Init()
		{
			// Zeroed speed makes motion ease up from rest; the cached transform is what lets
			// FrameUpdate run at all.
			cameraSpeed = 0f;
			lastFrameTime = TimeSinceStartUp;
			cachedTransform = transform;
			lookAtPosition = cachedTransform.position + cachedTransform.forward * 15f;
			lookAtTarget = lookAtPosition;
		}

		private int distanceSetCount = 0;
	
		void		LateUpdate()
		{
			FrameUpdate();
		}
	
		/// <summary>
		/// With moveInstanly the camera jumps to the next curve's start and stays idle; otherwise
		/// it starts playing from where it is.
		/// </summary>
		public void MoveToNextRoom(bool moveInstanly=false)
		{
			if (moveInstanly)
			{
				Init();
				SetCameraToNextCurve();
				cameraIsPlaying = false;
			}
			else
			{
				PlayCamera();
			}
				
			cameraIsStopping = false;
		}
	
		/// <summary>
		/// Goes to the start of the current curve, or of the previous one when already at the
		/// start, and leaves the camera idle.
		/// </summary>
		public void MoveToPrevRoom()
		{
			Init();
			SetCameraToPrevCurve();
			cameraIsPlaying = false;
			cameraIsStopping = false;
		}
	
		public void ForceSetCameraToClampedPoint()
		{
			cameraIsPlaying = false;
			if (cameraBeziers != null && cameraBeziers.Count > 0)
			{
				if (currentBezierIndex < 0 || currentBezierIndex >= cameraBeziers.Count)
				{
					currentBezierIndex = 0;
				}
			
				// Turns the stored parameter back into a length by scaling with the total length,
				// a linear estimate.
				currentBezierDistance = currentBezierDistanceClamped * cameraBeziers[currentBezierIndex].totalBezierDistance;
				SetCameraAtCurrentDistance(true);
			}
		}
	
		public void				FrameUpdate()
		{
		
			if (cachedTransform == null)
			{
				return;
			}
		
			if (cameraIsPlaying && cameraBeziers.Count > 0)
			{
				if (currentBezierIndex < 0 || currentBezierIndex >= cameraBeziers.Count)
				{
					currentBezierIndex = 0;
				}
			
				if (Application.isPlaying)
				{
					currentBezierDistance += DeltaTime * cameraSpeed;
				}
				else
				{
					currentBezierDistance += (TimeSinceStartUp-lastFrameTime) * cameraSpeed;
				}
			
				currentBezierDistanceClamped = GetClosestPointInBezier(currentBezierDistance);
			
				Bezier curve = cameraBeziers[currentBezierIndex].bezierCurve;
			
				float targetSpeed = globalCameraSpeed;
			
				// Speed comes from the node the camera is heading toward; a node speed at or below
				// 0.01 falls back to globalCameraSpeed.
				int nodeIndex = curve.GetNodeIndexAtPoint(currentBezierDistanceClamped, false);
				int nextNodeIndex = nodeIndex + 1;
			
				if (nextNodeIndex >= 0 && nextNodeIndex < curve.Count)
				{
					if (curve[nextNodeIndex].connectedNode)
					{
						if (curve[nextNodeIndex].connectedNode.Speed > 0.01f)
						{
							targetSpeed = curve[nextNodeIndex].connectedNode.Speed;
						}
					}
				}
			
				// With globalCameraSpeed 5 and a 0.02 s frame, 5% of the remaining gap closes per
				// frame.
				targetCameraSpeed = Mathf.Lerp(targetCameraSpeed, targetSpeed, DeltaTime * globalCameraSpeed * 0.5f);
			
				float positionAcceleration = 1f;
				float distanceToLastCurvePoint = cameraBeziers[currentBezierIndex].totalBezierDistance - currentBezierDistance;
				// Near either end speed is scaled by a curve value mapped into 0.1 to 1, so a
				// value of 0 still gives 0.1; the start range wins when both apply. Example:
				// stopDistance 2 with 0.5 left evaluates the deceleration curve at 0.75.
				if (accelerationCurve != null && startDistance > 0.01f && currentBezierDistance < startDistance)
				{
					positionAcceleration = accelerationCurve.Evaluate(currentBezierDistance / startDistance) * 0.9f + 0.1f;
				}
				else if (decelerationCurve != null && stopDistance > 0.01f && distanceToLastCurvePoint < stopDistance)
				{
					positionAcceleration = decelerationCurve.Evaluate(1f - distanceToLastCurvePoint / stopDistance) * 0.9f + 0.1f;
				}
			
				cameraSpeed = targetCameraSpeed * positionAcceleration;
			
				if (!cameraIsStopping)
				{
					// Passing the end only sets the flag; playback ends once the transform has
					// caught up with the final point.
					if (currentBezierDistance >= cameraBeziers[currentBezierIndex].totalBezierDistance)
					{
						cameraIsStopping = true;
					}
				}
			
				SetCameraAtCurrentDistance();
				UpdateCameraRotation();
			
				if (nodeIndex != currentBezierNodeIndex)
				{
					if (nodeIndex >= 0 && nodeIndex < curve.Count)
					{
						if (curve[nodeIndex].connectedNode != null)
						{
							curve[nodeIndex].connectedNode.ExecuteEvents();
						}
					}
				
					currentBezierNodeIndex = nodeIndex;
				}
			
				// Reached when this frame's move counted as arrival: snap, advance to the next
				// curve, and keep playing only if stopAtRooms is false.
				if (!cameraIsPlaying)
				{
					cameraIsStopping = false;
					SetCameraAtCurrentDistance(true);
					
					currentBezierIndex++;
					
					currentBezierDistance = 0f;
					currentBezierDistanceClamped = 0f;
					cameraIsPlaying = !stopAtRooms;
					cameraSpeed = 0f;
					
					// Past the last curve the index wraps to 0; play mode stops there, edit mode
					// snaps and rebuilds the curves.
					if (currentBezierIndex >= cameraBeziers.Count)
					{
						currentBezierIndex = 0;
						
						if (Application.isPlaying)
						{
							cameraIsPlaying = false;
						}
						else
						{
							SetCameraAtCurrentDistance(true);
							RefreshCameraBeziers();
						}
					}
					
					// The entered room is the node attached to the first node of the new current
					// curve.
					Node currentRoomNode = GetCurrentRoomNode();
					if(currentRoomNode != null && Dungeon.Current != null)
					{
						Dungeon.Current.OnEnteredRoom(currentRoomNode.GetRoomTransform());
					}
			
				}
			
			}
		
			lastFrameTime = TimeSinceStartUp;
		}

		private Node GetCurrentRoomNode()
		{
			if (cameraBeziers != null && currentBezierIndex >= 0 && currentBezierIndex < cameraBeziers.Count)
			{
				Bezier curve = cameraBeziers[currentBezierIndex].bezierCurve;
				if (curve != null)
				{
					BezierNode node = curve[0];
					if (node != null)
					{
						return node.connectedNode;
					}
				}
			}
			
			return null;
		}

		private void			SetCameraAtCurrentDistance(bool forceSetPosition=false)
		{
			if(cachedTransform)
			{
				Bezier curve = cameraBeziers[currentBezierIndex].bezierCurve;
			
				// Unless forced, the step is capped at DeltaTime * cameraSpeed, so the transform
				// trails the parameter and closes the gap after the distance passes the end.
				Vector3 distance = curve.GetPoint(currentBezierDistanceClamped, false, Vector3.zero) - cachedTransform.position;
			
				float magnitude = DeltaTime * cameraSpeed;
			
				if (!forceSetPosition)
				{
					if (distance.magnitude > magnitude)
					{
						distance = distance.normalized * magnitude;
					}
				}
			
				cachedTransform.position += distance;
			
				if (cameraIsStopping)
				{
					// While stopping, a step under about 0.003 units counts as arrival.
					if (distance.sqrMagnitude <= 0.00001f)
					{
						cameraIsPlaying = false;
					}
				}
			}
		
			if (forceSetPosition)
			{
				UpdateCameraRotation(true);
			}
		}

		private void			UpdateCameraRotation(bool forceSet=false)
		{
			if(cachedTransform)
			{
				Node room = null;
				int roomCount = 0;
				// Picks the room node whose running count equals currentBezierIndex; the count
				// drops by one after each curve, so with rooms A,B on curve 0 and B,C on curve 1,
				// indexes 0, 1 and 2 give A, B and C.
				for (int currentBezier = 0; currentBezier < cameraBeziers.Count; currentBezier++)
				{
					for (int node = 0; node < cameraBeziers[currentBezier].bezierCurve.Count; node++)
					{
						if (cameraBeziers[currentBezier].bezierCurve[node].connectedNode && cameraBeziers[currentBezier].bezierCurve[node].connectedNode.NodeType == NodeType.Room)
						{
							if (roomCount == currentBezierIndex)
							{
								room = cameraBeziers[currentBezier].bezierCurve[node].connectedNode;
								break;
							}
							roomCount++;
						}
					}
					roomCount--;
					if (room != null)
					{
						break;
					}
				}

				if (room)
				{
					// Looks 15 units along the room's forward, tilted slightly down; without a
					// room the world forward is used.
					lookAtTarget = room.transform.position + (room.transform.forward-Vector3.up*0.12f) * 15f;
				}
				else
				{
					lookAtTarget = cachedTransform.position + (Vector3.forward-Vector3.up*0.12f) * 15f;
				}
			
				if (forceSet)
				{
					lookAtPosition = lookAtTarget;
				}
			
				// Mathf.Clamp raises speeds below 0.1 to 0.1, so the view keeps turning even when
				// the camera is nearly still.
				lookAtPosition = Vector3.MoveTowards(lookAtPosition, lookAtTarget, DeltaTime * Mathf.Clamp(cameraSpeed, 0.1f, cameraSpeed) * 2f);
			
				cachedTransform.LookAt(lookAtPosition);
			}
		}
	
		/// <summary>
		/// An exact key is used directly; otherwise keys above it are scanned up to the curve's
		/// length, at most 10000 steps. Example: length 2.5 checks key 2500, then 2501, 2502 and so
		/// on. If none is found, including past the end, the result is 1, the curve's end.
		/// </summary>
		private float	GetClosestPointInBezier(float bezierDistance)
		{
			int searchDistance = (int)(bezierDistance * 1000);
			float outputBezierDistance = 1f;
		
			if (cameraBeziers[currentBezierIndex].distanceForTLUT.ContainsKey(searchDistance))
			{
				outputBezierDistance = cameraBeziers[currentBezierIndex].distanceForTLUT[searchDistance];
			}
			else
			{
				int maxDistance = (int)(cameraBeziers[currentBezierIndex].totalBezierDistance * 1000);
				int failsafeCount = 10000;
			
				int lutCount = cameraBeziers[currentBezierIndex].distanceForTLUT.Count;
				searchDistance++;
				for (; searchDistance < maxDistance && (!cameraBeziers[currentBezierIndex].distanceForTLUT.ContainsKey(searchDistance) && failsafeCount > 0); searchDistance++, failsafeCount--)
				{
					
				}
			
				if (cameraBeziers[currentBezierIndex].distanceForTLUT.ContainsKey(searchDistance))
				{
					outputBezierDistance = cameraBeziers[currentBezierIndex].distanceForTLUT[searchDistance];
				}
			}
		
			return outputBezierDistance;
		}
	
		/// <summary>
		/// Finds the dungeon via Dungeon.Current or a scene search; with neither a Dungeon nor a
		/// TileSetManager the list is left untouched, and with no dungeon it ends up empty.
		/// </summary>
		private void 		RefreshCameraBeziers()
		{
			Dungeon dungeon = Dungeon.Current;
			if (dungeon == null)
			{
				dungeon = FindObjectOfType<Dungeon>();
			}
		
			TileSetManager tileSetManager = null;
			List<Bezier> beziers = null;
			if (!dungeon)
			{
				tileSetManager = FindObjectOfType<TileSetManager>();
				if (!tileSetManager)
				{
					return;
				}
			}
		
		
			Init();
		
			cameraBeziers = new List<CameraBezier>();
		
			if (dungeon)
			{
				beziers = dungeon.BezierCurves;
			}

			if (beziers == null)
			{
				return;
			}
		
			for (int i = 0; i < beziers.Count; i++)
			{
				CameraBezier cBez = new CameraBezier();
				cBez.bezierCurve = beziers[i];
				cBez.distanceForTLUT = new Dictionary<int, float>();
				
				Vector3 lastPoint = cBez.bezierCurve.GetPoint(0f);
				cBez.totalBezierDistance = 0f;
			
				int count = cBez.LUTResolution;
				for (int j = 0; j <= count; j++)
				{
					float t = (float)j/(float)count;
				
					Vector3 point = cBez.bezierCurve.GetPoint(t);
				
					float distance = Vector3.Distance(point, lastPoint);
					cBez.totalBezierDistance += distance;
					
					// Samples less than 0.001 apart share a key, and the later t overwrites the
					// earlier.
					int realDistance = (int)(cBez.totalBezierDistance*1000.0f);
					
					if (cBez.distanceForTLUT.ContainsKey(realDistance))
					{
						cBez.distanceForTLUT[realDistance] = t;
					}
					else
					{
						cBez.distanceForTLUT.Add(realDistance, t);
					}
				
					lastPoint = point;
				}
			
				cameraBeziers.Add(cBez);
			}
		}
	
		/// <summary>
		/// Outside play mode the curves are rebuilt first, since Start builds them only in play
		/// mode.
		/// </summary>
		[ContextMenu("Reset Camera")]
		private void PlayCamera()
		{
			if (!Application.isPlaying)
			{
				RefreshCameraBeziers();
			}
		
			cameraIsPlaying = true;
		}
	
		/// <summary>
		/// Disables the camera's playing.
		/// </summary>
		public void StopCamera()
		{
			if (!Application.isPlaying)
			{
				RefreshCameraBeziers();
			}
		
			cameraIsPlaying = false;
		}
	
		private void SetCameraToNextCurve()
		{
			if (!Application.isPlaying)
			{
				RefreshCameraBeziers();
			}
		
			if (cameraBeziers.Count == 0)
			{
				return;
			}
		
			currentBezierDistance = 0f;
		
			currentBezierIndex++;
		
			if (currentBezierIndex >= cameraBeziers.Count)
			{
				currentBezierIndex = 0;
			}
		
			currentBezierDistanceClamped = currentBezierDistance / cameraBeziers[currentBezierIndex].totalBezierDistance;
			SetCameraAtCurrentDistance(true);
		}
	
		private void SetCameraToPrevCurve()
		{
			if (!Application.isPlaying)
			{
				RefreshCameraBeziers();
			}
		
			if (cameraBeziers == null || cameraBeziers.Count == 0)
			{
				return;
			}
		
			// Steps back a curve only when already at the start; otherwise it returns to the
			// current curve's start.
			if (currentBezierDistance < 0.01f)
			{
				currentBezierIndex--;
			}
		
			currentBezierDistance = 0f;
		
			if (currentBezierIndex < 0)
			{
				currentBezierIndex = cameraBeziers.Count-1;
			}
		
			if (currentBezierIndex >= cameraBeziers.Count)
			{
				currentBezierIndex = cameraBeziers.Count-1;
			}
		
			currentBezierDistanceClamped = currentBezierDistance / cameraBeziers[currentBezierIndex].totalBezierDistance;
			SetCameraAtCurrentDistance(true);
		}
	

		/// <summary>
		/// Draws the current look-at point in the scene view.
		/// </summary>
		void OnDrawGizmos()
		{
			if (cachedTransform == null)
			{
				return;
			}
		
			Gizmos.color = Color.blue * 0.5f;
			Gizmos.DrawSphere(lookAtPosition, 0.1f);
		}
	}
}
