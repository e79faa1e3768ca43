// Stand-in for the Unity engine: TextEditor (text selection and copy) and GUIContent.
namespace UnityEngine
{
  public class GUIContent
  {
    public string text;

    public GUIContent(string text)
    {
      this.text = text;
    }
  }

  /// <summary>
  /// Holds a text and a selection in it. There is no system clipboard here: Copy puts the selected
  /// text in the stand-in's clipboard (systemCopyBuffer).
  /// </summary>
  public class TextEditor
  {
    internal static string systemCopyBuffer = "";

    public GUIContent content = new GUIContent("");
    private int m_SelectStart;
    private int m_SelectEnd;

    public void SelectAll()
    {
      m_SelectStart = 0;
      m_SelectEnd = content.text.Length;
    }

    public void Copy()
    {
      if (m_SelectStart != m_SelectEnd)
        systemCopyBuffer = content.text.Substring(m_SelectStart, m_SelectEnd - m_SelectStart);
    }
  }
}
