// Stand-in for TextMesh Pro (TMPro): the text components and TMP_InputField. Nothing is drawn;
// the preferred size is a rough estimate from the text length and font size.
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

        public float alpha
        {
            get { return color.a; }
            set { color = new Color(color.r, color.g, color.b, value); }
        }

        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in m_text.Split('\n'))
                {
                    longest = Mathf.Max(longest, line.Length);
                }
                return longest * fontSize * 0.5f;
            }
        }

        public float preferredHeight
        {
            get { return m_text.Length == 0 ? 0 : m_text.Split('\n').Length * fontSize * 1.2f; }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void ForceMeshUpdate()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        protected string m_Text = "";

        public int characterLimit;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();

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
