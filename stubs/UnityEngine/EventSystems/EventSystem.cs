// Stand-in for the Unity engine: UnityEngine.EventSystems.EventSystem (the current one, raycasts of all active raycasters) and BaseRaycaster.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
  public class EventSystem : UIBehaviour
  {
    private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

    // The first enabled event system.
    public static EventSystem current
    {
      get { return m_EventSystems.Count > 0 ? m_EventSystems[0] : null; }
    }

    // Distance in pixels a pointer moves before a press becomes a drag.
    public int pixelDragThreshold { get; set; } = 10;

    protected override void OnEnable()
    {
      base.OnEnable();
      m_EventSystems.Add(this);
    }

    protected override void OnDisable()
    {
      m_EventSystems.Remove(this);
      base.OnDisable();
    }

    // Every active raycaster's hits at eventData.position, the one drawn on top first.
    public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
    {
      raycastResults.Clear();
      foreach (BaseRaycaster module in BaseRaycaster.raycasters)
      {
        if (module == null || !module.IsActive())
          continue;
        module.Raycast(eventData, raycastResults);
      }
      raycastResults.Sort((a, b) => b.depth.CompareTo(a.depth));
    }
  }

  public abstract class BaseRaycaster : UIBehaviour
  {
    internal static readonly List<BaseRaycaster> raycasters = new List<BaseRaycaster>();

    public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

    protected override void OnEnable()
    {
      base.OnEnable();
      raycasters.Add(this);
    }

    protected override void OnDisable()
    {
      raycasters.Remove(this);
      base.OnDisable();
    }
  }
}
