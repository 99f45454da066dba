using System;
using System.Collections.Generic;
using System.Text;

namespace System
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns true if the value falls within the min and max
        /// range.
        /// </summary>
        public static bool IsInRange<T>(this IComparable<T> value, T min, T max) 
        {
            // Both bounds are inclusive; with min greater than max no value is in range.
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }

        #region Constrain
        /// <summary>
        /// Returns the value if within the specified range, otherwise returns
        /// the extreme.
        /// </summary>
        public static byte Constrain(this byte value, byte lower_limit, byte upper_limit) 
            { return Math.Max(lower_limit, Math.Min(upper_limit, value)); }

        /// <summary>
        /// Returns the value if within the specified range, otherwise returns
        /// the extreme.
        /// </summary>
        public static short Constrain(this short value, short lower_limit, short upper_limit) 
            { return Math.Max(lower_limit, Math.Min(upper_limit, value)); }

        /// <summary>
        /// Returns the value if within the specified range, otherwise returns
        /// the extreme.
        /// </summary>
        public static ushort Constrain(this ushort value, ushort lower_limit, ushort upper_limit) 
            { return Math.Max(lower_limit, Math.Min(upper_limit, value)); }

        /// <summary>
        /// Returns the value if within the specified range, otherwise returns
        /// the extreme.
        /// </summary>
        public static char Constrain(this char value, char lower_limit, char upper_limit) 
            { return (char)Math.Max((ushort)lower_limit, Math.Min((ushort)upper_limit, (ushort)value)); }

        /// <summary>
        /// Returns the value if within the specified range, otherwise returns
        /// the extreme.
        /// </summary>
        public static int Constrain(this int value, int lower_limit, int upper_limit) 
            { return Math.Max(lower_limit, Math.Min(upper_limit, value)); }

        /// <summary>
        /// Returns the value if within the specified range, otherwise returns
        /// the extreme.
        /// </summary>
        public static uint Constrain(this uint value, uint lower_limit, uint upper_limit) 
            { return Math.Max(lower_limit, Math.Min(upper_limit, value)); }

        /// <summary>
        /// Returns the value if within the specified range, otherwise returns
        /// the extreme.
        /// </summary>
        public static long Constrain(this long value, long lower_limit, long upper_limit) 
            { return Math.Max(lower_limit, Math.Min(upper_limit, value)); }

        /// <summary>
        /// Returns the value if within the specified range, otherwise returns
        /// the extreme.
        /// </summary>
        public static ulong Constrain(this ulong value, ulong lower_limit, ulong upper_limit) 
            { return Math.Max(lower_limit, Math.Min(upper_limit, value)); }

        /// <summary>
        /// Returns the value if within the specified range, otherwise returns
        /// the extreme.
        /// </summary>
        public static float Constrain(this float value, float lower_limit, float upper_limit)
        { return Math.Max(lower_limit, Math.Min(upper_limit, value)); }

        /// <summary>
        /// Returns the value if within the specified range, otherwise returns
        /// the extreme.
        /// </summary>
        public static double Constrain(this double value, double lower_limit, double upper_limit)
        { return Math.Max(lower_limit, Math.Min(upper_limit, value)); }
        #endregion

        #region String methods

        /// <param name="str">the string being extended</param>
        /// <param name="ifNull">the string to be returned if the string is null</param>
        /// <summary>
        /// This will return the value of str unless it is null in which case it will
        /// return what is defined in ifNull
        /// </summary>
        /// <example>
        /// string str = null;
        /// string ifNull = "I am null";
        /// string result = str.IfNull(ifNull); // result = "I am null"
        /// </example>
        public static string IfNull(this string str, string ifNull)
        { return str ?? ifNull; }
        
        /// <param name="str">the string being extended</param>
        /// <param name="ifNullOrEmpty">the string to be returned if the string is null or empty</param>
        /// <summary>
        /// This will return the value of str unless it is null or empty in which case 
        /// it will return what is defined in ifNullOrEmpty
        /// </summary>
        /// <example>
        /// string str = string.Empty;
        /// string ifNullOrEmpty = "I am empty";
        /// string result = str.IfNullOrEmpty(ifNullOrEmpty); // result = "I am empty"
        /// </example>
        public static string IfNullOrEmpty(this string str, string ifNullOrEmpty)
        { 
            // Only null or zero length counts as empty; a whitespace string is returned unchanged.
            return string.IsNullOrEmpty(str) ? ifNullOrEmpty : str;
        }
        
        /// <param name="str">the string being extended</param>
        /// <summary>
        /// This will return true if the string is null or empty. This method
        /// is defined so that there is more meaning when calling str.IsNullOrEmpty() 
        /// versus string.IsNullOrEmpty(str).
        /// </summary>
        /// <example>
        /// string str = string.Empty;
        /// if(str.IsNullOrEmpty()) {
        ///     // do something because it is null or an empty string
        /// }
        /// </example>
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        /// <param name="str">the string being extended</param>
        /// <param name="maxLength">the maximum number of characters returned</param>
        /// <summary>
        /// Truncates the string to the maximum number of characters provided.
        /// </summary>
        public static string Limit(this string str, int maxLength)
        {
            // A null string is returned as null; a negative maxLength makes Substring throw.
            if (string.IsNullOrEmpty(str)) return str;
            // A string exactly maxLength long goes through Substring and comes back at the same
            // length; "abcdef" with 3 gives "abc".
            return str.Length < maxLength ? str : str.Substring(0, maxLength);
        }

        /// <summary>
        /// Truncates the string at the first occurence of the delimiter.
        /// </summary>
        public static string TruncateAt(this string str, char delimiter)
        {
            // The delimiter is dropped along with everything after it; "a,b" gives "a", and a null
            // str throws.
            int boundary = str.IndexOf(delimiter);
            return boundary < 0 ? str : str.Substring(0, boundary);
        }

        /// <summary>
        /// The search starts at startIndex but the result still begins at index 0; "a,b,c" with
        /// start 2 gives "a,b".
        /// </summary>
        public static string TruncateAt(this string str, char delimiter, int startIndex)
        {
            int boundary = str.IndexOf(delimiter, startIndex);
            return boundary < 0 ? str : str.Substring(0, boundary);
        }

        /// <summary>
        /// Truncates the string at the first occurence of the delimiter.
        /// </summary>
        public static string TruncateAt(this string str, string delimiter)
        {
            // The string overload of IndexOf is culture-sensitive.
            int boundary = str.IndexOf(delimiter);
            return boundary < 0 ? str : str.Substring(0, boundary);
        }

        public static string TruncateAt(this string str, string delimiter, int startIndex)
        {
            int boundary = str.IndexOf(delimiter, startIndex);
            return boundary < 0 ? str : str.Substring(0, boundary);
        }

        /// <summary>
        /// Splits the string at the first occurence of the delimiter, 
        /// and returns the first part. Set second_part to the rest.
        /// </summary>
        public static string BisectAt(this string str, char delimiter, out string second_part)
        {
            // "key=val" split on '=' gives "key" and "val"; without the delimiter second_part is
            // null.
            return BisectAtIndex(str.IndexOf(delimiter), str, out second_part);
        }

        /// <summary>
        /// Splits the string at the last occurence of the delimiter, 
        /// and returns the first part. Set second_part to the rest.
        /// </summary>
        public static string BisectAtLast(this string str, char delimiter, out string second_part)
        {
            // "a.b.c" split on the last '.' gives "a.b" and "c".
            return BisectAtIndex(str.LastIndexOf(delimiter), str, out second_part);
        }

        /// <summary>
        /// Splits the string at the specified index. Set second_part to the
        /// rest.
        /// </summary>
        private static string BisectAtIndex(int index, string str, out string second_part)
        {
            if (index < 0)
            {
                second_part = null;
                return str;
            }
            // The delimiter is one character, hence index + 1; a trailing delimiter leaves
            // second_part empty, not null.
            second_part = str.Substring(index + 1);
            return str.Substring(0, index);
        }

        /// <summary>
        /// Returns the part of the string that appears after the specified
        /// delimiter string, or the empty string if the delimiter isn't
        /// found.
        /// </summary>
        public static string StartAfter(this string str, string delimiter)
        {
            int boundary = str.IndexOf(delimiter);
            // "a=b=c" after "=" gives "b=c"; a missing delimiter gives an empty string, not null.
            return boundary < 0 ? "" : str.Substring(boundary + delimiter.Length);
        }

        /// <summary>
        /// Changes the first character of every word in a string to its uppercase
        /// equivalent. Leaves existing uppercase letters untouched. 
        /// </summary>
        public static string CapitalizeWords(this string str, char[] word_delimiters)
        {
            var sb = new System.Text.StringBuilder(str);
            int start_index = 0;
            // start_index moves past each delimiter; a trailing delimiter ends the loop once
            // start_index reaches Length.
            while (start_index >= 0 && start_index < str.Length)
            {
                int word_end = str.IndexOfAny(word_delimiters, start_index);

                // When a delimiter sits at start_index the word is empty, so nothing is
                // capitalized; "a  b" gives "A  B".
                if (word_end != start_index)
                {
                    // Upper-cases culture-invariantly and keeps only the first char of the result,
                    // so the length never changes.
                    sb[start_index] = sb[start_index].ToString().ToUpperInvariant()[0];
                }

                if (word_end < 0)
                {
                    break;
                }
                else
                {
                    start_index = word_end + 1;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Replaces the specified substring with an alternate string repeatedly,
        /// until no further replacements are possible.
        /// </summary>
        public static string ReplaceRecursive(this string str, string pattern, string value)
        {
            // Repeats while the length keeps shrinking, so "aaaa" with "aa" to "a" ends as "a"; a
            // value no shorter than the pattern stops after one pass, which keeps the loop from
            // running forever.
            int initial_length;
            do
            {
                initial_length = str.Length;
                str = str.Replace(pattern, value);
            } while (str.Length < initial_length);
            return str;
        }

        /// <summary>
        /// Counts the number of non-overlapping occurrences of a character
        /// in the specified string.
        /// </summary>
        public static int Count(this string str, char c)
        {
            int count = 0;
            // Searching from i + 1 counts each character once; "banana" with 'a' gives 3.
            for (int i = str.IndexOf(c); i >= 0; i = str.IndexOf(c, i + 1))
            {
                count++;
            }
            return count;
        }

        public static bool Contains(this string source, string value, System.StringComparison compareMode)
        {
            // A null or empty source is false even for an empty value, unlike IndexOf, which would
            // report a match.
            if (string.IsNullOrEmpty(source))
                return false;

            return source.IndexOf(value, compareMode) >= 0;
        }

        /// <summary>
        /// Null marks a non-hex character, so the caller can tell it from a zero digit.
        /// </summary>
        private static int? CharToHex(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            else if (c >= 'a' && c <= 'f')
            {
                return 0x0A + c - 'a';
            }
            else if (c >= 'A' && c <= 'F')
            {
                return 0x0A + c - 'A';
            }
            else
                return null;
        }

        public static string Unescape(this string source)
        {
            if (string.IsNullOrEmpty(source))
                return source;

            var sb = new StringBuilder(source.Length);

            bool escaping = false;
            int tocount = 0;
            bool hadChar = false;
            char cur = '\0';

            foreach (char c in source)
            {
                if (escaping)
                {
                    if (tocount > 0)
                    {
                        int? n;
                        if ((n = CharToHex(c)) != null)
                        {
                            hadChar = true;
                            cur <<= 4;
                            cur |= (char)n;
                            tocount--;
                            if (tocount == 0)
                            {
                                sb.Append(cur);
                                escaping = false;
                            }
                            continue;
                        }
                        else
                        {
                            if (hadChar) sb.Append(cur);
                        }
                    }
                    else
                    {
                        char d = c;
                        switch (c)
                        {
                            case '\\':
                                d = '\\';
                                break;
                            case '"':
                                d = '"';
                                break;
                            case '\'':
                                d = '\'';
                                break;
                            case 'b':
                                d = '\b';
                                break;
                            case 'f':
                                d = '\f';
                                break;
                            case 'n':
                                d = '\n';
                                break;
                            case 'r':
                                d = '\r';
                                break;
                            case 't':
                                d = '\t';
                                break;
                            case 'u':
                                cur = '\0'; hadChar = false; tocount = 4;
                                continue;
                        }
                        sb.Append(d);
                        escaping = false;
                        continue;
                    }
                }
                // A trailing lone backslash appends nothing.
                escaping = false;
                switch (c)
                {
                    case '\\':
                        escaping = true;
                        tocount = 0;
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Empty entries still add a delimiter only once the builder already holds text, so a
        /// leading empty string leaves no delimiter in front.
        /// </summary>
        public static string ToDelimitedList(this IList<string> strs, string delimiter)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var str in strs)
            {
                sb.AppendDelimited(str, delimiter);

            }
            return sb.ToString();
        }
        #endregion
    }
}
