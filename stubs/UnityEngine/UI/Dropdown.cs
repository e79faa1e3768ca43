// Stand-in for the Unity engine: UnityEngine.UI.Dropdown (its options, the chosen option's index and its change event; a
// click opens the options as a "Dropdown List" of "Item" objects, each with a Toggle and an "Item Label" text, that a click chooses).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  public class Dropdown : Selectable, IPointerClickHandler
  {
    public class DropdownEvent : UnityEvent<int>
    {
    }

    private int m_Value;
    private GameObject m_Dropdown;
    private List<string> m_Options = new List<string>();

    /// <summary>Stand-in API, not Unity's: the options' texts as a view serialises them, separated by ';'.</summary>
    public string OptionTexts
    {
      get { return string.Join(";", m_Options); }
      set { m_Options = new List<string>(value.Split(';')); }
    }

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

    // A click opens the option list when the dropdown is active and interactable.
    public virtual void OnPointerClick(PointerEventData eventData)
    {
      if (!IsActive() || !IsInteractable())
        return;
      Show();
    }

    // Opens the option list: an item per option, the chosen one on; choosing one sets the value and closes the list.
    public void Show()
    {
      if (m_Dropdown != null || m_Options.Count == 0)
        return;
      m_Dropdown = new GameObject("Dropdown List", typeof(RectTransform));
      m_Dropdown.transform.SetParent(transform, false);
      var toggles = new List<Toggle>();
      for (int i = 0; i < m_Options.Count; i++)
      {
        var item = new GameObject("Item", typeof(RectTransform));
        item.transform.SetParent(m_Dropdown.transform, false);
        var label = new GameObject("Item Label", typeof(RectTransform));
        label.transform.SetParent(item.transform, false);
        label.AddComponent<Text>().text = m_Options[i];
        var toggle = item.AddComponent<Toggle>();
        toggle.isOn = i == m_Value;
        toggle.onValueChanged.AddListener(on => OnSelectItem(toggles.IndexOf(toggle)));
        toggles.Add(toggle);
      }
    }

    private void OnSelectItem(int index)
    {
      value = index;
      Hide();
    }

    // Closes the option list.
    public void Hide()
    {
      if (m_Dropdown != null)
        Destroy(m_Dropdown);
      m_Dropdown = null;
    }
  }
}
