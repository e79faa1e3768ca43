// Stand-in for the Unity engine: RectTransform, the UI layout transform. Its rectangle follows from
// the parent's rectangle, the anchors, sizeDelta and pivot; its local position from the anchored
// position measured from the anchor reference point.
using System;

namespace UnityEngine
{
  public sealed class RectTransform : Transform
  {
    private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
    private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
    private Vector2 m_AnchoredPosition = Vector2.zero;
    private Vector2 m_SizeDelta = new Vector2(100f, 100f);
    private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
    private float m_LocalZ;

    public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
    public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
    public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
    public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

    /// <summary>The pivot's position relative to the anchor reference point.</summary>
    public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }

    /// <summary>
    /// In local space, with the pivot at the origin: the size is the parent's size times the
    /// anchors' span, plus sizeDelta (a root or a child of a plain Transform: sizeDelta).
    /// </summary>
    public Rect rect
    {
      get
      {
        var parentSize = ParentRect.size;
        float width = parentSize.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
        float height = parentSize.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
        return new Rect(0f - m_Pivot.x * width, 0f - m_Pivot.y * height, width, height);
      }
    }

    private Rect ParentRect
    {
      get
      {
        var parentRect = parent as RectTransform;
        return parentRect != null ? parentRect.rect : Rect.zero;
      }
    }

    /// <summary>The point in the parent's rectangle between the anchors, weighted by the pivot.</summary>
    private Vector2 AnchorReference
    {
      get
      {
        var p = ParentRect;
        return new Vector2(
          p.x + p.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
          p.y + p.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
      }
    }

    public override Vector3 localPosition
    {
      get
      {
        var reference = AnchorReference;
        return new Vector3(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, m_LocalZ);
      }
      set
      {
        var reference = AnchorReference;
        m_AnchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
        m_LocalZ = value.z;
      }
    }
  }
}
