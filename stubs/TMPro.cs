// Stand-in for the TextMeshPro package (namespace TMPro): text components that keep their text
// and style (SetText fills {0} and {0:2} style placeholders with the numbers given), a dropdown
// whose value setter fires onValueChanged, and an input field whose text setter fires
// onValueChanged and which is focused for typing while selected. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0x0, Bold = 0x1, SmallCaps = 0x20 }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }

    public class TMP_Text : Graphic
    {
        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public Material fontSharedMaterial { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0);
        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1);
        public void SetText(string sourceText, float arg0, float arg1, float arg2) => text = Format(sourceText, arg0, arg1, arg2);

        // {i} writes argument i; {i:n} writes it with n decimal places.
        private static string Format(string source, params float[] args)
        {
            var result = new StringBuilder();
            int pos = 0;
            while (pos < source.Length)
            {
                int close = source[pos] == '{' ? source.IndexOf('}', pos) : -1;
                if (close < 0)
                {
                    result.Append(source[pos++]);
                    continue;
                }
                string[] parts = source.Substring(pos + 1, close - pos - 1).Split(':');
                float value = args[int.Parse(parts[0], CultureInfo.InvariantCulture)];
                string format = parts.Length > 1 ? "F" + parts[1] : "0.#######";
                result.Append(value.ToString(format, CultureInfo.InvariantCulture));
                pos = close + 1;
            }
            return result.ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        private int _value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get; set; } = new List<OptionData>();

        // True from Show until Hide: the option list is open.
        public bool IsExpanded { get; private set; }

        public int value
        {
            get => _value;
            set
            {
                if (value == _value || options.Count == 0)
                    return;
                _value = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(_value);
            }
        }

        public void Show()
        {
            if (!IsActive() || !IsInteractable())
                return;
            IsExpanded = true;
        }

        public void Hide() => IsExpanded = false;

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }

        private string _text = "";

        public TMP_Text textComponent { get; set; }
        public int characterLimit { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        // True while the field takes typing: from its selection until it is deactivated.
        public bool isFocused { get; private set; }

        // Setting the text cuts it to characterLimit (when above 0), shows it in textComponent and
        // fires onValueChanged if it changed.
        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (characterLimit > 0 && value.Length > characterLimit)
                    value = value.Substring(0, characterLimit);
                if (value == _text)
                    return;
                _text = value;
                if (textComponent != null)
                    textComponent.text = _text;
                onValueChanged.Invoke(_text);
            }
        }

        public void ActivateInputField() => isFocused = true;

        // Ends the edit: the field stops taking typing and fires onEndEdit.
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused)
                return;
            isFocused = false;
            onEndEdit.Invoke(_text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(_text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            onDeselect.Invoke(_text);
        }
    }
}
