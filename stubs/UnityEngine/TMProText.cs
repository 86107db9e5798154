// Stand-in for TextMesh Pro's TMPro (TMP_Text, TextMeshProUGUI, TMP_InputField) (not Unity's code).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Text setters turn null into an empty string, and setting an input field's text to a
    /// different value raises onValueChanged with that value.
    /// </summary>
    public class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        public OnChangeEvent onValueChanged { get => m_OnValueChanged ??= new OnChangeEvent(); set => m_OnValueChanged = value; }

        public string text
        {
            get => m_Text ?? "";
            set
            {
                value ??= "";
                if (value == text) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
