// Stand-in for the Spine runtime for Unity (spine-unity, global namespace): SkeletonAnimator, the skeleton renderer driven by a Mecanim Animator; the game only finds it and reads its Renderer.
using UnityEngine;

public class SkeletonAnimator : SkeletonRenderer
{
}
