// Plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): the events. GetPooled makes a new
// one each time (nothing is pooled); Dispose does nothing.
using System;
using System.Threading;

namespace UnityEngine.UIElements
{
    public enum PropagationPhase { None, TrickleDown, AtTarget, DefaultActionAtTarget, BubbleUp, DefaultAction }

    public abstract class EventBase : IDisposable
    {
        public long timestamp { get; } = (long)(Time.timeAsDouble * 1000.0);
        public virtual long eventTypeId => -1;
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool bubbles { get; protected set; } = true;
        public bool tricklesDown { get; protected set; } = true;
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }
        /// <summary>Pointer, mouse and key events don't reach disabled elements.</summary>
        internal bool needsEnabled { get; set; }
        public void StopPropagation() => isPropagationStopped = true;
        public void StopImmediatePropagation() { isPropagationStopped = true; isImmediatePropagationStopped = true; }
        public void PreventDefault() => isDefaultPrevented = true;
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        static long _id = -1;
        public static long TypeId() { if (_id < 0) _id = Interlocked.Increment(ref EventTypes.Next); return _id; }
        public override long eventTypeId => TypeId();
        public static T GetPooled() => new T();
    }

    static class EventTypes { internal static long Next; }

    // --- pointer and mouse ------------------------------------------------------------------------

    public interface IPointerEvent
    {
        int pointerId { get; }
        string pointerType { get; }
        int button { get; }
        int pressedButtons { get; }
        Vector3 position { get; }
        Vector3 localPosition { get; }
        int clickCount { get; }
        EventModifiers modifiers { get; }
    }

    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent where T : PointerEventBase<T>, new()
    {
        protected PointerEventBase() { needsEnabled = true; }
        public int pointerId { get; set; }
        public string pointerType { get; set; } = "mouse";
        public bool isPrimary => true;
        /// <summary>0 left, 1 right, 2 middle; -1 for a move with no button change.</summary>
        public int button { get; set; }
        public int pressedButtons { get; set; }
        /// <summary>In panel coordinates (y down).</summary>
        public Vector3 position { get; set; }
        /// <summary>Relative to the current target (the target outside dispatch).</summary>
        public Vector3 localPosition => (currentTarget ?? target) is VisualElement v ? (Vector3)v.WorldToLocal(position) : position;
        public Vector3 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int clickCount { get; set; }
        public float pressure { get; set; }
        public EventModifiers modifiers { get; set; }
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool actionKey => ctrlKey || commandKey;
        public static T GetPooled(Vector2 position, int button = 0, int clickCount = 1, EventModifiers modifiers = EventModifiers.None)
        {
            var e = new T { position = position, button = button, clickCount = clickCount, modifiers = modifiers };
            if (button >= 0) e.pressedButtons = 1 << button;
            return e;
        }
    }

    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public sealed class PointerCancelEvent : PointerEventBase<PointerCancelEvent> { }
    public sealed class PointerOverEvent : PointerEventBase<PointerOverEvent> { }
    public sealed class PointerOutEvent : PointerEventBase<PointerOutEvent> { }
    public sealed class PointerEnterEvent : PointerEventBase<PointerEnterEvent> { public PointerEnterEvent() { bubbles = false; } }
    public sealed class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent> { public PointerLeaveEvent() { bubbles = false; } }
    public sealed class ClickEvent : PointerEventBase<ClickEvent> { }

    public interface IMouseEvent
    {
        int button { get; }
        Vector2 mousePosition { get; }
        Vector2 localMousePosition { get; }
        EventModifiers modifiers { get; }
    }

    public abstract class MouseEventBase<T> : EventBase<T>, IMouseEvent where T : MouseEventBase<T>, new()
    {
        protected MouseEventBase() { needsEnabled = true; }
        public int button { get; set; }
        public int pressedButtons { get; set; }
        /// <summary>In panel coordinates (y down).</summary>
        public Vector2 mousePosition { get; set; }
        public Vector2 localMousePosition => (currentTarget ?? target) is VisualElement v ? v.WorldToLocal(mousePosition) : mousePosition;
        public Vector2 mouseDelta { get; set; }
        public int clickCount { get; set; }
        public EventModifiers modifiers { get; set; }
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool actionKey => ctrlKey || commandKey;
        public static T GetPooled(Vector2 position, int button = 0, int clickCount = 1, EventModifiers modifiers = EventModifiers.None)
        {
            var e = new T { mousePosition = position, button = button, clickCount = clickCount, modifiers = modifiers };
            if (button >= 0) e.pressedButtons = 1 << button;
            return e;
        }
    }

    public sealed class MouseDownEvent : MouseEventBase<MouseDownEvent> { }
    public sealed class MouseUpEvent : MouseEventBase<MouseUpEvent> { }
    public sealed class MouseMoveEvent : MouseEventBase<MouseMoveEvent> { }
    public sealed class MouseOverEvent : MouseEventBase<MouseOverEvent> { }
    public sealed class MouseOutEvent : MouseEventBase<MouseOutEvent> { }
    public sealed class MouseEnterEvent : MouseEventBase<MouseEnterEvent> { public MouseEnterEvent() { bubbles = false; } }
    public sealed class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent> { public MouseLeaveEvent() { bubbles = false; } }
    public sealed class ContextClickEvent : MouseEventBase<ContextClickEvent> { }
    public sealed class WheelEvent : MouseEventBase<WheelEvent>
    {
        /// <summary>Positive y scrolls down.</summary>
        public Vector3 delta { get; set; }
        public static WheelEvent GetPooled(Vector3 delta, Vector2 position) => new WheelEvent { delta = delta, mousePosition = position, button = -1 };
    }

    // --- keyboard and navigation ------------------------------------------------------------------

    public abstract class KeyboardEventBase<T> : EventBase<T> where T : KeyboardEventBase<T>, new()
    {
        protected KeyboardEventBase() { needsEnabled = true; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool actionKey => ctrlKey || commandKey;
        public static T GetPooled(char c, KeyCode keyCode, EventModifiers modifiers) => new T { character = c, keyCode = keyCode, modifiers = modifiers };
    }

    public sealed class KeyDownEvent : KeyboardEventBase<KeyDownEvent> { }
    public sealed class KeyUpEvent : KeyboardEventBase<KeyUpEvent> { }
    public sealed class NavigationSubmitEvent : EventBase<NavigationSubmitEvent> { public NavigationSubmitEvent() { needsEnabled = true; } }
    public sealed class NavigationCancelEvent : EventBase<NavigationCancelEvent> { public NavigationCancelEvent() { needsEnabled = true; } }

    // --- focus, values, geometry, panels ----------------------------------------------------------

    public abstract class FocusEventBase<T> : EventBase<T> where T : FocusEventBase<T>, new()
    {
        public Focusable relatedTarget { get; set; }
        public static T GetPooled(IEventHandler target, Focusable relatedTarget) => new T { target = target, relatedTarget = relatedTarget };
    }

    public sealed class FocusInEvent : FocusEventBase<FocusInEvent> { }
    public sealed class FocusOutEvent : FocusEventBase<FocusOutEvent> { }
    public sealed class FocusEvent : FocusEventBase<FocusEvent> { public FocusEvent() { bubbles = false; } }
    public sealed class BlurEvent : FocusEventBase<BlurEvent> { public BlurEvent() { bubbles = false; } }

    public sealed class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; set; }
        public T newValue { get; set; }
        public static ChangeEvent<T> GetPooled(T previousValue, T newValue) => new ChangeEvent<T> { previousValue = previousValue, newValue = newValue };
    }

    /// <summary>Sent while typing into a text field, before its ChangeEvent.</summary>
    public sealed class InputEvent : EventBase<InputEvent>
    {
        public string previousData { get; set; }
        public string newData { get; set; }
        public static InputEvent GetPooled(string previousData, string newData) => new InputEvent { previousData = previousData, newData = newData };
    }

    /// <summary>Sent by the panel's frame when an element's layout rectangle has changed.</summary>
    public sealed class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public GeometryChangedEvent() { bubbles = false; tricklesDown = false; }
        public Rect oldRect { get; set; }
        public Rect newRect { get; set; }
        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect) => new GeometryChangedEvent { oldRect = oldRect, newRect = newRect };
    }

    public abstract class PanelChangedEventBase<T> : EventBase<T> where T : PanelChangedEventBase<T>, new()
    {
        protected PanelChangedEventBase() { bubbles = false; tricklesDown = false; }
        public IPanel originPanel { get; set; }
        public IPanel destinationPanel { get; set; }
        public static T GetPooled(IPanel originPanel, IPanel destinationPanel) => new T { originPanel = originPanel, destinationPanel = destinationPanel };
    }

    public sealed class AttachToPanelEvent : PanelChangedEventBase<AttachToPanelEvent> { }
    public sealed class DetachFromPanelEvent : PanelChangedEventBase<DetachFromPanelEvent> { }
}
