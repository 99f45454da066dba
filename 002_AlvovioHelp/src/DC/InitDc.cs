/*
 * Runs startup for the DC side: creates or opens the SDB, loads the configured plugin DLLs with
 * progress messages, then gives the data patcher up to 15 seconds before progress reporting ends.
 * The steps depend on their order, because later ones read DcProperties.Current.Sdb, which
 * CreateSdb sets.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.ProgressCmds;
using System.Configuration;

namespace Alvovio.Help.DC
{
  public class InitDc : Help.Cmds.InitDc
  {
    #region Variables...
    ProgressReport _ProgressReport;
    #endregion

    #region Methods...
    public override void Init(Alvovio.Help.Progress.ProgressUpdatedEventHandler progressUpdated,
                              bool isRebooting)
    {
      ProgressReports progressReports = new ProgressReports(progressUpdated);
      _ProgressReport = progressReports.CreateProgressReport();

      bool isNewSdbCreated = CreateSdb();

      LoadDcPlugins(isNewSdbCreated);
      // The result is ignored; a timeout or a failed update does not stop startup.
      WaitForDataPatcher(15000);
      progressReports.Exit();
    }

    bool CreateSdb()
    {
      _ProgressReport.Overall.Enqueue(new Message("CreatingDb_LT"));

      bool isNewSdbCreated;
      DcProperties.Current.Sdb = new SdbFile().Create(out isNewSdbCreated);
      // The collectors write through UserSdb.Current.
      Alvovio.Diag.SdFactory.Register(new Globals.UserSdb(DcProperties.Current.Sdb));
      return isNewSdbCreated;
    }

    bool WaitForDataPatcher(int timeoutMs)
    {
      // No patcher counts as success; a timeout returns false without applying anything.
      if((DcProperties.Current.Sdb as SdbFile).Patcher == null)
        return true;

      if(!(DcProperties.Current.Sdb as SdbFile).Patcher.WaitForUpdateCheckToFinish(timeoutMs))
        return false;

      using(Db db = DcProperties.Current.Sdb.OpenDb())
        return (DcProperties.Current.Sdb as SdbFile).Patcher.ApplyUpdate(db);
    }

    void LoadDcPlugins(bool isNewSdbCreated)
    {
      _ProgressReport.Overall.Enqueue(new Message("LoadingPlugins_LT"));

      // Only a new SDB gets BeforeProductPlugins loaded ahead of the configured groups.
      if(isNewSdbCreated)
        new BeforeProductPlugins().Load(new ObjectName());

      Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
      DcPluginsSection section = config.GetSection("DcPluginsSection") as DcPluginsSection;

      // A config without DcPluginsSection means no DLLs are loaded.
      if(section == null)
        return;
      
      int DLLTotal = 0;
      foreach(DcPlugin plugin in section.Plugins)
      {
        DLLTotal += plugin.Dlls.Count;
      }
     
    
      // Groups are loaded in the order they appear in the config.
      foreach(DcPlugin plugin in section.Plugins)
        plugin.LoadDlls(_ProgressReport, isNewSdbCreated);
    }
    #endregion
  }
}
