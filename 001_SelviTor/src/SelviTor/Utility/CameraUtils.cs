/*
 * Computes the world-space box an orthographic camera shows. The box is centered on the camera,
 * with height twice orthographicSize and width scaled by the screen aspect ratio.
 */
namespace SelviTor.Utility
{
    using UnityEngine;
    
    public static class CameraUtils
    {
        public static Bounds OthographicBounds(this Camera camera)
        {
            float screenAspect = (float)Screen.width / (float)Screen.height;
            // Example: a size of 5 on a 1920x1080 screen gives a height of 10 and a width of about
            // 17.78. Depth is zero.
            float cameraHeight = camera.orthographicSize * 2;
            return new Bounds(camera.transform.position,
                    new Vector2(cameraHeight * screenAspect, cameraHeight));
        }
    }
}
