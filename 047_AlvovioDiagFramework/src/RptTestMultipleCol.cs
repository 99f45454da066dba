/*
 * Holds a table-shaped report test: an optional translatable title, column headers, and rows of
 * translatable values, each row with its own status. Rows added through AddTestRow fold their
 * status into the table's Status with Rdts.UpdateStatus, so rows written straight into Rows leave
 * Status unchanged. Translate pushes one language into the title, every header and every row.
 * CopyToClipboard writes tab-separated lines from the current text, while GetTestText translates
 * ids again through the databases it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Alvovio.Help;
using Db = Alvovio.Diag.Framework;
using Lang = Alvovio.Diag.Language;
using Rdts = Alvovio.Diag.Tables.SdRptTbl;

namespace Alvovio.Diag.Framework
{
    [Lang.Localize]
    public class RptTestMultipleCol : RptTest, Alvovio.Diag.Tables.ICopyableReportTest
    {
        public LtString Title { get; set; }
        public List<TestColHeader> Headers { get; set; }
        public List<TestRow> Rows { get; set; }

        /// <summary>
        /// Status starts at None so that the rows added later decide it through Rdts.UpdateStatus;
        /// Headers and Rows start empty so the loops below have a list to walk.
        /// </summary>
        public RptTestMultipleCol()
        {
            Status = Rdts.StatusType.None;
            Headers = new List<TestColHeader>();
            Rows = new List<TestRow>();
        }
        public RptTestMultipleCol(List<TestColHeader> headers)
            : this()
        {
            // Replaces the empty header list with the caller's own list object, so later changes
            // to that list also show in this table.
            Headers = headers;
        }

        public RptTestMultipleCol(string id)
            : this()
        {
            Id = id;
        }
        public RptTestMultipleCol(string id, string title)
            : this(id)
        {
            Title = new LtString(title);
        }
        public RptTestMultipleCol(string id, string title, List<TestColHeader> headers)
            : this(id, title)
        {
            Headers = headers;
        }

        public void AddTestRow(TestRow testRow)
        {
            Rows.Add(testRow);
            // The row's status is merged into the table's status rather than replacing it;
            // Rdts.UpdateStatus decides how the two combine.
            Status = Rdts.UpdateStatus(Status, testRow.Status);
        }

        #region IReportTest Members

        public override void Translate(DbLang dbLang, string isoLang)
        {
            // Title is only set by the title constructors, so a table built without one has no
            // title to translate.
            if (Title != null)
                Title.SetTranslation(isoLang, dbLang);
            foreach (TestColHeader e in Headers)
                e.Translate(dbLang, isoLang);

            foreach (TestRow e in Rows)
                e.Translate(dbLang, isoLang);
        }
        #endregion

        #region ICopyableReportTest members

        public override void CopyToClipboard(System.Text.StringBuilder clipboardData)
        {
            // The status name and the title are four spaces apart; a null Title becomes an empty
            // slot through string.Format.
            string test = string.Format("{0}    {1}",
                Enum.GetName(typeof(Rdts.StatusType), this.Status),
                this.Title);

            clipboardData.AppendLine(test);

            StringBuilder col = new StringBuilder();
            // The column line opens with a tab and a Status label, matching the row lines below,
            // which open with a tab and the row's status name, so values sit under their headers.
            col.Append("\tStatus\t");

            foreach (TestColHeader h in this.Headers)
            {
                col.Append(h.Title);
                col.Append("\t");
            }

            clipboardData.AppendLine(col.ToString());

            foreach (TestRow r in this.Rows)
            {
                StringBuilder row = new StringBuilder();
                // Each row line is a tab, the status name, then each value's current Text, with a
                // tab after every cell, so every line ends in a tab.
                row.Append("\t");
                row.Append(Enum.GetName(typeof(Rdts.StatusType), r.Status));
                row.Append("\t");

                foreach (LtString v in r.Values)
                {

                    row.Append(v.Text);
                    row.Append("\t");
                }

                clipboardData.AppendLine(row.ToString());
            }
        }
        /// <summary>
        /// Builds an indented text form. Status labels, the title and cell values are translated
        /// from their ids through sdb, and the Status column label through local; header titles are
        /// appended as they are.
        /// </summary>
        public string GetTestText(int indent, DbLang local, DbLang sdb)
        {
            StringBuilder sb = new StringBuilder();
            string spacer = new string('\t', indent);

            // A table built without a title leaves the title slot after the status empty.
            sb.AppendLine(spacer
                + LtString.Format(Status).Translate(sdb) + "\t"
                + (Title != null ? Title.Id.Translate(sdb) : string.Empty));

            // Unlike the clipboard form, each header is preceded by a tab rather than followed by
            // one, so this line has no trailing tab.
            sb.Append(spacer + "\t" + "Status_LT".Translate(local));
            foreach (TestColHeader v in Headers)
            {
                sb.Append('\t');
                sb.Append(v.Title);
            }

            sb.AppendLine();

            foreach (TestRow r in Rows)
            {
                sb.Append(spacer);
                sb.Append('\t');

                // Each row is indented one tab past the table line, and each value is preceded by
                // a tab.
                sb.Append(LtString.Format(r.Status).Translate(sdb));

                foreach (LtString v in r.Values)
                {
                    sb.Append('\t');
                    sb.Append(v.Id.Translate(sdb));
                }

                sb.AppendLine();
            }

            return sb.ToString();
        }
        #endregion


    } // end of RptTestMultColl class
} // end of namespace
