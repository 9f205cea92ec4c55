// Plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): a small layout of its own, not a
// flexbox engine. The root is the screen; an absolute child sits at left/top (or right/bottom) of its
// parent, a relative child follows its previous siblings along the parent's flexDirection (column by
// default; flexGrow shares the room left, flexWrap starts new lines, justifyContent and alignItems
// place them); a size not set in the style is the content's (text: fontSize*0.6 per character by
// fontSize*1.3 per line), and stretches across a column or row unless alignment says otherwise.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    static class Layout
    {
        struct Edges { public float l, t, r, b; public float H => l + r; public float V => t + b; }

        /// <summary>A length in pixels (a percentage of the basis), or the fallback when unset or unknown.</summary>
        internal static float L(StyleLength v, float basis, float fallback = 0f)
        {
            if (!v.IsSet) return fallback;
            float f = v.value.Px(basis);
            return float.IsNaN(f) ? fallback : f;
        }
        static float L(Length v, float basis) { float f = v.Px(basis); return float.IsNaN(f) ? 0f : f; }
        internal static float F(StyleFloat v, float fallback = 0f) => v.IsSet ? v.value : fallback;
        static bool None(VisualElement e) => e.inline._display.Or(DisplayStyle.Flex) == DisplayStyle.None;
        static bool Absolute(VisualElement e) => e.inline._position.Or(Position.Relative) == Position.Absolute;
        static Edges Margin(InlineStyle s, float basis) => new Edges { l = L(s._marginLeft, basis), t = L(s._marginTop, basis), r = L(s._marginRight, basis), b = L(s._marginBottom, basis) };
        /// <summary>
        /// Only padding is taken in; border widths, which Unity also takes off the content box, are
        /// left out.
        /// </summary>
        static Edges Inner(InlineStyle s, float basis) => new Edges
        {
            l = L(s._paddingLeft, basis), t = L(s._paddingTop, basis), r = L(s._paddingRight, basis), b = L(s._paddingBottom, basis),
        };
        /// <summary>
        /// Only the minimum is applied: maxWidth and maxHeight are not read here, unlike Unity,
        /// which caps sizes at them.
        /// </summary>
        static float Clamp(float v, StyleLength min, float basis) => Mathf.Max(0f, Mathf.Max(v, L(min, basis, 0f)));
        static float W(VisualElement e, float v, float basis) => Clamp(v, e.inline._minWidth, basis);
        static float H(VisualElement e, float v, float basis) => Clamp(v, e.inline._minHeight, basis);

        internal static void Run(VisualElement root, Rect screen) => Place(root, screen, screen.position);

        // --- moving one element when only its offsets change (the rest of the layout stands) -----------

        /// <summary>The layout is current and the element is shown under a parent, so it can be moved alone.</summary>
        internal static bool CanShift(VisualElement e)
        {
            var p = e.PanelOf;
            if (p == null || !p.IsCurrent || e._parent == null) return false;
            for (var a = e; a != null; a = a._parent) if (None(a)) return false;
            return true;
        }

        static Rect ContentBox(VisualElement parent)
        {
            var r = parent._world; var inner = Inner(parent.inline, r.width);
            return new Rect(r.x + inner.l, r.y + inner.t, Mathf.Max(0f, r.width - inner.H), Mathf.Max(0f, r.height - inner.V));
        }

        /// <summary>A relative element's nudge from left/top/right/bottom.</summary>
        internal static Vector2 Offset(VisualElement e)
        {
            var s = e.inline; var cb = ContentBox(e._parent);
            return new Vector2(s._left.IsSet ? L(s._left, cb.width) : -L(s._right, cb.width),
                s._top.IsSet ? L(s._top, cb.height) : -L(s._bottom, cb.height));
        }

        /// <summary>After an offset change: an absolute element is placed again in its parent; a relative one moves by the change.</summary>
        internal static void Shift(VisualElement e, Vector2 before)
        {
            var parent = e._parent;
            if (Absolute(e)) { PlaceAbsolute(e, ContentBox(parent), parent._world.position); return; }
            var d = Offset(e) - before;
            if (d == Vector2.zero) return;
            e._layout.position += d;
            foreach (var x in VisualElement.Tree(e)) x._world.position += d;
        }

        static void Place(VisualElement e, Rect r, Vector2 parentOrigin)
        {
            e._world = r;
            e._layout = new Rect(r.x - parentOrigin.x, r.y - parentOrigin.y, r.width, r.height);
            if (e._children == null || e._children.Count == 0) return;
            var s = e.inline;
            var inner = Inner(s, r.width);
            var content = new Rect(r.x + inner.l, r.y + inner.t, Mathf.Max(0f, r.width - inner.H), Mathf.Max(0f, r.height - inner.V));
            var flow = new List<VisualElement>();
            foreach (var c in e._children)
            {
                if (None(c)) Hide(c, content.position, r.position);
                else if (Absolute(c)) PlaceAbsolute(c, content, r.position);
                else flow.Add(c);
            }
            if (flow.Count > 0) PlaceFlow(e, flow, content, r.position);
        }

        static void Hide(VisualElement e, Vector2 at, Vector2 parentOrigin)
        {
            e._world = new Rect(at.x, at.y, 0f, 0f);
            e._layout = new Rect(at.x - parentOrigin.x, at.y - parentOrigin.y, 0f, 0f);
            if (e._children != null) foreach (var c in e._children) Hide(c, at, at);
        }

        static void PlaceAbsolute(VisualElement c, Rect box, Vector2 origin)
        {
            var s = c.inline;
            var m = Margin(s, box.width);
            float l = L(s._left, box.width, float.NaN), r = L(s._right, box.width, float.NaN);
            float t = L(s._top, box.height, float.NaN), b = L(s._bottom, box.height, float.NaN);
            float w = L(s._width, box.width, float.NaN), h = L(s._height, box.height, float.NaN);
            if (float.IsNaN(w)) w = !float.IsNaN(l) && !float.IsNaN(r) ? box.width - l - r - m.H : Measure(c, box.width - (float.IsNaN(l) ? 0f : l) - m.H, box.height).x;
            w = W(c, w, box.width);
            if (float.IsNaN(h)) h = !float.IsNaN(t) && !float.IsNaN(b) ? box.height - t - b - m.V : Measure(c, w, box.height).y;
            h = H(c, h, box.height);
            float x = !float.IsNaN(l) ? box.x + l + m.l : !float.IsNaN(r) ? box.xMax - r - m.r - w : box.x + m.l;
            float y = !float.IsNaN(t) ? box.y + t + m.t : !float.IsNaN(b) ? box.yMax - b - m.b - h : box.y + m.t;
            Place(c, new Rect(x, y, w, h), origin);
        }

        static void PlaceFlow(VisualElement e, List<VisualElement> items, Rect cb, Vector2 origin)
        {
            var s = e.inline;
            var dir = s._flexDirection.Or(FlexDirection.Column);
            bool row = dir is FlexDirection.Row or FlexDirection.RowReverse, rev = dir is FlexDirection.RowReverse or FlexDirection.ColumnReverse;
            // WrapReverse counts as Wrap here, so lines still stack from the cross start, whereas
            // Unity stacks them from the cross end.
            bool wrap = s._flexWrap.Or(Wrap.NoWrap) != Wrap.NoWrap;
            float mainAvail = row ? cb.width : cb.height, crossAvail = row ? cb.height : cb.width;
            var alignItems = s._alignItems.Or(Align.Stretch);
            int n = items.Count;
            var main = new float[n]; var cross = new float[n]; var ms = new Edges[n]; var align = new Align[n]; var stretch = new bool[n];
            for (int i = 0; i < n; i++)
            {
                var c = items[i]; var cs = c.inline;
                var m = ms[i] = Margin(cs, cb.width);
                var a = cs._alignSelf.Or(Align.Auto);
                align[i] = a == Align.Auto ? alignItems : a;
                // flexBasis is not read: the starting main size is the set width or height, or
                // else the measured content, unlike Unity, which starts from flexBasis when it is
                // set.
                float w = L(cs._width, cb.width, float.NaN), h = L(cs._height, cb.height, float.NaN);
                if (row)
                {
                    if (float.IsNaN(w)) w = Measure(c, cb.width - m.H, cb.height).x;
                    w = W(c, w, cb.width);
                    stretch[i] = float.IsNaN(h) && align[i] == Align.Stretch;
                    if (float.IsNaN(h)) h = stretch[i] && !wrap ? crossAvail - m.V : Measure(c, w, cb.height).y;
                    h = H(c, h, cb.height);
                    main[i] = w; cross[i] = h;
                }
                else
                {
                    stretch[i] = float.IsNaN(w) && align[i] == Align.Stretch;
                    if (float.IsNaN(w)) w = stretch[i] && !wrap ? crossAvail - m.H : Measure(c, cb.width - m.H, cb.height).x;
                    w = W(c, w, cb.width);
                    if (float.IsNaN(h)) h = Measure(c, w, cb.height).y;
                    h = H(c, h, cb.height);
                    main[i] = h; cross[i] = w;
                }
            }

            float crossPos = 0f;
            int start = 0;
            while (start < n)
            {
                // One line: all of them, or (wrapping) as many as fit.
                int end = start; float used = 0f;
                while (end < n)
                {
                    float outer = main[end] + (row ? ms[end].H : ms[end].V);
                    if (wrap && end > start && used + outer > mainAvail) break;
                    used += outer; end++;
                }
                float free = mainAvail - used, grow = 0f;
                for (int i = start; i < end; i++) grow += F(items[i].inline._flexGrow);
                // Only spare room is shared out; when items overflow, nothing shrinks, since
                // flexShrink is not read here, whereas Unity shrinks items by it (1 by default).
                if (free > 0f && grow > 0f)
                {
                    for (int i = start; i < end; i++) main[i] += free * F(items[i].inline._flexGrow) / grow;
                    free = 0f;
                }
                float lineCross = wrap ? 0f : crossAvail;
                if (wrap) for (int i = start; i < end; i++) lineCross = Mathf.Max(lineCross, cross[i] + (row ? ms[i].V : ms[i].H));
                int count = end - start;
                float pos = 0f, gap = 0f;
                switch (s._justifyContent.Or(Justify.FlexStart))
                {
                    case Justify.FlexEnd: pos = free; break;
                    case Justify.Center: pos = free / 2f; break;
                    case Justify.SpaceBetween: if (count > 1 && free > 0f) gap = free / (count - 1); break;
                    case Justify.SpaceAround: if (free > 0f) { gap = free / count; pos = gap / 2f; } break;
                    case Justify.SpaceEvenly: if (free > 0f) { gap = free / (count + 1); pos = gap; } break;
                }
                for (int i = start; i < end; i++)
                {
                    var c = items[i]; var cs = c.inline; var m = ms[i];
                    float before = row ? m.l : m.t, after = row ? m.r : m.b, cBefore = row ? m.t : m.l, cAfter = row ? m.b : m.r;
                    if (wrap && stretch[i]) cross[i] = Mathf.Max(0f, lineCross - cBefore - cAfter);
                    float mainAt = pos + before;
                    float crossAt = align[i] switch
                    {
                        Align.Center => (lineCross - cross[i] - cBefore - cAfter) / 2f + cBefore,
                        Align.FlexEnd => lineCross - cross[i] - cAfter,
                        _ => cBefore,
                    };
                    float drawAt = rev ? mainAvail - mainAt - main[i] : mainAt;
                    float w = row ? main[i] : cross[i], h = row ? cross[i] : main[i];
                    float x = cb.x + (row ? drawAt : crossPos + crossAt), y = cb.y + (row ? crossPos + crossAt : drawAt);
                    // A relative element is nudged by its left/top (or right/bottom).
                    x += cs._left.IsSet ? L(cs._left, cb.width) : -L(cs._right, cb.width);
                    y += cs._top.IsSet ? L(cs._top, cb.height) : -L(cs._bottom, cb.height);
                    Place(c, new Rect(x, y, w, h), origin);
                    pos = mainAt + main[i] + after + gap;
                }
                // Lines follow each other from the cross start; alignContent, which Unity reads to
                // place or stretch the lines, is not used here.
                crossPos += lineCross;
                start = end;
            }
        }

        /// <summary>The size an element asks for (border box): its style's size, else its content's, within availW.</summary>
        internal static Vector2 Measure(VisualElement e, float availW, float availH)
        {
            var s = e.inline;
            var inner = Inner(s, availW);
            float w = L(s._width, availW, float.NaN), h = L(s._height, availH, float.NaN);
            if (float.IsNaN(w) || float.IsNaN(h))
            {
                float innerW = (float.IsNaN(w) ? availW : w) - inner.H;
                var own = e.MeasureOwn(innerW);
                var kids = MeasureChildren(e, innerW, availH - inner.V);
                if (float.IsNaN(w)) w = Mathf.Max(own.x, kids.x) + inner.H;
                if (float.IsNaN(h)) h = Mathf.Max(own.y, kids.y) + inner.V;
            }
            return new Vector2(W(e, w, availW), H(e, h, availH));
        }

        static Vector2 MeasureChildren(VisualElement e, float availW, float availH)
        {
            if (e._children == null) return Vector2.zero;
            var s = e.inline;
            var dir = s._flexDirection.Or(FlexDirection.Column);
            bool row = dir is FlexDirection.Row or FlexDirection.RowReverse;
            bool wrap = s._flexWrap.Or(Wrap.NoWrap) != Wrap.NoWrap;
            float limit = row ? availW : availH;
            float lineMain = 0f, lineCross = 0f, maxMain = 0f, total = 0f;
            foreach (var c in e._children)
            {
                if (None(c) || Absolute(c)) continue;
                var m = Margin(c.inline, availW);
                var sz = Measure(c, availW - m.H, availH);
                float main = row ? sz.x + m.H : sz.y + m.V, cross = row ? sz.y + m.V : sz.x + m.H;
                if (wrap && lineMain > 0f && lineMain + main > limit)
                {
                    total += lineCross; maxMain = Mathf.Max(maxMain, lineMain);
                    lineMain = 0f; lineCross = 0f;
                }
                lineMain += main; lineCross = Mathf.Max(lineCross, cross);
            }
            total += lineCross; maxMain = Mathf.Max(maxMain, lineMain);
            return row ? new Vector2(maxMain, total) : new Vector2(total, maxMain);
        }

        /// <summary>Text at fontSize*0.6 per character and fontSize*1.3 per line, wrapped to the width when white-space allows.</summary>
        internal static Vector2 MeasureText(VisualElement e, string text, float availW)
        {
            if (string.IsNullOrEmpty(text)) return Vector2.zero;
            float fs = e.FontSize, cw = fs * 0.6f, lh = fs * 1.3f;
            bool wraps = e.InheritedWhiteSpace is WhiteSpace.Normal or WhiteSpace.PreWrap && availW > 0f && !float.IsNaN(availW);
            float width = 0f; int lines = 0;
            foreach (var line in text.Split('\n'))
            {
                float lw = line.Length * cw;
                int n = wraps && lw > availW ? Mathf.CeilToInt(lw / availW) : 1;
                lines += n;
                width = Mathf.Max(width, n > 1 ? availW : lw);
            }
            return new Vector2(width, lines * lh);
        }

        /// <summary>The topmost shown element with pickingMode Position under the point; overflow Hidden clips.</summary>
        internal static VisualElement Pick(VisualElement e, Vector2 p)
        {
            if (None(e) || (e.inline._visibility.IsSet && e.inline._visibility.value == Visibility.Hidden)) return null;
            bool inside = e._world.Contains(p);
            if (!inside && e.inline._overflow.Or(Overflow.Visible) == Overflow.Hidden) return null;
            VisualElement found = null;
            if (e._children != null)
                for (int i = e._children.Count - 1; i >= 0 && found == null; i--)
                    found = Pick(e._children[i], p);
            if (inside && e.pickingMode == PickingMode.Position) found ??= e;
            return found;
        }
    }
}
