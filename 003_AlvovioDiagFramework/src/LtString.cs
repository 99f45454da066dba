using System;
using System.Text;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A translatable string: Id is a key ("Next_LT"), a composite "| key|arg1|arg2" built by
    /// Format, or plain text. Text is Id until SetTranslation gives it the text from a DbLang.
    /// </summary>
    public class LtString
    {
        /// <summary>
        /// Starts a composite: the key follows, then each argument after a '|'.
        /// </summary>
        public const string CompositePrefix = "| ";
        /// <summary>
        /// Starts an option: "|?key|fallback" gives the key's text, or the fallback when the key
        /// has none.
        /// </summary>
        public const string OptionPrefix = "|?";

        public string Id { get; private set; }
        public string Text { get; private set; }

        public LtString() : this(string.Empty)
        {
        }

        public LtString(string id)
        {
            Id = id;
            Text = id;
        }

        public LtString(LtString other)
        {
            Id = other.Id;
            Text = other.Text;
        }

        public LtString(string id, string iso, DbLang dbLang) : this(id)
        {
            SetTranslation(iso, dbLang);
        }

        public static implicit operator LtString(string id)
        {
            return id == null ? null : new LtString(id);
        }

        /// <summary>
        /// Looks Id up in dbLang for the language iso, keeps the text in Text and returns it.
        /// </summary>
        public string SetTranslation(string iso, DbLang dbLang)
        {
            Text = dbLang.Text(Id, iso);
            return Text;
        }

        public override string ToString()
        {
            return Text;
        }

        /// <summary>Orders by the text (the translation where set), in the current culture.</summary>
        public int CompareTo(LtString other)
        {
            return string.Compare(ToString(), other == null ? null : other.ToString(), StringComparison.CurrentCulture);
        }

        /// <summary>
        /// "| key|arg1|arg2": the key's text with {1}, {2}, ... replaced by the arguments, each
        /// translated in turn. Without arguments the key itself is returned.
        /// </summary>
        public static string Format(string key, params object[] args)
        {
            if (args == null || args.Length == 0)
                return key;
            StringBuilder composite = new StringBuilder(CompositePrefix).Append(key);
            foreach (object arg in args)
                composite.Append('|').Append(arg is LtString ? ((LtString)arg).Id : Convert.ToString(arg));
            return composite.ToString();
        }

        /// <summary>
        /// The key of an enum value, e.g. Ok gives "Ok_LT".
        /// </summary>
        public static string Format(Enum value)
        {
            return Diag.Language.Append(value);
        }

        public static string FormatOption(string key, string fallback)
        {
            return OptionPrefix + key + "|" + fallback;
        }

        public static string GetText(LtString text)
        {
            return text == null ? null : text.Text;
        }

        public static bool IsNullOrEmpty(LtString text)
        {
            return text == null || string.IsNullOrEmpty(text.Id);
        }

        public static string AppendLT(string text)
        {
            return Diag.Language.AppendLT(text);
        }

        public static string BreakIntoTwoLines(LtString text)
        {
            return SdString.BreakIntoTwoLines(GetText(text));
        }
    }
}
