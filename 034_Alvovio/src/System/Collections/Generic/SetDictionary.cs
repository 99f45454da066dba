/*
 * Maps each key to a set of values. Add creates the key's Set on first use, and later adds of an
 * equal value change nothing. GetValues returns an empty array for keys never added.
 */
using System.Collections.Generic;

namespace System.Collections.Generic
{
    public class SetDictionary<K, V> : Dictionary<K, Set<V>>
    {
        public void Add(K key, V value)
        {
            Set<V> values;
            if (TryGetValue(key, out values))
            {
                this[key].Add(value);
            }
            else
            {
                this[key] = new Set<V>() { value };
            }
        }

        public IEnumerable<V> GetValues(K key)
        {
            Set<V> values;
            if (TryGetValue(key, out values))
            {
                return values;
            }
            else
            {
                return new V[] { };
            }
        }
    }
}
