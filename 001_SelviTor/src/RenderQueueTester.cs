using UnityEngine;

[ExecuteInEditMode]
public class RenderQueueTester : MonoBehaviour
{
    public int renderQueue = 0;
    public int setRenderQueue = 0;
    public MeshRenderer renderer;

	void Update()
	{
        if (renderer == null)
        {
            renderer = GetComponent<MeshRenderer>();
        }

        if (renderer != null)
		{
            // Assign the new render queue if it has been changed.
            if (setRenderQueue > 0)
            {
                // sharedMaterial is the asset shared by every renderer using it, so this change
                // reaches all of them.
                renderer.sharedMaterial.renderQueue = setRenderQueue;
            }

            // In any case, update the current render queue.
            renderQueue = renderer.sharedMaterial.renderQueue;
		}

        // Dont reapply the render queue number until we have updated it
        setRenderQueue = 0;
	}
}
