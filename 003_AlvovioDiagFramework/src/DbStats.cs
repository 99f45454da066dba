/*
 * Writes a CSV summary of a SQLite database's tables. Each row holds a table name, its row count
 * and its column count. The file sits in the given folder and takes the database file's name with
 * a .csv extension. Any earlier file of that name is replaced.
 */
using System;
using System.Data;

namespace Alvovio.Diag.Framework
{
    public class DbStats
    {
        public static void Create(Db db, string folder)
        {
            string fileName = System.IO.Path.GetFileNameWithoutExtension(db.FileName);
            string filePath = System.IO.Path.Combine(folder, fileName) + ".csv";
            if (System.IO.File.Exists(filePath)) System.IO.File.Delete(filePath);

            using (System.IO.StreamWriter stream = new System.IO.StreamWriter(filePath, false, System.Text.Encoding.UTF8))
            {
                CSVWriter csv = new CSVWriter(stream, true);
                csv.AreAllFieldsQuoted = false;
                csv.WriteRow(new[] { "Table", "Number of Rows", "Number of Columns" });

                try
                {
                    Sql sql = new Sql(db);
                    DataTable tableNames = sql.ExecuteRows("SELECT name FROM sqlite_master where type='table' ORDER by name");
                    foreach (DataRow row in tableNames.Rows)
                    {
                        string tableName = (string)row.ItemArray[0];

                        int columnCount = sql.ExecuteRows(string.Format("PRAGMA table_info('{0}')", tableName.Replace("'", "''"))).Rows.Count;
                        // Double quotes are doubled so the name stays a valid quoted identifier.
                        int rowCount = sql.ExecuteScalar<int>(string.Format("Select count(*) from \"{0}\"", tableName.Replace("\"", "\"\"")));
                        csv.WriteRow(new Object[] { tableName, rowCount, columnCount });
                    }
                }
                catch (Exception ex)
                {
                    // A failure stops the listing and appends one Exception row after the rows
                    // already written.
                    csv.WriteRow(new[] { "Exception", ex.ToString() });
                }
            }
        }
    }
}
