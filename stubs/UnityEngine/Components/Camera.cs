// Stand-in for the Unity engine: Camera (projection maths, nothing rendered), Canvas, CanvasGroup
// and RectTransformUtility's screen point test.
using System;

namespace UnityEngine
{
  /// <summary>
  /// A camera looking down its transform's forward axis over the whole screen. Orthographic: the
  /// view is orthographicSize high each way from the centre; perspective: fieldOfView degrees high.
  /// </summary>
  public class Camera : Behaviour
  {
    public bool orthographic;
    public float orthographicSize = 5f;
    public float fieldOfView = 60f;

    /// <summary>
    /// The first enabled camera on an active object. (Unity also asks for the MainCamera tag;
    /// the stand-in's objects carry no tags.)
    /// </summary>
    public static Camera main
    {
      get
      {
        foreach (var camera in FindObjectsOfType<Camera>())
          if (camera.enabled)
            return camera;
        return null;
      }
    }

    private float aspect
    {
      get { return (float)Screen.width / Screen.height; }
    }

    /// <summary>x and y in pixels from the bottom left, z the distance in front of the camera.</summary>
    public Vector3 ScreenToWorldPoint(Vector3 position)
    {
      float halfHeight = HalfHeightAt(position.z);
      var local = new Vector3(
        (position.x / Screen.width * 2f - 1f) * halfHeight * aspect,
        (position.y / Screen.height * 2f - 1f) * halfHeight,
        position.z);
      return transform.position + transform.rotation * local;
    }

    /// <summary>The ray from the camera through a screen point: its origin and direction.</summary>
    internal void ScreenPointToRay(Vector2 position, out Vector3 origin, out Vector3 direction)
    {
      Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, 0f));
      Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, 1f));
      origin = near;
      direction = far - near;
    }

    // Half the view's height at a distance in front of the camera.
    private float HalfHeightAt(float distance)
    {
      if (orthographic)
        return orthographicSize;
      return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
    }
  }

  /// <summary>A UI root. Drawing is not done; a canvas covers the whole screen.</summary>
  [RequireComponent(typeof(RectTransform))]
  public class Canvas : Behaviour
  {
    public Camera worldCamera;

    /// <summary>The canvas's area on the screen in pixels.</summary>
    public Rect pixelRect
    {
      get { return new Rect(0, 0, Screen.width, Screen.height); }
    }
  }

  /// <summary>Alpha, interactivity and raycast blocking for a UI subtree, as set.</summary>
  public class CanvasGroup : Behaviour
  {
    [SerializeField] private float m_Alpha = 1f;
    [SerializeField] private bool m_Interactable = true;
    [SerializeField] private bool m_BlocksRaycasts = true;

    public float alpha
    {
      get { return m_Alpha; }
      set { m_Alpha = value; }
    }

    public bool interactable
    {
      get { return m_Interactable; }
      set { m_Interactable = value; }
    }

    public bool blocksRaycasts
    {
      get { return m_BlocksRaycasts; }
      set { m_BlocksRaycasts = value; }
    }
  }

  public static class RectTransformUtility
  {
    /// <summary>
    /// Whether the screen point falls inside the rectangle: the point's ray from the camera meets
    /// the rectangle's plane inside its rect. With no camera (an overlay canvas) the screen point is
    /// taken in world space. While the host's pointer names an object (EventSystem.pointed), the
    /// pointer lies in the rectangles of that object and its parents, wherever the views place them.
    /// </summary>
    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
    {
      GameObject pointed = EventSystems.EventSystem.pointed;
      if (pointed != null)
      {
        for (Transform t = pointed.transform; t != null; t = t.parent)
          if (t == rect)
            return true;
        return false;
      }
      Vector3 origin, direction;
      if (cam == null)
      {
        origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
        direction = Vector3.forward;
      }
      else
      {
        cam.ScreenPointToRay(screenPoint, out origin, out direction);
      }

      Vector3 normal = rect.rotation * Vector3.forward;
      float facing = Vector3.Dot(direction, normal);
      if (Mathf.Abs(facing) < 1e-6f)
        return false;
      float distance = Vector3.Dot(rect.position - origin, normal) / facing;
      Vector3 local = rect.InverseTransformPoint(origin + direction * distance);
      return rect.rect.Contains(new Vector2(local.x, local.y));
    }
  }
}
