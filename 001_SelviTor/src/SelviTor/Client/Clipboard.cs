/*
 * Copies text to the system clipboard by loading it into an IMGUI TextEditor, selecting all of it
 * and calling Copy.
 */
using UnityEngine;

namespace SelviTor.Client
{
    public class Clipboard
    {

        public Clipboard()
        {

        }

        public static void SendText(string text)
        {
            var tb = new TextEditor();
            tb.content = new GUIContent(text);
            tb.SelectAll();
            tb.Copy();
        }

    }
}
