/*
 * Database provider factory contract: builds connection strings, creates commands, connections,
 * adapters and parameters, and gives table-query and last-insert-id helpers.
 */
using System.Data.Common;

namespace Alvovio.Help
{
    /// <summary>
    /// build connection string; support read only vs read write.
    /// </summary>
    public interface IDbFactory
    {
        /// <summary>
        /// Every argument is optional, and connections are read-write unless read_only is set.
        /// </summary>
        string ConnectionString(string DataSource = null, string DBName = null, string user = null, string password = null, bool read_only = false);
        DbCommand CreateCommand();
        DbConnection CreateConnection();
        DbDataAdapter CreateDataAdaptor();
        DbParameter CreateParameter();

        string GetValidTableQuery(string tablename);

        long GetLastInsertRowID(DbConnection conn);
    }

}
