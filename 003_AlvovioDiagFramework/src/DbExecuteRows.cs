using System.Data;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// The rows of a select run on an open database, as its callers write it (db.ExecuteRows(sql)).
    /// </summary>
    public static class DbExecuteRows
    {
        public static DataTable ExecuteRows(this Db db, string sql)
        {
            return Sql.ExecuteRows(db, sql);
        }
    }
}
