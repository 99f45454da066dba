/*
 * Writes SQL query results as tab-separated text to a local file and registers files for
 * collection into the diagnostics database. The write path is stateful. OpenFile sets the shared
 * FileHandle, the Append methods write through it, and CloseFile flushes and releases it. Callers
 * must therefore open before appending and close afterwards, and appends made with no open file
 * are silently dropped. Queries run against SQLDB, and errors are logged to DB as command log
 * entries instead of being thrown. CollectFile does not use the open file and registers any given
 * path as a collected text file.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Alvovio.Diag.Products
{
    class SqlScriptCollector
    {
        /// <summary>
        /// Diagnostics database that receives log entries; the Append methods skip logging when it
        /// is null.
        /// </summary>
        private Framework.Db DB;
        /// <summary>
        /// Writer shared by the Append methods; it is null before OpenFile, after CloseFile and
        /// after a failed OpenFile.
        /// </summary>
        private TextWriter FileHandle;
        /// <summary>
        /// Connection that AppendTable(string) runs its queries against.
        /// </summary>
        public CommonDb SQLDB { get; set; }

        public SqlScriptCollector(Framework.CommonDb sqldb, Framework.Db db)
        {
            this.SQLDB = sqldb;
            this.DB = db;
        }
        /*
         * CollectFile - Collect file and stores in diagnostics database
         * @param filename - file to be collected
         * @param ViewPath - Path where the file should be copied in the diagnostics database collection. The file will not be copied to database when view path is null or empty.
         * @param Group - groups the files in the command items.
         * @param CmdName - The command name for the result.
         */
        public void CollectFile(string filename, string ViewPath,string Group=null,string CmdName=null)
        {
            // Any failure while building or running the collection is logged as a warning, with
            // the inner exception text when present, and is not rethrown.
            try
            {
                Os.ScTextFile sqlResultFile = new Os.ScTextFile();
                sqlResultFile.Path = filename;
                sqlResultFile.ExpandBy = ExpandBy.None;
                sqlResultFile.SystemView = SystemView.Default;
                Os.ViewTextFile viewResultFile = null;
                if (string.IsNullOrEmpty(ViewPath) == false)
                {
                    viewResultFile = new Os.ViewTextFile();
                    viewResultFile.Path = ViewPath;
                    viewResultFile.Source = new Framework.ObjectName(this);
                    sqlResultFile.Views.Add(viewResultFile);
                }
                Os.ScTextFiles resultFiles = new Os.ScTextFiles();
                resultFiles.Items.Add(sqlResultFile);
                // Without CmdName the command is named after the file without directory or
                // extension, e.g. C:\Temp\waits.txt gives waits.
                if (string.IsNullOrEmpty(CmdName) == false)
                    resultFiles.Name = CmdName;
                else
                    resultFiles.Name = System.IO.Path.GetFileNameWithoutExtension(filename);
                if (string.IsNullOrEmpty(Group) == false)
                    resultFiles.Groups.Add(Group);
                resultFiles.DirectCmd(new Framework.ObjectName(this), resultFiles.Name);
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new Framework.ObjectName(this), SdCmdLogTbl.EntryType.Warning, ex.Message + " " + (ex.InnerException != null ? ex.InnerException.ToString() : "")).Write(this.DB);
            }
        }
        internal bool OpenFile(string filename)
        {
            try
            {
                // An existing file is appended to rather than overwritten, so repeated runs
                // accumulate output in the same file.
                if (File.Exists(filename))
                {
                    FileHandle = File.AppendText(filename);
                }
                else
                {
                    FileHandle = File.CreateText(filename);
                }
                return true;
            }
            catch (Exception ex)
            {
                // On failure the error is logged and FileHandle is reset to null, so later appends
                // write nothing and the false result tells the caller so.
                new CmdLogEntry(new Framework.ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.Message).Write(this.DB);
            }
            FileHandle = null;
            return false;
        }
        internal void CloseFile()
        {
            if (FileHandle != null)
            {
                // Flush comes before Close so buffered lines reach the file; resetting to null
                // lets a second CloseFile call do nothing.
                FileHandle.Flush();
                FileHandle.Close();
                FileHandle = null;
            }
        }
        internal void AppendToFile(string text)
        {
            try
            {
                if (FileHandle != null)
                    FileHandle.WriteLine(text);
            }
            catch (Exception ex)
            {
                if (this.DB != null)
                    new CmdLogEntry(new Framework.ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.Message).Write(this.DB);
            }
        }
        internal void AppendTable(string query)
        {
            try
            {
                // Throw.Yes makes a failed query raise an exception, which is caught below and
                // logged, so nothing is written for that query.
                DataTable dt = Framework.Sql.ExecuteRows(SQLDB,
                    query, Framework.DbException.Throw.Yes);
                AppendTable(dt);
            }
            catch (Exception ex)
            {
                if (this.DB != null)
                    new CmdLogEntry(new Framework.ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.Message).Write(this.DB);
            }
        }
        internal void AppendTable(DataTable dt)
        {
            try
            {
                // A null or empty result, or no open file, writes nothing at all, not even the
                // header line.
                if (dt == null || dt.Rows.Count <= 0 || FileHandle == null)
                    return;
                // Output is a header line of column names, then one line per row, both
                // tab-separated, then a blank line; e.g. columns Id and Name with one row (1, a)
                // give Id\tName, then 1\ta, then an empty line.
                StringBuilder row = new StringBuilder();
                bool isFirst = true;
                foreach (DataColumn column in dt.Columns)
                {
                    if (isFirst == false)
                    {
                        //Dont store a tab in the beginning
                        row.Append("\t");
                    }
                    row.Append(column.ColumnName);
                    isFirst = false;
                }
                FileHandle.WriteLine(row.ToString());
                foreach (DataRow dr in dt.Rows)
                {
                    row = new StringBuilder();
                    isFirst = true;
                    foreach (DataColumn column in dt.Columns)
                    {
                        if (isFirst == false)
                        {
                            //Dont store a tab in the beginning
                            row.Append("\t");
                        }
                        // A database null converts to an empty string through DBNull's ToString,
                        // so that field is left empty between its tabs.
                        row.Append(dr[column].ToString());
                        isFirst = false;
                    }
                    FileHandle.WriteLine(row.ToString());
                }
                // The trailing blank line separates this table from whatever is appended next.
                AppendNewLine();
            }
            catch (Exception ex)
            {
                if (this.DB != null)
                    new CmdLogEntry(new Framework.ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.Message).Write(this.DB);
            }
        }
        internal void AppendNewLine()
        {
            if (FileHandle != null)
                FileHandle.WriteLine("");
        }
    }
}
