/*
 * Writes a listing of the .exe and .dll files under the CA or DA install directory, with each
 * file's version, and then hands that text file to the collector store. Run chooses the
 * install-path key from ForProduct and opens a temp file through the SqlScriptCollector held in
 * fileCollector. ScanInstallPath then recurses through the folders and appends one line per file
 * to that open file. The file must be opened before the scan and closed before CollectFile. An
 * exception in Run closes the file and reports AccessDenied.
 */
using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
    {
    public class ScCADAFileVersion : Collector
        {
        /// <summary>
        /// Run and ScanInstallPath both use this. It holds the open output file while the scan
        /// appends lines, so Run creates it before any scan.
        /// </summary>
        private SqlScriptCollector fileCollector;

        public override string ProgressOperation
            {
            get { return LtString.Format("ScCADAFileVersion_LT", ForProduct); }
            }

        public override SdCmdTbl.Status Run()
            {
            try
                {
                // A ForProduct equal to "CA" selects the server install path. Every other value,
                // such as "DA", uses DA.InstallPath.
                bool IsServer = (ForProduct.CompareTo("CA") == 0) ? true : false;
                this.fileCollector = new SqlScriptCollector(null, this.Db);

                // With ForProduct "CA" this gives CAFileVersions.txt in the private temp
                // directory.
                string FileName = Path.Combine(App.Current.PrivateTempDir, this.ForProduct + "FileVersions.txt");
                // If the file cannot be opened, nothing is scanned and the command reports NoData.
                if (!this.fileCollector.OpenFile(FileName))
                    {
                    return SdCmdTbl.Status.NoData;
                    }

                string InstallPath = string.Empty;
                if (IsServer)
                    InstallPath = FsRegMap.GetPath(this.Db, "CA.InstallPath");
                else
                    InstallPath = FsRegMap.GetPath(this.Db, "DA.InstallPath");

                this.ScanInstallPath(InstallPath);
                // The file is closed before it is collected, so the collector reads the finished
                // listing. It is filed under ForProduct plus "TextFiles", e.g. "CATextFiles".
                this.fileCollector.CloseFile();
                this.fileCollector.CollectFile(FileName, "", this.ForProduct + "TextFiles", null);
                
                this.ScanInstallPath(InstallPath);
                return SdCmdTbl.Status.OK ;
                }

            catch
                {
                // fileCollector is still null if the exception came from its own constructor.
                if (fileCollector != null)
                    {
                    this.fileCollector.CloseFile();
                    }
                return SdCmdTbl.Status.AccessDenied;
                }
            }

        /// <summary>
        /// Scans depth first: it lists the matching files in dirPath, then recurses into each
        /// subdirectory. Exceptions are caught per call, so an unreadable subfolder is logged and
        /// skipped while the parent's loop goes on to its sibling folders.
        /// </summary>
        private void ScanInstallPath(string dirPath)
            {
            try
                {
                string[] FileList = Directory.GetFiles(dirPath);
                if (FileList == null)
                    {
                    return;
                    }
                foreach (string file in FileList)
                    {
                    // Extensions are matched regardless of case, so ".EXE" or ".DLL" files are listed too.
                    if (file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                        {
                        // Passes true only when App.Current.Architecture is x64. Files that return
                        // no version info (null) are left out of the listing.
                        Framework.WinApi.FileSystem.VersionInfo ver = Framework.WinApi.FileSystem.GetVersionInfo(file, (App.Current.Architecture == SdOs.OsArchitecture.x64) ? true : false);
                        if (ver != null)
                            {
                            // Each line is the full path, two spaces, then the file version
                            // string.
                            this.fileCollector.AppendToFile(string.Format("{0}  {1}", file, ver.FileVersion));
                            }
                        }
                    }
                FileList = Directory.GetDirectories(dirPath);
                foreach (string SubDir in FileList)
                    {
                    ScanInstallPath(SubDir);
                    }
                }
            catch (Exception e)
                {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Errors, e.Message).Write(this.Db);
                }
            }
        }
    }
