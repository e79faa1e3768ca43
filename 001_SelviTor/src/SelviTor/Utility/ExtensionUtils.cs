/*
 * Extension helpers for Unity objects and a few general types: name-based hierarchy searches
 * (depth-first and breadth-first), component lookups built on those searches, per-frame easing of
 * RectTransforms toward a target, CanvasGroup show/hide, creation of empty stretched
 * RectTransforms, bit operations on Flags enums, BinaryFormatter round-tripping, despawning
 * children, and small formatting helpers. The class has no fields, so no state is kept between
 * calls. FindRecursive, GetDescendant and TryFindComponentInChildren all go through
 * TryFindRecursive, and the throwing variants wrap their Try counterparts. Each easing call
 * advances one step scaled by Time.deltaTime, so only repeated calls across frames carry a
 * transform to its target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.Utility
{
	public static class ExtensionUtils
	{
		/// <summary>
		/// Requires that the specified object exists on the object specified.
		/// </summary>
		public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
		{
			T result = gameObject.GetComponent<T>();
			if(result == null)
			{
				result = gameObject.AddComponent<T>();
			}
			return result;
		}

		public static Transform GetDescendant(this Transform transform, string name)
		{
			// Alias for FindRecursive, so it throws ArgumentException when no descendant has the
			// name.
			return transform.FindRecursive(name);
		}

		public static Transform FindRecursive(this Transform transform, string name)
		{
			Transform result;
			if(TryFindRecursive(transform, name, out result))
			{
				return result;
			}
			// Reached only when no descendant matches; the formatted message names both the
			// searched name and the root.
			throw new ArgumentException(Str.Format("transform {0} not found under {1}", name, transform.name));
		}

        /// <summary>
        /// The root itself is never compared. The search checks one level of children before
        /// descending, then recurses child by child, so it is depth-first with a one-level
        /// look-ahead. If root has children A and B, B has a child named X, and A has a grandchild
        /// named X, the X under A is returned because A's whole subtree is searched before B's
        /// children.
        /// </summary>
        public static bool TryFindRecursive(this Transform transform, string name, out Transform result)
		{
			int cC = transform.childCount;
            //first search the immediate children because to have a duplicate name higher up the hierarchy is uncommon
            for (int i = 0; i < cC; i++)
            {
                var parent = transform.GetChild(i);
                if (parent.name == name)
                {
                    result = parent;
                    return true;
                }
            }
			//wasn't directly under, recursively search all children
			for(int i = 0; i < cC; i++)
			{
				var parent = transform.GetChild(i);
				if(TryFindRecursive(parent, name, out result))
				{
					return true;
				}
			}
			// The out parameter must be assigned on every path; null together with false signals
			// that nothing was found.
			result = null;
			return false;
		}

		/// <summary>
		/// Performs a breadth first search under the start transform for a game object with a transform that matches the name.
		/// </summary>
		/// <returns>The transform with the specfied name if found, else null.</returns>
		/// <param name="start">Start of the search.</param>
		/// <param name="name">name of the child in the start Transform.</param>
		public static Transform FindRecursiveBreadthFirst(this Transform start, string name)
		{
			if (start == null)
            {
				throw new ArgumentNullException("start");
			}
			// Transform.Find checks the direct children first and also accepts slash-separated
			// paths, so a path string can succeed here without any queue search.
			Transform result = start.Find(name);
			Queue<Transform> checkList = new Queue<Transform>();
			if (result == null)
            {
				// Level-order search: each dequeued transform is compared, its children are
				// compared directly, and only non-matching children have their own children
				// enqueued. Every depth is therefore visited in order, and the start itself is
				// compared on the first pass.
				checkList.Enqueue(start);
				while (checkList.Count > 0)
                {
                    // The break after a child match only leaves the inner for loop, so this check
                    // ends the while loop on the next pass when the queue is not yet empty.
                    if (result != null)
                    {
						break;						
                    }
					Transform currentTrans = checkList.Dequeue();
					if (currentTrans.name == name)
					{
						result = currentTrans;
						break;
					}

					for (int childIndex = 0; childIndex < currentTrans.childCount; childIndex++)
					{
						var child = currentTrans.GetChild(childIndex);
                        if (child.name != name)
                        {
							for (int grandchildIndex = 0; grandchildIndex < child.childCount; grandchildIndex++)
                            {
								checkList.Enqueue(child.GetChild(grandchildIndex));
                            }
                        }
                        else
                        {
                            if (child != null)
                            {
								result = child;
								break;
							}
                        }
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Finds the specified parent transform based on the given start.
		/// </summary>
		/// <returns>The parent transform for the given object if found, else null.</returns>
		/// <param name="start">Start of the search.</param>
		/// <param name="name">name of the parent.</param>
		public static Transform FindParent(this Transform start, string name)
        {
			if (start == null)
            {
				throw new ArgumentNullException("start");
			}
			// Starts at the parent, so start itself never matches; the walk stops at the root and
			// returns the nearest ancestor with the name, or null.
			Transform parent = start.parent;
			Transform result = null;
			while (parent != null)
            {
                if (parent.name == name)
                {
					result = parent;
					break;
                }
				parent = parent.parent;
            }
			return result;
        }
		public static T FindComponentInChildren<T>(this Transform parentTransform, string name) where T : Component
		{
			T result;
			if(TryFindComponentInChildren<T>(parentTransform, name, out result))
			{
				return result;
			}
			// Thrown both when no transform has the name and when the first one found lacks T; the
			// message does not tell these two cases apart.
			throw new ArgumentException(Str.Format("Component {0} {1} not found under {2}", typeof(T).Name, name, parentTransform.name));
		}

		/// <summary>
		/// Searches for first transform with given name
		/// then tries to get component on it. 
		/// Recursive DFS.
		/// </summary>
		public static bool TryFindComponentInChildren<T>(this Transform parentTransform, string name, out T result) where T : Component
		{
			result = null;
			Transform trans;
			// Only the first transform with the name, in TryFindRecursive's order, is checked;
			// another transform with the same name that carries T is not considered.
			if (parentTransform != null && parentTransform.TryFindRecursive(name, out trans))
			{
				result = trans.GetComponent<T>();
			}
			// A null parentTransform returns false instead of throwing.
			return result != null;
		}

        /// <summary>
        /// Gets the components on all children who's transform is not named anything
        /// in the given set of ignore strings.
        /// </summary>
        public static T[] GetComponentsInChildren<T>(this Transform transform, string[] ignoreStrings) where T : Component
        {
            // The transform itself is not checked; results come in depth-first pre-order, each
            // child before its descendants, and ignore names must match exactly.
            List<T> comps = new List<T>();
            // A child named in ignoreStrings is skipped together with its whole subtree. A child
            // without a T is not collected, but its descendants are still searched.
            foreach (Transform child in transform)
            {
                var childComponent = child.GetComponent<T>();
                bool ignore = false;
                foreach (string ignoreString in ignoreStrings)
                {
                    if (child.name == ignoreString)
                    {
                        ignore = true;
                    }
                }
                if (ignore == false)
                {
                    if (childComponent != null)
                    {
                        comps.Add(childComponent);
                    }

                    var recursiveChildren = child.GetComponentsInChildren<T>(ignoreStrings);
                    foreach (var c in recursiveChildren)
                    {
                        comps.Add(c);
                    }
                }
            }
            return comps.ToArray();
        }

        public static T GetComponentInChildren<T>(this GameObject gameObject, bool includeInactive) where T : Component
		{
			return gameObject.transform.GetComponentInChildren<T>(true);
		}

		public static T GetComponentInChildren<T>(this Transform transform, bool includeInactive) where T : Component
		{
			if (transform == null)
			{
				throw new ArgumentNullException("transform is null");
			}
			T result = default(T);
			if (!includeInactive)
			{
				// Without inactive objects, Unity's own lookup checks this object and its active
				// descendants, and the later blocks are skipped because both require
				// includeInactive.
				result = transform.GetComponentInChildren<T>();
			}
			if (result == null && includeInactive)
			{
				// With includeInactive, the transform itself is checked first, so a component on
				// the root wins over any child.
				result = transform.GetComponent<T>();
			}
			var checkList = new Queue<Transform>();
			if (result == null && includeInactive)
			{
				// Breadth-first over the hierarchy: each dequeued transform's children are checked
				// directly, and grandchildren of children without T are enqueued. The nearest
				// level holding a T wins, and ties go to earlier child order; GetChild and
				// GetComponent also reach inactive objects.
				checkList.Enqueue(transform);
				do
				{
					if (result != null)
					{
                        break;
					}
					Transform currentTrans = checkList.Dequeue();
                    if (transform != currentTrans) //We've already checked the base transform
                    {
                        result = currentTrans.GetComponent<T>();
                        if (result != null)
                        {
                            break;
                        }
                    }
                    for (int childIndex = 0; childIndex < currentTrans.childCount; childIndex++)
					{
                        var child = currentTrans.GetChild(childIndex);
                        result = child.GetComponent<T>();
                        if (result == null)
                        {
                            for (int grandchildIndex = 0; grandchildIndex < child.childCount; grandchildIndex++)
                            {
                                checkList.Enqueue(child.GetChild(grandchildIndex));
                            }
                        }
                        else
                        {
                            break;
                        }
					}
				} while (result == null && checkList.Count > 0);
			}
			return result;
		}

		/// <summary>
		/// Moves the current Transform towards target vector over time with the quadratic function of the magnitude of the vector.
		/// </summary>
		public static void MoveTowards(this RectTransform transform, Vector3 targetPosition, Vector3 targetRot, float targetScale = 1f, float speed = 1f, bool ignoreZ = true)
		{
			if (transform == null)
			{
				return;
			}
			// Only the distance is used; with ignoreZ, conversion to Vector2 drops the z
			// components.
			float dist = ignoreZ ? Vector2.Distance(transform.position, targetPosition) : Vector3.Distance(transform.position, targetPosition);
			var currentScale = transform.localScale.x;
			// Rotation snaps to targetRot on every call; only position and scale are eased.
			transform.rotation = Quaternion.Euler(targetRot);
			if (dist >= 0f)
			{
				dist = ignoreZ ? Vector2.Distance(transform.position, targetPosition) : Vector3.Distance(transform.position, targetPosition);
				if (ignoreZ)
				{
					// Step length is the remaining distance times 10·speed·deltaTime, so each
					// frame closes that fraction of the gap as an ease-out. With speed 1 and
					// deltaTime 0.02 the step is 20 percent, so 10 units left becomes 8, then 6.4.
					// MoveTowards never overshoots, so a fraction above 1 lands exactly on the
					// target.
					transform.position = Vector2.MoveTowards(transform.position, targetPosition, dist * 10f * speed * Time.deltaTime);
					transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0); //Vi sätter Z till 0 för att vara säkra på att den är det. Unity strular med det åt oss i Canvas
				}
				else
				{
					transform.position = Vector3.MoveTowards(transform.position, targetPosition, dist * 10f * speed * Time.deltaTime);
				}
			}
			// Scale only ever shrinks toward targetScale, and a transform already smaller stays as
			// is. Each frame subtracts 3·speed·dt plus 2·scale·dt and then clamps: from 2 with
			// speed 1 and dt 0.1, 2 − 0.3 − 0.4 = 1.3, then 1.3 − 0.3 − 0.26 = 0.74, which is
			// clamped to 1. Only x is compared, and all three axes are set uniformly.
			if (currentScale > targetScale)
			{
				currentScale = transform.localScale.x;
				var newScale = currentScale - 3 * speed * Time.deltaTime - 2 * currentScale * Time.deltaTime;
				transform.localScale = new Vector3(newScale, newScale, newScale);
				if (transform.localScale.x < targetScale)
				{
					transform.localScale = new Vector3(targetScale, targetScale, targetScale);
				}
			}
		}
		/// <summary>
		/// Same easing as MoveTowards but on anchoredPosition, so the target is given relative to
		/// the anchors; targetRot is a Vector2, so the z rotation is always set to zero.
		/// </summary>
		public static void MoveTowardsAnchored(this RectTransform transform, Vector2 targetPosition, Vector2 targetRot, float targetScale = 1f, float speed = 1f)
		{
			if (transform == null)
			{
				return;
			}
			float dist = Vector2.Distance(transform.anchoredPosition, targetPosition);
			var currentScale = transform.localScale.x;
			transform.rotation = Quaternion.Euler(targetRot);
			if (dist >= 0f)
			{
				dist = Vector2.Distance(transform.anchoredPosition, targetPosition);
				transform.anchoredPosition = Vector2.MoveTowards(transform.anchoredPosition, targetPosition, dist * 10f * speed * Time.deltaTime);
			}
			if (currentScale > targetScale)
			{
				currentScale = transform.localScale.x;
				var newScale = currentScale - 3 * speed * Time.deltaTime - 2 * currentScale * Time.deltaTime;
				transform.localScale = new Vector3(newScale, newScale, newScale);
				if (transform.localScale.x < targetScale)
				{
					transform.localScale = new Vector3(targetScale, targetScale, targetScale);
				}
			}
		}
		/// <summary>
		/// Same easing on localPosition; assigning the Vector2 result sets local z to 0 on every
		/// call.
		/// </summary>
		public static void MoveTowardsLocal(this RectTransform transform, Vector2 targetPosition, Vector2 targetRot, float targetScale = 1f, float speed = 1f)
		{
			if (transform == null)
			{
				return;
			}
			float dist = Vector2.Distance(transform.localPosition, targetPosition);
			var currentScale = transform.localScale.x;
			transform.rotation = Quaternion.Euler(targetRot);
			if (dist >= 0f)
			{
				dist = Vector2.Distance(transform.localPosition, targetPosition);
				transform.localPosition = (Vector2.MoveTowards(transform.localPosition, targetPosition, dist * 10f * speed * Time.deltaTime));
			}
			if (currentScale > targetScale)
			{
				currentScale = transform.localScale.x;
				var newScale = currentScale - 3 * speed * Time.deltaTime - 2 * currentScale * Time.deltaTime;
				transform.localScale = new Vector3(newScale, newScale, newScale);
				if (transform.localScale.x < targetScale)
				{
					transform.localScale = new Vector3(targetScale, targetScale, targetScale);
				}
			}
		}
        /// <summary>
        /// Multiplies the rect size by its own localScale only, not by any parent scale: a 100×50
        /// rect at scale 0.5 gives 50×25.
        /// </summary>
        public static Vector2 GetTrueSize(this RectTransform rectTransform)
        {
            Vector2 vector = new Vector2(rectTransform.rect.width * rectTransform.localScale.x, rectTransform.rect.height * rectTransform.localScale.y);
            return vector;
        }

        /// <summary>
        /// Showing makes the group visible and interactive; hiding sets alpha to 0 and stops both
        /// interaction and raycast blocking.
        /// </summary>
        public static void Enable(this CanvasGroup canvasGroup, bool enable = true)
		{
			canvasGroup.Enable(enable, enable);
		}
		/// <summary>
		/// The two-flag form lets a group be visible yet non-interactive; blocksRaycasts always
		/// follows interactable.
		/// </summary>
		public static void Enable(this CanvasGroup canvasGroup, bool enable, bool interactable)
		{
			canvasGroup.alpha = enable ? 1 : 0;
			canvasGroup.interactable = interactable;
			canvasGroup.blocksRaycasts = interactable;
		}
		public static void SetInteractable(this Button button, bool interactable)
		{
			button.interactable = interactable;
		}
		/// <summary>
		/// The new state is the inverse of interactable, not of alpha. A group shown with
		/// Enable(true, false) counts as hidden, so the toggle makes it interactive rather than
		/// hiding it. The returned value is the new state.
		/// </summary>
		public static bool Toggle(this CanvasGroup canvasGroup)
		{
			bool toggle = !canvasGroup.interactable;
			canvasGroup.alpha = toggle ? 1 : 0;
			canvasGroup.interactable = toggle;
			canvasGroup.blocksRaycasts = toggle;
			return toggle;
		}
        public static RectTransform InstantiateEmptyRectTransform(this Transform transform, string name)
        {
            // Default anchors (0,0)–(1,1) with zero sizeDelta make the new rect stretch to fill
            // its parent.
            return InstantiateEmptyRectTransform(transform, name, Vector2.zero, Vector2.one);
        }
        public static RectTransform InstantiateEmptyRectTransform(this Transform transform, string name, Vector2 anchorMin, Vector2 anchorMax)
        {
            RectTransform gameObject = new GameObject(name).AddComponent<RectTransform>();
            // SetParent keeps the world position by default, so position, size and scale are reset
            // after parenting, not before.
            gameObject.SetParent(transform);
            gameObject.localPosition = Vector3.zero;
            gameObject.sizeDelta = Vector2.zero;
            gameObject.anchoredPosition = Vector2.zero;
            gameObject.anchorMin = anchorMin;
            gameObject.anchorMax = anchorMax;
            gameObject.localScale = Vector3.one;
            return gameObject;
        }

        /// <summary>
        /// Throws ArgumentException when T is not an enum, or, with withFlags, when it lacks the
        /// Flags attribute. Every flag helper below reaches this check with true, directly or
        /// through SetFlags, so enums without Flags are rejected at run time even though the
        /// generic constraints allow them.
        /// </summary>
        static void CheckIsEnum<T>(bool withFlags)
		{
			if (!typeof(T).IsEnum)
			{
				throw new ArgumentException(Str.Format("Type '{0}' is not an enum", typeof(T).FullName));
			}
			if (withFlags && !Attribute.IsDefined(typeof(T), typeof(FlagsAttribute)))
			{
				throw new ArgumentException(Str.Format("Type '{0}' doesn't have the 'Flags' attribute", typeof(T).FullName));
			}
		}
		public static bool IsFlagSet<T>(this T value, T flag) where T : struct, IConvertible, IComparable, IFormattable
		{
			CheckIsEnum<T>(true);
			// Values are widened to long so that enums of any integer width share one code path.
			// The test is true when any bit overlaps, so a composite flag matches when only part
			// of it is set, and a zero-valued flag never matches.
			long lValue = Convert.ToInt64(value);
			long lFlag = Convert.ToInt64(flag);
			return (lValue & lFlag) != 0;
		}
		public static IEnumerable<T> GetFlags<T>(this T value) where T : struct, IConvertible, IComparable, IFormattable
		{
			CheckIsEnum<T>(true);
			// Yields each declared member that shares a bit with value, in Enum.GetValues order;
			// composite members and aliases are yielded too, and a zero member never is.
			foreach (T flag in Enum.GetValues(typeof(T)))
			{
				if (value.IsFlagSet(flag))
				{
					yield return flag;
				}
			}
		}
		public static T SetFlags<T>(this T value, T flags, bool on) where T : struct, IConvertible, IComparable, IFormattable
		{
			CheckIsEnum<T>(true);
			long lValue = Convert.ToInt64(value);
			long lFlag = Convert.ToInt64(flags);
			// Example with value 0101 and flags 0011: on gives 0111, off gives 0100.
			if (on)
			{
				lValue |= lFlag;
			}
			else
			{
				lValue &= (~lFlag);
			}
			// Enum.ToObject turns the bit pattern back into T even when it matches no declared
			// member.
			return (T)Enum.ToObject(typeof(T), lValue);
		}
		public static T SetFlags<T>(this T value, T flags) where T : struct, IConvertible, IComparable, IFormattable
		{
			return value.SetFlags(flags, true);
		}
		public static T ClearFlags<T>(this T value, T flags) where T : struct, IConvertible, IComparable, IFormattable
		{
			return value.SetFlags(flags, false);
		}
		public static T CombineFlags<T>(this IEnumerable<T> flags) where T : struct, IConvertible, IComparable, IFormattable
		{
			CheckIsEnum<T>(true);
			// An empty sequence gives the enum value 0.
			long lValue = 0;
			foreach (T flag in flags)
			{
				long lFlag = Convert.ToInt64(flag);
				lValue |= lFlag;
			}
			return (T)Enum.ToObject(typeof(T), lValue);
		}
		
		public static byte[] ObjectToByteArray<T>(this T obj)
		{
			// A null object serializes to nothing, giving an empty array, which ByteArrayToObject
			// maps back to default(T).
			MemoryStream ms = new MemoryStream();
			if (obj != null)
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(ms, obj);
			}
			return ms.ToArray();
		}
		public static T ByteArrayToObject<T>(this byte[] arrBytes)
		{
			if (arrBytes == null || arrBytes.Length < 1)
			{
				return default(T);
			}
			BinaryFormatter binForm = new BinaryFormatter();
			var memStream = new MemoryStream(arrBytes);
			// The cast throws InvalidCastException when the stored object graph is not a T.
			return (T)binForm.Deserialize(memStream);
		}
		public static void DespawnChildren(this GameObject gameObject)
		{
			gameObject.transform.DespawnChildren();
		}
		public static void DespawnChildren(this Transform transform)
		{
			// The children are copied out first so the loop works on a fixed list, even if
			// despawning or destroying changes this transform's children while it runs.
			var children = new Transform[transform.childCount];
			for(int i=0; i<transform.childCount; ++i)
			{
				children[i] = transform.GetChild(i);
			}

			foreach(var child in children)
			{
				// Children carrying PooledInstance are handed to its Despawn; the rest go to
				// Destroy, which Unity carries out at the end of the frame.
				var pooled = child.GetComponent<PooledInstance>();
				if (pooled != null)
				{
					pooled.Despawn();
				}
				else
				{
					UnityEngine.Object.Destroy(child.gameObject);
				}
			}
		}
		public static void DespawnAll(this IEnumerable<Transform> transforms)
		{
			// The sequence is enumerated once into an array before any despawn, so a lazy source
			// is not re-evaluated mid-loop.
			var transformsArray = transforms.ToArray();
			for(int i=0; i < transformsArray.Length; ++i)
			{
				var trans = transformsArray[i];
				var pooled = trans.GetComponent<PooledInstance>();
				if (pooled != null)
				{
					pooled.Despawn();
				}
				else
				{
					UnityEngine.Object.Destroy(trans.gameObject);
				}
			}
		}

		public static string ConvertToHexString(this Color color)
        {
			// Each channel is scaled to 0–255 and truncated, and alpha is dropped: Color(1, 0.5,
			// 0) gives 255, 127, 0 and so #FF7F00.
			return Str.Format("#{0:X2}{1:X2}{2:X2}", (int)(color.r * 255), (int)(color.g * 255), (int)(color.b * 255));
		}

		/// <summary>
		/// Returns index of item or -1 if item was not found
		/// </summary>
		public static int IndexOf<T>(this T[] array, T item)
		{
			for (int i = 0; i < array.Length; i++)
			{
				// Equals is called on the array element, so comparison follows that element type's
				// own equality, and the first match wins.
				if (array[i].Equals(item))
				{
					return i;
				}
			}
			return -1;
        }

		/// <summary>
		/// If integer is smaller than 10, adds an extra zero in front of it and outputs as string, to avoid formatting and alloc in params string
		/// </summary>
		public static string ExtraZeroString(this int i)
        {
			// Only 0 to 9 are padded: 7 gives 07, 10 gives 10, and −3 gives -3.
			return Str.Format("{0}", (i < 10 && i >= 0) ? Str.Format("0{0}", i) : i.ToString() );
		}
    }
}
