using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A lookup table of at most Capacity entries; storing into a full table drops the entry used
    /// least recently. A missing key reads as default(TValue).
    /// </summary>
    public class CacheTable<TKey, TValue>
    {
        private readonly int _Capacity;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _Items = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _Order = new LinkedList<KeyValuePair<TKey, TValue>>();

        public CacheTable(int capacity)
        {
            _Capacity = Math.Max(1, capacity);
        }

        public int Count { get { lock (_Items) return _Items.Count; } }

        public bool TryLookup(TKey key, out TValue value)
        {
            lock (_Items)
            {
                LinkedListNode<KeyValuePair<TKey, TValue>> node;
                if (key == null || !_Items.TryGetValue(key, out node))
                {
                    value = default(TValue);
                    return false;
                }
                _Order.Remove(node);
                _Order.AddFirst(node);
                value = node.Value.Value;
                return true;
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                TryLookup(key, out value);
                return value;
            }
            set
            {
                lock (_Items)
                {
                    LinkedListNode<KeyValuePair<TKey, TValue>> node;
                    if (_Items.TryGetValue(key, out node))
                        _Order.Remove(node);
                    else if (_Items.Count >= _Capacity)
                    {
                        _Items.Remove(_Order.Last.Value.Key);
                        _Order.RemoveLast();
                    }
                    _Items[key] = _Order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
                }
            }
        }

        public void Clear()
        {
            lock (_Items)
            {
                _Items.Clear();
                _Order.Clear();
            }
        }
    }
}
