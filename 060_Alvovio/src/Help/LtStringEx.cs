using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    /// <summary>
    /// An LtString made from a key and its arguments, and translation of a key in one call: the
    /// language database and language default to those of UiProperties.Current.
    /// </summary>
    public class LtStringEx : LtString, ITranslate
    {
        public LtStringEx()
        {
        }

        public LtStringEx(string key, params object[] args) : base(Format(key, args))
        {
        }

        /// <summary>
        /// Put in the text in place of {1}, {2}, ... each time Text is read.
        /// </summary>
        public List<object> Args { get; set; }

        public new string Text
        {
            get
            {
                string text = base.Text;
                if (Args != null)
                    for (int i = 0; i < Args.Count; i++)
                        text = text.Replace("{" + (i + 1) + "}", Convert.ToString(Args[i]));
                return text;
            }
        }

        public LtStringEx(LtString other) : base(other)
        {
        }

        public static implicit operator LtStringEx(string key)
        {
            return key == null ? null : new LtStringEx(key);
        }

        public static string Translate(string ltid)
        {
            return Translate(ltid, null, null);
        }

        public static string Translate(string ltid, DbLang dbLang)
        {
            return Translate(ltid, null, dbLang);
        }

        public string TranslateString(string ltid, DbLang db)
        {
            return Translate(ltid, db);
        }

        public static string Translate(string ltid, string iso, DbLang dbLang = null)
        {
            if (iso == null)
                iso = UiProperties.Current.Iso;
            if (dbLang != null)
                return dbLang.Text(ltid, iso);
            using (DbLang opened = UiProperties.Current.OpenDbLang())
                return opened.Text(ltid, iso);
        }
    }

    public static class LtStringExtensions
    {
        /// <summary>
        /// "Key_LT".Translate() is LtStringEx.Translate("Key_LT").
        /// </summary>
        public static string Translate(this string ltid)
        {
            return LtStringEx.Translate(ltid);
        }

        /// <summary>
        /// "Key_LT".Translate(iso) is the key's text in the language iso.
        /// </summary>
        public static string Translate(this string ltid, string iso)
        {
            return LtStringEx.Translate(ltid, iso);
        }

        /// <summary>
        /// "Key_LT".Translate(dbLang) is the key's text from dbLang in the language of UiProperties.Current.
        /// </summary>
        public static string Translate(this string ltid, DbLang dbLang)
        {
            return LtStringEx.Translate(ltid, dbLang);
        }

        /// <summary>
        /// "Key_LT".Format(args) is LtString.Format("Key_LT", args).
        /// </summary>
        public static string Format(this string key, params object[] args)
        {
            return LtString.Format(key, args);
        }
    }
}
