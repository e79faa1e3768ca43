// Stand-in for the Unity engine: UnityEngine.UI.GraphicRaycaster, which finds the UI elements of its canvas under a screen point.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  public class GraphicRaycaster : BaseRaycaster
  {
    // Adds each element of this canvas under eventData.position that is active, a raycast target
    // and not under a CanvasGroup that blocks raycasts. Depth is the element's place in the
    // drawing order of its whole hierarchy, so later-drawn elements lie above.
    // While the host's pointer names an object (EventSystem.pointed), the hits are that object, when
    // it is active on this canvas and not blocked, and the raycast-target graphics it lies on.
    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
      Canvas canvas = GetComponent<Canvas>();
      GameObject pointed = EventSystem.pointed;
      if (pointed != null)
      {
        if (!pointed.activeInHierarchy || pointed.GetComponentInParent<Canvas>() != canvas || IsBlocked(pointed.transform))
          return;
        int depth = 0;
        for (Transform t = pointed.transform; t != null; t = t.parent)
          depth++;
        for (Transform t = pointed.transform; t != null; t = t.parent, depth--)
        {
          Graphic graphic = t.GetComponent<Graphic>();
          if (t == pointed.transform || (graphic != null && graphic.raycastTarget && graphic.IsActive() && t.GetComponentInParent<Canvas>() == canvas))
            resultAppendList.Add(new RaycastResult { gameObject = t.gameObject, module = this, depth = depth });
        }
        return;
      }
      Graphic[] graphics = transform.root.GetComponentsInChildren<Graphic>();
      for (int i = 0; i < graphics.Length; i++)
      {
        Graphic graphic = graphics[i];
        if (!graphic.raycastTarget || !graphic.IsActive() || graphic.GetComponentInParent<Canvas>() != canvas)
          continue;
        if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, null))
          continue;
        if (IsBlocked(graphic.transform))
          continue;
        resultAppendList.Add(new RaycastResult { gameObject = graphic.gameObject, module = this, depth = i });
      }
    }

    private static bool IsBlocked(Transform t)
    {
      for (; t != null; t = t.parent)
      {
        CanvasGroup group = t.GetComponent<CanvasGroup>();
        if (group != null && !group.blocksRaycasts)
          return true;
      }
      return false;
    }
  }
}
