using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;


namespace Alvovio.Help
{
   /// <summary>
   /// This class is an OLE DB wrapper
   /// </summary>
   public abstract class OleDbFactory : IDbFactory
   {
      /// <summary>
      /// This method builds the OLE DB connection string
      /// </summary>
      /// <param name="DataSource">The data source (database file)</param>
      /// <param name="DBName">Not used (just to satisfy the function signature)</param>
      /// <param name="user"> Not used (just to satisfy the function signature)</param>
      /// <param name="password">Not used (just to satisfy the function signature)</param>
      /// <param name="read_only">Not used (just to satisfy the function signature)</param>
      public string ConnectionString(string DataSource, string DBName = null,
         string user = null, string password = null, bool read_only = false)
      {
         // DataSource is added without escaping. Only the data source goes into the string, and
         // the other arguments are ignored.
         string connectionstring = "Provider=Microsoft.ACE.OLEDB.12.0; Data Source = " + DataSource;

         return connectionstring;
      }

      /// <summary>
      /// Creates a DB command
      /// </summary>
      public DbCommand CreateCommand()
      {
         return new OleDbCommand();
      }

      /// <summary>
      /// Creates a DB connection
      /// </summary>
      public DbConnection CreateConnection()
      {
         return new OleDbConnection();
      }

      /// <summary>
      /// Creates a DB adaptor
      /// </summary>
      public DbDataAdapter CreateDataAdaptor()
      {
         return new OleDbDataAdapter();

      }

      /// <summary>
      /// Creates a DB paramater
      /// </summary>
      public DbParameter CreateParameter()
      {
         return new OleDbParameter();

      }

      /// <summary>
      /// Returns a query to check for valid table in a DB
      /// </summary>
      /// <param name="tablename">Name of the table to check for</param>
      public string GetValidTableQuery(string tablename)
      {
         // Single quotes in the name are doubled so the name stays one SQL string literal. O'Neil
         // becomes 'O''Neil'. A null name becomes an empty string.
         return string.Format(@"Select * from user_tables where table_name = '{0}'", (tablename ?? "").Replace("'", "''"));
      }

      /// <summary>
      /// Both factories throw here, so callers cannot get the last inserted row id through
      /// IDbFactory with these.
      /// </summary>
      public long GetLastInsertRowID(DbConnection conn)
      {
         throw new InvalidOperationException("LastInsertRowId operation not supported");
      }
   }

   /// <summary>
   /// Access DB wrapper
   /// </summary>
   public class AccessDbFactory : OleDbFactory
   {

   }

   /// <summary>
   /// Builds SQL Server connection strings and SqlClient objects for the IDbFactory interface.
   /// </summary>
   public class SqlServerFactory : IDbFactory
   {
      /// <summary>
      ///  This method builds the connection string for SQL server
      /// </summary>
      /// <param name="DataSource">The SQL server instance name</param>
      /// <param name="DBName">The name of the DB to connect to</param>
      /// <param name="user">The user name (integrated security when user and password are null)</param>
      /// <param name="password">The password (integrated security when user and password are null)</param>
      /// <param name="read_only">Not used (just to satisfy the function signature)</param>
      public string ConnectionString(string DataSource, string DBName = null,
         string user = null, string password = null, bool read_only = false)
      {
         // SqlConnectionStringBuilder handles the quoting of each value, so special characters in
         // names and passwords do not break the string.
         SqlConnectionStringBuilder sqlSB = new SqlConnectionStringBuilder();

         sqlSB.DataSource = DataSource;
         sqlSB.InitialCatalog = DBName ?? string.Empty;

         // Integrated security is used only when both user and password are null. If only one of
         // them is given, SQL login is used, with the other left as null.
         if (user == null && password == null)
         {
            sqlSB.IntegratedSecurity = true;
         }
         else
         {
            sqlSB.UserID = user;
            sqlSB.Password = password;
            sqlSB.IntegratedSecurity = false;
         }

         return sqlSB.ConnectionString;
      }

      /// <summary>
      /// Creates a DB command
      /// </summary>
      public DbCommand CreateCommand()
      {
         return new SqlCommand();
      }

      /// <summary>
      /// Creates a DB connection
      /// </summary>
      public DbConnection CreateConnection()
      {
         return new SqlConnection();
      }

      /// <summary>
      /// Creates a DB adaptor
      /// </summary>
      public DbDataAdapter CreateDataAdaptor()
      {
         return new SqlDataAdapter();

      }

      /// <summary>
      /// Creates a DB paramater
      /// </summary>
      public DbParameter CreateParameter()
      {
         return new SqlParameter();

      }

      /// <summary>
      /// Returns a command to check whether a particular table is valid in that DB
      /// </summary>
      /// <param name="tablename">Name of the table to check for</param>
      public string GetValidTableQuery(string tablename)
      {
         // The name is compared against sys.tables of the current database, and single quotes are
         // doubled before it is put into the literal.
         return string.Format("SELECT * FROM sys.tables where name= '{0}' ", (tablename ?? "").Replace("'", "''"));
      }

      public long GetLastInsertRowID(DbConnection conn)
      {
         throw new InvalidOperationException("LastInsertRowId operation not supported");
      }
   }

}
