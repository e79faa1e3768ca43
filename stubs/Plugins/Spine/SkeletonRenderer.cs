// Stand-in for the Spine runtime for Unity (spine-unity, global namespace): SkeletonRenderer, the component that draws a skeleton; the game only finds it and reads its Renderer.
using UnityEngine;

public class SkeletonRenderer : MonoBehaviour
{
}
