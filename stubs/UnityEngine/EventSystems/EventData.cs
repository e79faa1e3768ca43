// Stand-in for the Unity engine: UnityEngine.EventSystems BaseEventData, PointerEventData and RaycastResult, the data a pointer event carries.
namespace UnityEngine.EventSystems
{
  public abstract class AbstractEventData
  {
    public virtual bool used { get; private set; }

    public virtual void Use()
    {
      used = true;
    }

    public virtual void Reset()
    {
      used = false;
    }
  }

  public class BaseEventData : AbstractEventData
  {
    public BaseEventData(EventSystem eventSystem)
    {
    }
  }

  public class PointerEventData : BaseEventData
  {
    // Screen position of the pointer, in pixels.
    public Vector2 position { get; set; }

    // How far the pointer moved since the last event, in pixels.
    public Vector2 delta { get; set; }

    // What lies under the pointer: the first hit of EventSystem.RaycastAll at position.
    public RaycastResult pointerCurrentRaycast { get; set; }

    // The object that took the press: it gets pointer up and the click.
    public GameObject pointerPress { get; set; }

    // The object that a move of the pressed pointer drags.
    public GameObject pointerDrag { get; set; }

    // Whether the pressed pointer has moved into a drag.
    public bool dragging { get; set; }

    public PointerEventData(EventSystem eventSystem) : base(eventSystem)
    {
    }
  }

  public struct RaycastResult
  {
    public GameObject gameObject;

    // The raycaster that found the hit.
    public BaseRaycaster module;

    // Drawing order in the object's hierarchy: a higher depth is drawn above.
    public int depth;
  }
}
