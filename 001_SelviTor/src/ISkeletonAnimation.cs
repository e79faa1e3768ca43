/// <summary>
/// Three events share one delegate type that takes a SkeletonRenderer; implementers also provide
/// LateUpdate.
/// </summary>
public delegate void UpdateBonesDelegate (SkeletonRenderer skeletonRenderer);

public interface ISkeletonAnimation {
	event UpdateBonesDelegate UpdateLocal;
	event UpdateBonesDelegate UpdateWorld;
	event UpdateBonesDelegate UpdateComplete;
	
	void LateUpdate();
}
