// Plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): panels, UIDocument,
// the world/screen to panel conversions, the player's clicks and keys (there are no devices), and the
// text form of the screen that ScreenCapture writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine.UIElements
{
    public interface IPanel
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
        /// <summary>The topmost shown element with pickingMode Position at the point (panel coordinates, y down), or null.</summary>
        VisualElement Pick(Vector2 point);
    }

    /// <summary>A panel the size of the screen; its root is laid out again whenever something has changed.</summary>
    public sealed class Panel : IPanel
    {
        int _laidOut = -1;
        public VisualElement visualTree { get; }
        public FocusController focusController { get; } = new FocusController();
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

        /// <summary>The panel's frame (UIDocument.Update calls it): lay out.</summary>
        public void Tick() => EnsureLayout();
    }

    /// <summary>One panel per document; its root (rootVisualElement) is the panel root, the screen's size, from Awake on.</summary>
    public class UIDocument : MonoBehaviour
    {
        [SerializeField] float m_SortingOrder;
        Panel _panel;

        public float sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public VisualElement rootVisualElement => Root();

        VisualElement Root()
        {
            if (_panel == null)
            {
                var root = new TemplateContainer { name = (gameObject != null ? gameObject.name : "UIDocument") + "-container", pickingMode = PickingMode.Ignore };
                _panel = new Panel(root);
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
    }

    /// <summary>
    /// Not in Unity: what the player's mouse and keyboard would do, since the stand-in has no devices.
    /// Click focuses, then sends PointerDown and ClickEvent at the element's centre.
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
            VisualElement f = target;
            while (f != null && !f.canGrabFocus) f = f.hierarchy.parent;
            if (f != null) f.Focus(); else target.focusController?.SetFocus(null);
            Send(target, PointerDownEvent.GetPooled(at, button));
            Send(target, ClickEvent.GetPooled(at, button));
        }

        static void Send(VisualElement target, EventBase e) { using (e) target.SendEvent(e); }

        /// <summary>A key press (KeyDown) sent to the element.</summary>
        public static void PressKey(this VisualElement target, KeyCode key, char character = '\0')
        {
            if (target == null) return;
            if (character == '\0') character = CharFor(key);
            Send(target, KeyDownEvent.GetPooled(character, key));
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
