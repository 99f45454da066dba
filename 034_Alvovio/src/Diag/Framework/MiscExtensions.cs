/*
 * Extensions that copy one dictionary's entries into another and test a value against inclusive
 * bounds.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework{
    public static class MiscExtensions
    {
        public static void Merge<K, V>(this Dictionary<K, V> dict1, Dictionary<K, V> dict2)
        {
            foreach (var item in dict2)
            {
                // Indexer assignment lets dict2 overwrite duplicate keys instead of throwing.
                dict1[item.Key] = item.Value;
            }
        }

        public static bool IsInRange<T>(this IComparable<T> value, T min, T max)
        {
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }
    }
}
