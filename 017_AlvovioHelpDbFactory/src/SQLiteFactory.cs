/*
 * Builds SQLite-specific ADO.NET objects behind IDbFactory: a connection string, empty provider
 * objects for callers to configure, a query that looks a table name up in sqlite_master, and the
 * last inserted row id.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;

namespace Alvovio.Help.DbFactory
{
    public class SQLiteFactory : IDbFactory
    {
        /// <summary>
        /// Only dataSource and readOnly are used, so ("app.db", readOnly: true) gives "Data Source
        /// = app.db;Read Only=True".
        /// </summary>
        public string ConnectionString(string dataSource, string dbName = null, 
            string user = null, string password = null, bool readOnly = false)
        {
            string connStr = "Data Source = " + dataSource;
            
            if(readOnly)
                connStr += ";Read Only=True";
            
            return connStr;
        }

        public DbCommand CreateCommand()
        {
            return new SQLiteCommand();
        }

        public DbConnection CreateConnection()
        {
            return new SQLiteConnection();
        }

        public DbDataAdapter CreateDataAdaptor()
        {
            return new SQLiteDataAdapter();
        }

        public DbParameter CreateParameter()
        {
            return new SQLiteParameter();
        }

        public string GetValidTableQuery(string tablename)
        {
            // Doubling single quotes keeps O'Hara inside the literal as 'O''Hara'; a null name
            // formats as name=''.
            string escaped = tablename == null ? null : tablename.Replace("'", "''");
            return string.Format(
                "SELECT name FROM sqlite_master WHERE name='{0}'", escaped);
        }

        public long GetLastInsertRowID(DbConnection conn)
        {

            // Any connection that is not a SQLiteConnection falls through to the exception.
            SQLiteConnection c = conn as SQLiteConnection;
            if (c != null)
                return c.LastInsertRowId;
            throw new InvalidOperationException("LastInsertRowId operation not supported");
        }
    }
}
