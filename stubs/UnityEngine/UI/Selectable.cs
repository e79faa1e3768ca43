// Stand-in for the Unity engine: UnityEngine.UI Selectable, Button, Toggle, Slider and Scrollbar, the controls a pointer works.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
  {
    public bool interactable { get; set; } = true;

    // Interactable, and no CanvasGroup above it turns interaction off.
    public virtual bool IsInteractable()
    {
      if (!interactable)
        return false;
      for (Transform t = transform; t != null; t = t.parent)
      {
        CanvasGroup group = t.GetComponent<CanvasGroup>();
        if (group != null && !group.interactable)
          return false;
      }
      return true;
    }

    // The pressed look is not drawn here.
    public virtual void OnPointerDown(PointerEventData eventData)
    {
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
    }
  }

  public class Button : Selectable, IPointerClickHandler
  {
    public class ButtonClickedEvent : UnityEvent
    {
    }

    public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

    // A click presses the button when it is active and interactable.
    public virtual void OnPointerClick(PointerEventData eventData)
    {
      if (!IsActive() || !IsInteractable())
        return;
      onClick.Invoke();
    }
  }

  public class Toggle : Selectable, IPointerClickHandler
  {
    public class ToggleEvent : UnityEvent<bool>
    {
    }

    private bool m_IsOn;

    public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

    // A change is sent to onValueChanged.
    public bool isOn
    {
      get { return m_IsOn; }
      set
      {
        if (m_IsOn == value)
          return;
        m_IsOn = value;
        onValueChanged.Invoke(value);
      }
    }

    // A click flips the toggle when it is active and interactable.
    public virtual void OnPointerClick(PointerEventData eventData)
    {
      if (!IsActive() || !IsInteractable())
        return;
      isOn = !isOn;
    }
  }

  public class Slider : Selectable
  {
    public class SliderEvent : UnityEvent<float>
    {
    }

    private float m_MinValue;
    private float m_MaxValue = 1f;
    private float m_Value;

    public SliderEvent onValueChanged { get; set; } = new SliderEvent();

    public float minValue
    {
      get { return m_MinValue; }
      set { m_MinValue = value; Set(m_Value); }
    }

    public float maxValue
    {
      get { return m_MaxValue; }
      set { m_MaxValue = value; Set(m_Value); }
    }

    // Kept between minValue and maxValue; a change is sent to onValueChanged.
    public float value
    {
      get { return m_Value; }
      set { Set(value); }
    }

    private void Set(float input)
    {
      float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
      if (m_Value == newValue)
        return;
      m_Value = newValue;
      onValueChanged.Invoke(newValue);
    }
  }

  public class Scrollbar : Selectable
  {
    public class ScrollEvent : UnityEvent<float>
    {
    }

    private float m_Value;

    public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

    // The scroll position, 0 to 1; a change is sent to onValueChanged.
    public float value
    {
      get { return m_Value; }
      set
      {
        float newValue = Mathf.Clamp01(value);
        if (m_Value == newValue)
          return;
        m_Value = newValue;
        onValueChanged.Invoke(newValue);
      }
    }
  }
}
