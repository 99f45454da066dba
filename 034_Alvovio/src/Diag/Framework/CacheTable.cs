using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A fixed-size cache: once full, adding a new key drops the entry added first. Reading a
    /// missing key gives default(TValue). Safe to share between threads.
    /// </summary>
    public class CacheTable<TKey, TValue>
    {
        private readonly int _Size;
        private readonly Dictionary<TKey, TValue> _Items = new Dictionary<TKey, TValue>();
        private readonly Queue<TKey> _Order = new Queue<TKey>();

        public CacheTable(int size)
        {
            _Size = size;
        }

        public bool TryLookup(TKey key, out TValue value)
        {
            lock (_Items)
                return _Items.TryGetValue(key, out value);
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
                    if (!_Items.ContainsKey(key))
                    {
                        if (_Order.Count >= _Size && _Order.Count > 0)
                            _Items.Remove(_Order.Dequeue());
                        _Order.Enqueue(key);
                    }
                    _Items[key] = value;
                }
            }
        }
    }
}
