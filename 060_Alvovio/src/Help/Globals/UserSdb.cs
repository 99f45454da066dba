using System;
using Alvovio.Diag.Framework;


namespace Alvovio.Help.Globals
{
    /// <summary>
    /// The session database of this run; start-up sets Sdb once the file is created or opened.
    /// </summary>
    public class UserSdb : IDisposable
    {
        private static readonly UserSdb _Current = new UserSdb();

        public DbFile Sdb { get; set; }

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

        public static UserSdb Current { get { return _Current; } }
    }

}
