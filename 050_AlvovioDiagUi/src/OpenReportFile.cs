/*
 * Decides whether a report file can be opened here and, if so, opens it behind a progress dialog.
 * DetectReportVersion classifies the file by several tests: whether it exists, its archive header
 * (zip or 7z), its extension, an LZMA signature, a packed Version entry or version rows in its
 * database. VerifyReportVersion accepts only 2.1 reports; for any other result it shows an error
 * or hands the file to a viewer found in the registry. OpenFile closes the current report first,
 * then passes the open as background work to the subclass's dialog. CopySdbToTempDir puts the
 * database in the session's private temp directory, extracting it and any Files.7z from an archive
 * with progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Windows.Forms;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Help;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help.DC;
using Alvovio.Diag.Reporting;
using Alvovio.Help.Globals;
using Alvovio.Help.Pings;
using Process = System.Diagnostics.Process;

namespace Alvovio.Diag.Ui {
  // WinApi's FileSystem, not the file collector's class of the same name in the global namespace
  using FileSystem = Alvovio.Diag.Framework.WinApi.FileSystem;

  public abstract class OpenReportFile {
    public enum ReportFileVersion { Version1, Version2_0, Version2_1, Other, Invalid, FileNotFound, CouldNotOpen }

    /// <summary>
    /// Turns extraction callbacks into BackgroundWorker percentages and tells the extractor whether
    /// to continue. pos and range persist between calls, and range starts at 1 so a first call
    /// giving only a position cannot divide by zero.
    /// </summary>
    private class ArchiveProgress {
      BackgroundWorker _bw;
      ulong pos, range=1;
      int _percentage;

      public ArchiveProgress(BackgroundWorker bw) {
        _bw = bw;
      }

      /// <summary>
      /// Reports only when the whole-number percentage changes, so many callbacks within the same
      /// percent cause one ReportProgress call; with a null worker the value is just stored.
      /// </summary>
      int Percentage {
        get => _percentage;
        set {
          if (value != _percentage) {
            _percentage = value;
            _bw?.ReportProgress(value);
          }
        }
      }

      /// <summary>
      /// ulong.MaxValue in either argument keeps the previous value. Example: (250, 1000) gives 25;
      /// a later (MaxValue, 2000) keeps pos 250 and gives 12. The result is false only when the
      /// worker has a pending cancellation, and always true without a worker.
      /// </summary>
      public bool UpdateProgress(ulong newpos, ulong newrange) {
        if (newpos!=ulong.MaxValue) pos = newpos;
        if (newrange!=ulong.MaxValue) range = newrange;
        Percentage = ((int)( 100d* pos/range )).Constrain(0, 100);
        return _bw==null || !_bw.CancellationPending;
      }
    }

    /// <summary>
    /// OpenFile supplies a work delegate that opens the report with the given BackgroundWorker, and
    /// a completion delegate reading Cancelled and Error from the worker's
    /// RunWorkerCompletedEventArgs.
    /// </summary>
    protected abstract void ShowProgressDialog(string filename,
                                               Action<BackgroundWorker> workfn,
                                               Action<RunWorkerCompletedEventArgs> work_complete_fn);

    public static bool ShowOpenDialog(out string filename) {
      string title, filter_string;
      // If the filter cannot be built, a fixed .sdbz/.sddb plus all-files filter is used; the
      // title likewise falls back to plain English when translation throws.
      try {
        filter_string = SaveFormat.FilterString(
          SaveFormats.SdbzOrSdDb,
          SaveFormats.AllFiles);
      }
      catch {
        filter_string = "Alvovio Diagnostic Tool Report(*.sdbz, *.sddb)|*.sdbz;*.sddb|All files (*.*)|*.*";
      }

      try {
        using (var lang = App.Current.OpenDbLang()) {
          title = LtStringEx.Translate("OpenFile_LT", lang);
        }
      }
      catch {
        title = "Open File";
      }

      var dlg = new OpenFileDialog {
        CheckFileExists = true,
        CheckPathExists=true,
        DefaultExt=".sdbz",
        Title = title,
        Filter = filter_string
      };
      // On OK the path is returned with true; any other result gives null and false.
      if (dlg.ShowDialog()==DialogResult.OK) {
        filename = dlg.FileName;
        return true;
      } else {
        filename = null;
        return false;
      }
    }

    /// <summary>
    /// The result is false on every path; the outcome of the open shows only through what the
    /// completion delegate does.
    /// </summary>
    public bool OpenFile(string filename, bool is_viewer = false) {
      // Short-circuit order matters: the current report is closed only after the new file passes
      // as 2.1, and if CloseReport returns false nothing is opened.
      if (VerifyReportVersion(filename, is_viewer)
          && AppUi.Current.CloseReport()) {
        ShowProgressDialog(
          filename,
          bw => AppUi.Current.OpenReport(filename, bw),
          e => {
                 // Runs only for an open that was neither cancelled nor failed with an exception.
                 // It sends a usage ping, calls OnReportOpened when the database has a temp file
                 // name, and dumps statistics when the DumpSdbStats option is present.
                 if (!e.Cancelled && e.Error==null) {
                   var ping = new UiActionProducts {
                                                     Mode = UiModeType.Tech,
                                                     Activity = UiActivityType.Diag,
                                                     Products = ProductsScannedForPings.Create(true)
                                                   };
                   new JsonPing<UiActionProducts>(ping).Send();
                   if (!string.IsNullOrEmpty(App.Current.Sdb.FileNameInTemp)) AppUi.Current.OnReportOpened();
                   var props = BrileRoProperties.Current;
                   if (props.CmdLine.IsCmdLineOption(CmdLineOption.DumpSdbStats)) WriteDbStat(props.CmdLine);
                 }
               }
        );
      }

      return false;
    }

    /// <summary>
    /// Passes the opened user database to DbStats.Create with the string value given for the
    /// DumpSdbStats option.
    /// </summary>
    void WriteDbStat(Alvovio.Help.CmdLine cmdLine) {
      using (var db = UserSdb.Current.OpenDb())
        DbStats.Create(db, cmdLine.GetCmdOption<string>(CmdLineOption.DumpSdbStats));
    }

    /// <summary>
    /// Returns true if the given .sdbz file is readable in this application.
    /// Returns false if the file was not present or not recognized.  If the
    /// file was unable to be read displays a message to the user.
    /// </summary>
    bool VerifyReportVersion(string filename, bool is_viewer = false) {
      string version;
      string big_message = null;

      // Only Version2_1 returns true. The three failure kinds show a message naming the file; the
      // rest try an external viewer.
      var version_type = DetectReportVersion(filename, out version);
      switch (version_type) {
        case ReportFileVersion.Version2_1:
          return true;

        case ReportFileVersion.CouldNotOpen:
          big_message = LtString.Format("ReportFileErrorOpening_LT", filename);
          break;
        case ReportFileVersion.FileNotFound:
          big_message = LtString.Format("ReportFileNotFound_LT", filename);
          break;
        case ReportFileVersion.Invalid:
          big_message = LtString.Format("ReportFileNotValid_LT", filename);
          break;
        // Reached for Version1, Version2_0 and Other. The two calls differ only in the message
        // shown when no viewer can be launched. True means a viewer was started, so this
        // application shuts down.
        default:
          bool force_close;
          if (is_viewer) {
            force_close = LaunchCompatibleViewer(
              version_type, version, filename,
              "AskLaunchViewerForFile_LT",
              "NotifyViewerForFileNotInstalled_LT");
          } else {
            force_close = LaunchCompatibleViewer(
              version_type, version, filename,
              "AskLaunchViewerForFile_LT",
              "NotifyReportIncompatible_LT");
          }

          if (force_close) AppUi.Current.Shutdown();
          break;
      }

      // big_message stays null in the viewer branch, where LaunchCompatibleViewer shows its own
      // messages.
      if (big_message != null)
        LtMessageBox.Show(big_message, "CannotOpenReport_LT");

      return false;
    }

    /// <summary>
    /// Reads the header once and tests zip before 7z; the first match decides. Null or empty names,
    /// or files matching neither, return null.
    /// </summary>
    public static IArchive GetArchiveInterfaceFor(string filename) {
      if (string.IsNullOrEmpty(filename))
        return null;

      var header = new CompressedHeader(filename);

      if (new ZipHeader(header).IsCompressed)
        return new ZipArchive(filename);
      
      if (new Zip7Header(header).IsCompressed)
        return new St7z(filename);

      return null;
    }

    /// <summary>
    /// Clears any instance registered under "archive" first, so the factory holds only the latest
    /// one.
    /// </summary>
    public static void RegisterArchiveInterface(IArchive archive) {
      SdFactory.ClearInstance<IArchive>("archive");
      SdFactory.Register<IArchive>(archive, "archive");
    }

    static bool RegisterArchiveInterface(string fileName) {
      IArchive archive = GetArchiveInterfaceFor(fileName);
      if (archive==null) return false;
      RegisterArchiveInterface(archive);
      return true;
    }

    /// <summary>
    /// Checks run in order: missing file, unreadable file, then extension, compared after ToLower.
    /// Example: "report.SDBZ" is a 7z without the LZMA signature and holds a Version entry "2.0"
    /// plus a top-level .sddb. GetVersionFrom7zArchive returns "2.1" for it, so the result is
    /// Version2_1.
    /// </summary>
    public static ReportFileVersion DetectReportVersion(string filename, out string version_string) {
      if (!File.Exists(filename)) {
        version_string = null;
        return ReportFileVersion.FileNotFound;
      } else {
        try {
          // The stream is opened only to prove the file is readable; any exception, such as denied
          // access, gives CouldNotOpen.
          using (var stream = File.OpenRead(filename)) {
            if (stream==null || !stream.CanRead) {
              version_string = null;
              return ReportFileVersion.CouldNotOpen;
            }
          }
        } catch {
          version_string = null;
          return ReportFileVersion.CouldNotOpen;
        }
      }

      IArchive archive = GetArchiveInterfaceFor(filename);
      bool is_archive = archive!=null;

      string filename_l = filename.ToLower();
      if (filename_l.EndsWith(".sdbz")) {
        if (!is_archive) {
          version_string = null;
          return ReportFileVersion.Invalid;
        }

        // The LZMA test runs before any version lookup, so a file with that signature is Version1
        // whatever it contains.
        if (IsLZMAEncodedFile(filename)) {
          // this is a 1.8.4 report
          version_string = null;
          return ReportFileVersion.Version1;
        } else {
          // False means an unreadable listing or no top-level database, hence Invalid. A returned
          // string maps as: null or a "1." prefix to Version1, exactly "2.0" or "2.1" to those
          // versions, anything else (e.g. "3.0") to Other.
          if (GetVersionFrom7zArchive(archive, out version_string)) {
            if (version_string==null) {
              // no SDDB, _SymDiag, version file.  it might be in the SDB/SDDB
              return ReportFileVersion.Version1; // don't need extra parsing
            } else if (version_string.StartsWith("1.")) {
              return ReportFileVersion.Version1;
            } else if (version_string.Equals("2.0")) {
              return ReportFileVersion.Version2_0;
            } else if (version_string.Equals("2.1")) {
              return ReportFileVersion.Version2_1;
            } else {
              return ReportFileVersion.Other;
            }
          } else {
            return ReportFileVersion.Invalid;
          }
        }
      } else if (filename_l.EndsWith(".sddb") || filename_l.EndsWith(".sdb")) {
        return GetDbVersion(filename, out version_string);
      } else {
        version_string = null;
        return ReportFileVersion.Invalid;
      }
    }

    /// <summary>
    /// The protected temp directory of this session, returned by GetPrivateTempDir,
    /// was freshly created with no collisions, since it's important that files in
    /// this directory can fearlessly be given unique names like "SymClientList.txt".
    /// Therefore, operations on the temp directory where a new file needs to be
    /// created are wrapped with SdPath.ResolveCollision.
    /// </summary>
    public static string CopySdbToTempDir(BackgroundWorker bw, string filename, out string sdbz) {
      // Non-archives are copied as they are, with progress reported finished at once and no sdbz.
      IArchive archive = GetArchiveInterfaceFor(filename);
      if (archive == null) {
        sdbz = null;
        bw?.ReportProgress(100);
        return CopyToPrivateTempDir(filename);
      } else {
        // sdbz is the extracted Files.7z path, or the original file name when the archive had none
        // (signalled by ""); a failed extraction gives null for both outputs.
        if (DecompressSdbFromArchive(bw, archive, out string path, out sdbz)) {
          if (sdbz == "") sdbz = filename;
          return path;
        } else {
          sdbz = null;
          return null;
        }
      }
    }


    static string CopyToPrivateTempDir(string filename) {
      try {
        var file_name = SdPath.ResolveCollision(App.Current.PrivateTempDir, filename);
        // File.Copy does not overwrite; any exception, an existing target included, yields null.
        File.Copy(filename, file_name);

        return file_name;
      } catch {
        return null;
      }
    }

    static bool DecompressSdbFromArchive(BackgroundWorker bw,
                                         IArchive archive,
                                         out string filename_in_temp,
                                         out string archive_filename)
    {
      // Outputs start as null so every early return leaves them defined.
      filename_in_temp = null;
      archive_filename = null;

      var archive_sdb_name = GetPackedDbFilename(archive);
      if (archive_sdb_name==null) {
        LtMessageBox.Show("OpenFileNoSDB_LT", UiNames.ThisApp);
        return false;
      }

      filename_in_temp    = SdPath.ResolveCollision(App.Current.PrivateTempDir, archive_sdb_name);
      string sd7z         = SdPath.ResolveCollision(App.Current.PrivateTempDir, "Files.7z");

      try {
        // One ArchiveProgress serves both extractions, so the percentage follows whichever file is
        // being extracted; exceptions from either give false.
        var progress = new ArchiveProgress(bw);
        if (archive.ExtractFile(archive_sdb_name, filename_in_temp,
                                (pos, range) => progress.UpdateProgress(pos, range))) {
          // If Files.7z cannot be extracted the call still succeeds, with archive_filename "".
          if (archive.ExtractFile("Files.7z", sd7z,
                                  (pos, range) => progress.UpdateProgress(pos, range)))
            archive_filename = sd7z;
          else
            archive_filename = "";

          return true;
        }

        return false;
      } catch {
        return false;
      }
    }

    /// <summary>
    /// Scans from the end, so the last-listed entry ending in .sdb or .sddb (any case) wins; unlike
    /// GetVersionFrom7zArchive, subfolder entries match too. Null if listing fails or nothing
    /// matches.
    /// </summary>
    static string GetPackedDbFilename(IArchive archive) {
      if (archive.ListPackedFiles(out var file_list)) {
        for (int i=file_list.Count - 1; i>=0; --i) {
          IZipFileInfo file = file_list[i];
          if (   file.filename.ToLower().EndsWith(".sdb")
              || file.filename.ToLower().EndsWith(".sddb"))
          {
            return file.filename;
          }
        }
      }

      return null;
    }

    static bool IsLZMAEncodedFile(string filename) {
      // the 1.8.4 .sdbz is open-able as a 7z, and it has some .sddb. we,
      // detection of 1.8.4 files with no real version information is via
      // the presence of the LZMA header.

      using (Stream stream = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
        byte[] prop_buf = new byte[5];
        // A file shorter than five bytes is not treated as LZMA; only bytes 0 to 2 are compared.
        int prop_size = stream.Read(prop_buf, 0, 5);
        if (prop_size!=5) return false;

        // check for LZMA header
        if (prop_buf[0]==0x5d && prop_buf[1]==0 && prop_buf[2]==0) return true;
      }

      return false;
    }

    /// <summary>
    /// Queries run from the 2.1 layout down to 1.x, and the first value with the expected prefix
    /// decides. Example: Version.Sd "2.1.4" gives Version2_1 with "2.1.4". A file that cannot be
    /// opened as a database, or matches none, is Invalid with a null version.
    /// </summary>
    static ReportFileVersion GetDbVersion(string filename, out string version_string) {
      try {
        Db db = new Db();
        db.Open(filename, false, true);
        using (db) {
          // check 2.1 and 2.0
          if (CheckDbVersion(db, "SELECT Value FROM SdVarTbl WHERE Name='Version.Sd'",
                             "2.1.", out version_string)) {
            return ReportFileVersion.Version2_1;
          }

          if (CheckDbVersion(db, "SELECT Value FROM StVar WHERE Name='Setting.St.Version'",
                             "2.0.", out version_string)) {
            return ReportFileVersion.Version2_0;
          }

          if (CheckDbVersion(db, "SELECT Text FROM SD_Text WHERE Name='SD_VersionRelease'",
                             "1.", out version_string)) {
            return ReportFileVersion.Version1;
          }
        }
      } catch {}

      version_string = null;
      return ReportFileVersion.Invalid;
    }

    /// <summary>
    /// A query that throws, e.g. on a table absent from this layout, or that returns null, is no
    /// match. The 2.x prefixes include the trailing dot, so exactly "2.1" fails the "2.1." test.
    /// </summary>
    static bool CheckDbVersion(Db db, string query, string expected_prefix, out string version) {
      version = null;

      try {
        version = Sql.ExecuteScalar<string>(db, query);
      } catch {}

      return (version ?? "" ).StartsWith(expected_prefix);
    }

    static string ReadVersionFromFile(string filename) {
      try {
        // An empty file makes ReadLine return null, and the Trim failure is caught, giving null.
        using (var file = File.OpenText(filename))
          return file.ReadLine().Trim();
      } catch {
        return null;
      }
    }

    /// <summary>
    /// Only top-level entries, with no backslash in the name, count as databases; the Version entry
    /// must be named "version" in any case. The loop stops once a top-level .sdb and the Version
    /// entry are both seen. True with a null version means a database but no Version entry.
    /// </summary>
    static bool GetVersionFrom7zArchive(IArchive archive, out string version) {
      version = null;

      if (!archive.ListPackedFiles(out List<IZipFileInfo> fileinfo))
        return false;

      bool found_sdb=false, found_sddb=false, found_version = false;
      foreach (var file in fileinfo) {
        var f = file.filename.ToLowerInvariant();
        if (!found_sdb && f.EndsWith(".sdb")&&!file.filename.Contains("\\")) {
          found_sdb = true;
          if (found_version) break;
        }
        // A .sddb is noted only while no top-level .sdb has been seen.
        if (!found_sdb && f.EndsWith(".sddb") && !file.filename.Contains("\\")) {
          found_sddb = true;
          if (found_version) break;
        }

        if (!found_version && file.filename.ToLowerInvariant()=="version") {
          // The Version entry goes to a fixed path in the private temp directory, is read, then
          // deleted; any failure leaves version null.
          var temp_path = BrileRoProperties.Current.PrivateTempDir.Path + "\\Version";
          try {
            archive.ExtractFile("Version", temp_path, null);
            version = ReadVersionFromFile(temp_path);
            File.Delete(temp_path);
          } catch { version = null; }

          found_version = true;
          if (found_sdb) break;
        }
      }

      // should we at least find the .sdb, or .sdbz won't be valid!!
      if (!found_sdb&&!found_sddb) return false;

      // A "2.0" label with a top-level .sddb is treated as 2.1.
      if (version=="2.0") {
        if (found_sddb)
          version="2.1";
      }

      return true;
    }

    [SecurityPermission(SecurityAction.Demand, UnmanagedCode=true)]
    public static bool LaunchCompatibleViewer(ReportFileVersion version, string version_string, string filename,
                                              string ask_installed_ltid, string notify_not_installed_ltid)
    {
      string version_ltid = "";
      string version_cls_id = GetViewerClsId(version, version_string, out version_ltid);

      // An empty ProgID means no viewer is known for this version, so the not-installed message
      // appears at once; message ids are joined with '|' separators.
      if (string.IsNullOrEmpty(version_cls_id)) {
        LtMessageBox.Show("| "+notify_not_installed_ltid+"|"+version_ltid, "CannotOpenReport_LT");
        return false;
      }

      // Reads the default value of HKCR\<ProgID>\shell\open\command. It must end with a quoted
      // "%1" argument; the last five characters are cut, turning "viewer.exe" "%1" into
      // "viewer.exe", and the report path is passed quoted as a separate argument.
      if (RegKey.TryOpen(new RegPath($@"HKCR\{version_cls_id}\shell\open\command"), SystemView.Default, out var key_value)) {
        using (key_value) {
        var value = key_value.GetValue("");
          if (value!=null && value.StringValue.EndsWith("\" \"%1\"")) {
            var stry = value.StringValue;
            stry = stry.Substring(0, stry.Length-5);

            if (ask_installed_ltid!=null) {
              // Answering No returns false without the not-installed message.
              if (LtMessageBox.Show("| "+ask_installed_ltid+"|"+version_ltid, "CannotOpenReport_LT", MessageBoxButtons.YesNo)==DialogResult.No) {
                return false;
              }
            }

            try {
              // True makes VerifyReportVersion shut this application down. A throw, a missing key
              // or value, or another command form falls through to the not-installed message when
              // its id is non-null.
              System.Diagnostics.Process.Start(stry, Framework.WinApi.FileSystem.QuoteForCommandLine(filename));
              return true;
            } catch {
            }
          }
        }
      }

      if (notify_not_installed_ltid!=null) {
        LtMessageBox.Show("| "+notify_not_installed_ltid+"|"+version_ltid, "CannotOpenReport_LT");
      }
      return false;
    }

    /// <summary>
    /// Maps a version to the viewer's ProgID and to the string id naming it in messages; Invalid,
    /// FileNotFound and CouldNotOpen give empty strings for both.
    /// </summary>
    static string GetViewerClsId(ReportFileVersion version, string version_string, out string version_ltid) {
      switch (version) {
        case ReportFileVersion.Version1:
          version_ltid = "STV10_LT";
          return "Alvovio Support Tool";
        case ReportFileVersion.Version2_0:
          version_ltid = "STV20_LT";
          return "Alvovio.SymDiagViewer.2";
        case ReportFileVersion.Version2_1:
          version_ltid = "SDV21_LT";
          return "Alvovio.SymDiagViewer.2.1";
        case ReportFileVersion.Other:
          version_ltid = LtString.Format("NewerViewerVersion_LT", "Alvovio Diagnostic Tool Viewer");
          // Example: "3.2.5" gives Alvovio.SymDiagViewer.3.2. A 2.1 prefix gives "", which leads
          // to the not-installed message.
          return version_string.StartsWith("2.1") ? "" : "Alvovio.SymDiagViewer." + version_string.TruncateAt('.', 3);
      }
      version_ltid = "";
      return "";
    }
  }
}
