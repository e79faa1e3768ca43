// Stand-in for the Unity engine: UnityEngine.UI.Dropdown (the chosen option's index and its change event; no option list is shown).
using UnityEngine.Events;

namespace UnityEngine.UI
{
  public class Dropdown : Selectable
  {
    public class DropdownEvent : UnityEvent<int>
    {
    }

    private int m_Value;

    public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

    // Index of the chosen option; a change is sent to onValueChanged.
    public int value
    {
      get { return m_Value; }
      set
      {
        if (m_Value == value)
          return;
        m_Value = value;
        onValueChanged.Invoke(value);
      }
    }

    // Closes the option list; none is ever open here.
    public void Hide()
    {
    }
  }
}
