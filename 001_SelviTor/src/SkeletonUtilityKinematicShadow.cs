using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Clones this object into a hidden physics shadow and strips physics from the original. Each
/// FixedUpdate then copies the shadow bones' local pose back onto the matching original bones.
/// </summary>
public class SkeletonUtilityKinematicShadow : MonoBehaviour {
	public Transform parent;
	Dictionary<Transform, Transform> shadowTable;
	GameObject shadowRoot;
	public bool hideShadow = true;

	void Start () {
		// The clone also carries this component, which is destroyed below so it does not run this
		// script on the clone.
		shadowRoot = (GameObject)GameObject.Instantiate(gameObject);
		if (hideShadow) shadowRoot.hideFlags = HideFlags.HideInHierarchy;
		if (parent == null)
			shadowRoot.transform.parent = transform.root;
		else 
			shadowRoot.transform.parent = parent;

		shadowTable = new Dictionary<Transform, Transform>();
		
		// Destroy the cloned Utility component.
		GameObject.Destroy(shadowRoot.GetComponent<SkeletonUtilityKinematicShadow>());

		// Match transform states.
		shadowRoot.transform.position = transform.position;
		shadowRoot.transform.rotation = transform.rotation;
		
		// Only the X axis is measured. With a world X scale of 2 the point lies 2 units away, so
		// every connected anchor is doubled.
		Vector3 scalePoint = transform.TransformPoint(Vector3.right); // We scale the distance of anchors from transform.position to match the scaling.
		float anchorScale = Vector3.Distance(transform.position, scalePoint);
		
		// The scale is already carried by the anchors, so the shadow root itself stays at unit
		// scale.
		shadowRoot.transform.localScale = Vector3.one; // The "right" multiple thing above cancels, so we just set this to (1,1,1).

		// For every connected joint in the hierarchy, scale its connect anchors.
		Joint[] joints = shadowRoot.GetComponentsInChildren<Joint>();
		foreach (Joint j in joints) {
			j.connectedAnchor *= anchorScale;
		}
		
		// Remove all skeleton utilities from parent hierarchy
		// since they are still active after .Destroy if they
		// are currently executing and will throw null reference exceptions.
		Joint[] parentJoints = GetComponentsInChildren<Joint>();
		// These run after cloning, so the shadow keeps its joints, rigidbodies and colliders and
		// only the original loses them.
		foreach (Joint j in parentJoints) {
			GameObject.Destroy(j);
		}
		// Remove rigidbodies.
		Rigidbody[] parentRigidbodies = GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody b in parentRigidbodies) {
			GameObject.Destroy(b);
		}
		// Remove colliders.
		Collider[] parentColliders = GetComponentsInChildren<Collider>();
		foreach (Collider c in parentColliders) {
			GameObject.Destroy(c);
		}

		
		// Disable SkeletonUtilityBones.
		SkeletonUtilityBone[] boneArr = shadowRoot.GetComponentsInChildren<SkeletonUtilityBone>();

		// Set up bone pairings in table.
		SkeletonUtilityBone[] arr = GetComponentsInChildren<SkeletonUtilityBone>();
		foreach (SkeletonUtilityBone originalBone in arr) {
			if (originalBone.gameObject == this.gameObject) continue;
			foreach (SkeletonUtilityBone shadowBone in boneArr) {
				// Shadow bones without a Rigidbody never enter the table, so their originals are
				// left to animation.
				if (shadowBone.GetComponent<Rigidbody>() == null) continue; // If the bone is not physical, ignore it.
				if (shadowBone.boneName == originalBone.boneName) {
					// Two original bones with the same boneName map to the same shadow key, and
					// Add throws on the duplicate.
					shadowTable.Add(shadowBone.transform, originalBone.transform);
					break;
				}
			}
		}

		// This must come after pairing, because the pairing reads boneName from these components.
		foreach (SkeletonUtilityBone b in boneArr) {
			GameObject.Destroy(b);
		}
	}
	
	void FixedUpdate () {
		// The shadow root needs a Rigidbody; it is driven kinematically to the original's world
		// pose.
		shadowRoot.GetComponent<Rigidbody>().MovePosition(transform.position);
		shadowRoot.GetComponent<Rigidbody>().MoveRotation(transform.rotation);
			
		// The key is the shadow bone and the value is the original bone, so physics results flow
		// back to the original.
		foreach (KeyValuePair<Transform, Transform> pair in shadowTable) {
			pair.Value.localPosition = pair.Key.localPosition;
			pair.Value.localRotation = pair.Key.localRotation;
		}
	}
}
