// Stand-in for the game engine's (UnityEngine) UI, events and event system: only the members the
// scripts call. Nothing is drawn; the player reads the texts and presses the buttons.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Two kinds of listener, as the engine keeps them: the scene's persistent ones (a target, a method
    /// name and an optional argument), which RemoveAllListeners leaves alone, and runtime ones.
    /// </summary>
    public abstract class UnityEventBase
    {
        internal List<(Object target, string method, object argument)> persistent = new List<(Object, string, object)>();

        public void AddPersistentListener(Object target, string method, object argument = null) => persistent.Add((target, method, argument));

        protected void InvokePersistent()
        {
            foreach (var (target, method, argument) in persistent.ToList())
                if (target != null) Engine.Call(target, method, argument == null ? null : new[] { argument });
        }

        internal UnityEventBase CopyPersistent(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.persistent = persistent.Select(p => (p.target != null && map.TryGetValue(p.target, out var t) ? t : p.target, p.method, p.argument)).ToList();
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();
        public void Invoke() { InvokePersistent(); foreach (var l in _listeners.ToList()) l(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void Invoke(T0 arg) { InvokePersistent(); foreach (var l in _listeners.ToList()) l(arg); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public FontStyle fontStyle;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
        public bool fillCenter = true;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        /// <summary>
        /// Does nothing, unlike Unity, where it makes this the event system's selected object.
        /// </summary>
        public void Select() { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool _isOn;
        public bool isOn { get => _isOn; set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); } }
        internal override void CopyState(Component from) { base.CopyState(from); _isOn = ((Toggle)from)._isOn; }
    }

    /// <summary>Its text shows in its Text child (textComponent).</summary>
    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public Text textComponent;
        public int characterLimit;
        public SubmitEvent onEndEdit = new SubmitEvent();
        private string _text = "";

        public string text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                if (characterLimit > 0 && _text.Length > characterLimit) _text = _text.Substring(0, characterLimit);
                if (textComponent != null) textComponent.text = _text;
            }
        }

        internal override void CopyState(Component from) { base.CopyState(from); _text = ((InputField)from)._text; }
    }

    public class ScrollRect : Behaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content;
        public bool inertia = true;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        private Vector2 _normalizedPosition = new Vector2(0, 1);

        public Vector2 normalizedPosition
        {
            get => _normalizedPosition;
            set
            {
                // As the engine does: the content moves so that 1 shows its top and 0 its end.
                _normalizedPosition = value;
                // Only the vertical value moves the content; Unity also scrolls horizontally by
                // the x value.
                if (content != null && transform is RectTransform view)
                    content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1 - value.y) * Math.Max(0, content.sizeDelta.y - view.rect.height));
                onValueChanged.Invoke(value);
            }
        }
    }

    public class VerticalLayoutGroup : Behaviour { }

    public class LayoutElement : Behaviour
    {
        public float preferredHeight = -1;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; private set; }
        void OnEnable() => current = this;
        void OnDisable() { if (current == this) current = null; }
    }

    public class PointerEventData { }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
