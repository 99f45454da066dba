/*
 * Maps each key to a list of values. Add appends to the key's list, creating it on first use, so
 * duplicates are kept in insertion order. GetValues returns an empty array for an unknown key.
 */
using System.Collections.Generic;

namespace System.Collections.Generic
{
    public class DictionaryList<K, V>
        : Dictionary<K, List<V>>
    {
        public void Add(K key, V value)
        {
            List<V> value_list ;
            if (TryGetValue(key, out value_list))
            {
                this[key].Add(value);
            }
            else
            {
                this[key] = new List<V>() { value };
            }
        }

        public IEnumerable<V> GetValues(K key)
        {
            List<V> value_list;
            if (TryGetValue(key, out value_list))
            {
                return value_list;
            }
            else
            {
                return new V[] { };
            }
        }
    }
}
