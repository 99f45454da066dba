using System;
using System.Collections.Generic;

namespace System.Collections.Generic
{
    /// <summary>
    /// Collection helpers for .NET Framework 2.0, which has no LINQ extension methods built in.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Assumes that dict2 overrides dict1.
        /// </summary>
        public static void Merge<K, V>(this Dictionary<K, V> dict1, Dictionary<K, V> dict2)
        {
            // Keys present in both dictionaries take the dict2 value; dict1 is changed in place
            // and dict2 is left as it is.
            foreach (KeyValuePair<K, V> kvp in dict2)
                dict1[kvp.Key] = kvp.Value;
        }

        /// <summary>
        /// Lazy concatenation of sequences; null segments are skipped, and segments are read each
        /// time the union is enumerated.
        /// </summary>
        private class EnumerableUnion<T> : IEnumerable<T>
        {
            private IEnumerable<T> _FirstSegment;
            private IEnumerable<T>[] _Segments;

            public EnumerableUnion(IEnumerable<T> first_segment,
                                   params IEnumerable<T>[] segments)
            {
                _FirstSegment = first_segment;
                // A null params array, as from passing null explicitly, becomes empty so
                // enumeration needs no extra check.
                _Segments = segments ?? new IEnumerable<T>[] { };
            }

            public IEnumerator<T> GetEnumerator()
            {
                if (_FirstSegment != null)
                {
                    // This starts returning elements only when the user does, as does any part of this iterator.
                    foreach (T item in _FirstSegment)
                        yield return item;
                }

                foreach (var segment in _Segments)
                    if (segment != null)
                        foreach (T item in segment)
                            yield return item;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            { return GetEnumerator(); }
        }

        /// <summary>
        /// Nothing is read until the result is enumerated, so later changes to the segments show up
        /// in the output.
        /// </summary>
        public static IEnumerable<T> Union<T>(this IEnumerable<T> first_segment,
                                              params IEnumerable<T>[] other_segments)
        { return new EnumerableUnion<T>(first_segment, other_segments); }

        /// <summary>
        /// Executes an action on each element in an enumerable.
        /// </summary>
        /// <typeparam name="T">
        /// Type of enumerable.
        /// </typeparam>
        /// <param name="enumerable">
        /// An enumerable to act on.
        /// </param>
        /// <param name="action">
        /// The action to execute on each item in the
        /// enumerable.
        /// </param>
        /// <remarks>
        /// Note: method is processed eagerly.
        /// </remarks>
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            // A null enumerable or action throws; there is no guard here.
            foreach(T element in enumerable)
                action(element);
        }

        /// <summary>
        /// Determines whether of the provided delegate evaluates to true
        /// for each element in the enumerable.
        /// </summary>
        /// <typeparam name="T">
        /// Type of enumerable.
        /// </typeparam>
        /// <param name="enumerable">
        /// An enumerable to act on.
        /// </param>
        /// <param name="condition">
        /// The function to test each element against.
        /// </param>
        /// <returns>
        /// True if the IEnumerable is empty or if the condition
        /// is true for each element; false otherwise.
        /// </returns>
        /// <remarks>
        /// Note: method is processed lazily so the complete
        /// enumerable may not be processed.
        /// </remarks>
        public static bool TrueForAll<T>(this IEnumerable<T> enumerable, Predicate<T> condition)
        {
            // Stops at the first failing element; an empty sequence returns true.
            foreach(T element in enumerable)
                if(!condition(element)) 
                    return false;
            return true;
        }

        /// <summary>
        /// Determines whether of the provided delegate evaluates to true
        /// for at least one element in the enumerable.
        /// </summary>
        /// <typeparam name="T">
        /// Type of enumerable.
        /// </typeparam>
        /// <param name="enumerable">
        /// An enumerable to act on.
        /// </param>
        /// <param name="condition">
        /// The function to test each element against.
        /// </param>
        /// <returns>
        /// True if the IEnumerable is not empty and the condition
        /// is true for at least element; false otherwise.
        /// </returns>
        /// <remarks>
        /// Note: method is processed lazily so the complete
        /// enumerable may not be processed.
        /// </remarks>
        public static bool TrueForAny<T>(this IEnumerable<T> enumerable, Predicate<T> condition)
        {
            // Stops at the first match; an empty sequence returns false.
            foreach(T element in enumerable)
                if(condition(element)) 
                    return true;
            return false;
        }

        /// <summary>
        /// Counts the number of elements in the enumerable for which
        /// the specified condition is true.
        /// </summary>
        /// <typeparam name="T">
        /// Type of enumerable.
        /// </typeparam>
        /// <param name="enumerable">
        /// An enumerable to act on.
        /// </param>
        /// <param name="condition">
        /// The function to test each element against.
        /// </param>
        /// <returns>
        /// The number of items that match the supplied condition.
        /// </returns>
        /// <remarks>
        /// Note: method is processed eagerly.
        /// </remarks>
        public static int Count<T>(this IEnumerable<T> enumerable, Predicate<T> condition)
        {
            int total = 0;
            foreach(T element in enumerable) 
                if(condition(element)) 
                    total++;
            return total;
        }

        /// <summary>
        /// Groups elements by key into lists; elements rejected by keep_fn or given a null key are
        /// dropped, and each group keeps input order.
        /// </summary>
        public static DictionaryList<T, U> ToDictionary<T, U>(this IEnumerable<U> elements, Converter<U, T> key_fn, Predicate<U> keep_fn = null)
        {
            var groups = new DictionaryList<T, U>();
            foreach (var element in elements)
            {
                if (keep_fn == null || keep_fn(element))
                {
                    T key = key_fn(element);
                    if (key != null)
                        groups.Add(key, element);
                }
            }
            return groups;
        }

        /// <summary>
        /// Either argument being null makes this a silent no-op instead of throwing.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> dest, ICollection<T> source)
        {
            if (dest == null || source == null) return;
            foreach (T x in source)
                dest.Add(x);
        }

        /// <summary>
        /// Returns a new list, so later changes to it do not touch the source collection.
        /// </summary>
        public static List<T> ToList<T>(this ICollection<T> other)
        {
            var list = new List<T>();
            list.AddRange(other);
            return list;
        }
    }
}
