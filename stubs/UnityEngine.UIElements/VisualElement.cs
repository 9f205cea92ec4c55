// Plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): the element tree, its callbacks,
// focus, classes and queries.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Position, Ignore }
    public enum TrickleDown { NoTrickleDown, TrickleDown }
    public delegate void EventCallback<in TEvent>(TEvent evt);
    public delegate void EventCallback<in TEvent, in TCallbackArgs>(TEvent evt, TCallbackArgs userArgs);

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
        void HandleEvent(EventBase evt);
    }

    /// <summary>Keeps callbacks by event type; SendEvent trickles down from the root, reaches the target, then bubbles up.</summary>
    public abstract class CallbackEventHandler : IEventHandler
    {
        sealed class Reg { public Type type; public Delegate key; public bool trickle, once; public Action<EventBase> run; }
        List<Reg> _regs;

        void Add(Type type, Delegate key, TrickleDown td, bool once, Action<EventBase> run)
        {
            _regs ??= new List<Reg>();
            bool trickle = td == TrickleDown.TrickleDown;
            _regs.RemoveAll(r => r.type == type && r.key.Equals(key) && r.trickle == trickle);
            _regs.Add(new Reg { type = type, key = key, trickle = trickle, once = once, run = run });
        }
        void Remove(Type type, Delegate key, TrickleDown td) =>
            _regs?.RemoveAll(r => r.type == type && r.key.Equals(key) && r.trickle == (td == TrickleDown.TrickleDown));

        public void RegisterCallback<TEvent>(EventCallback<TEvent> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEvent : EventBase<TEvent>, new()
            => Add(typeof(TEvent), callback, useTrickleDown, false, e => callback((TEvent)e));
        public void RegisterCallback<TEvent, TUserArgsType>(EventCallback<TEvent, TUserArgsType> callback, TUserArgsType userArgs, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEvent : EventBase<TEvent>, new()
            => Add(typeof(TEvent), callback, useTrickleDown, false, e => callback((TEvent)e, userArgs));
        public void UnregisterCallback<TEvent>(EventCallback<TEvent> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEvent : EventBase<TEvent>, new()
            => Remove(typeof(TEvent), callback, useTrickleDown);
        public void UnregisterCallback<TEvent, TUserArgsType>(EventCallback<TEvent, TUserArgsType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEvent : EventBase<TEvent>, new()
            => Remove(typeof(TEvent), callback, useTrickleDown);

        internal virtual CallbackEventHandler ParentHandler => null;
        internal virtual bool Receives(EventBase e) => true;

        /// <summary>Runs this handler's callbacks for the event's current phase.</summary>
        public virtual void HandleEvent(EventBase evt)
        {
            if (evt == null || _regs == null || !Receives(evt)) return;
            bool trickle = evt.propagationPhase == PropagationPhase.TrickleDown;
            bool atTarget = evt.propagationPhase == PropagationPhase.AtTarget;
            var type = evt.GetType();
            // At the target the trickle-down callbacks run first, then the others.
            for (int pass = atTarget ? 0 : 1; pass < 2; pass++)
                foreach (var r in _regs.ToArray())
                {
                    if (r.type != type || (atTarget ? r.trickle != (pass == 0) : r.trickle != trickle)) continue;
                    if (r.once) _regs.Remove(r);
                    r.run(evt);
                }
        }

        /// <summary>What the target itself does with the event after every callback.</summary>
        protected virtual void ExecuteDefaultAction(EventBase evt) { }

        /// <summary>
        /// Dispatch runs at once along the _parent chain, and no phase checks whether propagation
        /// was stopped, so every handler on the path runs; in Unity, StopPropagation ends the
        /// dispatch early.
        /// </summary>
        public virtual void SendEvent(EventBase e)
        {
            if (e == null) return;
            e.target ??= this;
            var path = new List<CallbackEventHandler>();
            for (var p = ParentHandler; p != null; p = p.ParentHandler) path.Add(p);
            for (int i = path.Count - 1; i >= 0; i--) Phase(path[i], e, PropagationPhase.TrickleDown);
            Phase(this, e, PropagationPhase.AtTarget);
            for (int i = 0; i < path.Count; i++) Phase(path[i], e, PropagationPhase.BubbleUp);
            e.currentTarget = null;
            e.propagationPhase = PropagationPhase.None;
            if (e.target == this && Receives(e)) ExecuteDefaultAction(e);
        }

        static void Phase(CallbackEventHandler h, EventBase e, PropagationPhase phase)
        {
            e.currentTarget = h;
            e.propagationPhase = phase;
            h.HandleEvent(e);
        }
    }

    public abstract class Focusable : CallbackEventHandler
    {
        public virtual bool focusable { get; set; }
        public virtual bool canGrabFocus => focusable && this is VisualElement v && v.enabledInHierarchy && v.visible && v.panel != null;
        public abstract FocusController focusController { get; }
        public virtual void Focus() { if (canGrabFocus) focusController?.SetFocus(this as VisualElement); }
        public virtual void Blur() { if (focusController?.focusedElement == this) focusController.SetFocus(null); }
    }

    public sealed class FocusController
    {
        public Focusable focusedElement { get; private set; }
        /// <summary>
        /// Only the field changes: no FocusOut, FocusIn, Blur or Focus events are sent, whereas
        /// Unity's focus change sends them to the old and new elements.
        /// </summary>
        internal void SetFocus(VisualElement next) => focusedElement = next;
    }

    /// <summary>The physical children (the ones a control builds inside itself included).</summary>
    public readonly struct Hierarchy
    {
        readonly VisualElement _owner;
        internal Hierarchy(VisualElement owner) { _owner = owner; }
        public VisualElement parent => _owner._parent;
        public int childCount => _owner._children?.Count ?? 0;
        public VisualElement this[int index] => _owner._children[index];
        public int IndexOf(VisualElement child) => _owner._children?.IndexOf(child) ?? -1;
        public IEnumerable<VisualElement> Children() => _owner._children?.ToArray() ?? Array.Empty<VisualElement>();
        public void Add(VisualElement child) => Insert(childCount, child);
        public void Insert(int index, VisualElement child) => _owner.HInsert(index, child);
        public void Remove(VisualElement child)
        {
            if (child?._parent != _owner) throw new ArgumentException("The element is not a child of this element.");
            _owner.HRemove(child);
        }
        public void RemoveAt(int index) => _owner.HRemove(this[index]);
        public void Clear() { while (childCount > 0) _owner.HRemove(_owner._children[childCount - 1]); }
        public void Sort(Comparison<VisualElement> comp) { _owner._children?.Sort(comp); VisualElement.LayoutVersion++; }
    }

    public class VisualElement : Focusable
    {
        /// <summary>Bumped by any change that can move or resize something; a panel lays out again when it differs.</summary>
        internal static int LayoutVersion;

        internal VisualElement _parent, _logicalParent;
        internal List<VisualElement> _children;
        internal Panel _ownPanel;
        internal readonly InlineStyle inline;
        /// <summary>A part a control builds inside itself: left out of the screenshot (its own children are not).</summary>
        internal bool builtIn;
        internal Rect _world, _layout;
        readonly List<string> _classes = new List<string>();
        bool _enabledSelf = true;
        ResolvedStyle _resolved;

        public VisualElement() { inline = new InlineStyle(this); }
        public string name { get; set; } = "";
        public PickingMode pickingMode { get; set; } = PickingMode.Position;
        public string tooltip { get; set; } = "";
        public IStyle style => inline;
        public IResolvedStyle resolvedStyle => _resolved ??= new ResolvedStyle(this);

        // --- classes -----------------------------------------------------------------------------
        public IEnumerable<string> GetClasses() => _classes.ToArray();
        public bool ClassListContains(string cls) => _classes.Contains(cls);
        public void AddToClassList(string cls) { if (!string.IsNullOrEmpty(cls) && !_classes.Contains(cls)) _classes.Add(cls); }
        public void RemoveFromClassList(string cls) => _classes.Remove(cls);
        public void EnableInClassList(string cls, bool enable) { if (enable) AddToClassList(cls); else RemoveFromClassList(cls); }

        // --- tree --------------------------------------------------------------------------------
        public Hierarchy hierarchy => new Hierarchy(this);
        /// <summary>Where Add puts children: the element itself, or an inner part of a control.</summary>
        public virtual VisualElement contentContainer => this;
        public VisualElement parent => _logicalParent ?? _parent;
        public IPanel panel => PanelOf;
        internal Panel PanelOf { get { var e = this; while (e._parent != null) e = e._parent; return e._ownPanel; } }
        internal override CallbackEventHandler ParentHandler => _parent;

        public int childCount => contentContainer == this ? hierarchy.childCount : contentContainer.childCount;
        public VisualElement this[int index] => contentContainer == this ? hierarchy[index] : contentContainer[index];
        public int IndexOf(VisualElement element) => contentContainer == this ? hierarchy.IndexOf(element) : contentContainer.IndexOf(element);
        public IEnumerable<VisualElement> Children() => contentContainer == this ? hierarchy.Children() : contentContainer.Children();
        public void Add(VisualElement child) => Insert(childCount, child);
        public void Insert(int index, VisualElement element)
        {
            var c = contentContainer;
            if (c == this) hierarchy.Insert(index, element);
            else { c.Insert(index, element); element._logicalParent = this; }
        }
        public void Remove(VisualElement element) { if (contentContainer == this) hierarchy.Remove(element); else contentContainer.Remove(element); }
        public void RemoveAt(int index) { if (contentContainer == this) hierarchy.RemoveAt(index); else contentContainer.RemoveAt(index); }
        public void Clear() { if (contentContainer == this) hierarchy.Clear(); else contentContainer.Clear(); }
        public void Sort(Comparison<VisualElement> comp) { if (contentContainer == this) hierarchy.Sort(comp); else contentContainer.Sort(comp); }
        public void RemoveFromHierarchy() { if (_parent != null) _parent.HRemove(this); }
        /// <summary>True when the element is below this one (at any depth).</summary>
        public bool Contains(VisualElement child) { for (var e = child?._parent; e != null; e = e._parent) if (e == this) return true; return false; }

        // Moves among the siblings without detaching: a null index takes it out, to be put back by the next call.
        void Move(int? index)
        {
            var list = _parent?._children;
            if (list == null) return;
            if (index == null) { list.Remove(this); return; }
            list.Remove(this);
            list.Insert(Math.Clamp(index.Value, 0, list.Count), this);
            LayoutVersion++;
        }

        internal void HInsert(int index, VisualElement child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            if (child == this || child.Contains(this)) throw new InvalidOperationException("An element can't be added below itself.");
            _children ??= new List<VisualElement>();
            if (child._parent == this && _children.IndexOf(child) < index) index--;
            if (child._parent != null) child._parent.HRemove(child);
            _children.Insert(Math.Clamp(index, 0, _children.Count), child);
            child._parent = this;
            child._logicalParent = null;
            LayoutVersion++;
        }

        internal void HRemove(VisualElement child)
        {
            if (_children == null || !_children.Contains(child)) return;
            var p = PanelOf;
            if (p != null && p.focusController.focusedElement is VisualElement f && (f == child || child.Contains(f))) p.focusController.SetFocus(null);
            _children.Remove(child);
            child._parent = null;
            child._logicalParent = null;
            LayoutVersion++;
        }

        /// <summary>This element and everything below it, depth first.</summary>
        internal static IEnumerable<VisualElement> Tree(VisualElement root)
        {
            var stack = new Stack<VisualElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                yield return e;
                if (e._children != null) for (int i = e._children.Count - 1; i >= 0; i--) stack.Push(e._children[i]);
            }
        }

        // --- state -------------------------------------------------------------------------------
        public bool visible
        {
            get => InheritedVisibility == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
        internal Visibility InheritedVisibility { get { for (var e = this; e != null; e = e._parent) if (e.inline._visibility.IsSet) return e.inline._visibility.value; return Visibility.Visible; } }
        internal WhiteSpace InheritedWhiteSpace { get { for (var e = this; e != null; e = e._parent) if (e.inline._whiteSpace.IsSet) return e.inline._whiteSpace.value; return WhiteSpace.Normal; } }
        internal float FontSize
        {
            get
            {
                var f = inline._fontSize;
                float parentSize = _parent?.FontSize ?? 12f;
                return Layout.L(f, parentSize, parentSize);
            }
        }
        /// <summary>Shown: attached, and neither it nor an ancestor has display None or is hidden.</summary>
        internal bool Shown
        {
            get
            {
                if (InheritedVisibility != Visibility.Visible) return false;
                for (var e = this; e != null; e = e._parent) if (e.inline._display.Or(DisplayStyle.Flex) == DisplayStyle.None) return false;
                return PanelOf != null;
            }
        }
        public bool enabledSelf => _enabledSelf;
        public bool enabledInHierarchy { get { for (var e = this; e != null; e = e._parent) if (!e._enabledSelf) return false; return true; } }
        /// <summary>
        /// Only the flag changes here; Unity also switches the element's disabled pseudo-state,
        /// which styles rely on.
        /// </summary>
        public void SetEnabled(bool value) => _enabledSelf = value;
        // A disabled element gets no pointer or key events, as in Unity.
        internal override bool Receives(EventBase e) => !e.needsEnabled || enabledInHierarchy;

        public override FocusController focusController => PanelOf?.focusController;

        // --- geometry ----------------------------------------------------------------------------
        /// <summary>The rectangle relative to the parent, from the stand-in's simple layout (NaN size when not on a panel).</summary>
        public Rect layout { get { var p = PanelOf; if (p == null) return new Rect(0f, 0f, float.NaN, float.NaN); p.EnsureLayout(); return _layout; } }
        /// <summary>The rectangle in panel coordinates (y down).</summary>
        public Rect worldBound { get { var p = PanelOf; if (p == null) return new Rect(0f, 0f, float.NaN, float.NaN); p.EnsureLayout(); return _world; } }
        /// <summary>
        /// Only the worldBound offset is applied, so scale, rotation and translate play no part,
        /// while Unity converts through the element's full world transform.
        /// </summary>
        public Vector2 WorldToLocal(Vector2 p) { var w = worldBound; return new Vector2(p.x - w.x, p.y - w.y); }
        public Vector2 LocalToWorld(Vector2 p) { var w = worldBound; return new Vector2(p.x + w.x, p.y + w.y); }
        public Rect WorldToLocal(Rect r) => new Rect(WorldToLocal(r.position), r.size);
        public Rect LocalToWorld(Rect r) => new Rect(LocalToWorld(r.position), r.size);
        public virtual bool Overlaps(Rect rectangle) => new Rect(0f, 0f, layout.width, layout.height).Overlaps(rectangle);
        /// <summary>The size of the element's own content (text, picture); the children are measured by the layout.</summary>
        internal virtual Vector2 MeasureOwn(float width) => Vector2.zero;

        public override string ToString() => $"{GetType().Name} {name}".TrimEnd();
    }

    /// <summary>
    /// Empty here; Unity's BindableElement has bindingPath and binding properties.
    /// </summary>
    public class BindableElement : VisualElement
    {
    }

    /// <summary>
    /// Empty here; Unity's TemplateContainer also exposes a templateId.
    /// </summary>
    public class TemplateContainer : BindableElement { }

    // --- queries ---------------------------------------------------------------------------------

    /// <summary>Q and Query look at the element itself, then everything below it, depth first.</summary>
    public static class UQueryExtensions
    {
        public static VisualElement Q(this VisualElement e, string name = null, params string[] classes) => e.Query<VisualElement>(name, classes).First();
        public static VisualElement Q(this VisualElement e, string name = null, string className = null) => e.Query<VisualElement>(name, className).First();
        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement => e.Query<T>(name, classes).First();
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement => e.Query<T>(name, className).First();
        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, params string[] classes) => e.Query<VisualElement>(name, classes);
        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null) => e.Query<VisualElement>(name, className);
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement => new UQueryBuilder<T>(e, name, classes);
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => new UQueryBuilder<T>(e, name, className == null ? null : new[] { className });
        public static UQueryBuilder<VisualElement> Query(this VisualElement e) => new UQueryBuilder<VisualElement>(e, null, null);
    }

    public struct UQueryBuilder<T> : IEnumerable<T> where T : VisualElement
    {
        readonly VisualElement _root;
        readonly List<Func<T, bool>> _tests;
        internal UQueryBuilder(VisualElement root, string name, string[] classes)
        {
            _root = root;
            _tests = new List<Func<T, bool>>();
            if (name != null) _tests.Add(e => e.name == name);
            if (classes != null) foreach (var c in classes) if (c != null) _tests.Add(e => e.ClassListContains(c));
        }
        public UQueryBuilder<T> Where(Func<T, bool> test) { _tests.Add(test); return this; }
        public UQueryBuilder<T> Name(string name) => Where(e => e.name == name);
        public UQueryBuilder<T> Class(string className) => Where(e => e.ClassListContains(className));
        public UQueryBuilder<T> Visible(bool visible) => Where(e => e.visible == visible);
        public UQueryBuilder<T> Build() => this;
        public IEnumerator<T> GetEnumerator()
        {
            if (_root == null) yield break;
            foreach (var e in VisualElement.Tree(_root))
            {
                if (e is not T t) continue;
                bool ok = true;
                foreach (var test in _tests) if (!test(t)) { ok = false; break; }
                if (ok) yield return t;
            }
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public T First() { foreach (var e in this) return e; return null; }
        public List<T> ToList() => new List<T>(this);
        public void ToList(List<T> results) => results.AddRange(this);
        public void ForEach(Action<T> action) { foreach (var e in ToList()) action(e); }
        public List<TR> ForEach<TR>(Func<T, TR> func) { var r = new List<TR>(); foreach (var e in ToList()) r.Add(func(e)); return r; }
    }
}
