/*
 * Appends a value, putting the delimiter first unless the builder is still empty.
 */
using System.Text;

namespace Alvovio.Diag.Framework{
    public static class SdStringBuilder
    {
        public static void AppendDelimited(this StringBuilder sb, string value, string delim)
        {
            if (sb.Length > 0)
                sb.Append(delim);
            sb.Append(value);
        }
    }
}
