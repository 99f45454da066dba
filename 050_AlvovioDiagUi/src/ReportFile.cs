using System;
using System.ComponentModel;
using System.IO;
using Alvovio.Help;

namespace Alvovio.Diag.Ui {
  /// <summary>
  /// A saved report (.sdbz, .sddb) taken in without opening it as the session: TryOpenFile checks
  /// that this program reads its version, TryCopySdbToTemp puts its database in the private temp
  /// folder (SdbFileInTemp, and the archive of collected files in Sd7zFile). Neither shows a
  /// message: a file that fails is left out by the caller.
  /// </summary>
  public class ReportFile {
    public string File { get; private set; }
    public bool IsViewer { get; private set; }
    public OpenReportFile.ReportFileVersion Version { get; private set; }
    public string VersionString { get; private set; }
    public string SdbFileInTemp { get; private set; }
    public string Sd7zFile { get; private set; }

    /// <summary>
    /// Throws for a name that is no path.
    /// </summary>
    public ReportFile(string file, bool is_viewer) {
      File = Path.GetFullPath(file);
      IsViewer = is_viewer;
    }

    public bool TryOpenFile() {
      string version;
      Version = OpenReportFile.DetectReportVersion(File, out version);
      VersionString = version;
      return Version == OpenReportFile.ReportFileVersion.Version2_1;
    }

    /// <summary>
    /// register_archive makes the report's archive the one the program reads collected files from
    /// (as opening a report does); a report merged into another is not registered.
    /// </summary>
    public bool TryCopySdbToTemp(BackgroundWorker bw, bool register_archive) {
      try {
        string sdbz;
        SdbFileInTemp = OpenReportFile.CopySdbToTempDir(bw, File, out sdbz);
        Sd7zFile = sdbz;
        if (SdbFileInTemp == null) return false;

        if (register_archive) {
          var archive = OpenReportFile.GetArchiveInterfaceFor(File);
          if (archive != null) OpenReportFile.RegisterArchiveInterface(archive);
        }
        return true;
      } catch (Exception) {
        return false;
      }
    }
  }
}
