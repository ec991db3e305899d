// Stand-in for the Unity engine's UI and events: what the scripts call of Text, InputField, Button, Image and UnityEvent.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;

        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Component
    {
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        float fill = 1;

        public Sprite sprite { get; set; }

        public float fillAmount { get => fill; set => fill = Math.Clamp(value, 0, 1); }
    }

    public class InputField : Component
    {
        public string text { get; set; } = "";

        public Graphic placeholder { get; set; }
    }

    // Its onClick is fired by the player's input, only while the button is active and interactable.
    public class Button : Component
    {
        public bool interactable { get; set; } = true;

        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();

        internal override Component copy()
        {
            var button = (Button)base.copy();
            button.onClick = new ButtonClickedEvent();
            return button;
        }

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }
}
