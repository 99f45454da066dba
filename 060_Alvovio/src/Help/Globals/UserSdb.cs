using System;
using Alvovio.Diag;
using Alvovio.Diag.Framework;


namespace Alvovio.Help.Globals
{
    /// <summary>
    /// The session database of this run, registered with SdFactory once it is created or opened.
    /// </summary>
    public class UserSdb : IDisposable
    {
        public DbFile Sdb { get; private set; }

        public UserSdb(DbFile sdb)
        {
            Sdb = sdb;
        }

        /// <summary>
        /// True when a session database file is in use.
        /// </summary>
        public bool IsPresent { get { return Sdb != null && !string.IsNullOrEmpty(Sdb.FileNameInTemp); } }

        public Db OpenDb()
        {
            return Sdb.OpenDb();
        }

        public void Dispose()
        {
            if (Sdb != null) Sdb.Dispose();
        }

        /// <summary>
        /// null until a session database is registered.
        /// </summary>
        public static UserSdb Current { get { return SdFactory.TryReturn<UserSdb>(null); } }
    }

}
