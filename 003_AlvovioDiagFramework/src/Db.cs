/*
 * Ties CommonDb to a database file and keeps a process-wide registry of open Db instances, keyed
 * by a guid created per instance. Open checks that the file exists, uses the file path as the data
 * source, and adds the instance to the registry. Dispose closes the connection and removes the
 * entry, unless the instance borrowed its connection through CopyFrom. ForceClose and
 * NumberOfMultipleOpens look for registry entries by file name, ignoring case. The static
 * DbFactory must be set before any Db is constructed, since every constructor passes it to the
 * base class.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Alvovio.Diag.Framework
{
    internal class OpenConnections
    {
        private static readonly OpenConnections _Instance = new OpenConnections();

        /// <summary>
        /// Locked on the dictionary itself, the same object that ForceClose and
        /// NumberOfMultipleOpens lock while enumerating.
        /// </summary>
        internal Dictionary<string,Db> DbList { get; private set; }

        private OpenConnections()
        {
            DbList = new Dictionary<string, Db>();
        }

        internal static OpenConnections Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Removing an unknown guid just returns false, so calling Dispose more than once does no
        /// harm.
        /// </summary>
        internal void Remove(string guid)
        {
            try
            {
                lock (DbList) DbList.Remove(guid);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Adding a guid that is already there throws ArgumentException, which is swallowed, so a
        /// Db opened twice keeps a single entry.
        /// </summary>
        internal void Add(Db db, string guid)
        {
            try
            {
                lock (DbList) DbList.Add(guid, db);
            }
            catch (Exception)
            {
            }
        }
    }

    public class Db : CommonDb, IDisposable
    {
        public const string InMemory = ":memory:";

        /// <summary>
        /// The session database, as [TextModule(Db.Main)] names it.
        /// </summary>
        public const string Main = "Main";

        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Set by CopyFrom; makes Dispose leave the shared connection open and skip the registry,
        /// because the connection belongs to another instance.
        /// </summary>
        private bool _IsUsingConnection = false;
        private string _Guid = null;

        private string _DbFileName = null;

        public string FileName { get; private set; }

        private SdVersion _DbVersion;

        /// <summary>
        /// On any failure the cached value stays as it was, so while it is null every DbVersion
        /// access queries again.
        /// </summary>
        private SdVersion LookupDbVersion()
        {
            try
            {
                _DbVersion = new SdVersion(SdVersion.Type.Database, DbVar.Get<string>(this, "Version.Sd", null));
            }
            catch (Exception)
            {
            }

            return _DbVersion;
        }

        public bool IsFileCheckedOnOpen { private get; set; }
        public SdVersion DbVersion { get { return _DbVersion ?? LookupDbVersion(); } }
        /// <summary>
        /// Read by every constructor and by CopyFrom; changing it affects only Db instances built
        /// or copied afterwards.
        /// </summary>
        public static Alvovio.Help.IDbFactory DbFactory;

        public Db():base(DbFactory)
        {
            IsFileCheckedOnOpen = true;
            _Guid = SdGuid.Guid();
        }

        public Db(ObjectName source): base(DbFactory, source)
        {
            IsFileCheckedOnOpen = true;
            _Guid = SdGuid.Guid();
        }

        /// <summary>
        /// Opens at once; with throwExceptionIfError false, a missing file leaves the object
        /// unopened and silent.
        /// </summary>
        public Db(string fileName, ObjectName source, bool read_only = false, bool throwExceptionIfError = true)
            : this(source)
        {
            this.Open(fileName, read_only, throwExceptionIfError);
        }

        public static List<string> ForceClose(string fileName, bool isWriteToDb=false)
        {
            List<Db> dbList = new List<Db>();
            List<string> theCallers = new List<string>();
            // Matches are only collected under the lock. Closing removes entries from the
            // dictionary, so doing it inside the foreach would break the enumeration.
            lock (OpenConnections.Instance.DbList)
            {
                foreach (var pair in OpenConnections.Instance.DbList)
                {
                    Db db = pair.Value;
                    if (db.FileName.Equals(fileName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        dbList.Add(db);
                    }
                }
            }
            foreach (var db in dbList)
            {
                if (isWriteToDb)
                {
                    // The caller list is filled only when isWriteToDb is true; otherwise an empty
                    // list comes back.
                    theCallers.Add(db.Source.Name);
                    // close the transaction just in case it was left open
                    try
                    {
                        // Errors are swallowed, for instance when no transaction is open.
                        db.ExecuteNonScalar("ROLLBACK TRANSACTION", false);
                    }
                    catch (Exception)
                    {
                    }

                    // Single quotes are doubled for the SQL literal. A null name is written as an
                    // empty string, because string.Format renders null as empty.
                    string sourceName = db.Source.Name == null ? null : db.Source.Name.Replace("'", "''");
                    string sql = string.Format("Insert into DbOpenAtCloseTbl (Source,UsingAnotherConnection) VALUES ('{0}','{1}')", sourceName, db._IsUsingConnection.ToString());
                    try
                    {
                        db.ExecuteNonScalar(sql, false);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Close goes through Dispose, so a Db that borrowed its connection is only marked
                // disposed and its connection stays open.
                db.Close();
            }
            return theCallers;

        }

        /// <summary>
        /// Counts registry entries for the file. Instances filled by CopyFrom are never registered,
        /// so they are not counted.
        /// </summary>
        public static int NumberOfMultipleOpens(string fileName)
        {
            int opens = 0;
            lock (OpenConnections.Instance.DbList)
            {
                foreach (var pair in OpenConnections.Instance.DbList)
                {
                    Db db = pair.Value;
                    if (db.FileName.Equals(fileName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        opens++;
                    }
                }
            }
            return opens;
        }

        public void Dispose()
        {
            Dispose(true);
            if (IsDisposed) GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes and unregisters only once, and never for a borrowed connection; in every case the
        /// instance ends up marked disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed && !_IsUsingConnection)
            {
                base.Close();
                OpenConnections.Instance.Remove(_Guid); 
            }
            IsDisposed = true;
        }

        ~Db()
        {
            Dispose(false);
        }


        public void Open(string fileName, bool read_only = false, bool throwExceptionIfError = true)
        {
            FileName = fileName;
            Open(read_only, throwExceptionIfError);
        }

        /// <summary>
        /// A framework DbException raised in the try, such as the missing-file error, is caught
        /// below, logged, closed and rethrown. Provider exceptions from base.Open are
        /// System.Data.Common.DbException rather than this framework type, so they skip that
        /// handler and reach the caller whatever throwExceptionIfError says.
        /// </summary>
        public override void Open(bool read_only = false, bool throwExceptionIfError = true)
        {
            try
            {
                if (IsFileCheckedOnOpen && !System.IO.File.Exists(FileName))
                {
                    string error = "Error File not present: " + FileName;
                    DebugLog.Current.Write("Db.Open", DebugLog.EntryType.Warning, error);
                    // Carries FileNotPresentErrorCode. The catch below wraps it as an inner
                    // exception, which is why IsFileNotPresent also checks the inner exception.
                    if (throwExceptionIfError) throw new DbException(error, DbExceptionExtensions.FileNotPresentErrorCode);
                    return;
                }

                // use the filename for a  connection string data source.
                DataSource = FileName;
                base.Open(read_only);
                // A Db can be reopened after Dispose. This clears the flag and re-registers
                // finalization that Dispose suppressed.
                if (IsDisposed)
                {
                    IsDisposed = false;
                    GC.ReRegisterForFinalize(this);
                }
                // Registration follows a successful base.Open, so a failed open never appears in
                // the registry.
                OpenConnections.Instance.Add(this, _Guid);
                _DbFileName = System.IO.Path.GetFileName(FileName);
            }
            catch (DbException ex)
            {
                DebugLog.Current.Write("Db.Open", DebugLog.EntryType.Error, string.Format("File: {0}, DbException: {1}", FileName, ex.ToString()));
                this.Close();
                if (throwExceptionIfError) throw new DbException(FileName, ex);
            }
        }

        public static void Close(Db db)
        {
            if (db != null) db.Dispose();
        }

        /// <summary>
        /// Hides CommonDb.Close rather than overriding it. Called through a CommonDb reference, the
        /// base Close runs instead and the registry entry stays.
        /// </summary>
        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// An unknown minimum, or a database whose version could not be read, counts as compatible.
        /// </summary>
        public bool CheckVersion(SdVersion min_version)
        {
            if (min_version == null) return true;
            if (DbVersion == null) return true;
            return DbVersion.CompareTo(min_version) >= 0;
        }

        /// <summary>
        /// The copy borrows the connection: it is not registered, and its own Dispose will not
        /// close it.
        /// </summary>
        internal void CopyFrom(Db db)
        {
            _IsUsingConnection = true;

            _DbFileName = db._DbFileName;
            FileName = db.FileName;
            IsFileCheckedOnOpen = db.IsFileCheckedOnOpen;
            // Passes the static DbFactory, not the source instance's factory.
            base.CopyFrom(db, DbFactory);

        }

        /// <summary>
        /// Writes the exception into this database's log.
        /// </summary>
        public void LogReportException(Exception e)
        {
            e.ReportTo(Alvovio.Help.ReportException.To.Db, this);
        }
    }
}
