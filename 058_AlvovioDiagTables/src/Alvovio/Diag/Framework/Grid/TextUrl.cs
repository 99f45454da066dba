/*
 * Text cell that also carries a list of links. Its display text is the translated text with the
 * first link appended in parentheses.
 */
#region

using System.Collections.Generic;

#endregion

namespace Alvovio.Diag.Framework.Grid
{
    public class TextUrl : TextCell
    {
        public List<Url> Urls { get; set; }

        public TextUrl()
        {
            Init();
        }

        public TextUrl(string text):base(text)
        {
            Init();
        }

        /// <summary>
        /// Shared by both constructors so Urls starts empty rather than null.
        /// </summary>
        private void Init()
        {
            Urls = new List<Url>();
        }

        public override string GetCellText(DbLang local, DbLang sdb, ITranslate translate)
        {
            string text = base.GetCellText(local, sdb, translate);
            if (Urls != null && Urls.Count > 0)
            {
                // Only the first entry is appended; any later links are left out of the text.
                text = text + " ( " + Urls[0] + " )";
            }
            return text;
        }
    }
}
