using System;
using System.IO;
using Newtonsoft.Json;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

using Alvovio.Help.Globals;
using Ionic.Zip;

using TC = Alvovio.Diag.Framework.TranslationContext;


namespace Alvovio.Help.DC
{
  /**
   * Access to the SDB data
   */
  public class SdbFile : DbFile
  {
    /// <summary>The initial-data update check of this session; none is set, and InitDc then applies nothing.</summary>
    public InitialDataPatcher Patcher { get; set; }

    /// <summary>
    /// Chooses between reopening the database left by the earlier session (relaunch option present)
    /// and copying a fresh one. The out flag is true only when a new file was actually created.
    /// </summary>
    public SdbFile Create(out bool isNewSdbCreated)
    {
      isNewSdbCreated = false;

      if (BrileRoProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.relaunch))
      {
        isNewSdbCreated = CreateFromRelaunch();
      }
      else
      {
        isNewSdbCreated = CreateNew();
      }
      return this;
    }

    /// <summary>
    /// Opens another session's database beside the current one (the reports a merge takes in):
    /// its copy in temp, read-only, with its settings; it does not become the current session.
    /// bw, when given, hears that the file is read.
    /// </summary>
    public void ReadAsSecondary(string fileNameInTemp, string fileNameOriginal, System.ComponentModel.BackgroundWorker bw)
    {
      FileNameOriginal = fileNameOriginal;
      IsReadOnly = true;
      _langdb_cache.Clear();
      Write(fileNameInTemp);
      if (bw != null && bw.WorkerReportsProgress) bw.ReportProgress(100);
    }

    /// <summary>
    /// Create SDB file for legacy code, does not create feedback package
    /// </summary>
    public static SdbFile Create() {
      var create = new SdbFile();
      if (!create.CreateNew())
        return null;

      return create;
    }

    bool CreateFromRelaunch()
    {
      // A reopened database is never reported as new, even when the temp file name is missing and
      // nothing was reopened.
      OpenFromRelaunch();
      return false; // no new SDB is created
    }

    bool CreateNew()
    {
      bool created = false;
      try
      {
        // The debug log and settings are set up only after the copy succeeded, so a failed copy
        // leaves no log file and no settings written.
        if        (Create( "ValreFen.SdDb", ".SdDb"))
        {
          // The log sits next to the database copy and shares its name, with ".log" appended.
          DebugLog.Current.Initialize( FileNameInTemp + ".log", false, true);
          ChkForDebugMode();

          Settings.Version = BrileRoProperties.Current.Version;
          Settings.Title = SdFactory.Return<IUiProperties>().Title;
          Settings.Write(this);

          created = true;
        }
      }
      catch(Exception e) { e.ReportTo( ReportException.To.Alvovio); created = false; }

      return created;
    }

    /// <summary>
    /// Copies the template database into the user temp folder under a name from the startup name,
    /// date and id, then makes that copy the current file. Any failure is reported and gives false.
    /// </summary>
    bool Create(string sourceFile, string ext)
    {
      bool created = false;
      try {
        var copySdbFile = SdFactory.Create<ICopyDatabase>(TC.Local);
        copySdbFile.Source = sourceFile;
        copySdbFile.Destination = Path.Combine(OsProperties.Current.UserTempPath, StartupFilename.NameDateTimeId + ext);

        copySdbFile.Copy();

        Write(copySdbFile.Destination);

        // The language cache belongs to the previous file and must not serve lookups against the
        // new copy.
        _langdb_cache.Clear();
        created = true;
      }
      catch(Exception e){ e.ReportTo( ReportException.To.Alvovio); created = false; }

      return created;
    }

    void ChkForDebugMode()
    {
      if (BrileRoProperties.Current.CmdLine.IsCmdLineOption(CmdLineOption.debuglog))
      {
        DebugLog.Current.IsWriting = true;
        BrileRoProperties.Current.IsDebugMode = true;
      }
    }


    public SdbFile OpenFromRelaunch()
    {
      // The database path comes from the relaunch option if present, otherwise from the symreboot
      // option.
      CmdLineOption reboot = (BrileRoProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.relaunch) ? CmdLineOption.relaunch: CmdLineOption.symreboot);
      FileNameInTemp = BrileRoProperties.Current.InstanceCmdLine.GetCmdOption<string>(reboot);

      // Unlike a new file, the log is opened in append mode so entries from before the restart are
      // kept.
      DebugLog.Current.Initialize(FileNameInTemp + ".log", false, false); // append log entries to existing log

      FileNameOriginal = string.Empty;
      IsReadOnly = false;
      _langdb_cache.Clear();

      // With no temp file name there is nothing to reopen. The ping is still sent and the settings
      // keep their current values.
      if (string.IsNullOrEmpty(FileNameInTemp))
      {
        new PingRelaunch("RebootTypeStr is Unknown as no database file in temp");
        return this;
      }

      using (var db = OpenDb())
      {
        // The run id goes first so any later telemetry from this session keeps the earlier session
        // id. The command line is restored before the debuglog check below, so that check sees the
        // pre-restart options. The settings name the session the file was made in.
        Settings.Read(db);
        ReloadRunGuid(db);
        ReloadPrivateTempDir(db);
        ReloadWorkingDir(db);
        ReloadCommandLine(db);
        ReloadUiProductDisplayMode(db);

        if (BrileRoProperties.Current.CmdLine.IsCmdLineOption(CmdLineOption.debuglog))
        {
          DebugLog.Current.IsWriting = true;
          DebugLog.Current.Write(DebugLog.EntryType.Heartbeat, "Database reopened after reboot.");
        } 
      DbLog.Entry( db, DbLog.EntryType.Event, new ObjectName(), "Reboot type: " + reboot);
        new PingRelaunch( DbVar.Get<string>( db, "RebootTypeStr", "Unknown"));
      }
      return this;
    }

    void ReloadRunGuid(Db db)
    {
      try
      {
        // The session the file was made in is the fallback (this run's id only when the file names
        // none), so the relaunched run goes on as that session. Any read error is swallowed.
        PingSingleton.Current.SessionId = DbVar.Get<string>( db, "Telemetry.SessionId.Sd", Settings.SessionId ?? PingSingleton.Current.SessionId);
        Ping.PingSeq = DbVar.Get<int>( db, "Telemetry.PingSeq.Sd", 0);
      }
      catch {}
    }

    public void SavePingSeq()
    {
      using (var db = OpenDb())
      {
        DbVar.Set( db, "Telemetry.PingSeq.Sd", Ping.PingSeq, new ObjectName());
      }
    }

    void ReloadPrivateTempDir(Db db)
    {
      // A pid of 0 means none was stored. Otherwise files from the earlier process's private temp
      // folder are moved over.
      int pidPreReboot = DbVar.Get<int>( db, "BrileRo.TempPid", 0);
      if   (pidPreReboot != 0)
             BrileRoProperties.Current.PrivateTempDir.MovePrivateTempFiles( pidPreReboot);
    }

    void ReloadWorkingDir(Db db)
    {
      string preRebootWorkingDir = DbVar.Get<string>( db, "BrileRo.WorkingDir", null);
      if   (preRebootWorkingDir != null)
      {
        try
        {
          // A folder that no longer exists or can't be entered is ignored, and the current folder
          // is kept.
          Directory.SetCurrentDirectory( preRebootWorkingDir);

        }
        catch {}
      }
    }

    void ReloadCommandLine(Db db)
    {
      string preRebootCommandLine = DbVar.Get<string>( db, "CmdLine.Sd", null);
      if   (!string.IsNullOrEmpty( preRebootCommandLine))
      {
        try
        {
          // Override command line with original one before reboot
          var base_instance = BrileRoProperties.Current.InstanceCmdLine;
          // The restored command line replaces CmdLine, while InstanceCmdLine stays as this
          // launch's own options.
          BrileRoProperties.Current.CmdLine = CreateNewCmdLine( base_instance, preRebootCommandLine);
        }
        catch {}
      }
    }

    void ReloadUiProductDisplayMode( Db db)
    {
      int displayMode = DbVar.Get<int>( db, "BrileRo.UiProductDisplayMode", 0);
      // 0 means no mode was stored, so the default display mode is kept.
      if   (displayMode != 0)
      {
        try
        {
          SdFactory.Return<IUiProperties>().UiProductDisplayMode = (ProductBrand)displayMode;
        }
        catch {}
      }
    }

    CmdLine CreateNewCmdLine( CmdLine base_instance, string rawcmdline)
    {
    string[] args = base_instance.UnquoteCommandLine( rawcmdline);
    // Built through the runtime type of the instance line so any subclass parsing is kept. This
    // needs a constructor taking a string array.
    return Activator.CreateInstance( base_instance.GetType(), new object[] { args}) as CmdLine;
    }


  }
}
