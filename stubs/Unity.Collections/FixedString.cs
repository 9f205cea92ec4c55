// Plain stand-in for Unity's Collections package (Unity.Collections): fixed-capacity UTF-8 strings.
using System;
using System.Text;

namespace Unity.Collections
{
    /// <summary>Up to 29 bytes of UTF-8 (32 with its length and terminator); a longer string is refused.</summary>
    [Serializable]
    public struct FixedString32Bytes : IEquatable<FixedString32Bytes>
    {
        public const int UTF8MaxLengthInBytes = 29;
        /// <summary>
        /// Here, and in FixedString128Bytes, the struct holds a managed string reference, unlike
        /// Unity's fixed strings, which keep their UTF-8 bytes inline in an unmanaged struct. A
        /// default value holds null, which reads back as empty.
        /// </summary>
        string _value;
        public FixedString32Bytes(string source) { _value = FixedStrings.Check(source, UTF8MaxLengthInBytes); }
        public int Length => Encoding.UTF8.GetByteCount(_value ?? "");
        public override string ToString() => _value ?? "";
        public static implicit operator FixedString32Bytes(string s) => new FixedString32Bytes(s);
        public bool Equals(FixedString32Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString32Bytes f && Equals(f);
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(FixedString32Bytes a, FixedString32Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString32Bytes a, FixedString32Bytes b) => !a.Equals(b);
    }

    /// <summary>Up to 125 bytes of UTF-8 (128 with its length and terminator); a longer string is refused.</summary>
    [Serializable]
    public struct FixedString128Bytes : IEquatable<FixedString128Bytes>
    {
        public const int UTF8MaxLengthInBytes = 125;
        string _value;
        public FixedString128Bytes(string source) { _value = FixedStrings.Check(source, UTF8MaxLengthInBytes); }
        public int Length => Encoding.UTF8.GetByteCount(_value ?? "");
        public override string ToString() => _value ?? "";
        public static implicit operator FixedString128Bytes(string s) => new FixedString128Bytes(s);
        public bool Equals(FixedString128Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString128Bytes f && Equals(f);
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(FixedString128Bytes a, FixedString128Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString128Bytes a, FixedString128Bytes b) => !a.Equals(b);
    }

    static class FixedStrings
    {
        internal static string Check(string source, int capacity)
        {
            source ??= "";
            if (Encoding.UTF8.GetByteCount(source) > capacity)
                throw new ArgumentException($"String '{source}' is too long for a fixed string of {capacity} bytes.");
            return source;
        }
    }
}
