// Plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): the events. GetPooled makes a new
// one each time (nothing is pooled); Dispose does nothing.
using System;

namespace UnityEngine.UIElements
{
    public enum PropagationPhase { None, TrickleDown, AtTarget, BubbleUp }

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        /// <summary>Pointer and key events don't reach disabled elements.</summary>
        internal bool needsEnabled { get; set; }
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new() { }

    // --- pointer and keyboard ---------------------------------------------------------------------

    public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        protected PointerEventBase() { needsEnabled = true; }
        /// <summary>0 left, 1 right, 2 middle.</summary>
        public int button { get; set; }
        /// <summary>In panel coordinates (y down).</summary>
        public Vector3 position { get; set; }
        /// <summary>Relative to the current target (the target outside dispatch).</summary>
        public Vector3 localPosition => (currentTarget ?? target) is VisualElement v ? (Vector3)v.WorldToLocal(position) : position;
        public static T GetPooled(Vector2 position, int button = 0) => new T { position = position, button = button };
    }

    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public sealed class ClickEvent : PointerEventBase<ClickEvent> { }

    public sealed class KeyDownEvent : EventBase<KeyDownEvent>
    {
        public KeyDownEvent() { needsEnabled = true; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public static KeyDownEvent GetPooled(char c, KeyCode keyCode) => new KeyDownEvent { character = c, keyCode = keyCode };
    }

    // --- values -----------------------------------------------------------------------------------

    public sealed class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; set; }
        public T newValue { get; set; }
        public static ChangeEvent<T> GetPooled(T previousValue, T newValue) => new ChangeEvent<T> { previousValue = previousValue, newValue = newValue };
    }
}
