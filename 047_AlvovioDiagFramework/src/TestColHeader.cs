/*
 * Describes one column of a report table by a translatable title and a width, where 0 is the
 * default.
 */
using Db = Alvovio.Diag.Framework;
using Lang = Alvovio.Diag.Language;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    public class TestColHeader
    {
        public LtString Title { get; set; }
        public int Width { get; set; }

        public TestColHeader()
        { }
        public TestColHeader(string title, int width = 0)
        {
            this.Title = new LtString(title);
            this.Width = width;
        }

        /// <summary>What a column holds; a Description column takes the width its text needs.</summary>
        public enum TestColType { Description }

        /// <summary>
        /// The type and status overloads both ignore their second argument and give width 0, the
        /// same as the title-only form.
        /// </summary>
        public TestColHeader(string title, TestColType type)
            : this(title, 0)
        {
        }

        public TestColHeader(string title, Alvovio.Diag.Tables.SdRptTbl.StatusType status)
            : this(title, 0)
        {
        }

        /// <summary>
        /// Title is null after the parameterless constructor, so it must be set before Translate is
        /// called.
        /// </summary>
        public void Translate(DbLang dbLang, string isoLang)
        {
            Title.SetTranslation(isoLang, dbLang);
        }
    }
}
