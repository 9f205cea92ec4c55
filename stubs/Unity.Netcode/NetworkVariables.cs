// Plain stand-in for Unity's Netcode for GameObjects package (Unity.Netcode): networked values and
// RPC marks. Nothing is mirrored to other processes: values are held here and every change raises
// its event at once; an [Rpc] method is a plain call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        T _value;

        /// <summary>
        /// Both permissions are ignored, so any caller may set Value; Unity's package refuses a
        /// write from a client without write permission.
        /// </summary>
        public NetworkVariable(T value = default,
            NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            _value = value;
        }

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                var previous = _value;
                _value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
        public override string ToString() => _value?.ToString() ?? "";
    }

    public struct NetworkListEvent<T>
    {
        public enum EventType : byte { Add, Insert, Remove, RemoveAt, Value, Clear, Full }
        public EventType Type;
        public T Value;
        public T PreviousValue;
        public int Index;
    }

    /// <summary>
    /// T has no constraint in this stub; Unity's NetworkList requires an unmanaged type that
    /// implements IEquatable&lt;T&gt;.
    /// </summary>
    public class NetworkList<T> : IEnumerable<T>
    {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);
        public event OnListChangedDelegate OnListChanged;
        readonly List<T> _items = new List<T>();

        public NetworkList() : this(null) { }
        /// <summary>
        /// The permissions are ignored here too, so any caller may change the list.
        /// </summary>
        public NetworkList(IEnumerable<T> values = default,
            NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            if (values != null) _items.AddRange(values);
        }

        void Raise(NetworkListEvent<T>.EventType type, int index, T value, T previous = default)
            => OnListChanged?.Invoke(new NetworkListEvent<T> { Type = type, Index = index, Value = value, PreviousValue = previous });

        public int Count => _items.Count;
        public T this[int index]
        {
            get => _items[index];
            set
            {
                var previous = _items[index];
                if (EqualityComparer<T>.Default.Equals(previous, value)) return;
                _items[index] = value;
                Raise(NetworkListEvent<T>.EventType.Value, index, value, previous);
            }
        }
        public void Add(T item) { _items.Add(item); Raise(NetworkListEvent<T>.EventType.Add, _items.Count - 1, item); }
        public void Insert(int index, T item) { _items.Insert(index, item); Raise(NetworkListEvent<T>.EventType.Insert, index, item); }
        public bool Remove(T item)
        {
            int index = _items.IndexOf(item);
            if (index < 0) return false;
            _items.RemoveAt(index);
            Raise(NetworkListEvent<T>.EventType.Remove, index, item);
            return true;
        }
        public void RemoveAt(int index)
        {
            var item = _items[index];
            _items.RemoveAt(index);
            Raise(NetworkListEvent<T>.EventType.RemoveAt, index, item);
        }
        public void Clear() { _items.Clear(); Raise(NetworkListEvent<T>.EventType.Clear, 0, default); }
        public bool Contains(T item) => _items.Contains(item);
        public int IndexOf(T item) => _items.IndexOf(item);
        public List<T>.Enumerator GetEnumerator() => _items.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public enum SendTo { Owner, NotOwner, Server, NotServer, Me, NotMe, Everyone, ClientsAndHost, Authority, NotAuthority, SpecifiedInParams }

    /// <summary>Marks a remote call; in the stand-in the method simply runs where it is called.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public SendTo SendTo { get; }
        /// <summary>Only the object's owner may call it. The stand-in's calls carry no sender, so nothing checks it here.</summary>
        public bool RequireOwnership;
        public RpcAttribute(SendTo target) { SendTo = target; }
    }
}
