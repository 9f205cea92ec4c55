// Plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): inline styles and their values.
// A style value is either unset (keyword Null), a keyword (Auto, None, Initial) or a value.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
    public enum LengthUnit { Pixel, Percent }
    public enum DisplayStyle { Flex, None }
    public enum Position { Relative, Absolute }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum Wrap { NoWrap, Wrap, WrapReverse }
    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround, SpaceEvenly }
    public enum Visibility { Visible, Hidden }
    public enum Overflow { Visible, Hidden }
    public enum WhiteSpace { Normal, NoWrap, Pre, PreWrap }

    public struct Length : IEquatable<Length>
    {
        byte _keyword; // 1 auto, 2 none
        public float value { get; set; }
        public LengthUnit unit { get; set; }
        public Length(float value) : this(value, LengthUnit.Pixel) { }
        public Length(float value, LengthUnit unit) { this.value = value; this.unit = unit; _keyword = 0; }
        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static Length Auto() => new Length { _keyword = 1 };
        public static Length None() => new Length { _keyword = 2 };
        public static implicit operator Length(float value) => new Length(value);
        public bool Equals(Length o) => value.Equals(o.value) && unit == o.unit && _keyword == o._keyword;
        public override bool Equals(object o) => o is Length l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(value, unit);
        public static bool operator ==(Length a, Length b) => a.Equals(b);
        public static bool operator !=(Length a, Length b) => !a.Equals(b);
        public override string ToString() => _keyword == 1 ? "auto" : _keyword == 2 ? "none" : unit == LengthUnit.Percent ? $"{value}%" : $"{value}px";
        /// <summary>Pixels, with a percentage taken of the basis; NaN for auto and none.</summary>
        internal float Px(float basis) => _keyword != 0 ? float.NaN : unit == LengthUnit.Percent ? basis * value / 100f : value;
    }

    /// <summary>A background picture: a texture (sprites and vector images are not stood in).</summary>
    public struct Background : IEquatable<Background>
    {
        public Texture2D texture { get; set; }
        public static Background FromTexture2D(Texture2D t) => new Background { texture = t };
        public static implicit operator Background(Texture2D t) => FromTexture2D(t);
        public bool Equals(Background o) => ReferenceEquals(texture, o.texture);
        public override bool Equals(object o) => o is Background b && Equals(b);
        public override int GetHashCode() => texture?.GetHashCode() ?? 0;
    }

    public interface IStyleValue<T>
    {
        T value { get; set; }
        StyleKeyword keyword { get; set; }
    }

    // The style value types: `set` is false while unset, so default(...) means keyword Null.
    public struct StyleLength : IStyleValue<Length>, IEquatable<StyleLength>
    {
        /// <summary>
        /// The default struct's keyword reads Null here because _set starts false, while in Unity a
        /// default style value's keyword reads Undefined, the enum's zero value.
        /// </summary>
        Length _v; StyleKeyword _k; bool _set;
        public StyleLength(Length v) { _v = v; _k = StyleKeyword.Undefined; _set = true; }
        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(StyleKeyword k) { _v = default; _k = k; _set = k != StyleKeyword.Null; }
        public Length value { get => _v; set => this = new StyleLength(value); }
        /// <summary>
        /// Setting keyword rebuilds the struct, so the stored value goes back to its default, and
        /// setting Null makes the value unset again. Unity's keyword setter changes only the
        /// keyword and keeps the value. The same holds for the keyword setters of the other style
        /// value types below.
        /// </summary>
        public StyleKeyword keyword { get => _set ? _k : StyleKeyword.Null; set => this = new StyleLength(value); }
        internal bool IsSet => _set && _k == StyleKeyword.Undefined;
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);
        public bool Equals(StyleLength o) => keyword == o.keyword && _v == o._v;
        public override bool Equals(object o) => o is StyleLength s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(_v, keyword);
        public static bool operator ==(StyleLength a, StyleLength b) => a.Equals(b);
        public static bool operator !=(StyleLength a, StyleLength b) => !a.Equals(b);
        public override string ToString() => IsSet ? _v.ToString() : keyword.ToString();
    }

    public struct StyleFloat : IStyleValue<float>, IEquatable<StyleFloat>
    {
        float _v; StyleKeyword _k; bool _set;
        public StyleFloat(float v) { _v = v; _k = StyleKeyword.Undefined; _set = true; }
        public StyleFloat(StyleKeyword k) { _v = 0f; _k = k; _set = k != StyleKeyword.Null; }
        public float value { get => _v; set => this = new StyleFloat(value); }
        public StyleKeyword keyword { get => _set ? _k : StyleKeyword.Null; set => this = new StyleFloat(value); }
        internal bool IsSet => _set && _k == StyleKeyword.Undefined;
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public static implicit operator StyleFloat(StyleKeyword k) => new StyleFloat(k);
        public bool Equals(StyleFloat o) => keyword == o.keyword && _v.Equals(o._v);
        public override bool Equals(object o) => o is StyleFloat s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(_v, keyword);
        public static bool operator ==(StyleFloat a, StyleFloat b) => a.Equals(b);
        public static bool operator !=(StyleFloat a, StyleFloat b) => !a.Equals(b);
        public override string ToString() => IsSet ? _v.ToString() : keyword.ToString();
    }

    public struct StyleColor : IStyleValue<Color>, IEquatable<StyleColor>
    {
        Color _v; StyleKeyword _k; bool _set;
        public StyleColor(Color v) { _v = v; _k = StyleKeyword.Undefined; _set = true; }
        public StyleColor(StyleKeyword k) { _v = default; _k = k; _set = k != StyleKeyword.Null; }
        public Color value { get => _v; set => this = new StyleColor(value); }
        public StyleKeyword keyword { get => _set ? _k : StyleKeyword.Null; set => this = new StyleColor(value); }
        internal bool IsSet => _set && _k == StyleKeyword.Undefined;
        public static implicit operator StyleColor(Color v) => new StyleColor(v);
        public static implicit operator StyleColor(StyleKeyword k) => new StyleColor(k);
        public bool Equals(StyleColor o) => keyword == o.keyword && _v == o._v;
        public override bool Equals(object o) => o is StyleColor s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(_v, keyword);
        public static bool operator ==(StyleColor a, StyleColor b) => a.Equals(b);
        public static bool operator !=(StyleColor a, StyleColor b) => !a.Equals(b);
        public override string ToString() => IsSet ? _v.ToString() : keyword.ToString();
    }

    public struct StyleEnum<T> : IStyleValue<T>, IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        T _v; StyleKeyword _k; bool _set;
        public StyleEnum(T v) { _v = v; _k = StyleKeyword.Undefined; _set = true; }
        public StyleEnum(StyleKeyword k) { _v = default; _k = k; _set = k != StyleKeyword.Null; }
        public T value { get => _v; set => this = new StyleEnum<T>(value); }
        public StyleKeyword keyword { get => _set ? _k : StyleKeyword.Null; set => this = new StyleEnum<T>(value); }
        internal bool IsSet => _set && _k == StyleKeyword.Undefined;
        internal T Or(T fallback) => IsSet ? _v : fallback;
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static implicit operator StyleEnum<T>(StyleKeyword k) => new StyleEnum<T>(k);
        public bool Equals(StyleEnum<T> o) => keyword == o.keyword && EqualityComparer<T>.Default.Equals(_v, o._v);
        public override bool Equals(object o) => o is StyleEnum<T> s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(_v, keyword);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.Equals(b);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !a.Equals(b);
        public override string ToString() => IsSet ? _v.ToString() : keyword.ToString();
    }

    public struct StyleBackground : IStyleValue<Background>, IEquatable<StyleBackground>
    {
        Background _v; StyleKeyword _k; bool _set;
        public StyleBackground(Background v) { _v = v; _k = StyleKeyword.Undefined; _set = true; }
        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }
        public StyleBackground(StyleKeyword k) { _v = default; _k = k; _set = k != StyleKeyword.Null; }
        public Background value { get => _v; set => this = new StyleBackground(value); }
        public StyleKeyword keyword { get => _set ? _k : StyleKeyword.Null; set => this = new StyleBackground(value); }
        internal bool IsSet => _set && _k == StyleKeyword.Undefined;
        public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
        public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);
        public static implicit operator StyleBackground(StyleKeyword k) => new StyleBackground(k);
        public bool Equals(StyleBackground o) => keyword == o.keyword && _v.Equals(o._v);
        public override bool Equals(object o) => o is StyleBackground s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(_v, keyword);
        public static bool operator ==(StyleBackground a, StyleBackground b) => a.Equals(b);
        public static bool operator !=(StyleBackground a, StyleBackground b) => !a.Equals(b);
    }

    /// <summary>The element's inline style: what the code set on it (there are no style sheets here).</summary>
    public interface IStyle
    {
        /// <summary>
        /// Only these properties exist here. Unity's IStyle also has others, such as flexShrink,
        /// flexBasis, maxWidth, maxHeight, border widths and colours, and font settings, so code
        /// that uses them cannot be run against this stub.
        /// </summary>
        StyleEnum<Align> alignItems { get; set; }
        StyleEnum<Align> alignSelf { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleLength borderBottomLeftRadius { get; set; }
        StyleLength borderBottomRightRadius { get; set; }
        StyleLength borderTopLeftRadius { get; set; }
        StyleLength borderTopRightRadius { get; set; }
        StyleLength bottom { get; set; }
        StyleLength left { get; set; }
        StyleLength right { get; set; }
        StyleLength top { get; set; }
        StyleColor color { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleEnum<Wrap> flexWrap { get; set; }
        StyleLength fontSize { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength minWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleFloat opacity { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
    }

    /// <summary>
    /// Holds the values; a change that can move things marks every panel's layout stale, except an
    /// offset (left, top, right, bottom), which moves only that element when the layout is current.
    /// </summary>
    sealed class InlineStyle : IStyle
    {
        readonly VisualElement _owner;
        internal InlineStyle(VisualElement owner) { _owner = owner; }
        void O<T>(ref T field, T value) where T : IEquatable<T>
        {
            if (field.Equals(value)) return;
            var before = Layout.CanShift(_owner) ? Layout.Offset(_owner) : (Vector2?)null;
            field = value;
            if (before == null) VisualElement.LayoutVersion++;
            else Layout.Shift(_owner, before.Value);
        }
        void S<T>(ref T field, T value, bool moves = true) where T : IEquatable<T>
        {
            if (field.Equals(value)) return;
            field = value;
            if (moves) VisualElement.LayoutVersion++;
        }
        internal StyleEnum<Align> _alignItems, _alignSelf;
        internal StyleColor _backgroundColor, _color;
        internal StyleBackground _backgroundImage;
        internal StyleLength _rBL, _rBR, _rTL, _rTR, _bottom, _left, _right, _top, _fontSize, _width, _height, _minWidth, _minHeight,
            _marginBottom, _marginLeft, _marginRight, _marginTop, _paddingBottom, _paddingLeft, _paddingRight, _paddingTop;
        internal StyleFloat _flexGrow, _opacity;
        internal StyleEnum<DisplayStyle> _display;
        internal StyleEnum<FlexDirection> _flexDirection;
        internal StyleEnum<Wrap> _flexWrap;
        internal StyleEnum<Justify> _justifyContent;
        internal StyleEnum<Overflow> _overflow;
        internal StyleEnum<Position> _position;
        internal StyleEnum<Visibility> _visibility;
        internal StyleEnum<WhiteSpace> _whiteSpace;

        public StyleEnum<Align> alignItems { get => _alignItems; set => S(ref _alignItems, value); }
        public StyleEnum<Align> alignSelf { get => _alignSelf; set => S(ref _alignSelf, value); }
        public StyleColor backgroundColor { get => _backgroundColor; set => S(ref _backgroundColor, value, false); }
        public StyleBackground backgroundImage { get => _backgroundImage; set => S(ref _backgroundImage, value); }
        public StyleLength borderBottomLeftRadius { get => _rBL; set => S(ref _rBL, value, false); }
        public StyleLength borderBottomRightRadius { get => _rBR; set => S(ref _rBR, value, false); }
        public StyleLength borderTopLeftRadius { get => _rTL; set => S(ref _rTL, value, false); }
        public StyleLength borderTopRightRadius { get => _rTR; set => S(ref _rTR, value, false); }
        public StyleLength bottom { get => _bottom; set => O(ref _bottom, value); }
        public StyleLength left { get => _left; set => O(ref _left, value); }
        public StyleLength right { get => _right; set => O(ref _right, value); }
        public StyleLength top { get => _top; set => O(ref _top, value); }
        public StyleColor color { get => _color; set => S(ref _color, value, false); }
        public StyleEnum<DisplayStyle> display { get => _display; set => S(ref _display, value); }
        public StyleEnum<FlexDirection> flexDirection { get => _flexDirection; set => S(ref _flexDirection, value); }
        public StyleFloat flexGrow { get => _flexGrow; set => S(ref _flexGrow, value); }
        public StyleEnum<Wrap> flexWrap { get => _flexWrap; set => S(ref _flexWrap, value); }
        public StyleLength fontSize { get => _fontSize; set => S(ref _fontSize, value); }
        public StyleLength width { get => _width; set => S(ref _width, value); }
        public StyleLength height { get => _height; set => S(ref _height, value); }
        public StyleLength minWidth { get => _minWidth; set => S(ref _minWidth, value); }
        public StyleLength minHeight { get => _minHeight; set => S(ref _minHeight, value); }
        public StyleEnum<Justify> justifyContent { get => _justifyContent; set => S(ref _justifyContent, value); }
        public StyleLength marginBottom { get => _marginBottom; set => S(ref _marginBottom, value); }
        public StyleLength marginLeft { get => _marginLeft; set => S(ref _marginLeft, value); }
        public StyleLength marginRight { get => _marginRight; set => S(ref _marginRight, value); }
        public StyleLength marginTop { get => _marginTop; set => S(ref _marginTop, value); }
        public StyleLength paddingBottom { get => _paddingBottom; set => S(ref _paddingBottom, value); }
        public StyleLength paddingLeft { get => _paddingLeft; set => S(ref _paddingLeft, value); }
        public StyleLength paddingRight { get => _paddingRight; set => S(ref _paddingRight, value); }
        public StyleLength paddingTop { get => _paddingTop; set => S(ref _paddingTop, value); }
        public StyleFloat opacity { get => _opacity; set => S(ref _opacity, value, false); }
        public StyleEnum<Overflow> overflow { get => _overflow; set => S(ref _overflow, value, false); }
        public StyleEnum<Position> position { get => _position; set => S(ref _position, value); }
        public StyleEnum<Visibility> visibility { get => _visibility; set => S(ref _visibility, value, false); }
        public StyleEnum<WhiteSpace> whiteSpace { get => _whiteSpace; set => S(ref _whiteSpace, value); }
    }

    /// <summary>The values in effect: the inline style, else the inherited or initial value; sizes from the layout.</summary>
    public interface IResolvedStyle
    {
        /// <summary>
        /// Only a subset of Unity's resolved values is here. flexShrink, flexBasis, alignment,
        /// justification, border widths and max sizes, among others, are not declared.
        /// </summary>
        float width { get; }
        float height { get; }
        float left { get; }
        float top { get; }
        float right { get; }
        float bottom { get; }
        float opacity { get; }
        DisplayStyle display { get; }
        Visibility visibility { get; }
        Position position { get; }
        FlexDirection flexDirection { get; }
        float flexGrow { get; }
        Color color { get; }
        Color backgroundColor { get; }
        Background backgroundImage { get; }
        float fontSize { get; }
        WhiteSpace whiteSpace { get; }
        /// <summary>
        /// These return float here. Unity's IResolvedStyle declares minWidth and minHeight as
        /// StyleFloat.
        /// </summary>
        float minWidth { get; }
        float minHeight { get; }
        float marginLeft { get; }
        float marginTop { get; }
        float marginRight { get; }
        float marginBottom { get; }
        float paddingLeft { get; }
        float paddingTop { get; }
        float paddingRight { get; }
        float paddingBottom { get; }
    }

    sealed class ResolvedStyle : IResolvedStyle
    {
        readonly VisualElement _e;
        internal ResolvedStyle(VisualElement e) { _e = e; }
        InlineStyle S => _e.inline;
        float ParentW => _e.hierarchy.parent?.layout.width ?? float.NaN;
        static float F(StyleFloat v, float fallback) => v.IsSet ? v.value : fallback;
        float L(StyleLength v) => Layout.L(v, ParentW);
        public float width => _e.layout.width;
        public float height => _e.layout.height;
        public float left => _e.layout.x;
        public float top => _e.layout.y;
        public float right => (_e.hierarchy.parent?.layout.width ?? float.NaN) - _e.layout.xMax;
        public float bottom => (_e.hierarchy.parent?.layout.height ?? float.NaN) - _e.layout.yMax;
        public float opacity => F(S._opacity, 1f);
        public DisplayStyle display => S._display.Or(DisplayStyle.Flex);
        public Visibility visibility => _e.InheritedVisibility;
        public Position position => S._position.Or(Position.Relative);
        public FlexDirection flexDirection => S._flexDirection.Or(FlexDirection.Column);
        public float flexGrow => F(S._flexGrow, 0f);
        public Color color { get { for (var e = _e; e != null; e = e.hierarchy.parent) if (e.inline._color.IsSet) return e.inline._color.value; return Color.black; } }
        public Color backgroundColor => S._backgroundColor.IsSet ? S._backgroundColor.value : Color.clear;
        public Background backgroundImage => S._backgroundImage.IsSet ? S._backgroundImage.value : default;
        public float fontSize => _e.FontSize;
        public WhiteSpace whiteSpace => _e.InheritedWhiteSpace;
        public float minWidth => L(S._minWidth);
        public float minHeight => L(S._minHeight);
        public float marginLeft => L(S._marginLeft);
        public float marginTop => L(S._marginTop);
        public float marginRight => L(S._marginRight);
        public float marginBottom => L(S._marginBottom);
        public float paddingLeft => L(S._paddingLeft);
        public float paddingTop => L(S._paddingTop);
        public float paddingRight => L(S._paddingRight);
        public float paddingBottom => L(S._paddingBottom);
    }
}
