/*
 * Copies one table from a CommonDb source connection into the diagnostic Db or into a text file.
 * The second constructor opens that connection through SqlServerFactory. CollectTable builds a
 * SELECT from the table name, optional column list and optional filter, runs it, and names the
 * resulting DataTable after the source table. When saving to Db, CreateSDBZTable and WriteToSDBZ
 * create the table and insert rows one at a time, and then a grid view is registered under an
 * application tree path. Otherwise WriteToFile dumps tab-separated text and CollectFile registers
 * that file. CollectTable reports failures to Db instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Os.SQL
{
	public class SqlTableCollector
	{
		Alvovio.Diag.Framework.CommonDb SQLDB;
		Alvovio.Diag.Framework.Db DB;
		string ForProduct;

		/// <summary>
		/// Uses a connection the caller already holds. CollectTable does nothing unless that
		/// connection is open.
		/// </summary>
		public SqlTableCollector(Alvovio.Diag.Framework.CommonDb sqldb, Alvovio.Diag.Framework.Db db, string forProduct)
		{
			SQLDB = sqldb;
			DB = db;
			ForProduct = forProduct;
		}

		public SqlTableCollector(Alvovio.Diag.Framework.Db db,
									string Datasource,
									string Dbname,
									string Username,
									string Password,
									string forProduct)
		{
			DB = db;
			SQLDB = new CommonDb(new SqlServerFactory());
			SQLDB.Open(Datasource, Dbname, Username, Password);
			ForProduct = forProduct;
		}
		#region Public_Members

		public void CollectTable(string Tablename,
									List<string> Columns,
									string WhereClause,
									bool SaveAsSDBZTable = true,
									string DBViewNodeName = null,
									string DuplicateTablePrefix = null)
		{
			// An empty name or a closed source connection runs nothing and logs nothing.
			if (string.IsNullOrEmpty(Tablename))
			{
				return;
			}
			if (SQLDB == null || !SQLDB.IsConnectionOpen)
			{
				return;
			}
			try
			{
				StringBuilder Select = new StringBuilder("SELECT ");
				// Example: Columns [Id, Name], table dbo.Users and filter Id>5 give SELECT Id,Name
				// FROM dbo.Users WHERE Id>5. Null Columns gives SELECT *.
				if (Columns != null)
				{
					Select.Append(string.Join(",", Columns.ToArray()));
				}
				else
				{
					Select.Append("*");
				}
				Select.Append(" FROM " + Tablename);
				if (!string.IsNullOrEmpty(WhereClause))
				{
					Select.Append(" WHERE " + WhereClause);
				}

				var dt = Sql.ExecuteRows(SQLDB, Select.ToString(), DbException.Throw.Yes);

				// Dots become underscores: dbo.Users becomes dbo_Users, or P_dbo_Users with prefix
				// P.
				if (!string.IsNullOrEmpty(DuplicateTablePrefix))
				{
					dt.TableName = DuplicateTablePrefix + "_" + Tablename.Replace('.', '_');
				}
				else
				{
					dt.TableName = Tablename.Replace('.', '_');
				}
				if (SaveAsSDBZTable)
				{
					// With no Db, the query has already run but its rows are dropped without a log
					// entry.
					if (DB == null)
					{
						return;
					}
					int rownum = WriteToSDBZ(dt);
					// WriteToSDBZ returns the number of inserted rows, 0 included, so the grid
					// view is written even when no row went in.
					if (rownum >= 0)
					{
						Sql SQLViewData = new Sql();
						SQLViewData.SelectStr = "select * from " + dt.TableName;
						// The tree node is DBViewNodeName when given, otherwise the source
						// database name.
						if (!string.IsNullOrEmpty(DBViewNodeName))
						{
							ScGridView grid = new ScGridView(SQLViewData, 
								new ObjectName(this), 
								string.Format(@"DataByApplication_LT\Alvovio_LT\{0}_LT\DBOTables_LT\{1}\{2}", ForProduct,DBViewNodeName, dt.TableName));
							grid.Write(DB);
						}
						else
						{
							ScGridView grid = new ScGridView(SQLViewData, 
								new ObjectName(this), 
								string.Format(@"DataByApplication_LT\Alvovio_LT\{0}_LT\DBOTables_LT\{1}\{2}", ForProduct,SQLDB.DbName, dt.TableName));
							grid.Write(DB);							
						}
					}
				}
				else
				{
					// The file is named DbName_TableName.txt in the private temp dir. A later call
					// for the same pair appends to it.
					string FilePath = Path.Combine(App.Current.PrivateTempDir,
						string.Format("{0}_{1}.txt", SQLDB.DbName, dt.TableName));
					WriteToFile(dt, FilePath);
					CollectFile(FilePath, dt.TableName);
				}
			}
			catch (System.Exception e)
			{
				// Logged with an empty ObjectName source. With no Db, the error is swallowed.
				if (DB != null)
				{
					new Alvovio.Diag.Tables.CmdLogEntry(new ObjectName(),
						SdCmdLogTbl.EntryType.Error,
						e.Message).Write(DB);
				}
			}
		}
		#endregion Public_Members

		#region Private_Members

		/// <summary>
		/// Wraps the dump in one ScTextFile with a view under the same tree path pattern, places it
		/// in an ScTextFiles in group EVDBOFiles, and runs it at once through DirectCmd.
		/// </summary>
		private void CollectFile(string filename, string tablename)
		{
			try
			{
				ScTextFile file = new ScTextFile();
				file.Path = filename;
				file.ExpandBy = ExpandBy.All;
				file.SystemView = SystemView.FileSystem;

				var view = new ViewTextFile();
				view.Path = string.Format(@"DataByApplication_LT\Alvovio_LT\{0}_LT\DBOTables_LT\{1}\{2}", 
					ForProduct, SQLDB.DbName, tablename);
				view.Source = new ObjectName(this);
				file.Views.Add(view);

				ScTextFiles sdvfiles = new ScTextFiles();
				sdvfiles.Items.Add(file);
				sdvfiles.Name = tablename;
				sdvfiles.Groups.Add("EVDBOFiles");
				sdvfiles.DirectCmd(new ObjectName(this), tablename);

			}
			catch (System.Exception e)
			{
				new Alvovio.Diag.Tables.CmdLogEntry(new ObjectName(this),
					SdCmdLogTbl.EntryType.Error,
					e.Message + " " + e.InnerException).Write(DB);
			}
		}

		/// <summary>
		/// Write table to sqlite datbase
		/// </summary>
		private int WriteToSDBZ(DataTable dt)
		{
			// Counts only rows whose INSERT succeeded. It stays 0 if table creation fails.
			int RowsWritten = 0;
			try
			{
				if (CreateSDBZTable(dt))
				{
					// Columns that GetDataType cannot map are left out of both CREATE TABLE and
					// INSERT. Their indexes are recorded so that row values skip the same
					// positions.
					List<int> ExcludeColumnsIndex = new List<int>();
					List<string> ColumnNames = new List<string>();
					int ColumnIndex = 0;
					foreach (DataColumn col in dt.Columns)
					{
						string strType = GetDataType(col.DataType, col.MaxLength);
						if (string.IsNullOrEmpty(strType))
						{
							ExcludeColumnsIndex.Add(ColumnIndex);
							ColumnIndex++;
							continue;
						}
						ColumnNames.Add(QuoteIdentifier(col.ColumnName));
						ColumnIndex++;
					}
					string strCols = string.Join(",", ColumnNames.ToArray());
					List<string> itemArray;
					string sql;
					foreach (DataRow dr in dt.Rows)
					{
						ColumnIndex = 0;
						itemArray = new List<string>();
						foreach (object val in dr.ItemArray)
						{
							if (ExcludeColumnsIndex.Contains(ColumnIndex))
							{
								ColumnIndex++;
								continue;
							}
							// Database nulls arrive as DBNull.Value, not null, so they reach the
							// last branch and are written as an empty string literal.
							if (val == null)
							{
								itemArray.Add("null");
							}
							else if (val is bool)
							{
								if ((bool)val)
								{
									itemArray.Add("1");
								}
								else
								{
									itemArray.Add("0");
								}
							}
							else
							{
								itemArray.Add(QuoteLiteral(val.ToString()));
							}
							ColumnIndex++;
						}
						// Example: table T, columns A and B and row (true, O'Neil) give INSERT
						// INTO "T" ("A","B") VALUES (1,'O''Neil').
						sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2}) ", QuoteIdentifier(dt.TableName), strCols, string.Join(",", itemArray.ToArray()));
						try
						{
							Sql.ExecuteNonScalar(DB, sql);
							RowsWritten++;
						}
						catch (Exception ex)
						{
							// A failing row is reported and skipped, and later rows are still
							// tried.
							ex.ReportTo(Db: DB);
						}
					}
				}
			}
			catch (Exception e)
			{
				e.ReportTo(Db: DB);
			}
			return RowsWritten;
		}

		/// <summary>
		/// Returns false after reporting when CREATE fails, for instance because Db already has a
		/// table of that name. WriteToSDBZ then inserts nothing.
		/// </summary>
		private bool CreateSDBZTable(DataTable DT)
		{
			try
			{
				StringBuilder sql = new StringBuilder("CREATE TABLE ");
				sql.Append(QuoteIdentifier(DT.TableName));
				sql.Append(" (");
				bool firstcol = true;
				foreach (DataColumn col in DT.Columns)
				{
					string strType = GetDataType(col.DataType, col.MaxLength);
					if (!string.IsNullOrEmpty(strType))
					{
						if (!firstcol)
						{
							sql.Append(",");
						}
						else
						{
							firstcol = false;
						}
						sql.Append(QuoteIdentifier(col.ColumnName));
						sql.Append(" ");
						sql.Append(strType);
					}
				}
				sql.Append(")");
				Sql.ExecuteNonScalar(DB, sql.ToString());
				return true;
			}
			catch (Exception e)
			{
				e.ReportTo(Db: DB);
			}
			return false;
		}

		private static string QuoteIdentifier(string name)
		{
			// Doubles any embedded double quote, so a"b becomes "a""b".
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}

		private static string QuoteLiteral(string value)
		{
			// Doubles any embedded single quote, so O'Neil becomes 'O''Neil'.
			return "'" + value.Replace("'", "''") + "'";
		}

		/// <summary>
		/// An empty result marks a column as unsupported. Object-coded types such as Guid or byte
		/// arrays fall to default and are excluded.
		/// </summary>
		private string GetDataType(Type sysType, int size)
		{
			switch (Type.GetTypeCode(sysType))
			{
				case TypeCode.Boolean:
					return "BOOL";
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.Char:
					return "TINYINT";
				case TypeCode.DateTime:
					// DateTime values reach the INSERT through ToString, so this column holds
					// text.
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
				case TypeCode.Int64:
				case TypeCode.UInt64:
					return "BIGINT";
				case TypeCode.String:
					// size is DataColumn.MaxLength, which is -1 when no limit is set, giving
					// VARCHAR(-1).
					return string.Format("VARCHAR({0})", size);
				case TypeCode.DBNull:
					return "NULL";
				case TypeCode.Empty:
				default:
					return string.Empty;
			}
		}

		private void WriteToFile(DataTable dt, string filename)
		{
			StreamWriter sw = null;
			// An existing file gets a separator line and then a fresh header, so repeated
			// collections stack in one file.
			if (File.Exists(filename))
			{
				sw = File.AppendText(filename);
				sw.WriteLine("====================================");
			}
			else
			{
				sw = File.CreateText(filename);
			}
			bool firstcol = true;
			foreach (DataColumn col in dt.Columns)
			{
				if (!firstcol)
				{
					sw.Write("\t");
				}
				sw.Write(col.ColumnName);
				firstcol = false;
			}
			// The header ends with a bare \n, while rows end with WriteLine's platform newline.
			sw.Write("\n");
			foreach (DataRow dr in dt.Rows)
			{
				firstcol = true;
				foreach (DataColumn col in dt.Columns)
				{
					if (!firstcol)
						sw.Write("\t");
					// DBNull values print as empty fields.
					sw.Write(dr[col].ToString());
					firstcol = false;
				}
				sw.WriteLine();
			}
			sw.Flush();
			sw.Close();
		}
		#endregion Private_Members
	}
}
