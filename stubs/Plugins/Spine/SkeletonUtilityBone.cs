// Stand-in for the Spine runtime for Unity (spine-unity, global namespace): SkeletonUtilityBone, an object that follows one bone of a skeleton, named by boneName.
using UnityEngine;

public class SkeletonUtilityBone : MonoBehaviour
{
  public string boneName;
}
