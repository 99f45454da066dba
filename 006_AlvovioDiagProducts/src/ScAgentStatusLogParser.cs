/*
 * Reads the DLP agent status log edpa0.log from the agent install folder and stores its entries in
 * the DLPAgentStatusTbl table of the local database. The collector finds the file through the
 * "EDPA.InstallPath" mapping and runs AgentStatusLogParser inside a transaction. The parser
 * declares seven fields and splits each line on '|' into them. For SystemEventLogger lines it
 * breaks the fifth piece into category, subcategory and value. Its table and row methods then
 * write those fields, skipping the three optional ones when they are null.
 */
using System;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    class AgentStatusLogParser : SdLogParser
    {
        /// <summary>
        /// Must equal the number of fields added in the constructor and the number of members in
        /// Columns.
        /// </summary>
        const int FieldCount = 7;

        /// <summary>
        /// Indexes both the split log line and the result array, so its order must match the
        /// AddField calls in the constructor.
        /// </summary>
        private enum Columns
        {
            DateStamp = 0,
            EventID,
            Severity,
            Module,
            Category,
            Subcategory,
            Value
        }

        private Framework.Db _SDBB;

        public AgentStatusLogParser(Db db, string logfile)
        {
            _SDBB = db;
            LogFileName = logfile;
            AddToSDBZ = true;

            // Field Data Type, Field Name.
            AddField(new SdLogField(typeof(DateTime), "DateStamp"));
            AddField(new SdLogField(typeof(int), "EventID"));
            AddField(new SdLogField(typeof(string), "Severity"));
            AddField(new SdLogField(typeof(string), "Module"));
            AddField(new SdLogField(typeof(string), "Category"));
            AddField(new SdLogField(typeof(string), "Subcategory"));
            AddField(new SdLogField(typeof(string), "Value"));
        }

        public override string[] ParseLine(string line)
        {
            // Empty pieces are dropped, so a line like "t||INFO|Mod|x" yields four pieces and
            // every later piece moves down one index.
            string[] values = line.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            string[] result = new string[FieldCount];
            try
            {
                // skip lines without all items.
                if (values.Length < 4)
                {
                    return null;
                }

                // these fields are the same for every record.
                result[(int)Columns.DateStamp] = values[(int)Columns.DateStamp];
                result[(int)Columns.EventID] = values[(int)Columns.EventID];
                result[(int)Columns.Severity] = values[(int)Columns.Severity];
                result[(int)Columns.Module] = values[(int)Columns.Module];

                // the description is useful for identifying fields.
                if (values[(int)Columns.Module].Contains("SystemEventLogger"))
                {
                    // For SystemEventLogger lines, the fifth piece is split on both ':' and ','.
                    // The category, subcategory and value come from subfields 1, 3 and 5, each cut
                    // at its last '.' by BisectAtLast.
                    string[] subfields = values[(int)Columns.Category].Split(new char[] { ':', ',' });
                    if (subfields != null && subfields.Length >= 3)
                    {
                        string cat, subcat, val;
                        subfields[1].BisectAtLast('.', out cat);
                        result[(int)Columns.Category] = cat;
                        subfields[3].BisectAtLast('.', out subcat);
                        result[(int)Columns.Subcategory] = subcat;

                        // A value with no '.' is kept whole, only trimmed.
                        if (subfields[5].IndexOf('.') >= 0)
                        {
                            subfields[5].BisectAtLast('.', out val);
                        }
                        else
                        {
                            val = subfields[5].Trim();
                        }
                        result[(int)Columns.Value] = val;
                    }
                }
                else if (values.Length > (int)Columns.Category)
                {
                    // Other modules keep Category and Subcategory null and put the fifth piece
                    // straight into Value. For example, "t|42|INFO|Mod|text" gives Value "text".
                    result[(int)Columns.Value] = values[(int)Columns.Category];
                }

                return result;

            }
            catch
            {
                //silently swallow parse errors.
            }
            // even if the Parse fails, return the fields that we can.. just in case.
            return result;
        }

        /// <summary>
        /// Creates the DLPAgentStatusTbl table and its indexes in the local database.
        /// </summary>
        public override bool CreateSDBZTable()
        {
            try
            {
                var FnList = new System.Collections.Generic.List<string>();
                var Table = new DLPAgentStatusTbl();
                // CreateTable.Sql returns the create statement and fills FnList with further
                // statements, which run only after the table exists.
                String str = CreateTable.Sql(Table, out FnList);
                Sql.ExecuteNonScalar(_SDBB, str);
                foreach (string Fn in FnList)
                {
                    Sql.ExecuteNonScalar(_SDBB, Fn);
                }
                return true;
            }
            catch (Exception Ex)
            {
                // Errors are reported silently and turn into a false return instead of an
                // exception.
                Ex.ReportSereSilent(_SDBB.LogReportException);
            }
            return false;
        }

        public override bool InsertSDBZRow(Object[] RowData)
        {
            // Insert Row.

            try
            {
                // DateStamp, EventID, Severity and Module are always written. Any exception while
                // building or inserting the row is swallowed and gives false.
                Sql Sql = new Sql(_SDBB, DLPAgentStatusTbl.ToString());
                Sql.AddField(DLPAgentStatusTbl.Time_LTH, RowData[(int)Columns.DateStamp].ToString());
                Sql.AddField(DLPAgentStatusTbl.EventID_LTH, RowData[(int)Columns.EventID].ToString());
                Sql.AddField(DLPAgentStatusTbl.Severity_LTH, RowData[(int)Columns.Severity].ToString());
                Sql.AddField(DLPAgentStatusTbl.Module_LTH, RowData[(int)Columns.Module].ToString());
                // Category, Subcategory and Value are added only when present, since ParseLine
                // leaves them null for non-SystemEventLogger lines. Value goes into the
                // Description column.
                if (RowData[(int)Columns.Category] != null)
                {
                    Sql.AddField(DLPAgentStatusTbl.Category_LTH, RowData[(int)Columns.Category].ToString());
                }
                if (RowData[(int)Columns.Subcategory] != null)
                {
                    Sql.AddField(DLPAgentStatusTbl.Subcategory_LTH, RowData[(int)Columns.Subcategory].ToString());
                }
                if (RowData[(int)Columns.Value] != null)
                {
                    Sql.AddField(DLPAgentStatusTbl.Description_LTH, RowData[(int)Columns.Value].ToString());
                }
                Sql.Insert();
                return true;
            }
            catch { }
            return false;
        }
    }

    /// <summary>A Collector to process Alvovio DLP agent status logs and store the entries
    /// into the SDB.  
    /// </summary>
    public class ScAgentStatusLogParser : Collector
    {
        public override Tables.SdCmdTbl.Status Run()
        {
            Tables.SdCmdTbl.Status RunStatus = Tables.SdCmdTbl.Status.NotFound;
            try
            {
                Sql.TransactionBegin(Db);
                string DlpAgentPath = FsRegMap.GetPath(Db, "EDPA.InstallPath");
                // The log name is joined with a backslash, so this path is built Windows-style.
                string EdpaLogPath = DlpAgentPath + "\\edpa0.log";
                // A missing log file is not an error: the run ends with NotFound and nothing is
                // parsed.
                if (System.IO.File.Exists(EdpaLogPath))
                {
                    AgentStatusLogParser parser = new AgentStatusLogParser(Db, EdpaLogPath);
                    parser.Execute();
                    RunStatus = Tables.SdCmdTbl.Status.Done;
                }
                else
                {
                    RunStatus = Tables.SdCmdTbl.Status.NotFound;
                }
                // This is reached only when no exception is thrown. On an exception the
                // transaction is ended in the catch.
                Sql.TransactionEnd(Db);
                return RunStatus;
            }
            catch (Exception e)
            {
                // The exception is written to the log rather than reported silently, and the run
                // returns Exception.
                Sql.TransactionEnd(Db);
                e.ReportTo(Help.ReportException.To.Log, Db);
            }
            return Tables.SdCmdTbl.Status.Exception;
        }
    }
}
