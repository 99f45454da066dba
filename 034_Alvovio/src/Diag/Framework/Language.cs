using System;

// The attributes are a namespace of their own, so "using Alvovio.Diag.Framework.Language;" with
// [Localize] compiles; the class below keeps "Language.Append(...)" and "[Language.Localize]".
namespace Alvovio.Diag.Framework.Language
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class Localize : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class LocalizeFromCollected : Localize
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class NonLocalize : Attribute
    {
    }
}

namespace Alvovio.Diag
{
    /// <summary>
    /// Formats elements for use in translation resources.
    /// </summary>
    [TESTED]
    public static class Language
    {
        /// <summary>
        /// Selects which key suffix is appended, such as "_LT", "_LTH" or "_LTHD".
        /// </summary>
        public enum Type 
        {
            LT = 0,  // Language translate
            LTH = 1, // Language translate help
            LTHD = 2,
            Text = LT,   // the key text stored in a _LTHD column
            SDDB = LTHD, // a column whose name ends in _LTHD holds a key
            Menu = 3     // menu item names carry no suffix
        };

        public class Localize : Framework.Language.Localize
        {
        }

        public class LocalizeFromCollected : Framework.Language.LocalizeFromCollected
        {
        }

        public class NonLocalize : Framework.Language.NonLocalize
        {
        }

        /// <summary>
        /// Returns a type safe key for a given enumerator.
        /// </summary>
        /// <param name="value">An enum to be stringized and have language appended.</param>
        /// <returns>A safe key for type enum.</returns>
        [TESTED]
        static public string Append(this Enum  value) { return Language.Append(value.ToString(), Type.LT); }
        [TESTED]
        static public string Append(this Enum  value, Type type) { return Language.Append(value.ToString(), type); }
        /// <summary>
        /// Returns a type safe key for a given string.
        /// </summary>
        /// <param name="text">An string to have language appended.</param>
        /// <returns>A safe key for a string.</returns>
        [TESTED]
        static public string Append(this string text) { return Language.Append(text, Type.LT); }
        /// <summary>
        /// Extension form of Append(text) using the LT suffix.
        /// </summary>
        static public string AppendLT(this string text) { return Language.Append(text, Type.LT); }

        /// <summary>
        /// "Price" with Type.LTH gives "Price_LTH"; a null text gives just the suffix.
        /// </summary>
        [TESTED]
        static public string Append(string text, Type type) { return text + AppendStr(type); }

        /// <summary>
        /// "X_LTH" also ends with "_LTH" only, but "X_LTHD" does not end with "_LTH", so each
        /// suffix matches only its own key.
        /// </summary>
        static public bool IsTextType(string text, Type type) { return text.EndsWith(AppendStr(type)); }

        /// <summary>
        /// Given a language string formated with the appropriately formatted suffix,
        /// it strips the suffix, allowing an equals comparison with a native string.
        /// </summary>
        /// <param name="text">Text post conversion by the language system.</param>
        /// <param name="type">Type of localization post-conversion type to remove.</param>
        [TESTED]
        static public string Strip(string text, Type type)
        {
            // Null and empty input come back unchanged.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            string compare = AppendStr(type);
            if (text.EndsWith(compare))
            {
                // Removes one suffix only; "A_LT_LT" gives "A_LT".
                return text.Substring(0, text.Length - compare.Length);
            }
            return text;
        }

        static private string AppendStr(Type type)
        {
            switch (type)
            {
                case Type.LT: return _LT;
                case Type.LTH: return _LTH;
                case Type.LTHD: return _LTHD;
                // An undefined enum value maps to no suffix, so Append leaves the text unchanged.
                default: return string.Empty;
            }
        }

        const string _LT = "_LT";
        const string _LTH = "_LTH";
        const string _LTHD = "_LTHD";
    }
}
