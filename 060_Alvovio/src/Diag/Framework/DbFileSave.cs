using System.IO;
using Alvovio.Help.DC;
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

        /// <summary>fn is told the bytes written; when it returns false the save stops and no file is written.</summary>
        public static void Save(string dbFileName, string saveFileName, ProgressCallbackFn fn = null)
        {
            using (var zip = new ZipFile())
            {
                zip.AddFile(dbFileName, string.Empty);
                zip.AddEntry("Version", ReportVersion);
                if (fn != null)
                    zip.SaveProgress += (s, e) =>
                    {
                        if (e.EventType == ZipProgressEventType.Saving_EntryBytesRead && !fn((ulong)e.BytesTransferred, (ulong)e.TotalBytesToTransfer))
                            e.Cancel = true;
                    };
                zip.Save(saveFileName);
            }
        }
    }
}
