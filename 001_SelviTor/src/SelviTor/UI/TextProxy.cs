/*
 * Holds one text value and one colour, and copies them to every Text component in Texts whenever
 * either property is set. Reading the properties returns the stored values, not the components'
 * current ones.
 */
using UnityEngine;

namespace SelviTor.UI {
    //Multi target data "push"
    public class TextProxy : MonoBehaviour {
        public UnityEngine.UI.Text[] Texts;
        private string currentText = string.Empty;
        private Color currentColor = Color.white;

        #region fields

        public string Text
        {
            get { return currentText; }
            set { 
                currentText = value;
                SetTexts(currentText);
            }
        }
        public Color Color
        {
            get { return currentColor; }
            set { 
                currentColor = value;
                SetColors(currentColor);
            }
        }

        #endregion //fields

        /// <summary>
        /// Seeds the stored text from the first component, so Text reads correctly before any set.
        /// The colour is not seeded and reads white until assigned.
        /// </summary>
        void Awake() {
            if (Texts.Length > 0) {
                currentText = Texts[0].text;
            }
        }

        private void SetTexts(string newText) {
            foreach(UnityEngine.UI.Text text in Texts) {
                text.text = newText;
            }
        }

        private void SetColors(Color newColor) {
            foreach (UnityEngine.UI.Text text in Texts) {
                text.color = newColor;
            }
        }
    }
}
