/*
 * Forms the abstract base for grids of child test rows that keep their own status. Asking for a
 * status column adds a Status_LT header. Sort orders rows with SortStatusCell on the column that
 * FindStatusColumn returns. UpdateStatus() works out a still-None status by merging the rows'
 * status cells, then falls back to Good. Statuses yields the status of each row that has a
 * StatusCell in that column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Rdts = Alvovio.Diag.Tables.SdRptTbl;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Framework
{
    [XmlInclude(typeof(TestsMultipleCol))]
    [XmlInclude(typeof(TestsSingleCol))]
    public abstract class Tests : ShGrid
    {
        public bool AreTestsPresent {
            get
            {
                if (Rows != null && Rows.Count != 0)
                    return true;

                return false;
            } 
        }
        /// <summary>
        /// A grid with no rows still counts as having content when it shows headers.
        /// </summary>
        public override bool HasContent
        {
            get
            {
                return this.AreTestsPresent || ShowHeaders;
            }
        }

        /// <returns> True if the grid has status icons </returns>
        public bool HasStatusColumn { get; set; }
        public Rdts.StatusType Status { get; set; }

        public Tests()
        {
            Status = Rdts.StatusType.None;
            ShowGridLines = false;
        }
        public Tests(bool hasStatusColumn)
            : this()
        {
            HasStatusColumn = hasStatusColumn;
            // Only with the flag does the Status_LT header exist, and Statuses yields values only
            // when the flag is set.
            if (HasStatusColumn)
            {
                Headers.Add(new Header("Status_LT"));
            }
        }

        #region SortCells() public
        public void Sort()
        {
            // A return of -1 means no status column was found, and the rows stay in their current
            // order.
            int columnToSort = this.FindStatusColumn();

            //Report sections do not have status column
            if (columnToSort != -1)
            {
                this.Rows.Sort(new SortStatusCell(columnToSort));
            }
        }
        #endregion

        #region UpdateStatus - UpdateStatus public, if tests has status column - update also from rows
        public void UpdateStatus(Rdts.StatusType newStatus)
        {
            this.Status = Rdts.UpdateStatus(Status, newStatus);
        }

        /// <summary>
        /// Only a None status is worked out again: each row's status cell is merged in; if it is
        /// still None, it becomes Good. Example: a grid built without a status column yields no
        /// statuses, so its status ends as Good.
        /// </summary>
        public Tests UpdateStatus()
        {
            if (Status == Rdts.StatusType.None)
            {
                SetFinalStatus();
            }

            if (Status == Rdts.StatusType.None)
            {
                Status = Rdts.StatusType.Good;
            }

            return this;
        }

        private void SetFinalStatus()
        {
            foreach (Rdts.StatusType status in this.Statuses)
            {
                UpdateStatus(status);
            }
        }
        #endregion

        #region Clipboard
        /// <summary>
        /// Does nothing here.
        /// </summary>
        public virtual void CopyToClipboard(System.Text.StringBuilder clipboardData)
        { }
        #endregion

        #region foreach (StatusCell tsc in this.Rows('Status_LT')) funks
        //
        // ugly and slow as heck, but works.
        // get StatusCell's
        // return enumerable of Status
        //
        public IEnumerable<Rdts.StatusType> Statuses
        {
            // Lazy: yields nothing without a status column or when FindStatusColumn gives -1, and
            // skips rows whose cell at that index is not a StatusCell.
            get
            {
                if (this.HasStatusColumn)
                {
                    int sc = this.FindStatusColumn();

                    if (sc == -1) yield break;

                    foreach (Row r in this.Rows)
                    {
                        StatusCell statusCell = r.Cells[sc] as StatusCell;

                        if (statusCell == null) continue;

                        yield return statusCell.Status;
                    }
                }
            }

        }
        #endregion        
    }
}
