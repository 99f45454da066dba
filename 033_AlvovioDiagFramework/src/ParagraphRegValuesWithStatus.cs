/*
 * Extends the registry value table with leading Status and Message columns computed by a script.
 * The base table calls AddBeforeHeaders once for the header row and AddBeforeValue for each value
 * row, and both add two cells ahead of Name, Type and Data. For each value the compiled
 * RegValueStatusScript returns a status and a message. The status is written into the shared
 * ElementStatus, which then colors the row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    public class RegValueStatusScript : ScriptSharpEx
    {
        /// <summary>
        /// The value and an empty placeholder are passed as the script arguments; any exception
        /// from compiling or invoking yields success with an empty message.
        /// </summary>
        public SdRptTbl.StatusType Run(StRegValue value, out string message)
        {
            message = string.Empty;

            try
            {
                object[] cargs = {
                    value, 
                    string.Empty
                };
                SdRptTbl.StatusType status = (SdRptTbl.StatusType)Compile().Invoke(IScriptSharpRun, cargs);

                // The script's message comes back in the second slot of the argument array, which
                // is read after the call.
                message = (string)cargs[1];

                return status;
            }
            catch(Exception)
            {
            }

            return SdRptTbl.StatusType.success;
        }
    }

    public class TableRegValuesWithStatus : TableRegValues
    {
        public ElementStatus ElementStatus { get; set; }
        public RegValueStatusScript Script { get; set; }

        public TableRegValuesWithStatus() : base()
        {
            this.ElementStatus = new ElementStatus();
            this.ElementStatus.UseStatus = true;
        }

        public TableRegValuesWithStatus(StRegKey regKey, List<string> values, ElementStatus elementStatus, RegValueStatusScript script)
            : base(regKey, values)
        {
            this.ElementStatus = elementStatus;
            this.Script = script;
        }

        protected override void AddBeforeHeaders(System.Windows.Documents.TableRow row)
        {
            Columns.Add(CreateColumn());
            row.Cells.Add(new TableCell(new System.Windows.Documents.Paragraph(new Run("Status"))));

            Columns.Add(CreateColumn());
            row.Cells.Add(new TableCell(new System.Windows.Documents.Paragraph(new Run("Message"))));
        }

        protected override void AddBeforeValue(System.Windows.Documents.TableRow row, StRegValue value)
        {
            // Without a script, two empty cells still fill the Status and Message positions, so
            // the row's cells line up with the header.
            if(this.Script == null)
            {
                AddEmpty(row);
                return;
            }

            try
            {
                string msg = string.Empty;

                // ElementStatus is one object reused by every row, so each row overwrites its
                // status before SetColor applies it to that row.
                this.ElementStatus.Status = this.Script.Run(value, out msg);
                this.ElementStatus.SetColor(row);

                row.Cells.Add(new TableCell(new System.Windows.Documents.Paragraph(new Run(this.ElementStatus.Status.ToString()))));

                System.Windows.Documents.Paragraph p = new System.Windows.Documents.Paragraph(new Run(msg));
                p.TextAlignment = TextAlignment.Left;
                row.Cells.Add(new TableCell(p));
            }
            catch (Exception e)
            {
                // Shows the exception text, then adds empty cells in place of status and message.
                Alvovio.Diag.Framework.SdMessageBox.Show("Script exception: " + e.ToString());
                AddEmpty(row);
            }
        }

        void AddEmpty(System.Windows.Documents.TableRow row)
        {
            row.Cells.Add(new TableCell(new System.Windows.Documents.Paragraph(new Run(string.Empty))));
            row.Cells.Add(new TableCell(new System.Windows.Documents.Paragraph(new Run(string.Empty))));
        }
    }
}
