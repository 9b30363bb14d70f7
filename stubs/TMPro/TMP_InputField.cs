// Stand-in for TextMesh Pro's TMP_InputField: holds its text (cut to characterLimit) and raises its UnityEvents; no typing or caret.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>Zero for no limit.</summary>
        public int characterLimit { get; set; }

        /// <summary>Setting a different text (cut to characterLimit) raises onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set => SetText(value);
        }

        private void SetText(string value)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit)
                value = value.Substring(0, characterLimit);
            if (m_Text == value)
                return;
            m_Text = value;
            onValueChanged.Invoke(m_Text);
        }

        // No typing here, so there is no focus to keep.
        public void ActivateInputField() { }
    }
}
