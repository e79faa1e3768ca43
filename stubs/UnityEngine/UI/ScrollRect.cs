// Stand-in for the Unity engine: UnityEngine.UI.ScrollRect, a view over a larger content (normalized positions, scrollbars, value-changed event; a drag moves the content with the pointer).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  public class ScrollRect : UIBehaviour, IDragHandler
  {
    public class ScrollRectEvent : UnityEvent<Vector2>
    {
    }

    private Vector2 m_PrevPosition;

    public RectTransform content { get; set; }

    // The visible area; without one the ScrollRect's own rect is the view.
    public RectTransform viewport { get; set; }

    public Scrollbar horizontalScrollbar { get; set; }

    public Scrollbar verticalScrollbar { get; set; }

    public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

    // Speed of the content in units a second. No drag sets it here: it changes only when set.
    public Vector2 velocity { get; set; }

    // 0 shows the content's left edge, 1 its right edge.
    public float horizontalNormalizedPosition
    {
      get { return GetNormalizedPosition(0); }
      set { SetNormalizedPosition(value, 0); }
    }

    // 0 shows the content's bottom edge, 1 its top edge.
    public float verticalNormalizedPosition
    {
      get { return GetNormalizedPosition(1); }
      set { SetNormalizedPosition(value, 1); }
    }

    private RectTransform viewRect
    {
      get { return viewport != null ? viewport : (RectTransform)transform; }
    }

    public void StopMovement()
    {
      velocity = Vector2.zero;
    }

    // The content follows the pointer's move (the canvas is unscaled here: a pixel is a unit of the view).
    public virtual void OnDrag(PointerEventData eventData)
    {
      if (!IsActive() || content == null)
        return;
      content.anchoredPosition += eventData.delta;
    }

    // When the content has moved since the last frame, the scrollbars follow it and
    // onValueChanged gets the normalized position.
    protected virtual void LateUpdate()
    {
      if (content == null)
        return;
      Vector2 position = content.anchoredPosition;
      if (position == m_PrevPosition)
        return;
      m_PrevPosition = position;
      Vector2 normalized = new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
      if (horizontalScrollbar != null)
        horizontalScrollbar.value = normalized.x;
      if (verticalScrollbar != null)
        verticalScrollbar.value = normalized.y;
      onValueChanged.Invoke(normalized);
    }

    // The view's and the content's lower corner and size in the view's space. A content smaller
    // than the view counts as the view's size, grown about the content's pivot.
    private void GetBounds(out Vector2 viewMin, out Vector2 viewSize, out Vector2 contentMin, out Vector2 contentSize)
    {
      RectTransform view = viewRect;
      Rect viewArea = view.rect;
      viewMin = viewArea.min;
      viewSize = viewArea.size;
      Rect contentArea = content.rect;
      Vector3 a = view.InverseTransformPoint(content.TransformPoint(new Vector3(contentArea.xMin, contentArea.yMin, 0)));
      Vector3 b = view.InverseTransformPoint(content.TransformPoint(new Vector3(contentArea.xMax, contentArea.yMax, 0)));
      contentMin = new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
      contentSize = new Vector2(Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
      for (int axis = 0; axis < 2; axis++)
      {
        float excess = viewSize[axis] - contentSize[axis];
        if (excess > 0)
        {
          contentMin[axis] -= excess * content.pivot[axis];
          contentSize[axis] = viewSize[axis];
        }
      }
    }

    private float GetNormalizedPosition(int axis)
    {
      Vector2 viewMin, viewSize, contentMin, contentSize;
      GetBounds(out viewMin, out viewSize, out contentMin, out contentSize);
      float hiddenLength = contentSize[axis] - viewSize[axis];
      if (hiddenLength <= 0 || Mathf.Approximately(contentSize[axis], viewSize[axis]))
        return viewMin[axis] > contentMin[axis] ? 1 : 0;
      return (viewMin[axis] - contentMin[axis]) / hiddenLength;
    }

    // Moves the content so that the given part of what it hides lies left of (below) the view.
    private void SetNormalizedPosition(float value, int axis)
    {
      Vector2 viewMin, viewSize, contentMin, contentSize;
      GetBounds(out viewMin, out viewSize, out contentMin, out contentSize);
      float hiddenLength = contentSize[axis] - viewSize[axis];
      float contentBoundsMinPosition = viewMin[axis] - value * hiddenLength;
      Vector3 localPosition = content.localPosition;
      float newLocalPosition = localPosition[axis] + contentBoundsMinPosition - contentMin[axis];
      if (Mathf.Abs(localPosition[axis] - newLocalPosition) > 0.01f)
      {
        localPosition[axis] = newLocalPosition;
        content.localPosition = localPosition;
        Vector2 newVelocity = velocity;
        newVelocity[axis] = 0;
        velocity = newVelocity;
      }
    }
  }
}
