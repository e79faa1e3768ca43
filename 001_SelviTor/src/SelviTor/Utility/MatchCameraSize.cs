/*
 * Copies a source camera's orthographic size onto this object's Camera every frame. If no source
 * is set, Start uses Camera.main.
 */
namespace SelviTor.Utility
{
  using UnityEngine;

  public class MatchCameraSize : MonoBehaviour
  {
    public Camera MainCamera;

    void Start()
    {
      if (MainCamera == null)
      {
        MainCamera = Camera.main;
      }
    }

    void Update()
    {
      GetComponent<Camera>().orthographicSize = MainCamera.orthographicSize;
    }
  }
}
