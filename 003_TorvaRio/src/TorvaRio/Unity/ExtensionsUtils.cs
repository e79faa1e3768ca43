/*
 * Per-frame easing helpers for RectTransforms that are meant to be called every frame. Rotation
 * snaps to the target at once, and position closes a fraction of the remaining distance. Scale
 * only shrinks toward the target and never grows.
 */
using UnityEngine;

namespace TorvaRio.Unity
{

	public static class ExtensionsUtils
	{

		public static void MoveTowards(
			this RectTransform transform,
			Vector2 targetPosition,
			Vector3 targetRot,
			float targetScale = 1.0f,
			float speed = 1.0f,
			bool useAcceleration = true)
		{
			if (transform == null) return;
			var offset = Vector2.Distance(transform.position, targetPosition);
			var scale = transform.localScale.x;

			transform.rotation = Quaternion.Euler(targetRot);

			if (offset >= 0)
			{
				offset = Vector2.Distance(transform.position, targetPosition);
				// The step is proportional to the remaining distance, so motion slows near the
				// target: distance 5, speed 1 and deltaTime 0.02 give a step of 1. MoveTowards
				// never overshoots the target.
				transform.position = Vector2.MoveTowards(transform.position, targetPosition, offset * 10 * speed * Time.deltaTime);
			}
            
			if (scale > targetScale)
			{
				scale = transform.localScale.x;
				// The shrink rate has a constant part and a part proportional to scale: scale 2,
				// speed 1 and deltaTime 0.02 give 2 - 0.06 - 0.08 = 1.86, then the result is
				// clamped so it stops at targetScale.
				var newScale = scale - 3 * speed * Time.deltaTime - 2 * scale * Time.deltaTime;
				transform.localScale = new Vector3(newScale, newScale, newScale);
				if (transform.localScale.x < targetScale)
					transform.localScale = new Vector3(targetScale, targetScale, targetScale);
			}
		}
		
		public static void MoveTowardsAnchored(
			this RectTransform transform,
			Vector2 targetPosition,
			Vector2 targetRot,
			float targetScale = 1.0f,
			float speed = 1.0f)
		{
			if (transform == null) return;
			var offset = Vector2.Distance(transform.anchoredPosition, targetPosition);
			var scale = transform.localScale.x;

			// targetRot converts to a Vector3 with z set to 0, so only the x and y Euler angles
			// apply.
			transform.rotation = Quaternion.Euler(targetRot);

			if (offset >= 0)
			{
				offset = Vector2.Distance(transform.anchoredPosition, targetPosition);
				// Same easing as MoveTowards, but in anchored coordinates relative to the parent.
				transform.anchoredPosition = Vector2.MoveTowards(transform.anchoredPosition, targetPosition, offset * 10 * speed * Time.deltaTime);
			}
            
			if (scale > targetScale)
			{
				scale = transform.localScale.x;
				var newScale = scale - 3 * speed * Time.deltaTime - 2 * scale * Time.deltaTime;
				transform.localScale = new Vector3(newScale, newScale, newScale);
				if (transform.localScale.x < targetScale)
					transform.localScale = new Vector3(targetScale, targetScale, targetScale);
			}
		}
	}

}
