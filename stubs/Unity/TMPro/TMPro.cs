// Stand-in for the TextMeshPro package: text, input field and dropdown widgets that hold the state the
// scripts set and raise their events as the package does. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        public float fontSize = 36;
        public TMP_FontAsset font;
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        public TMP_Text textComponent;
        public ContentType contentType;
        public int characterLimit;
        public bool shouldHideSoftKeyboard;
        public SubmitEvent onSubmit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();

        public bool isFocused { get; private set; }
        /// <summary>
        /// Always false here; in TextMeshPro it turns true once the user cancels an edit.
        /// </summary>
        public bool wasCanceled => false;

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                m_Text = value;
            }
        }

        /// <summary>
        /// Empty here, so textComponent never receives the text; in TextMeshPro this refreshes the
        /// shown label at once.
        /// </summary>
        public void ForceLabelUpdate() { }

        /// <summary>
        /// Focus comes at once inside this call; TextMeshPro defers the activation to the field's
        /// next update.
        /// </summary>
        public void ActivateInputField()
        {
            if (isFocused) return;
            isFocused = true;
            onSelect.Invoke(m_Text);
        }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onDeselect.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class OptionData { public string text; }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] int m_Value;
        public List<OptionData> options = new List<OptionData>();
        public TMP_Text captionText, itemText;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public int value
        {
            get => m_Value;
            set
            {
                if (options.Count == 0 || m_Value == value) return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                Refresh();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void SetValueWithoutNotify(int input)
        {
            m_Value = Mathf.Clamp(input, 0, Math.Max(0, options.Count - 1));
            Refresh();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            Refresh();
        }

        public void AddOptions(List<string> optionList)
        {
            foreach (var o in optionList) options.Add(new OptionData { text = o });
            Refresh();
        }

        void Refresh()
        {
            if (captionText != null) captionText.text = options.Count > 0 ? options[m_Value].text : "";
        }
    }
}
