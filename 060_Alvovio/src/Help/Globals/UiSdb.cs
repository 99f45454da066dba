/*
 * Opens DbLang connections to a language database. For Sdb it delegates to the current user's Sdb;
 * otherwise it keeps one DbLang on a file in the execution directory, rebuilding it when it is
 * null, disposed or closed.
 */
using System.IO;
using Alvovio.Diag;
using Alvovio.Diag.Framework;


namespace Alvovio.Help.Globals
{
    public class UiSdb
    {
        private readonly string             _DbFileName;
        private readonly CacheTable<string, string> _langdb_cache = new CacheTable<string, string>(1000);
        private DbLang                  _dblang;

        public UiSdb(string dbFileName)
        {
            _DbFileName = dbFileName;
        }

        public DbLang                   OpenDbLang(TranslationContext context = TranslationContext.Local)
        {
            if (context == TranslationContext.Sdb)
                return UserSdb.Current.Sdb.OpenDbLang(ObjectName.ParentMethod);
            if ((_dblang == null) || _dblang.IsDisposed || _dblang.State == System.Data.ConnectionState.Closed)
                _dblang = new DbLang(Path.Combine(BrileRoProperties.Current.ExecutionDir, _DbFileName), ObjectName.ParentMethod, true, _langdb_cache);
            // Callers get a new reference, while the 1000-entry cache passed at construction
            // carries over into each rebuilt connection.
            return _dblang.NewReference();
        }

        public static UiSdb             Current                     {  get { return SdFactory.Return<UiSdb>(); } }
    }

}
