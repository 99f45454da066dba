using System.Text;

namespace System.Text 
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Appends the string to the StringBuilder, with the delimiter separating the string from 
        /// previous text.  The delimiter is only inserted between text in the StringBuilder (i.e.
        /// appending a string to an empty StringBuilder does not insert the delimiter at the beginning
        /// of the StringBuilder.  Without a delimiter a comma separates them, as every caller gives.
        /// </summary>
        public static void AppendDelimited(this StringBuilder sb, string value, string delim = ",")
        {
            // Only the builder's length decides whether the delimiter goes in, so a first value
            // that is empty makes the next append skip the delimiter.
            if (sb.Length > 0)
            {
                sb.Append(delim);
            }
            sb.Append(value);
        }
    }
}
