/*
 * A report test with a single translatable text, Col1, beside the id and status kept by the
 * RptTest base. Translate sets Col1's language. CopyToClipboard writes the status name and Col1's
 * current text on one line, while GetTestText writes one indented line with the status and Col1's
 * id translated through sdb.
 */
using System;
using System.Text;

using Db = Alvovio.Diag.Framework;
using Lang = Alvovio.Diag.Language;
using Rdts = Alvovio.Diag.Tables.SdRptTbl;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    [Lang.Localize]
    public class RptTestSingleCol : RptTest, Alvovio.Diag.Tables.ICopyableReportTest
    {
        public LtString Col1 { get; set; }

        /// <summary>
        /// Col1 stays null here; Translate, CopyToClipboard and GetTestText all read it, so it must
        /// be set before any of them is called.
        /// </summary>
        public RptTestSingleCol()
        {}
        public RptTestSingleCol(string id, Rdts.StatusType status, string col1)
            : base(id, status)
        {
            Col1 = new LtString(col1);
        }

        #region IReportTest Members
        public override void Translate(DbLang dbLang, string isoLang)
        {
            Col1.SetTranslation(isoLang, dbLang);
        }
        #endregion

        #region ICopyableReportTest members
        public override void CopyToClipboard(System.Text.StringBuilder clipboardData)
        {
            // The status name and Col1's text are four spaces apart, the same layout as a table
            // test's header line.
            string outString = string.Format("{0}    {1}",
                Enum.GetName(typeof(Rdts.StatusType), this.Status),
                this.Col1.Text);

            clipboardData.AppendLine(outString);
        }

        public string GetTestText(int indent, DbLang local, DbLang sdb)
        {
            return new string('\t', indent)
                + LtString.Format(Status).Translate(sdb)
                + "\t"
                + Col1.Id.Translate(sdb) + Environment.NewLine;
        }
        #endregion
    } // end of RptTestSingleCol class
}
