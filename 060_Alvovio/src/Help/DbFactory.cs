using System.IO;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;
using Alvovio.Help.Factory;

namespace Alvovio.Help
{
    /// <summary>
    /// Loads the database factory assembly that matches the platform.
    /// </summary>
    public class DbFactory
    {
        /// <summary>
        /// Initialize and load the assemblies
        /// </summary>
        /// <param name="executionDir"></param>
        /// <param name="platformId"></param>
        public static IDbFactory Init(string executionDir, PlatformId platformId)
        {
            // Load the assemblies

            string dllName = (platformId == PlatformId.Mac) ? @"SQLiteMac.dll" : @"SQLite.dll";
            // The type name must match the chosen DLL; every platform other than Mac falls back to
            // the Windows SQLite build.
            string typeName = (platformId == PlatformId.Mac) ? "Alvovio.Help.DbFactory.MacSQLiteFactory" : "Alvovio.Help.DbFactory.SQLiteFactory";
            // The DLL is looked up in the execution directory, not on the system search path.
            var path = System.IO.Path.Combine(executionDir, dllName);

            return ObjectFactory.CreateFromFile<IDbFactory>(path, typeName);
        }
    }
}
