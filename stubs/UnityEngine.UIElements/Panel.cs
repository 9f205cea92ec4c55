// Plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): panels, UIDocument and its assets,
// the world/screen to panel conversions, the player's clicks and keys (there are no devices), and the
// text form of the screen that ScreenCapture writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine.UIElements
{
    public enum ContextType { Player, Editor }

    public interface IPanel
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
        ContextType contextType { get; }
        float scaledPixelsPerPoint { get; }
        /// <summary>The topmost shown element with pickingMode Position at the point (panel coordinates, y down), or null.</summary>
        VisualElement Pick(Vector2 point);
        VisualElement PickAll(Vector2 point, List<VisualElement> picked);
    }

    /// <summary>A panel the size of the screen; its root is laid out again whenever something has changed.</summary>
    public sealed class Panel : IPanel
    {
        int _laidOut = -1;
        internal VisualElement hovered;
        public VisualElement visualTree { get; }
        public FocusController focusController { get; } = new FocusController();
        public ContextType contextType => ContextType.Player;
        public float scaledPixelsPerPoint => 1f;
        public Panel() : this(null) { }
        public Panel(VisualElement root)
        {
            visualTree = root ?? new VisualElement { name = "panel-root" };
            visualTree.RemoveFromHierarchy();
            visualTree._ownPanel = this;
        }
        internal bool IsCurrent => _laidOut == VisualElement.LayoutVersion;
        internal void EnsureLayout()
        {
            if (_laidOut == VisualElement.LayoutVersion) return;
            _laidOut = VisualElement.LayoutVersion;
            Layout.Run(visualTree, new Rect(0f, 0f, Screen.width, Screen.height));
        }
        public VisualElement Pick(Vector2 point) { EnsureLayout(); return Layout.Pick(visualTree, point); }
        public VisualElement PickAll(Vector2 point, List<VisualElement> picked)
        {
            EnsureLayout();
            picked?.Clear();
            return Layout.Pick(visualTree, point, picked ?? new List<VisualElement>());
        }

        /// <summary>The panel's frame (UIDocument.Update calls it): lay out, send GeometryChangedEvent, run scheduled items.</summary>
        public void Tick()
        {
            EnsureLayout();
            var all = VisualElement.Tree(visualTree).ToList();
            foreach (var e in all)
            {
                if (e._layout == e._lastGeometry || !e.Listens(typeof(GeometryChangedEvent))) continue;
                var old = e._lastGeometry;
                e._lastGeometry = e._layout;
                using var evt = GeometryChangedEvent.GetPooled(old, e._layout);
                e.SendEvent(evt);
            }
            long now = ScheduledItem.Now;
            foreach (var e in all)
            {
                if (e._scheduled == null || e._scheduled.Count == 0) continue;
                foreach (var item in e._scheduled.ToArray())
                    if (e.PanelOf == this && !item.Tick(now)) e._scheduled.Remove(item);
            }
        }
    }

    public class StyleSheet : Object { }
    public class ThemeStyleSheet : StyleSheet { }
    public enum PanelScaleMode { ConstantPixelSize, ConstantPhysicalSize, ScaleWithScreenSize }
    public enum PanelScreenMatchMode { MatchWidthOrHeight, Shrink, Expand }

    /// <summary>The panel's settings; they hold values only (the panel is always the screen's size).</summary>
    public class PanelSettings : Object
    {
        public ThemeStyleSheet themeStyleSheet;
        public PanelScaleMode scaleMode = PanelScaleMode.ConstantPixelSize;
        public float scale = 1f;
        public Vector2Int referenceResolution = new Vector2Int(1200, 800);
        public PanelScreenMatchMode screenMatchMode = PanelScreenMatchMode.MatchWidthOrHeight;
        public float match;
        public float sortingOrder;
        public int targetDisplay;
        public bool clearColor;
        public Color colorClearValue = Color.clear;
    }

    /// <summary>A UI layout asset. Here it may carry code that builds its elements into a target.</summary>
    public class VisualTreeAsset : Object
    {
        readonly Action<VisualElement> _build;
        public VisualTreeAsset() { }
        public VisualTreeAsset(Action<VisualElement> build) { _build = build; }
        public TemplateContainer Instantiate() { var t = new TemplateContainer(name); _build?.Invoke(t); return t; }
        public TemplateContainer CloneTree() => Instantiate();
        public void CloneTree(VisualElement target) { if (target != null) _build?.Invoke(target); }
    }

    /// <summary>One panel per document; its root (rootVisualElement) is the panel root, the screen's size, from Awake on.</summary>
    public class UIDocument : MonoBehaviour
    {
        [SerializeField] PanelSettings m_PanelSettings;
        [SerializeField] VisualTreeAsset sourceAsset;
        [SerializeField] float m_SortingOrder;
        Panel _panel;

        public PanelSettings panelSettings { get => m_PanelSettings; set => m_PanelSettings = value; }
        public float sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public UIDocument parentUI => null;
        public IPanel runtimePanel => Root().panel;
        public VisualElement rootVisualElement => Root();
        /// <summary>Setting another asset rebuilds the root's content from it.</summary>
        public VisualTreeAsset visualTreeAsset
        {
            get => sourceAsset;
            set
            {
                if (ReferenceEquals(sourceAsset, value)) return;
                sourceAsset = value;
                if (_panel == null) return;
                _panel.visualTree.Clear();
                sourceAsset?.CloneTree(_panel.visualTree);
            }
        }

        VisualElement Root()
        {
            if (_panel == null)
            {
                var root = new TemplateContainer { name = (gameObject != null ? gameObject.name : "UIDocument") + "-container", pickingMode = PickingMode.Ignore };
                _panel = new Panel(root);
                sourceAsset?.CloneTree(root);
            }
            return _panel.visualTree;
        }

        void Awake() => Root();
        void Update() => _panel?.Tick();

        // --- the screen as text (ScreenCapture) ------------------------------------------------------

        internal static string DescribeScreen()
        {
            var docs = FindObjectsByType<UIDocument>(FindObjectsSortMode.InstanceID).Where(d => d.enabled).OrderBy(d => d.sortingOrder).ToList();
            var sb = new StringBuilder();
            sb.AppendLine(Invariant($"Screen {Screen.width}x{Screen.height} at {Time.time:0.00} s (frame {Time.frameCount}): {docs.Count} UI document(s)"));
            foreach (var d in docs)
            {
                sb.AppendLine(Invariant($"== UIDocument {d.name} (sortingOrder {d.sortingOrder})"));
                var root = d.rootVisualElement;
                d._panel.EnsureLayout();
                Write(root, 0, sb, d._panel.focusController.focusedElement as VisualElement);
            }
            return sb.ToString();
        }

        static string Invariant(FormattableString s) => s.ToString(CultureInfo.InvariantCulture);

        // Elements wholly outside a clipping ancestor (a scroll view's viewport) are counted, not listed.
        static void Write(VisualElement e, int depth, StringBuilder sb, VisualElement focused, Rect? clip = null)
        {
            var s = e.inline;
            if (s._display.Or(DisplayStyle.Flex) == DisplayStyle.None || s._visibility.Or(Visibility.Visible) == Visibility.Hidden) return;
            if (!e.builtIn)
            {
                sb.Append(' ', depth * 2).Append(Line(e));
                if (e == focused) sb.Append(" (focused)");
                sb.AppendLine();
            }
            if (s._overflow.Or(Overflow.Visible) == Overflow.Hidden) clip = Intersect(clip, e._world);
            int inner = e.builtIn ? depth : depth + 1, outside = 0;
            if (e._children != null)
                foreach (var c in e._children)
                {
                    var r = c._world;
                    if (clip is Rect k && (r.xMin >= k.xMax || r.xMax <= k.xMin || r.yMin >= k.yMax || r.yMax <= k.yMin)) outside++;
                    else Write(c, inner, sb, focused, clip);
                }
            if (outside > 0) sb.Append(' ', inner * 2).AppendLine($"({outside} more out of view)");
        }

        static Rect Intersect(Rect? a, Rect b) => a is Rect r
            ? Rect.MinMaxRect(Mathf.Max(r.xMin, b.xMin), Mathf.Max(r.yMin, b.yMin), Mathf.Min(r.xMax, b.xMax), Mathf.Min(r.yMax, b.yMax)) : b;

        static string Q(string text) => "\"" + (text ?? "").Replace("\n", "\\n") + "\"";
        static string Tex(Texture t) => string.IsNullOrEmpty(t.name) ? $"{t.width}x{t.height}" : $"{t.name} {t.width}x{t.height}";
        static string Num(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>type #name .classes, then what it shows: "text", "label" = value, image:..., bg:...</summary>
        internal static string Line(VisualElement e)
        {
            var sb = new StringBuilder(e.GetType().Name);
            if (!string.IsNullOrEmpty(e.name)) sb.Append(" #").Append(e.name);
            foreach (var c in e.GetClasses()) sb.Append(" .").Append(c);
            string Label(string l) => string.IsNullOrEmpty(l) ? "" : " " + Q(l);
            switch (e)
            {
                case TextField f: sb.Append(Label(f.label)).Append(" = ").Append(Q(f.Shown)); if (f.isReadOnly) sb.Append(" (read-only)"); break;
                case Toggle t: sb.Append(Label(t.label)).Append(Label(t.text)).Append(t.value ? " = [x]" : " = [ ]"); break;
                case Slider sl: sb.Append(Label(sl.label)).Append($" = {Num(sl.value)} ({Num(sl.lowValue)}..{Num(sl.highValue)})"); break;
                case TextElement te: if (te.text.Length > 0) sb.Append(' ').Append(Q(te.text)); break;
                case Image im: if (im.image != null) sb.Append(" image:").Append(Tex(im.image)); break;
            }
            var bg = e.inline._backgroundImage;
            if (bg.IsSet && bg.value.texture != null) sb.Append(" bg:").Append(Tex(bg.value.texture));
            if (!e.enabledSelf) sb.Append(" (disabled)");
            return sb.ToString();
        }
    }

    public static class RuntimePanelUtils
    {
        static Vector2 Scale(IPanel panel)
        {
            var r = panel?.visualTree?.worldBound ?? default;
            return r.width > 0f && r.height > 0f ? new Vector2(r.width / Screen.width, r.height / Screen.height) : Vector2.one;
        }
        /// <summary>A screen position already measured from the top (as UI Toolkit takes it), scaled to the panel.</summary>
        public static Vector2 ScreenToPanel(IPanel panel, Vector2 screenPosition)
        {
            var s = Scale(panel);
            return new Vector2(screenPosition.x * s.x, screenPosition.y * s.y);
        }
        /// <summary>The camera's screen point, flipped to y down and scaled to the panel.</summary>
        public static Vector2 CameraTransformWorldToPanel(IPanel panel, Vector3 worldPosition, Camera camera)
        {
            var p = camera.WorldToScreenPoint(worldPosition);
            return ScreenToPanel(panel, new Vector2(p.x, Screen.height - p.y));
        }
        public static Rect CameraTransformWorldToPanelRect(IPanel panel, Vector3 worldPosition, Vector2 worldSize, Camera camera)
        {
            var a = CameraTransformWorldToPanel(panel, worldPosition, camera);
            var b = CameraTransformWorldToPanel(panel, worldPosition + new Vector3(worldSize.x, worldSize.y, 0f), camera);
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }
    }

    /// <summary>
    /// Not in Unity: what the player's mouse and keyboard would do, since the stand-in has no devices.
    /// Click focuses, then sends PointerDown, MouseDown, PointerUp, MouseUp (ContextClick for the right
    /// button) and ClickEvent, all at the element's centre.
    /// </summary>
    public static class UIInput
    {
        /// <summary>Shown on a panel, and enabled: what a player could click.</summary>
        public static bool CanClick(VisualElement e) => e != null && e.Shown && e.enabledInHierarchy;

        /// <summary>Clicks the element at its centre (0 left, 1 right, 2 middle); false when it can't be clicked.</summary>
        public static bool Click(this VisualElement element, int button = 0)
        {
            if (!CanClick(element)) return false;
            Press(element, element.worldBound.center, button);
            return true;
        }

        /// <summary>Clicks whatever Pick finds at the point (panel coordinates); returns it, or null.</summary>
        public static VisualElement ClickAt(IPanel panel, Vector2 position, int button = 0)
        {
            var hit = panel?.Pick(position);
            if (hit != null && hit.enabledInHierarchy) Press(hit, position, button);
            return hit;
        }

        static void Press(VisualElement target, Vector2 at, int button)
        {
            Hover(target.panel, at);
            VisualElement f = target;
            while (f != null && !f.canGrabFocus) f = f.hierarchy.parent;
            if (f != null) f.Focus(); else target.focusController?.SetFocus(null);
            Send(target, PointerDownEvent.GetPooled(at, button));
            Send(target, MouseDownEvent.GetPooled(at, button));
            Send(target, PointerUpEvent.GetPooled(at, button));
            Send(target, MouseUpEvent.GetPooled(at, button));
            if (button == 1) Send(target, ContextClickEvent.GetPooled(at, button));
            Send(target, ClickEvent.GetPooled(at, button));
        }

        static void Send(VisualElement target, EventBase e) { using (e) target.SendEvent(e); }

        /// <summary>Moves the pointer to the point: PointerMove/MouseMove to what is under it, Enter/Leave as it changes.</summary>
        public static VisualElement Hover(IPanel panel, Vector2 position)
        {
            if (panel is not Panel p) return null;
            var hit = p.Pick(position);
            var old = p.hovered;
            if (old != hit)
            {
                var now = Chain(hit);
                foreach (var e in Chain(old))
                    if (!now.Contains(e)) { Send(e, PointerLeaveEvent.GetPooled(position, -1)); Send(e, MouseLeaveEvent.GetPooled(position, -1)); }
                var before = Chain(old);
                for (int i = now.Count - 1; i >= 0; i--)
                    if (!before.Contains(now[i])) { Send(now[i], PointerEnterEvent.GetPooled(position, -1)); Send(now[i], MouseEnterEvent.GetPooled(position, -1)); }
                p.hovered = hit;
            }
            if (hit != null) { Send(hit, PointerMoveEvent.GetPooled(position, -1)); Send(hit, MouseMoveEvent.GetPooled(position, -1)); }
            return hit;
        }

        static List<VisualElement> Chain(VisualElement e)
        {
            var list = new List<VisualElement>();
            for (; e != null; e = e.hierarchy.parent) list.Add(e);
            return list;
        }

        /// <summary>A key press (KeyDown then KeyUp) sent to the element; Return/KeypadEnter also submit, Escape cancels.</summary>
        public static void PressKey(this VisualElement target, KeyCode key, char character = '\0', EventModifiers modifiers = EventModifiers.None)
        {
            if (target == null) return;
            if (character == '\0') character = CharFor(key);
            Send(target, KeyDownEvent.GetPooled(character, key, modifiers));
            Send(target, KeyUpEvent.GetPooled(character, key, modifiers));
            if (key is KeyCode.Return or KeyCode.KeypadEnter) Send(target, NavigationSubmitEvent.GetPooled());
            if (key == KeyCode.Escape) Send(target, NavigationCancelEvent.GetPooled());
        }

        /// <summary>A key press sent to the panel's focused element (else its root).</summary>
        public static void PressKey(IPanel panel, KeyCode key, char character = '\0')
            => PressKey(panel?.focusController.focusedElement as VisualElement ?? panel?.visualTree, key, character);

        /// <summary>Focuses the element and types the text into it one key at a time.</summary>
        public static void Type(this VisualElement target, string text)
        {
            if (target == null || text == null) return;
            target.Focus();
            foreach (char c in text) PressKey(target, KeyFor(c), c);
        }

        /// <summary>A mouse wheel turn over the element's centre (positive scrolls down).</summary>
        public static void Scroll(this VisualElement target, float deltaY)
        {
            if (!CanClick(target)) return;
            Send(target, WheelEvent.GetPooled(new Vector3(0f, deltaY, 0f), target.worldBound.center));
        }

        static char CharFor(KeyCode k) => k switch
        {
            KeyCode.Return or KeyCode.KeypadEnter => '\n',
            KeyCode.Tab => '\t',
            KeyCode.Space => ' ',
            >= KeyCode.A and <= KeyCode.Z => (char)k,
            >= KeyCode.Alpha0 and <= KeyCode.Alpha9 => (char)k,
            _ => '\0',
        };

        static KeyCode KeyFor(char c) => c switch
        {
            '\n' => KeyCode.Return,
            '\t' => KeyCode.Tab,
            ' ' => KeyCode.Space,
            >= 'a' and <= 'z' => (KeyCode)c,
            >= 'A' and <= 'Z' => (KeyCode)char.ToLowerInvariant(c),
            >= '0' and <= '9' => (KeyCode)c,
            _ => KeyCode.None,
        };
    }
}
