using System;
using System.Collections;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework{
    public static class SdEnumerable
    {
        // Holds on to a number of enumerable segments and implements iteration
        //  over the individual elements of each, in order.

        private class EnumerableUnion<T> : IEnumerable<T>
        {
            private IEnumerable<T> _FirstSegment;
            private IEnumerable<T>[] _Segments;

            #region Constructor

            /// <summary>
            /// A null params array, from passing null explicitly, becomes an empty array so
            /// enumeration can skip the check.
            /// </summary>
            public EnumerableUnion(IEnumerable<T> first_segment, params IEnumerable<T>[] segments)
            {
                _FirstSegment = first_segment;
                _Segments = segments ?? new IEnumerable<T>[0];
            }
            #endregion

            #region IEnumerable methods (GetEnumerator methods)

            /// <summary>
            /// Segments are read lazily on each enumeration, so later changes to the underlying
            /// lists show up in the result.
            /// </summary>
            public IEnumerator<T> GetEnumerator()
            {
                // The first segment can be null when called as a static method rather than on an
                // instance.
                if (_FirstSegment != null)
                    foreach (var elem in _FirstSegment)
                        yield return elem;
                // Null segments are skipped rather than failing, so callers can pass optional
                // lists directly.
                foreach (var segment in _Segments)
                    if (segment != null)
                        foreach (var elem in segment)
                            yield return elem;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            #endregion
        }

        //This function takes however many segments, any of which can be null - this lets a
        //  caller concatenate segments that are lists where they exist or have the segment
        //  be null and then the function just passes the lists along correctly.
        public static IEnumerable<T> Union<T>(
            this IEnumerable<T> first_segment,
            params IEnumerable<T>[] other_segments)
        {
            return new EnumerableUnion<T>(first_segment, other_segments);
        }

        // no longer an extension: System.Collections.Generic.ExtensionMethods.ForEach is the same one,
        // and files that import both namespaces could not call either
        public static void ForEach<T>(IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (var elem in enumerable)
                action(elem);
        }

        /// <summary>
        /// Returns true for an empty sequence and stops at the first element that fails.
        /// </summary>
        public static bool TrueForAll<T>(IEnumerable<T> enumerable, Predicate<T> condition)
        {
            foreach (var elem in enumerable)
                if (!condition(elem))
                    return false;
            return true;
        }

        /// <summary>
        /// Returns false for an empty sequence and stops at the first match.
        /// </summary>
        public static bool TrueForAny<T>(IEnumerable<T> enumerable, Predicate<T> condition)
        {
            foreach (var elem in enumerable)
                if (condition(elem))
                    return true;
            return false;
        }

        public static int Count<T>(this IEnumerable<T> enumerable, Predicate<T> condition)
        {
            var count = 0;
            foreach (var elem in enumerable)
                if (condition(elem))
                    count++;
            return count;
        }

        /// <summary>
        /// Groups rather than maps: each key holds every kept element with that key in input order,
        /// e.g. keys 1,2,1 give {1: [a,c], 2: [b]}.
        /// </summary>
        public static Dictionary<T, List<U>> ToDictionary<T, U>(IEnumerable<U> elements, Converter<U, T> key_fn, Predicate<U> keep_fn = null)
        {
            var dict = new Dictionary<T, List<U>>();
            foreach (var elem in elements)
                if (keep_fn == null || keep_fn(elem))
                {
                    var key = key_fn(elem);
                    if (dict.ContainsKey(key))
                        dict[key].Add(elem);
                    else
                        dict[key] = new List<U> { elem };
                }
            return dict;
        }
    }
}
