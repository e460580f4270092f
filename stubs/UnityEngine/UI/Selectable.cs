// Stand-in for Unity's UI controls (UnityEngine.UI Selectable, Button, Toggle, InputField, Dropdown): each keeps its
// value, a toggle fires its UnityEvent when the value changes; the host clicks or types by invoking the events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        public SubmitEvent onEndEdit = new SubmitEvent();
        string content = "";

        // Whether the field has the keyboard (the host sets it while the player types).
        [field: NonSerialized] public bool isFocused { get; set; }

        public string text { get { return content; } set { content = value ?? ""; } }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData(string text) { this.text = text; }
        }

        // The label showing the chosen option.
        public Text captionText;
        List<OptionData> list = new List<OptionData>();
        int chosen;

        public List<OptionData> options { get { return list; } }

        public int value
        {
            get { return chosen; }
            set
            {
                value = Mathf.Clamp(value, 0, list.Count - 1);
                if (list.Count == 0 || chosen == value)
                    return;
                chosen = value;
                RefreshShownValue();
            }
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = chosen < list.Count ? list[chosen].text : "";
        }

        public void AddOptions(List<string> names)
        {
            foreach (string n in names)
                list.Add(new OptionData(n));
            RefreshShownValue();
        }
    }
}
