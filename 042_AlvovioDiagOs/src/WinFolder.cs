/*
 * Rebuilds the Windows folder paths from values already stored in the database, rather than from
 * the live machine. Lookup reads the SdSystem record for its architecture, then reads each path
 * from OsVarTbl by variable kind (environment, system or special folder) and name, passing an
 * empty string as the default. TryLookup wraps Lookup and turns any exception into false with a
 * null result.
 */
namespace Alvovio.Diag.Os
{
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Tables;
    using System;
    using System.IO;
    
    /// <summary>
    /// Windows special folders required by Sd
    /// </summary>
    public class WinFolder
    {
        /// <summary>
        /// Each property is set only by Lookup, which passes string.Empty as the default for every
        /// value it reads.
        /// </summary>
        public string ApplicationData { get; private set; }
        public string ApplicationDataLocal { get; private set; }
        public string Desktop { get; private set; }
        public string DesktopCommon { get; private set; }
        public string Documents { get; private set; }
        public string DocumentsCommon { get; private set; }
        public string Startup { get; private set; }
        public string StartupCommon { get; private set; }
        public string ProgramFiles { get; private set; }
        public string ProgramFilesX86 { get; private set; }
        public string ProgramFilesCommon { get; private set; }
        public string ProgramFilesCommonX86 { get; private set; }
        public string System { get; private set; }
        public string SystemX86 { get; private set; }
        public string Windows { get; private set; }
        public string SystemDrive { get; private set; }

        /// <summary>
        /// Get the folder settings from the database.
        /// </summary>
        /// <param name="db">This SDL database that holds the information.</param>
        /// <returns>The folder settings.</returns>
        public static WinFolder Lookup(Db db)
        {
            // The architecture in this record decides whether SystemX86 is derived below. If the
            // record cannot be read, the exception leaves Lookup, and TryLookup reports it as
            // false.
            SdSystem sdSystem = SdSystem.Lookup(db, App.Current.ExecutionDir);
            WinFolder wf = new WinFolder();
            wf.SystemDrive = OsVarTbl.Get<string>(db, OsVarTbl.VarType.ENV, "SystemDrive", string.Empty);
            wf.Windows = OsVarTbl.Get<string>(db, OsVarTbl.VarType.SYSTEM, "windir", string.Empty);
            wf.ApplicationData = OsVarTbl.Get<string>(db, OsVarTbl.VarType.SPECIAL_FOLDER, "ApplicationData", string.Empty);
            wf.ApplicationDataLocal = OsVarTbl.Get<string>(db, OsVarTbl.VarType.SPECIAL_FOLDER, "LocalApplicationData", string.Empty);
            wf.Desktop = OsVarTbl.Get<string>(db, OsVarTbl.VarType.SPECIAL_FOLDER, "Desktop", string.Empty);
            wf.DesktopCommon = OsVarTbl.Get<string>(db, OsVarTbl.VarType.SPECIAL_FOLDER, "CommonDesktopDirectory", string.Empty);
            wf.Documents = OsVarTbl.Get<string>(db, OsVarTbl.VarType.SPECIAL_FOLDER, "Personal", string.Empty);
            wf.DocumentsCommon = OsVarTbl.Get<string>(db, OsVarTbl.VarType.SPECIAL_FOLDER, "CommonDocuments", string.Empty);
            wf.Startup = OsVarTbl.Get<string>(db, OsVarTbl.VarType.SPECIAL_FOLDER, "Startup", string.Empty);
            wf.StartupCommon = OsVarTbl.Get<string>(db, OsVarTbl.VarType.SPECIAL_FOLDER, "CommonStartup", string.Empty);
            wf.System = OsVarTbl.Get<string>(db, OsVarTbl.VarType.SPECIAL_FOLDER, "System", string.Empty);
            wf.SystemX86 = OsVarTbl.Get<string>(db, OsVarTbl.VarType.SPECIAL_FOLDER, "SystemX86", string.Empty);
            // On 64-bit, when SystemX86 was not stored, it is derived from System, e.g.
            // "C:\Windows\system32" gives "C:\Windows\SysWOW64".
            if ((sdSystem.Architecture == Alvovio.Diag.Framework.SdOs.OsArchitecture.ArchitecturX64)
                && (string.IsNullOrEmpty(wf.SystemX86)) && (!string.IsNullOrEmpty(wf.System)))
            {
                // Trailing separators are trimmed first so GetDirectoryName returns the folder's
                // parent: "C:\Windows\system32\" trims to "C:\Windows\system32", whose parent is
                // "C:\Windows".
                wf.SystemX86 = Path.Combine(Path.GetDirectoryName(wf.System.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), "SysWOW64");
            }

            // The Program Files paths come from stored environment variables. The x86 variants
            // stay empty when those variables were not stored, and no fallback is derived for
            // them.
            wf.ProgramFiles = OsVarTbl.Get<string>(db, OsVarTbl.VarType.ENV, "ProgramFiles", string.Empty);
            wf.ProgramFilesX86 = OsVarTbl.Get<string>(db, OsVarTbl.VarType.ENV, "ProgramFiles(x86)", string.Empty);
            wf.ProgramFilesCommon = OsVarTbl.Get<string>(db, OsVarTbl.VarType.ENV, "CommonProgramFiles", string.Empty);
            wf.ProgramFilesCommonX86 = OsVarTbl.Get<string>(db, OsVarTbl.VarType.ENV, "CommonProgramFiles(x86)", string.Empty);
            return wf;
        }

        /// <summary>
        /// Catches every exception from Lookup, including database errors, so callers get false
        /// instead of an exception.
        /// </summary>
        public static bool TryLookup(Db db, out WinFolder winFolder)
        {
            try
            {
                winFolder = Lookup(db);
                return true;
            }
            catch (Exception)
            {
                // The out parameter has to be assigned on every path, and null marks that no
                // folders were read.
                winFolder = null;
                return false;
            }
        }
    }
}
