using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    /// <summary>
    /// One licence meter of a product: the active count (a number or a key such as "Valid_LT"),
    /// the meter type key ("Users_LT", may be empty) and what is shown after it ("Expired_LT",
    /// "+ 10", may be null), shown together on one line.
    /// </summary>
    public class MeterCount
    {
        public string ActiveCount { get; private set; }
        public string MeterType { get; private set; }
        public string Expired { get; private set; }

        public MeterCount(string activeCount, string meterType) : this(activeCount, meterType, null)
        {
        }

        public MeterCount(string activeCount, string meterType, string expired)
        {
            ActiveCount = activeCount;
            MeterType = meterType;
            Expired = expired;
        }

        public string ToLTID()
        {
            return Join(ActiveCount, MeterType, Expired);
        }

        public string ToLTIDNoExpired()
        {
            return Join(ActiveCount, MeterType);
        }

        /// <summary>
        /// A composite whose key "{1} {2} ..." has no text of its own, so each part is translated
        /// and the parts are joined by spaces.
        /// </summary>
        private static string Join(params string[] parts)
        {
            List<object> shown = new List<object>();
            string key = string.Empty;
            foreach (string part in parts)
            {
                if (string.IsNullOrEmpty(part))
                    continue;
                shown.Add(part);
                key += (key.Length == 0 ? "{" : " {") + shown.Count + "}";
            }
            return LtString.Format(key, shown.ToArray());
        }
    }
}
