/*
 * Finds the newest update folder under the Manager or Monitor install path and stores its path as
 * a product variable. Run calls SetPathAndFile first, which fills the two fields that
 * WriteUpdatePathToDb depends on. An empty install path gives ReportFailure.
 */
namespace Alvovio.Diag.Products {
    using System;
    using System.IO;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Tables;
    using Alvovio.Help;
    using Alvovio.Diag.Framework.Win;
    
    public class ScUpgradeId : Collector {
        private string _InstallPath;
        private string _VersionFile;

        public enum SvrType {
            Manager,
            Monitor,
        }

        protected override bool AddNameToSource {
            get { return true; }
        }

        public SvrType ServerType { get; set; }

        public override SdCmdTbl.Status Run() {
            try {
                SetPathAndFile();
                if (!string.IsNullOrEmpty(_InstallPath)) {
                    WriteUpdatePathToDb();
                    // Returned even when no update folder qualifies and nothing is written.
                    return SdCmdTbl.Status.ReportSuccess;
                }
                return SdCmdTbl.Status.ReportFailure;
            }
            catch (Exception ex) {
                ex.ReportTo(ReportException.To.Info, Db);
                return SdCmdTbl.Status.Error;
            }
        }

        private void WriteUpdatePathToDb() {
            long maxVer = -1L;
            string updPath = null;
            // This call sits outside the inner try, so a missing updates folder throws to Run,
            // which returns Error.
            string[] updatePaths = Directory.GetDirectories(Path.Combine(_InstallPath, SdPath.ConvertDirectorySeparatorChar("Protect\\updates")));
            try {
                foreach (string path in updatePaths) {
                    string dir = Path.GetFileName(path);
                    // A folder counts only if its name starts with update-id- and it holds the
                    // version file for this server type.
                    if ((dir != null) && (dir.StartsWith("update-id-") && File.Exists(Path.Combine(path, _VersionFile)))) {
                        int idx = dir.LastIndexOf('-');
                        // The suffix after the last dash is compared as a number, so update-id-12
                        // beats update-id-3. A non-numeric suffix throws, and the catch below
                        // writes nothing.
                        long verNum = long.Parse(dir.Substring(idx + 1));
                        if (verNum > maxVer) {
                            maxVer = verNum;
                            updPath = path;
                        }
                    }
                }

                if (maxVer > -1) {
                    if (ServerType == SvrType.Monitor) {
                        new SdProdVar(ShortName, "Detection.UpdatePath", SdProdVarTbl.ValueType.TypeString, updPath).Write(Db);
                    }
                    else {
                        new SdProdVar(ShortName, "Enforce.UpdatePath", SdProdVarTbl.ValueType.TypeString, updPath).Write(Db);
                    }
                }
            }
            catch (Exception ex) {
                // The exception is reported but not rethrown, so Run still returns ReportSuccess.
                ex.ReportTo(ReportException.To.Info, Db);
            }
        }

        private void SetPathAndFile() {
            // Monitor uses the Detection keys; every other ServerType value uses the Enforce keys.
            if (ServerType == SvrType.Monitor) {
                _VersionFile = "Monitor.ver";
                _InstallPath = FsRegMap.GetPath(Db, "Detection.InstallPath");
            }
            else {
                _VersionFile = "Manager.ver";
                _InstallPath = FsRegMap.GetPath(Db, "Enforce.InstallPath");
            }
        }
    }
}
