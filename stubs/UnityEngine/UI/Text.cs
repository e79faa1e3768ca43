// Stand-in for the Unity engine: UnityEngine.UI.Text (the string and its font settings; nothing is drawn).
namespace UnityEngine.UI
{
  public class Text : MaskableGraphic
  {
    private string m_Text = "";

    public virtual string text
    {
      get { return m_Text; }
      set { m_Text = value ?? ""; }
    }

    public Font font { get; set; }

    public int fontSize { get; set; } = 14;

    public float lineSpacing { get; set; } = 1f;
  }
}
