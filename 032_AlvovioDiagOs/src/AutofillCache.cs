using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// A lookup table that fills a missing key from its fill function on first read, so each
    /// record is looked up once.
    /// </summary>
    public class AutofillCache<TKey, TValue>
    {
        readonly Func<TKey, TValue> _Fill;
        readonly Dictionary<TKey, TValue> _Items = new Dictionary<TKey, TValue>();

        public AutofillCache(Func<TKey, TValue> fill)
        {
            _Fill = fill;
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (!_Items.TryGetValue(key, out value))
                    _Items[key] = value = _Fill(key);
                return value;
            }
        }
    }
}
