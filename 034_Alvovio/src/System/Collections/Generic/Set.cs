/*
 * Implements an unordered set over a Dictionary whose keys are the elements, with every value set
 * to true. Adding an element twice is harmless because Add overwrites the entry. Count, Contains
 * and Remove rely on the dictionary's key lookup, and enumeration, CopyTo and ToList follow the
 * dictionary's key order.
 */
using System;
using System.Collections.Generic;

namespace System.Collections.Generic
{
    public class Set<T> : ICollection<T>
    {
        private Dictionary<T, bool> _Set = new Dictionary<T, bool>();

        public Set()
        { }

        public Set(IEnumerable<T> initial_elements)
        {
            foreach (T element in initial_elements)
                Add(element);
        }

        public void Add(T element)
        { _Set[element] = true; }

        public void Clear()
        { _Set.Clear(); }

        public bool Contains(T element)
        { return _Set.ContainsKey(element); }

        public bool ContainsAny(IEnumerable<T> items)
        { 
            // Stops at the first member found, and an empty items sequence gives false.
            foreach (T item in items)
                if (Contains(item))
                    return true;
            return false;
        }

        public void CopyTo(T[] array, int start_index)
        { _Set.Keys.CopyTo(array, start_index); }

        public List<T> ToList()
        { return new List<T>(_Set.Keys); }

        public int Count
        { get { return _Set.Count; } }

        public bool IsReadOnly
        { get { return false; } }

        public bool Remove(T element)
        { return _Set.Remove(element); }

        public IEnumerator<T> GetEnumerator()
        { return _Set.Keys.GetEnumerator(); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        { return _Set.Keys.GetEnumerator(); }
    }
}
