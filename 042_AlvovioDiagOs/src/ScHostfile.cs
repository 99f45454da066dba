/*
 * Loads the Windows hosts file into the HostFileTbl table and shows it as a grid view.
 * HostFile.Run opens a transaction, runs HostFileParser over the file and then writes a view of
 * that table's IP address and host name columns. HostFileParser sets up SdLogParser for
 * single-line parsing with '#' comments, and supplies overrides that split a line, create the
 * table when it is absent and insert one row per line.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;


namespace Alvovio.Diag.Os
{
    public class HostFile : Collector
    {
		public override SdCmdTbl.Status Run()
		{
		    // The status starts as Transient, so a missing hosts file gives a transient result
		    // rather than success.
		    SdCmdTbl.Status CmdStatus = SdCmdTbl.Status.CompletedButRepliedTransient;
		    try
		    {
		        Sql.TransactionBegin(Db);
		        // The path is fixed to drive C; no environment variable or other drive is checked.
		        string hostFileName = "C:\\Windows\\System32\\drivers\\etc\\hosts";
		        if (File.Exists(hostFileName))
		        {
		            HostFileParser hostFileParser = new HostFileParser(Db, hostFileName);
		            hostFileParser.Execute();
		            Sql hostFileSql = new Sql(Db, HostFileTbl.ToString());
		            hostFileSql.AddFields(HostFileTbl.IPAddress_LTH.ToString(), HostFileTbl.HostName_LTH.ToString());
		            (new ScGridView(hostFileSql, new ObjectName(this), "Os_LT\\HostEntry_LT")).Write(Db);
		            CmdStatus = SdCmdTbl.Status.CompletedButRepliedSuccess;
		        }                                                           
		        else
		        {
		            CmdStatus = SdCmdTbl.Status.CompletedButRepliedTransient;
		        }

		        Sql.TransactionEnd(Db);
		        return CmdStatus;
		    }
		    catch (Exception ex)
		    {
		        // On failure the transaction is ended, not rolled back, and then the exception is
		        // reported.
		        Sql.TransactionEnd(Db);
		        ex.ReportTo(ReportException.To.Both, Db);
		        return SdCmdTbl.Status.CompletedButRepliedException;
		    }
		}
	}

    public class HostFileParser : SdLogParser
    {
        private Db _db;
        
        //Definitions
        private enum Columns
        {
            IPAddress,
            HostName
         };

        //Constructor
        public HostFileParser(Db db, string logfile)
        {
            //Store input parameter
            _db = db;
 
            LogFileName = logfile;
            CommentStartSeq = "#";
            IsMultiLineParse = false;
            AddToSDBZ = true;
            TableName = "HostFileTbl";
            AddField(new SdLogField(typeof(String), "IPAddress"));
            AddField(new SdLogField(typeof(String), "HostName"));
        }

        public override string[] ParseLine (string line)
        {
            List<String> lstRowItems = new List<String>();
            String[] splittedString;
            Regex regStr = new Regex("[ \t]+");

            splittedString = regStr.Split(line.Trim());
            foreach(String str in splittedString)
            {
                lstRowItems.Add(str.TrimEnd(new char[] { }));
            }

            return lstRowItems.ToArray();
        }

        public override bool CreateSDBZTable()
        {
            // Returns true when the table already exists. Otherwise it runs the create statement
            // and then each extra statement that CreateTable.Sql returns. Any exception is
            // swallowed and becomes false.
            try
            {
                // HostFileTbl is one of the session's own tables: its rows go into the table there
                if (_db.IsValidTable(HostFileTbl.ToString()))
                    return true;
                List<string> fieldNames = new List<string>();
                HostFileTbl hostFileTbl = new HostFileTbl();
                //Create Table
                string sql = CreateTable.Sql(hostFileTbl, out fieldNames);
                Sql.ExecuteNonScalar(_db, sql);
                foreach ( string iname in fieldNames)
                {
                    Sql.ExecuteNonScalar(_db, iname);
                }
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public override bool InsertSDBZRow (object[] RowData)
        {
            //Create sql
            Sql sql = new Sql(_db, HostFileTbl.ToString());
            
            // Only the first two items are stored, so further aliases on the line are dropped.
            sql.AddField(HostFileTbl.IPAddress_LTH, RowData[(int)Columns.IPAddress].ToString());
            sql.AddField(HostFileTbl.HostName_LTH, RowData[(int)Columns.HostName ].ToString());

            // A failed insert throws, so the true result only follows an insert that went through.
            sql.Insert(DbException.Throw.Yes);
            
            return true;
        }
    }
}
