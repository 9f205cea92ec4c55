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
    public enum TextOverflow { Clip, Ellipsis }
    public enum AngleUnit { Degree, Gradian, Radian, Turn }

    public enum MouseButton { LeftMouse, RightMouse, MiddleMouse }

    public struct Length : IEquatable<Length>
    {
        byte _keyword; // 1 auto, 2 none
        public float value { get; set; }
        public LengthUnit unit { get; set; }
        public Length(float value) : this(value, LengthUnit.Pixel) { }
        public Length(float value, LengthUnit unit) { this.value = value; this.unit = unit; _keyword = 0; }
        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static Length Pixels(float value) => new Length(value);
        public static Length Auto() => new Length { _keyword = 1 };
        public static Length None() => new Length { _keyword = 2 };
        public bool IsAuto() => _keyword == 1;
        public bool IsNone() => _keyword == 2;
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

    public struct Angle : IEquatable<Angle>
    {
        public float value { get; set; }
        public AngleUnit unit { get; set; }
        public Angle(float value, AngleUnit unit = AngleUnit.Degree) { this.value = value; this.unit = unit; }
        public static Angle Degrees(float v) => new Angle(v);
        public static Angle Radians(float v) => new Angle(v, AngleUnit.Radian);
        public float ToDegrees() => unit switch { AngleUnit.Radian => value * Mathf.Rad2Deg, AngleUnit.Gradian => value * 0.9f, AngleUnit.Turn => value * 360f, _ => value };
        public static implicit operator Angle(float v) => new Angle(v);
        public bool Equals(Angle o) => value.Equals(o.value) && unit == o.unit;
        public override bool Equals(object o) => o is Angle a && Equals(a);
        public override int GetHashCode() => HashCode.Combine(value, unit);
        public override string ToString() => $"{ToDegrees()}deg";
    }

    public struct Translate : IEquatable<Translate>
    {
        public Length x { get; set; }
        public Length y { get; set; }
        public float z { get; set; }
        public Translate(Length x, Length y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
        public bool Equals(Translate o) => x == o.x && y == o.y && z.Equals(o.z);
        public override bool Equals(object o) => o is Translate t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
    }

    public struct Scale : IEquatable<Scale>
    {
        public Vector3 value { get; set; }
        public Scale(Vector2 scale) { value = new Vector3(scale.x, scale.y, 1f); }
        public Scale(Vector3 scale) { value = scale; }
        public bool Equals(Scale o) => value == o.value;
        public override bool Equals(object o) => o is Scale s && Equals(s);
        public override int GetHashCode() => value.GetHashCode();
    }

    public struct Rotate : IEquatable<Rotate>
    {
        public Angle angle { get; set; }
        public Rotate(Angle angle) { this.angle = angle; }
        public bool Equals(Rotate o) => angle.Equals(o.angle);
        public override bool Equals(object o) => o is Rotate r && Equals(r);
        public override int GetHashCode() => angle.GetHashCode();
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
        Length _v; StyleKeyword _k; bool _set;
        public StyleLength(Length v) { _v = v; _k = StyleKeyword.Undefined; _set = true; }
        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(StyleKeyword k) { _v = default; _k = k; _set = k != StyleKeyword.Null; }
        public Length value { get => _v; set => this = new StyleLength(value); }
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

    public struct StyleInt : IStyleValue<int>, IEquatable<StyleInt>
    {
        int _v; StyleKeyword _k; bool _set;
        public StyleInt(int v) { _v = v; _k = StyleKeyword.Undefined; _set = true; }
        public StyleInt(StyleKeyword k) { _v = 0; _k = k; _set = k != StyleKeyword.Null; }
        public int value { get => _v; set => this = new StyleInt(value); }
        public StyleKeyword keyword { get => _set ? _k : StyleKeyword.Null; set => this = new StyleInt(value); }
        internal bool IsSet => _set && _k == StyleKeyword.Undefined;
        public static implicit operator StyleInt(int v) => new StyleInt(v);
        public static implicit operator StyleInt(StyleKeyword k) => new StyleInt(k);
        public bool Equals(StyleInt o) => keyword == o.keyword && _v == o._v;
        public override bool Equals(object o) => o is StyleInt s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(_v, keyword);
        public static bool operator ==(StyleInt a, StyleInt b) => a.Equals(b);
        public static bool operator !=(StyleInt a, StyleInt b) => !a.Equals(b);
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

    public struct StyleTranslate : IStyleValue<Translate>, IEquatable<StyleTranslate>
    {
        Translate _v; StyleKeyword _k; bool _set;
        public StyleTranslate(Translate v) { _v = v; _k = StyleKeyword.Undefined; _set = true; }
        public StyleTranslate(StyleKeyword k) { _v = default; _k = k; _set = k != StyleKeyword.Null; }
        public Translate value { get => _v; set => this = new StyleTranslate(value); }
        public StyleKeyword keyword { get => _set ? _k : StyleKeyword.Null; set => this = new StyleTranslate(value); }
        internal bool IsSet => _set && _k == StyleKeyword.Undefined;
        public static implicit operator StyleTranslate(Translate v) => new StyleTranslate(v);
        public static implicit operator StyleTranslate(StyleKeyword k) => new StyleTranslate(k);
        public bool Equals(StyleTranslate o) => keyword == o.keyword && _v.Equals(o._v);
        public override bool Equals(object o) => o is StyleTranslate s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(_v, keyword);
    }

    public struct StyleScale : IStyleValue<Scale>, IEquatable<StyleScale>
    {
        Scale _v; StyleKeyword _k; bool _set;
        public StyleScale(Scale v) { _v = v; _k = StyleKeyword.Undefined; _set = true; }
        public StyleScale(Vector2 v) : this(new Scale(v)) { }
        public StyleScale(StyleKeyword k) { _v = default; _k = k; _set = k != StyleKeyword.Null; }
        public Scale value { get => _v; set => this = new StyleScale(value); }
        public StyleKeyword keyword { get => _set ? _k : StyleKeyword.Null; set => this = new StyleScale(value); }
        internal bool IsSet => _set && _k == StyleKeyword.Undefined;
        public static implicit operator StyleScale(Scale v) => new StyleScale(v);
        public static implicit operator StyleScale(StyleKeyword k) => new StyleScale(k);
        public bool Equals(StyleScale o) => keyword == o.keyword && _v.Equals(o._v);
        public override bool Equals(object o) => o is StyleScale s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(_v, keyword);
    }

    public struct StyleRotate : IStyleValue<Rotate>, IEquatable<StyleRotate>
    {
        Rotate _v; StyleKeyword _k; bool _set;
        public StyleRotate(Rotate v) { _v = v; _k = StyleKeyword.Undefined; _set = true; }
        public StyleRotate(StyleKeyword k) { _v = default; _k = k; _set = k != StyleKeyword.Null; }
        public Rotate value { get => _v; set => this = new StyleRotate(value); }
        public StyleKeyword keyword { get => _set ? _k : StyleKeyword.Null; set => this = new StyleRotate(value); }
        internal bool IsSet => _set && _k == StyleKeyword.Undefined;
        public static implicit operator StyleRotate(Rotate v) => new StyleRotate(v);
        public static implicit operator StyleRotate(StyleKeyword k) => new StyleRotate(k);
        public bool Equals(StyleRotate o) => keyword == o.keyword && _v.Equals(o._v);
        public override bool Equals(object o) => o is StyleRotate s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(_v, keyword);
    }

    /// <summary>The element's inline style: what the code set on it (there are no style sheets here).</summary>
    public interface IStyle
    {
        StyleEnum<Align> alignContent { get; set; }
        StyleEnum<Align> alignItems { get; set; }
        StyleEnum<Align> alignSelf { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleColor borderBottomColor { get; set; }
        StyleColor borderLeftColor { get; set; }
        StyleColor borderRightColor { get; set; }
        StyleColor borderTopColor { get; set; }
        StyleLength borderBottomLeftRadius { get; set; }
        StyleLength borderBottomRightRadius { get; set; }
        StyleLength borderTopLeftRadius { get; set; }
        StyleLength borderTopRightRadius { get; set; }
        StyleFloat borderBottomWidth { get; set; }
        StyleFloat borderLeftWidth { get; set; }
        StyleFloat borderRightWidth { get; set; }
        StyleFloat borderTopWidth { get; set; }
        StyleLength bottom { get; set; }
        StyleLength left { get; set; }
        StyleLength right { get; set; }
        StyleLength top { get; set; }
        StyleColor color { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleLength flexBasis { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleEnum<Wrap> flexWrap { get; set; }
        StyleLength fontSize { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength minWidth { get; set; }
        StyleLength maxWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength maxHeight { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleLength letterSpacing { get; set; }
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
        StyleEnum<TextOverflow> textOverflow { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleEnum<ScaleMode> unityBackgroundScaleMode { get; set; }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        StyleLength unityParagraphSpacing { get; set; }
        StyleInt unitySliceBottom { get; set; }
        StyleInt unitySliceLeft { get; set; }
        StyleInt unitySliceRight { get; set; }
        StyleInt unitySliceTop { get; set; }
        StyleEnum<TextAnchor> unityTextAlign { get; set; }
        StyleColor unityTextOutlineColor { get; set; }
        StyleFloat unityTextOutlineWidth { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleLength wordSpacing { get; set; }
        StyleTranslate translate { get; set; }
        StyleScale scale { get; set; }
        StyleRotate rotate { get; set; }
    }

    /// <summary>
    /// Holds the values; a change that can move things marks every panel's layout stale, except an
    /// offset (left, top, right, bottom, translate), which moves only that element when the layout is current.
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
        internal StyleEnum<Align> _alignContent, _alignItems, _alignSelf;
        internal StyleColor _backgroundColor, _borderBottomColor, _borderLeftColor, _borderRightColor, _borderTopColor, _color, _tint, _outlineColor;
        internal StyleBackground _backgroundImage;
        internal StyleLength _rBL, _rBR, _rTL, _rTR, _bottom, _left, _right, _top, _flexBasis, _fontSize, _width, _height, _minWidth, _maxWidth, _minHeight, _maxHeight,
            _letterSpacing, _marginBottom, _marginLeft, _marginRight, _marginTop, _paddingBottom, _paddingLeft, _paddingRight, _paddingTop, _paragraph, _wordSpacing;
        internal StyleFloat _borderBottomWidth, _borderLeftWidth, _borderRightWidth, _borderTopWidth, _flexGrow, _flexShrink, _opacity, _outlineWidth;
        internal StyleEnum<DisplayStyle> _display;
        internal StyleEnum<FlexDirection> _flexDirection;
        internal StyleEnum<Wrap> _flexWrap;
        internal StyleEnum<Justify> _justifyContent;
        internal StyleEnum<Overflow> _overflow;
        internal StyleEnum<Position> _position;
        internal StyleEnum<TextOverflow> _textOverflow;
        internal StyleEnum<ScaleMode> _bgScale;
        internal StyleEnum<FontStyle> _fontStyle;
        internal StyleEnum<TextAnchor> _textAlign;
        internal StyleEnum<Visibility> _visibility;
        internal StyleEnum<WhiteSpace> _whiteSpace;
        internal StyleInt _sliceB, _sliceL, _sliceR, _sliceT;
        internal StyleTranslate _translate;
        internal StyleScale _scale;
        internal StyleRotate _rotate;

        public StyleEnum<Align> alignContent { get => _alignContent; set => S(ref _alignContent, value); }
        public StyleEnum<Align> alignItems { get => _alignItems; set => S(ref _alignItems, value); }
        public StyleEnum<Align> alignSelf { get => _alignSelf; set => S(ref _alignSelf, value); }
        public StyleColor backgroundColor { get => _backgroundColor; set => S(ref _backgroundColor, value, false); }
        public StyleBackground backgroundImage { get => _backgroundImage; set => S(ref _backgroundImage, value); }
        public StyleColor borderBottomColor { get => _borderBottomColor; set => S(ref _borderBottomColor, value, false); }
        public StyleColor borderLeftColor { get => _borderLeftColor; set => S(ref _borderLeftColor, value, false); }
        public StyleColor borderRightColor { get => _borderRightColor; set => S(ref _borderRightColor, value, false); }
        public StyleColor borderTopColor { get => _borderTopColor; set => S(ref _borderTopColor, value, false); }
        public StyleLength borderBottomLeftRadius { get => _rBL; set => S(ref _rBL, value, false); }
        public StyleLength borderBottomRightRadius { get => _rBR; set => S(ref _rBR, value, false); }
        public StyleLength borderTopLeftRadius { get => _rTL; set => S(ref _rTL, value, false); }
        public StyleLength borderTopRightRadius { get => _rTR; set => S(ref _rTR, value, false); }
        public StyleFloat borderBottomWidth { get => _borderBottomWidth; set => S(ref _borderBottomWidth, value); }
        public StyleFloat borderLeftWidth { get => _borderLeftWidth; set => S(ref _borderLeftWidth, value); }
        public StyleFloat borderRightWidth { get => _borderRightWidth; set => S(ref _borderRightWidth, value); }
        public StyleFloat borderTopWidth { get => _borderTopWidth; set => S(ref _borderTopWidth, value); }
        public StyleLength bottom { get => _bottom; set => O(ref _bottom, value); }
        public StyleLength left { get => _left; set => O(ref _left, value); }
        public StyleLength right { get => _right; set => O(ref _right, value); }
        public StyleLength top { get => _top; set => O(ref _top, value); }
        public StyleColor color { get => _color; set => S(ref _color, value, false); }
        public StyleEnum<DisplayStyle> display { get => _display; set => S(ref _display, value); }
        public StyleLength flexBasis { get => _flexBasis; set => S(ref _flexBasis, value); }
        public StyleEnum<FlexDirection> flexDirection { get => _flexDirection; set => S(ref _flexDirection, value); }
        public StyleFloat flexGrow { get => _flexGrow; set => S(ref _flexGrow, value); }
        public StyleFloat flexShrink { get => _flexShrink; set => S(ref _flexShrink, value); }
        public StyleEnum<Wrap> flexWrap { get => _flexWrap; set => S(ref _flexWrap, value); }
        public StyleLength fontSize { get => _fontSize; set => S(ref _fontSize, value); }
        public StyleLength width { get => _width; set => S(ref _width, value); }
        public StyleLength height { get => _height; set => S(ref _height, value); }
        public StyleLength minWidth { get => _minWidth; set => S(ref _minWidth, value); }
        public StyleLength maxWidth { get => _maxWidth; set => S(ref _maxWidth, value); }
        public StyleLength minHeight { get => _minHeight; set => S(ref _minHeight, value); }
        public StyleLength maxHeight { get => _maxHeight; set => S(ref _maxHeight, value); }
        public StyleEnum<Justify> justifyContent { get => _justifyContent; set => S(ref _justifyContent, value); }
        public StyleLength letterSpacing { get => _letterSpacing; set => S(ref _letterSpacing, value, false); }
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
        public StyleEnum<TextOverflow> textOverflow { get => _textOverflow; set => S(ref _textOverflow, value, false); }
        public StyleColor unityBackgroundImageTintColor { get => _tint; set => S(ref _tint, value, false); }
        public StyleEnum<ScaleMode> unityBackgroundScaleMode { get => _bgScale; set => S(ref _bgScale, value, false); }
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get => _fontStyle; set => S(ref _fontStyle, value, false); }
        public StyleLength unityParagraphSpacing { get => _paragraph; set => S(ref _paragraph, value, false); }
        public StyleInt unitySliceBottom { get => _sliceB; set => S(ref _sliceB, value, false); }
        public StyleInt unitySliceLeft { get => _sliceL; set => S(ref _sliceL, value, false); }
        public StyleInt unitySliceRight { get => _sliceR; set => S(ref _sliceR, value, false); }
        public StyleInt unitySliceTop { get => _sliceT; set => S(ref _sliceT, value, false); }
        public StyleEnum<TextAnchor> unityTextAlign { get => _textAlign; set => S(ref _textAlign, value, false); }
        public StyleColor unityTextOutlineColor { get => _outlineColor; set => S(ref _outlineColor, value, false); }
        public StyleFloat unityTextOutlineWidth { get => _outlineWidth; set => S(ref _outlineWidth, value, false); }
        public StyleEnum<Visibility> visibility { get => _visibility; set => S(ref _visibility, value, false); }
        public StyleEnum<WhiteSpace> whiteSpace { get => _whiteSpace; set => S(ref _whiteSpace, value); }
        public StyleLength wordSpacing { get => _wordSpacing; set => S(ref _wordSpacing, value, false); }
        public StyleTranslate translate { get => _translate; set => O(ref _translate, value); }
        public StyleScale scale { get => _scale; set => S(ref _scale, value, false); }
        public StyleRotate rotate { get => _rotate; set => S(ref _rotate, value, false); }
    }

    /// <summary>The values in effect: the inline style, else the inherited or initial value; sizes from the layout.</summary>
    public interface IResolvedStyle
    {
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
        float flexShrink { get; }
        Color color { get; }
        Color backgroundColor { get; }
        Background backgroundImage { get; }
        float fontSize { get; }
        FontStyle unityFontStyleAndWeight { get; }
        TextAnchor unityTextAlign { get; }
        WhiteSpace whiteSpace { get; }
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
        float borderLeftWidth { get; }
        float borderTopWidth { get; }
        float borderRightWidth { get; }
        float borderBottomWidth { get; }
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
        public float flexShrink => F(S._flexShrink, 1f);
        public Color color { get { for (var e = _e; e != null; e = e.hierarchy.parent) if (e.inline._color.IsSet) return e.inline._color.value; return Color.black; } }
        public Color backgroundColor => S._backgroundColor.IsSet ? S._backgroundColor.value : Color.clear;
        public Background backgroundImage => S._backgroundImage.IsSet ? S._backgroundImage.value : default;
        public float fontSize => _e.FontSize;
        public FontStyle unityFontStyleAndWeight { get { for (var e = _e; e != null; e = e.hierarchy.parent) if (e.inline._fontStyle.IsSet) return e.inline._fontStyle.value; return FontStyle.Normal; } }
        public TextAnchor unityTextAlign { get { for (var e = _e; e != null; e = e.hierarchy.parent) if (e.inline._textAlign.IsSet) return e.inline._textAlign.value; return TextAnchor.UpperLeft; } }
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
        public float borderLeftWidth => F(S._borderLeftWidth, 0f);
        public float borderTopWidth => F(S._borderTopWidth, 0f);
        public float borderRightWidth => F(S._borderRightWidth, 0f);
        public float borderBottomWidth => F(S._borderBottomWidth, 0f);
    }
}
