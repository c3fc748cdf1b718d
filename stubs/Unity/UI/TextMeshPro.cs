// Stand-in for TextMesh Pro (TMPro): the text components and TMP_InputField. Nothing is drawn.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        protected string m_text = "";

        public float fontSize = 36;
        public Vector4 margin;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        protected string m_Text = "";

        public int characterLimit;
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        // As in TMP, setting the text (cut to characterLimit) sends onValueChanged when it changes.
        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? "";
                if (characterLimit > 0 && newText.Length > characterLimit)
                {
                    newText = newText.Substring(0, characterLimit);
                }
                if (newText == m_Text)
                {
                    return;
                }
                m_Text = newText;
                onValueChanged.Invoke(m_Text);
            }
        }
    }
}
