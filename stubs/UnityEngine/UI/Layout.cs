// Stand-in for the Unity engine: UnityEngine.UI layout components (LayoutElement, HorizontalLayoutGroup, GridLayoutGroup); a group lays its children out when asked.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  public class LayoutElement : UIBehaviour
  {
    // Left out of its parent group's layout.
    public virtual bool ignoreLayout { get; set; }

    // Sizes the parent group gives the element; -1 is unset.
    public virtual float minWidth { get; set; } = -1;

    public virtual float minHeight { get; set; } = -1;

    public virtual float preferredWidth { get; set; } = -1;

    public virtual float preferredHeight { get; set; } = -1;
  }

  public abstract class LayoutGroup : UIBehaviour
  {
    public RectOffset padding { get; set; } = new RectOffset();
  }

  public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
  {
    // Space between two children.
    public float spacing { get; set; }
  }

  public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
  {
    // Puts the active children that take part in the layout in a row from the left padding,
    // spacing apart. A child with a LayoutElement is as wide as its larger set width (min or
    // preferred); one without keeps its width.
    public void SetLayoutHorizontal()
    {
      float pos = padding.left;
      for (int i = 0; i < transform.childCount; i++)
      {
        RectTransform child = transform.GetChild(i) as RectTransform;
        if (child == null || !child.gameObject.activeInHierarchy)
          continue;
        LayoutElement element = child.GetComponent<LayoutElement>();
        if (element != null && element.ignoreLayout)
          continue;

        Vector2 sizeDelta = child.sizeDelta;
        if (element != null)
          sizeDelta.x = Mathf.Max(0, Mathf.Max(element.minWidth, element.preferredWidth));
        child.anchorMin = new Vector2(0, child.anchorMin.y);
        child.anchorMax = new Vector2(0, child.anchorMax.y);
        child.sizeDelta = sizeDelta;
        child.anchoredPosition = new Vector2(pos + sizeDelta.x * child.pivot.x, child.anchoredPosition.y);
        pos += sizeDelta.x + spacing;
      }
    }
  }

  public class GridLayoutGroup : LayoutGroup
  {
  }
}
