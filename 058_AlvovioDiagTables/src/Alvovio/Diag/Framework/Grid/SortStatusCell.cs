/*
 * Orders grid rows by the StatusCell found in one fixed column, as an IComparer<Row> for sorting.
 */
#region

using System;
using System.Collections.Generic;
using Alvovio.Diag.Tables;

#endregion

namespace Alvovio.Diag.Framework.Grid
{
    /// <summary>
    /// Sorts results base on StatusCell.StatusType.
    /// </summary>
    public class SortStatusCell:IComparer<Row>
    {
        private int _StatusIndex;

        public SortStatusCell(int statusIndex)
        {
            _StatusIndex = statusIndex;
        }

        #region IComparer<Row> Members

        public int Compare(Row a, Row b)
        {
            // A row counts as missing when it is null, has no cell list, is too short for the
            // index, or holds no StatusCell there.
            bool IsACellNull = a == null || a.Cells == null || _StatusIndex >= a.Cells.Count || (a.Cells[_StatusIndex] as StatusCell) == null;
            bool IsBCellNull = b == null || b.Cells == null || _StatusIndex >= b.Cells.Count || (b.Cells[_StatusIndex] as StatusCell) == null;

            // Missing rows sort before present ones, and two missing rows compare equal.
            if (IsACellNull)
            {
                if (!IsBCellNull)
                    return -1;
                return 0;
            }

            if (IsBCellNull)
                return 1;

            StatusCell aCell = (a.Cells[_StatusIndex] as StatusCell);
            StatusCell bCell = (b.Cells[_StatusIndex] as StatusCell);

            // Uses the enum's CompareTo, so order follows StatusType's underlying numeric values.
            return aCell.Status.CompareTo(bCell.Status);
        }

        #endregion
    }
}
