/*
 * Copies the contents of a SQL Server table into the diagnostics collection. CollectTable builds a
 * SELECT from a table name, an optional column list and a WHERE clause, and runs it on SQLDB. It
 * then takes one of two paths. By default it recreates the result as a table in the diagnostics
 * database DB, inserts the rows one by one and registers a grid view over that table. Otherwise it
 * writes the rows to a temp text file and registers that file through CollectFile. Both paths
 * place the result under a view path built from ForProduct, the source database name and the table
 * name, and log failures to DB instead of rethrowing.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Alvovio.Diag.Products
{
    class SqlTableCollector
    {
        /// <summary>
        /// Source connection, either passed in or opened by the second constructor.
        /// </summary>
        private Framework.CommonDb  SQLDB;
        private Framework.Db DB;
        /// <summary>
        /// Product segment of the view path, e.g. CA gives ...\CA_LT\DBOTables_LT\....
        /// </summary>
        private string ForProduct;
        public SqlTableCollector(Framework.CommonDb sqldb, Framework.Db db,string forProduct)
        {
            this.SQLDB = sqldb;
            this.DB = db;
            this.ForProduct = forProduct;
        }
        /// <summary>
        /// Opens its own SQL Server connection from the given credentials; CollectTable does
        /// nothing if that connection is not open.
        /// </summary>
        public SqlTableCollector(Framework.Db db,string Datasource, string Dbname, string Username, string Password,string forProduct)
        {
            this.DB = db;
            this.SQLDB = new Framework.CommonDb(Help.DBType.SQLServer);
            this.SQLDB.Open(Datasource,Dbname,Username,Password);
            this.ForProduct = forProduct;
        }
        /*
         * CollectTable - Uses a select statement to collect query and stores it in the diagnostics database
         * @param Tablename - The name of the table for SELECT statement
         * @param Columns - The list of columns to select
         * @param WhereClause - Any additional query clause to restrict results
         */
        public void CollectTable(string Tablename, List<string> Columns = null, string WhereClause = null, bool SaveAsSDBZTable=true)
        {
            // An empty table name or an unopened connection makes the call a silent no-op, with
            // nothing logged.
            if (string.IsNullOrEmpty(Tablename))
                return;
            if(this.SQLDB == null || this.SQLDB.IsConnectionOpen == false)
                return;
            try
            {
                // e.g. Tablename dbo.Jobs, Columns [Id, State] and WhereClause State=2 give SELECT
                // Id,State FROM dbo.Jobs WHERE State=2; with no column list the select list is *.
                StringBuilder sqlQuery = new StringBuilder("SELECT ");
                if (Columns != null)
                {
                    sqlQuery.Append(string.Join(",", Columns.ToArray()));
                }
                else
                {
                    sqlQuery.Append("*");
                }
                sqlQuery.Append(" FROM " + Tablename);
                if (string.IsNullOrEmpty(WhereClause) == false)
                {
                    sqlQuery.Append(" WHERE " + WhereClause);
                }
                DataTable dt = Framework.Sql.ExecuteRows(this.SQLDB,
                    sqlQuery.ToString(), Framework.DbException.Throw.Yes);
                // Dots become underscores, e.g. dbo.Jobs becomes dbo_Jobs; this name is used for
                // the created table, its INSERTs, the grid query, the temp file name and the view
                // path.
                dt.TableName = Tablename.Replace( '.' , '_');
                if (SaveAsSDBZTable)
                {
                    // Without a diagnostics database the fetched rows are discarded and nothing is
                    // logged.
                    if (this.DB == null)
                    {
                        return;
                    }
                    int inserted = WriteToSDBZ(dt);
                    // WriteToSDBZ returns the number of rows inserted, which is never negative, so
                    // the grid view is registered whenever this branch runs, even with zero rows.
                    if (inserted >= 0)
                    {
                        Framework.Sql sql = new Framework.Sql();
                        sql.SelectStr = "select * from " + dt.TableName;
                        // e.g. ForProduct CA, database Db1 and table dbo_Jobs give
                        // DataByApplication_LT\Alvovio_LT\CA_LT\DBOTables_LT\Db1\dbo_Jobs.
                        Framework.ScGridView collector = new Framework.ScGridView(sql, new Framework.ObjectName(this),
                                                                                  string.Format(
                                                                                        @"DataByApplication_LT\Alvovio_LT\{0}_LT\DBOTables_LT\{1}\{2}",
                                                                                        ForProduct, SQLDB.DbName,
                                                                                        dt.TableName));
                        collector.Write(this.DB);
                    }
                }
                else
                {
                    // The file name joins the database and table names, e.g. Db1_dbo_Jobs.txt,
                    // inside the application's private temp folder.
                    string filename = Path.Combine(Framework.App.Current.PrivateTempDir,
                                                   string.Format("{0}_{1}.txt", SQLDB.DbName, dt.TableName));

                    EVUtils.WriteToFile(dt,filename);
                    // CollectFile builds its view path from the same pattern as the grid branch,
                    // so both storage modes end up at the same location.
                    CollectFile(filename,dt.TableName);
                }
            }
            catch (Exception ex)
            {
                // Errors from the query or from storing are logged as warnings only when DB
                // exists; otherwise they are dropped.
                if(this.DB != null)
                    new CmdLogEntry(new Framework.ObjectName(), SdCmdLogTbl.EntryType.Warning, ex.Message).Write(this.DB);
            }    
        }
        /// <summary>
        /// Registers a text file as a collected command result named after the table, in the
        /// EVDBOFiles group, with a view under the product's table path; any failure is logged as a
        /// warning with the inner exception text.
        /// </summary>
        public void CollectFile(string filename, string tablename)
        {
            try
            {
                Os.ScTextFile sqlResultFile = new Os.ScTextFile();
                sqlResultFile.Path = filename;
                sqlResultFile.ExpandBy = ExpandBy.None;
                sqlResultFile.SystemView = SystemView.Default;
                Os.ViewTextFile viewResultFile = new Os.ViewTextFile();
                viewResultFile.Path = string.Format(@"DataByApplication_LT\Alvovio_LT\{0}_LT\DBOTables_LT\{1}\{2}",
                                                                                        ForProduct, SQLDB.DbName,
                                                                                        tablename);
                viewResultFile.Source = new Framework.ObjectName(this);
                sqlResultFile.Views.Add(viewResultFile);
                Os.ScTextFiles resultFiles = new Os.ScTextFiles();
                resultFiles.Items.Add(sqlResultFile);
                resultFiles.Name = tablename; 
                resultFiles.Groups.Add("EVDBOFiles");
                resultFiles.DirectCmd(new Framework.ObjectName(this), tablename);
            }
            catch (Exception ex)
            {
                 new CmdLogEntry(new Framework.ObjectName(this), SdCmdLogTbl.EntryType.Warning, ex.Message + " " + (ex.InnerException != null ? ex.InnerException.ToString() : "")).Write(this.DB);
            }  
        }
        /// <summary>
        /// Returns the number of rows actually inserted. A failed table creation returns 0 without
        /// inserting anything. A failed row is logged and skipped, and later rows are still
        /// inserted.
        /// </summary>
        private int WriteToSDBZ(DataTable dt)
        {
            int insertedCount = 0;
            try
            {
                if (CreateSDBZTable(dt))
                {
                    // Columns whose type has no mapping are left out here and in CreateSDBZTable;
                    // their indexes are kept so each row skips the same positions and its values
                    // stay aligned with the column list.
                    List<int> indexOfInvalidColumns = new List<int>();
                    List<string> ColumnNames = new List<string>();
                    int i = 0;
                    foreach (DataColumn dc in dt.Columns)
                    {
                        string type = GetDataType(dc.DataType, dc.MaxLength);
                        if (string.IsNullOrEmpty(type))
                        {
                            indexOfInvalidColumns.Add(i);
                            i++;
                            continue;
                        }
                        ColumnNames.Add(dc.ColumnName);
                        i++;
                    }
                    string s_columnNames = string.Join(",", ColumnNames.ToArray());
                    foreach (DataRow row in dt.Rows)
                    {
                        i = 0;
                        List<string> values = new List<string>();
                        // e.g. columns Id (Int32), Data (byte[]) and Name (String): byte[] has no
                        // mapping, so index 1 is skipped and a row (5, bytes, x) becomes VALUES
                        // ('5','x').
                        foreach (object val in row.ItemArray)
                        {
                            if (indexOfInvalidColumns.Contains(i))
                            {
                                i++;
                                continue;
                            }
                            // Database nulls arrive as DBNull rather than null, so both are
                            // written as an unquoted null.
                            if (val == null || val == DBNull.Value)
                            {
                                values.Add("null");
                                i++;
                                continue;
                            }
                            // Every non-null value, numbers included, is sent as a quoted string
                            // after escaping through Framework.Sql.EscapeValues.
                            values.Add("'" + Framework.Sql.EscapeValues(val.ToString()) + "'");
                            i++;
                            
                        }
                        // One INSERT is built and run per row, so a failing row fails alone
                        // without stopping the rest.
                        string sqlInsert = string.Format("INSERT INTO '{0}' ({1}) VALUES ({2}) ", dt.TableName,
                                                         s_columnNames, string.Join(",", values.ToArray()));
                        try
                        {
                            Framework.Sql.ExecuteNonScalar(this.DB, sqlInsert);
                            insertedCount++;
                        }
                        catch (Exception ex)
                        {
                            new SdCmdLog(new Framework.ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.Message).Write(this.DB);
                        }
                    }
                }    
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new Framework.ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.Message).Write(this.DB);
            }
            return insertedCount;
        }
        /// <summary>
        /// Builds CREATE TABLE with one column per mappable DataTable column, e.g. CREATE TABLE
        /// 'dbo_Jobs' (Id INT,Name VARCHAR(50)). When execution fails it logs the error and returns
        /// false, and WriteToSDBZ then inserts nothing.
        /// </summary>
        private bool CreateSDBZTable(DataTable DT)
        {
            try
            {
                StringBuilder sb = new StringBuilder("CREATE TABLE '");
                sb.Append(DT.TableName);
                sb.Append("' (");
                bool isFirst = true;
                foreach (DataColumn dc in DT.Columns)
                {
                    string type = GetDataType(dc.DataType, dc.MaxLength);
                    if (string.IsNullOrEmpty(type))
                        continue;
                    // A comma goes before every included column except the first, so skipped
                    // columns never leave a stray separator.
                    if (isFirst == false)
                    {
                        sb.Append(",");

                    }
                    else
                        isFirst = false;
                    sb.Append(dc.ColumnName);
                    sb.Append(" ");
                    sb.Append(type);
                }
                sb.Append(")");
                Framework.Sql.ExecuteNonScalar(this.DB, sb.ToString());
                return true;
            }
            catch (Exception ex)
            {
                 new CmdLogEntry(new Framework.ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.Message).Write(this.DB);
            }
            return false;
        }
        /// <summary>
        /// Maps a .NET column type to the column type used in the diagnostics table; an empty
        /// result marks the column as unsupported, so both callers drop it.
        /// </summary>
        private string GetDataType(Type sysType,int size)
        {
            switch (Type.GetTypeCode(sysType))
            {
                case TypeCode.Boolean:
                    return "BOOL";
                case TypeCode.Char:
                case TypeCode.SByte:
                case TypeCode.Byte:
                    return "TINYINT";
                // Dates are stored as text of up to 20 characters.
                case TypeCode.DateTime:
                    return "VARCHAR(20)";
                case TypeCode.Decimal:
                    return "DECIMAL";
                case TypeCode.Double:
                case TypeCode.Single:
                    return "DOUBLE";
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                    return "INT";
                case TypeCode.UInt64:
                case TypeCode.Int64:
                    return "BIGINT";
                // Strings take their length from the DataColumn's MaxLength, e.g. 50 gives
                // VARCHAR(50).
                case TypeCode.String:
                    return string.Format("VARCHAR({0})", size);
                case TypeCode.DBNull:
                    return "NULL";
                // Object, which covers byte arrays and GUIDs, and every other unlisted type code
                // land here.
                default:
                    return string.Empty;
            }
        }
    }
}
