using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// A dictionary that fills itself: the first read of a key calls the fill function and keeps
    /// its result, so each file or directory row is looked up once however many views ask for it.
    /// </summary>
    public class AutofillCache<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _Values = new Dictionary<TKey, TValue>();
        private readonly Func<TKey, TValue> _Fill;

        public AutofillCache(Func<TKey, TValue> fill)
        {
            _Fill = fill;
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (!_Values.TryGetValue(key, out value))
                {
                    value = _Fill(key);
                    _Values[key] = value;
                }
                return value;
            }
        }
    }
}
