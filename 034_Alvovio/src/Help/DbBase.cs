/*
 * Holds one lazily created database connection and the factory that builds it, for derived classes
 * to run commands on. Open gets a connection from the factory on first use and sets its connection
 * string from DbName and the read-only flag only while it is not open. CopyFrom lets one instance
 * reuse another's connection object.
 */
using System;
using System.Data;
using System.Data.Common;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    public abstract class DbBase
    {
        public ObjectName Source
        {
            get;
            private set;
        }

        protected IDbFactory IDbFactory { get; set; }

        protected DbConnection DbConnection { get; set; }

        /// <summary>
        /// Reports Closed while no connection has been created yet, so it can be checked before the
        /// first Open.
        /// </summary>
        public ConnectionState State
        {
            get
            {
                return DbConnection != null ? DbConnection.State : ConnectionState.Closed;
            }
        }
        public String DbName
        {
            get
            {
                return dbName;
            }
            set
            {
                dbName = value;
            }
        }
        private String dbName;
        /// <summary>
        /// Gives the instance an empty ObjectName as its source.
        /// </summary>
        protected DbBase(IDbFactory dDbFactory) : this(dDbFactory, new ObjectName())
        {
        }
        protected DbBase(IDbFactory dDbFactory, ObjectName source)
        {
            Source = source;
            IDbFactory = dDbFactory;

        }
        /// <summary>
        /// Leaves IDbFactory and Source unset, so a derived class must assign IDbFactory before
        /// Open is called.
        /// </summary>
        protected DbBase()
        {
        }
        public virtual void Open(bool read_only = false)
        {
            try
            {
                if (DbConnection == null)
                {
                    DbConnection = IDbFactory.CreateConnection();
                }

                // An already open connection keeps its connection string, so a later change to
                // DbName or read_only has no effect until it is closed.
                if (DbConnection.State != ConnectionState.Open)
                {
                    DbConnection.ConnectionString = IDbFactory.ConnectionString(null, DbName, null, null, read_only);
                    DbConnection.Open();
                }
                DebugLog.Current.Write("Db.Open", DebugLog.EntryType.Info, String.Format("Source: {0}, Database opened.", DbName));
            }
            catch (DbException ex)
            {
                DebugLog.Current.Write("Db.Open", DebugLog.EntryType.Exception, String.Format("Source: {0}, DbException: {1}", DbName, ex.Message));
                DbConnection.Close();
                throw;
            }
        }

        protected void CopyFrom(DbBase db, IDbFactory dbFactory)
        {
            // Copies the reference, so both instances then share one connection object and its
            // state.
            DbConnection = db.DbConnection;
            IDbFactory = dbFactory;
        }

    }
}
