using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Maps a text to its replacement; a text without one reads as itself.
    /// </summary>
    public class ReplacementDictionary<T> : Dictionary<T, T>
    {
        public new T this[T key]
        {
            get
            {
                T value;
                return TryGetValue(key, out value) ? value : key;
            }
            set { base[key] = value; }
        }
    }
}
