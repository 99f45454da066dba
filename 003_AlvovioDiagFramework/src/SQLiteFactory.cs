/*
 * Builds SQLite connection strings, ADO.NET objects and queries for callers that work through
 * IDbFactory. Connections, commands, adapters and parameters come back as their System.Data.Common
 * base types, so callers need no SQLite types.
 */
#region "Namespaces"

using System;
using System.Data.SQLite;
using System.Data.Common;
using Alvovio.Diag.Framework;
using Alvovio.Help;

#endregion

namespace Alvovio.Diag.Framework
{
	public class SQLiteFactory : IDbFactory
	{
        /// <summary>
        /// Only DataSource and read_only reach the string; DBName, user and password are ignored.
        /// For example, "a.db" with read_only gives "Data Source = a.db;Read Only=True".
        /// </summary>
        public string ConnectionString(string DataSource, string DBName = null, string user = null, string password = null, bool read_only = false)
        {
            string conn_string = "Data Source = " + DataSource;
            if (read_only)
            {
                conn_string += ";Read Only=True";
            }
            return conn_string;
        }
 
        public System.Data.Common.DbCommand CreateCommand()
        {
            return new System.Data.SQLite.SQLiteCommand() as System.Data.Common.DbCommand;
        }
        public System.Data.Common.DbConnection CreateConnection()
		{
            return new System.Data.SQLite.SQLiteConnection() as System.Data.Common.DbConnection;		
		}
        public System.Data.Common.DbDataAdapter CreateDataAdaptor()
        {
            return new System.Data.SQLite.SQLiteDataAdapter() as System.Data.Common.DbDataAdapter;
        }

        public System.Data.Common.DbParameter CreateParameter()
		{
            return new System.Data.SQLite.SQLiteParameter() as System.Data.Common.DbParameter;
		}

        public string GetValidTableQuery(string tablename)
        {
            // Quotes are doubled to keep the name inside the SQL literal, so O'Hara becomes
            // O''Hara. A null name is searched as empty. Any returned row means sqlite_master
            // holds that name.
            return string.Format("SELECT name FROM sqlite_master WHERE name='{0}'", (tablename ?? string.Empty).Replace("'", "''"));
        }

        public long GetLastInsertRowID(System.Data.Common.DbConnection conn)
        {
            // Any other connection type throws. The id comes from the given connection, so read it
            // there after the insert.
            if(conn is System.Data.SQLite.SQLiteConnection)
            {
                return ((System.Data.SQLite.SQLiteConnection)conn).LastInsertRowId;
            }
            throw new InvalidOperationException("LastInsertRowId operation not supported");
        }
    }
}
