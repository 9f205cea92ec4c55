// Plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): the controls (text, buttons,
// fields, toggles, sliders, images) and manipulators.
// A control's own inner parts are built-in: queries find them, the screenshot leaves them out.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine.UIElements
{
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is not CallbackEventHandler h) return false;
            h.RegisterCallback(callback);
            return true;
        }
    }

    static class Notify
    {
        internal static void Change<T>(VisualElement e, T previous, T next)
        {
            using var evt = ChangeEvent<T>.GetPooled(previous, next);
            evt.target = e;
            e.SendEvent(evt);
        }
        internal static T Part<T>(T e, string name) where T : VisualElement { e.builtIn = true; e.name = name; return e; }
    }

    public class TextElement : BindableElement, INotifyValueChanged<string>
    {
        static readonly Regex Tags = new Regex("<[^>]*>", RegexOptions.Compiled);
        string _text = "";
        public virtual string text { get => _text; set { value ??= ""; if (_text == value) return; _text = value; LayoutVersion++; } }
        public bool enableRichText { get; set; } = true;
        public string value
        {
            get => text;
            set { var old = text; if (old == (value ?? "")) return; text = value; Notify.Change(this, old, text); }
        }
        public void SetValueWithoutNotify(string newValue) => text = newValue;
        /// <summary>The text as it reads on screen (rich-text tags left out).</summary>
        internal string Visible => enableRichText && _text.IndexOf('<') >= 0 ? Tags.Replace(_text, "") : _text;
        internal override Vector2 MeasureOwn(float width) => Layout.MeasureText(this, Visible, width);
    }

    public class Label : TextElement
    {
        public Label() : this(string.Empty) { }
        public Label(string text) { this.text = text; }
    }

    // --- manipulators --------------------------------------------------------------------------------

    public interface IManipulator { VisualElement target { get; set; } }

    public abstract class Manipulator : IManipulator
    {
        VisualElement _target;
        public VisualElement target
        {
            get => _target;
            set { if (_target != null) UnregisterCallbacksFromTarget(); _target = value; if (_target != null) RegisterCallbacksOnTarget(); }
        }
        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();
    }

    public abstract class MouseManipulator : Manipulator { }

    /// <summary>Calls its handlers on a left-button ClickEvent reaching its target.</summary>
    public class Clickable : MouseManipulator
    {
        public event Action clicked;
        public event Action<EventBase> clickedWithEventInfo;
        public Clickable(Action handler) { clicked = handler; }
        public Clickable(Action<EventBase> handler) { clickedWithEventInfo = handler; }
        protected override void RegisterCallbacksOnTarget() => target.RegisterCallback<ClickEvent>(OnClick);
        protected override void UnregisterCallbacksFromTarget() => target.UnregisterCallback<ClickEvent>(OnClick);
        /// <summary>
        /// This reacts to a ClickEvent alone, unlike Unity's Clickable, which follows pointer or
        /// mouse down and up itself and has overloads that repeat while held.
        /// </summary>
        void OnClick(ClickEvent e)
        {
            if (e.button != 0) return;
            clickedWithEventInfo?.Invoke(e);
            clicked?.Invoke();
        }
    }

    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement ele, IManipulator manipulator) { if (manipulator != null) manipulator.target = ele; }
        /// <summary>Absolute, with every edge at 0: fills the parent.</summary>
        public static void StretchToParentSize(this VisualElement e)
        {
            e.style.position = Position.Absolute;
            e.style.left = 0; e.style.top = 0; e.style.right = 0; e.style.bottom = 0;
        }
    }

    public class Button : TextElement
    {
        public Clickable clickable { get; }
        public event Action clicked { add => clickable.clicked += value; remove => clickable.clicked -= value; }
        public Button() : this(null) { }
        public Button(Action clickEvent)
        {
            focusable = true;
            clickable = new Clickable(clickEvent);
            this.AddManipulator(clickable);
        }
    }

    // --- fields --------------------------------------------------------------------------------------

    /// <summary>A label on the left and the input on the right; value changes send ChangeEvent.</summary>
    public abstract class BaseField<TValueType> : BindableElement, INotifyValueChanged<TValueType>
    {
        TValueType _value;
        public Label labelElement { get; }
        internal readonly VisualElement input;
        protected BaseField(string label, VisualElement visualInput)
        {
            focusable = true;
            style.flexDirection = FlexDirection.Row;
            labelElement = Notify.Part(new Label(), "unity-label");
            labelElement.style.marginRight = 4;
            labelElement.pickingMode = PickingMode.Ignore;
            hierarchy.Add(labelElement);
            input = Notify.Part(visualInput ?? new VisualElement(), "unity-input");
            input.style.flexGrow = 1;
            hierarchy.Add(input);
            this.label = label;
        }
        public string label
        {
            get => labelElement.text;
            set { labelElement.text = value; labelElement.style.display = string.IsNullOrEmpty(value) ? DisplayStyle.None : DisplayStyle.Flex; }
        }
        protected TValueType rawValue { get => _value; set => _value = value; }
        public virtual TValueType value
        {
            get => _value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(_value, value)) return;
                var old = _value;
                SetValueWithoutNotify(value);
                if (!EqualityComparer<TValueType>.Default.Equals(old, _value)) Notify.Change(this, old, _value);
            }
        }
        public virtual void SetValueWithoutNotify(TValueType newValue) { _value = newValue; Refresh(); }
        internal virtual void Refresh() { }
    }

    public class TextField : BaseField<string>
    {
        readonly TextElement _shown;
        bool _password;
        char _mask = '*';
        int _maxLength = -1;
        public TextField() : this(null) { }
        public TextField(string label) : this(label, -1, false, false, '*') { }
        public TextField(int maxLength, bool multiline, bool isPasswordField, char maskChar) : this(null, maxLength, multiline, isPasswordField, maskChar) { }
        public TextField(string label, int maxLength, bool multiline, bool isPasswordField, char maskChar) : base(label, new VisualElement())
        {
            input.style.minHeight = 18;
            input.style.minWidth = 40;
            _shown = Notify.Part(new TextElement(), "unity-text");
            _shown.pickingMode = PickingMode.Ignore;
            input.hierarchy.Add(_shown);
            _maxLength = maxLength; this.multiline = multiline; _password = isPasswordField; _mask = maskChar;
            rawValue = "";
        }
        public bool isPasswordField { get => _password; set { _password = value; Refresh(); } }
        public char maskChar { get => _mask; set { _mask = value; Refresh(); } }
        /// <summary>-1: no limit.</summary>
        public int maxLength { get => _maxLength; set { _maxLength = value; SetValueWithoutNotify(this.value); } }
        public bool isReadOnly { get; set; }
        public bool multiline { get; set; }
        public string text { get => value; set => this.value = value; }
        public override void SetValueWithoutNotify(string newValue)
        {
            newValue ??= "";
            if (_maxLength >= 0 && newValue.Length > _maxLength) newValue = newValue.Substring(0, _maxLength);
            base.SetValueWithoutNotify(newValue);
        }
        /// <summary>What the field shows: the value, or one mask character per character for a password.</summary>
        internal string Shown => _password ? new string(_mask, value.Length) : value;
        internal override void Refresh() { if (_shown != null) _shown.text = Shown; }

        // Typing, after the callbacks: a printable character is added, Backspace takes the last one off.
        protected override void ExecuteDefaultAction(EventBase evt)
        {
            // Typing only adds to or takes from the end of the value, with no caret or selection,
            // whereas Unity's text field edits at the cursor position.
            if (evt is not KeyDownEvent e || isReadOnly) return;
            string now = value, next = now;
            if (e.keyCode == KeyCode.Backspace) { if (now.Length > 0) next = now.Substring(0, now.Length - 1); }
            else if (e.character != '\0' && (!char.IsControl(e.character) || (multiline && e.character == '\n')))
            {
                if (_maxLength < 0 || now.Length < _maxLength) next = now + e.character;
            }
            if (next == now) return;
            value = next;
        }
    }

    public class Toggle : BaseField<bool>
    {
        readonly VisualElement _check;
        readonly Label _text;
        public Toggle() : this(null) { }
        public Toggle(string label) : base(label, new VisualElement())
        {
            input.style.flexDirection = FlexDirection.Row;
            input.style.flexGrow = 0;
            _check = Notify.Part(new VisualElement(), "unity-checkmark");
            _check.style.width = 16; _check.style.height = 16;
            input.hierarchy.Add(_check);
            _text = Notify.Part(new Label(), "unity-toggle-text");
            _text.style.marginLeft = 4;
            _text.style.display = DisplayStyle.None;
            input.hierarchy.Add(_text);
            // Only a left-button ClickEvent flips the value here; Unity's toggle also flips on a
            // keyboard or navigation submit.
            RegisterCallback<ClickEvent>(e => { if (e.button == 0) value = !value; });
        }
        /// <summary>The text to the right of the check box.</summary>
        public string text
        {
            get => _text.text;
            set { _text.text = value; _text.style.display = string.IsNullOrEmpty(value) ? DisplayStyle.None : DisplayStyle.Flex; }
        }
        internal override void Refresh() => _check?.EnableInClassList("checked", value);
    }

    public enum SliderDirection { Horizontal, Vertical }

    /// <summary>Value kept between lowValue and highValue; a pointer press on the track sets it from the press's place.</summary>
    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        TValueType _low, _high;
        protected BaseSlider(string label, TValueType start, TValueType end, SliderDirection direction, float pageSize) : base(label, new VisualElement())
        {
            input.style.minWidth = 100; input.style.height = 18;
            _low = start; _high = end;
            this.direction = direction; this.pageSize = pageSize;
            rawValue = start;
            // pageSize is stored but never read, and there is no dragger: a press always jumps
            // straight to the pressed place, whereas Unity steps by pageSize when it is above zero
            // and lets the dragger be dragged.
            RegisterCallback<PointerDownEvent>(e =>
            {
                var r = input.worldBound;
                if (e.button != 0 || !r.Contains(e.position)) return;
                float f = direction == SliderDirection.Horizontal ? (e.position.x - r.x) / r.width : (e.position.y - r.y) / r.height;
                if (float.IsNaN(f)) return;
                value = FromFraction(Mathf.Clamp01(inverted ? 1f - f : f));
            });
        }
        public TValueType lowValue { get => _low; set { _low = value; SetValueWithoutNotify(this.value); } }
        public TValueType highValue { get => _high; set { _high = value; SetValueWithoutNotify(this.value); } }
        public float pageSize { get; set; }
        public SliderDirection direction { get; set; }
        public bool inverted { get; set; }
        public override void SetValueWithoutNotify(TValueType newValue)
        {
            TValueType lo = _low.CompareTo(_high) <= 0 ? _low : _high, hi = _low.CompareTo(_high) <= 0 ? _high : _low;
            if (newValue.CompareTo(lo) < 0) newValue = lo;
            if (newValue.CompareTo(hi) > 0) newValue = hi;
            base.SetValueWithoutNotify(newValue);
        }
        internal abstract TValueType FromFraction(float f);
    }

    public class Slider : BaseSlider<float>
    {
        public Slider() : this(null) { }
        public Slider(float start, float end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f) : this(null, start, end, direction, pageSize) { }
        public Slider(string label, float start = 0f, float end = 10f, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f)
            : base(label, start, end, direction, pageSize) { }
        internal override float FromFraction(float f) => Mathf.Lerp(lowValue, highValue, f);
    }

    // --- scrolling -----------------------------------------------------------------------------------

    // --- pictures -------------------------------------------------------------------

    /// <summary>Shows a texture; its natural size is the texture's.</summary>
    public class Image : VisualElement
    {
        Texture _image;
        public Texture image { get => _image; set { if (_image == value) return; _image = value; LayoutVersion++; } }
        internal override Vector2 MeasureOwn(float width) => _image != null ? new Vector2(_image.width, _image.height) : Vector2.zero;
    }

}
