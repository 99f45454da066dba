using System.IO;
using Ionic.Zip;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Saves a session database as a report file (.sdbz): a zip holding the database at its root
    /// and a "Version" entry, the layout the report opener reads.
    /// </summary>
    public static class DbFileSave
    {
        public const string ReportVersion = "2.1";

        public static void Save(string dbFileName, string saveFileName)
        {
            using (var zip = new ZipFile())
            {
                zip.AddFile(dbFileName, string.Empty);
                zip.AddEntry("Version", ReportVersion);
                zip.Save(saveFileName);
            }
        }
    }
}
