/*
 * Writes a bold header row into the first row group of a flow-document table, one cell per header
 * string, each cell holding a RunLt. ElementHeader first passes each header through
 * LtString.Format and uses the raw header when that gives null or empty. ElementHeaderLt skips
 * formatting and always uses the raw header text. IsHeaderDisplayed tells callers whether any
 * header exists, so they can leave the table out when there is none.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;

namespace Alvovio.Diag.Framework
{
    public class ElementHeader
    {
        /**
         * If there is no header stop writing the element table
         */
        public bool IsHeaderDisplayed
        {
            get
            {
                // An empty Headers list means no header row; a null list would throw here, but the
                // constructors always set one.
                if (Headers.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public List<string> Headers { get; set; }

        public ElementHeader()
        {
            Headers = new List<string>();
        }

        public virtual void AddHeader(TableRowGroupCollection tableRowGroupCollection)
        {

            System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();
            row.FontWeight = System.Windows.FontWeights.Bold;

            foreach (string text in Headers)
            {
                // Formatting with an empty argument; a null or empty result falls back to the
                // unformatted header in the else branch.
                string formatText = LtString.Format(text, "");
                if (!String.IsNullOrEmpty(formatText))
                {
                    row.Cells.Add(new TableCell(new System.Windows.Documents.Paragraph(new RunLt(formatText))));
                }
                else
                {
                    row.Cells.Add(new TableCell(new System.Windows.Documents.Paragraph(new RunLt(text))));
                }
            }

            // Indexes RowGroups[0], so the table must already have a row group or this throws; the
            // header is appended after any rows already in that group.
            tableRowGroupCollection[0].Rows.Add(row);
        }

    }


    public class ElementHeaderLt : ElementHeader
    {
        public ElementHeaderLt()
        {
            this.Headers = new List<string>();
        }

        public override void AddHeader(TableRowGroupCollection tableRowGroupCollection)
        {

            System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();
            row.FontWeight = System.Windows.FontWeights.Bold;
            
            foreach (string text in Headers)
                {
                    // Raw header text only; RunLt translates it itself, with no LtString.Format
                    // step.
                    row.Cells.Add(new TableCell(new System.Windows.Documents.Paragraph(new RunLt(text))));
                }

            tableRowGroupCollection[0].Rows.Add(row);
        }
    }
    
}
