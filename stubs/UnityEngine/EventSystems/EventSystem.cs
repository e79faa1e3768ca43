// Stand-in for the Unity engine: UnityEngine.EventSystems.EventSystem (the current one, raycasts of all active raycasters) and BaseRaycaster.
// Stand-in API, not Unity's: the host's pointer (Host.PointerDown/PointerUp), delivered as Unity's input module does.
using System;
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

    // Stand-in API: what the host's pointer is on. While it is set, the raycasters hit it and the
    // graphics it is drawn on (its parents), wherever the views place them; it stays set while the
    // press's handlers run, so their raycasts at the pointer's position find it too.
    internal static GameObject pointed;

    // Stand-in API: a press on target. The raycast at its centre finds what lies on top; pointer
    // down goes to the first object from there up that handles it (else the press is the first
    // click handler), as Unity's input module sends it; the first drag handler from there up is the
    // one a move drags. Null when nothing is hit.
    internal PointerEventData PointerDown(GameObject target)
    {
      var hits = new List<RaycastResult>();
      pointed = target;
      var eventData = new PointerEventData(this) { position = (Vector2)target.transform.position };
      try
      {
        RaycastAll(eventData, hits);
        if (hits.Count == 0)
          return null;
        eventData.pointerCurrentRaycast = hits[0];
        var over = hits[0].gameObject;
        eventData.pointerDrag = Handler<IDragHandler>(over);
        eventData.pointerPress = Execute<IPointerDownHandler>(Handler<IPointerDownHandler>(over), h => h.OnPointerDown(eventData)) ?? Handler<IPointerClickHandler>(over);
      }
      finally { pointed = null; }
      return eventData;
    }

    // Stand-in API: the pressed pointer moved onto target: the drag handler of the press is dragged
    // the drag threshold's way first, then the rest; what lies on top at target is under the pointer.
    internal void Drag(PointerEventData eventData, GameObject target)
    {
      var hits = new List<RaycastResult>();
      var to = (Vector2)target.transform.position;
      var way = to - eventData.position;
      pointed = target;
      try
      {
        foreach (var position in way.magnitude > pixelDragThreshold ? new[] { eventData.position + way.normalized * pixelDragThreshold, to } : new[] { to })
        {
          eventData.delta = position - eventData.position;
          eventData.position = position;
          RaycastAll(eventData, hits);
          eventData.pointerCurrentRaycast = hits.Count > 0 ? hits[0] : new RaycastResult();
          eventData.dragging = true;
          Execute<IDragHandler>(eventData.pointerDrag, h => h.OnDrag(eventData));
        }
      }
      finally { pointed = null; }
    }

    // Stand-in API: the release of a press where the pointer is (where it began, unless dragged):
    // pointer up to the pressed object, then a click when that object is also the one that handles
    // clicks there and no drag moved it.
    internal void PointerUp(PointerEventData eventData)
    {
      var press = eventData.pointerPress;
      var over = eventData.pointerCurrentRaycast.gameObject;
      pointed = over;
      try
      {
        Execute<IPointerUpHandler>(press, h => h.OnPointerUp(eventData));
        if (press != null && over != null && !eventData.dragging && press == Handler<IPointerClickHandler>(over))
          Execute<IPointerClickHandler>(press, h => h.OnPointerClick(eventData));
      }
      finally { pointed = null; }
      eventData.pointerPress = null;
      eventData.dragging = false;
    }

    // The object itself or its nearest parent with an active, enabled handler of T.
    private static GameObject Handler<T>(GameObject go) where T : IEventSystemHandler
    {
      for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
        if (Handlers<T>(t.gameObject).Count > 0)
          return t.gameObject;
      return null;
    }

    private static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
    {
      var handlers = new List<T>();
      foreach (var component in go.GetComponents(typeof(Component)))
      {
        var behaviour = component as Behaviour;
        if (component is T && (behaviour == null || behaviour.isActiveAndEnabled))
          handlers.Add((T)(object)component);
      }
      return handlers;
    }

    private static GameObject Execute<T>(GameObject go, Action<T> send) where T : IEventSystemHandler
    {
      if (go == null)
        return null;
      foreach (var handler in Handlers<T>(go))
      {
        // As Unity's ExecuteEvents: a handler's exception is logged and the event goes on.
        try { send(handler); }
        catch (Exception e) { Runtime.Report(e); }
      }
      return go;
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
