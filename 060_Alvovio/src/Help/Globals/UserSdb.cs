using System;
using Alvovio.Diag;
using Alvovio.Diag.Framework;


namespace Alvovio.Help.Globals
{
    /// <summary>
    /// The session database of this run; start-up registers one or sets Sdb once the file is
    /// created or opened.
    /// </summary>
    public class UserSdb : IDisposable
    {
        private static readonly UserSdb _Current = new UserSdb();

        public DbFile Sdb { get; set; }

        private UserSdb() { }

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
        /// The one registered with SdFactory, else this program's own.
        /// </summary>
        public static UserSdb Current { get { return SdFactory.TryReturn<UserSdb>(_Current); } }
    }

}
