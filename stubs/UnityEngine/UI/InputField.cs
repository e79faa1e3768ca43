// Stand-in for the Unity engine: UnityEngine.UI.InputField (its text and the end-of-edit event).
using UnityEngine.Events;

namespace UnityEngine.UI
{
  public class InputField : Selectable
  {
    public class SubmitEvent : UnityEvent<string>
    {
    }

    private string m_Text = "";

    public string text
    {
      get { return m_Text; }
      set { m_Text = value ?? ""; }
    }

    // Gets the text when the player ends editing.
    public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
  }
}
