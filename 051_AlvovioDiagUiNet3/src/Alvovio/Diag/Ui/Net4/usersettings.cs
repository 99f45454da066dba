using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Internal;
using System.IO;
using System.Threading;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4
{
    public class UserSettings: System.Configuration.ApplicationSettingsBase
    {
        private const string FolderReport = "Reports";
        private const string FolderCustom = "ReportsCustom";

        /// <summary>
        /// The names are lower case because CreatePlugins lower-cases each file name before it
        /// checks this list.
        /// </summary>
        private static List<string> GardetecRptFiles = new List<string>() { "be_adv_template.rpt", "be_caseform.rpt", "serverummary.rpt"  };

        [UserScopedSetting()]
        public List<ReportPlugin> ReportPlugins
        {
            get { return ((List<ReportPlugin>)this["ReportPlugins"]); }
            set { this["ReportPlugins"] = value; }
        }

        public string UserDataFolder
        {
            get
            {
                // The user folder is the folder of the per-user roaming and local config file, so
                // it matches where Save writes.
                return Path.GetDirectoryName(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);
            }
        }
        public string UserDataReportsFolder
        {
            get
            {
                return Path.Combine(UserDataFolder, FolderReport);
            }
        }
        public string UserDataReportsCustomFolder
        {
            get
            {
                return Path.Combine(UserDataFolder, FolderCustom);
            }
        }

        public bool HasChanged { get; private set; }

        public UserSettings()
        {
            HasChanged = false;
            PropertyChanged += new PropertyChangedEventHandler(UserSettings_PropertyChanged);
        }

        void UserSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Load our settings from file.
        /// </summary>
        public void LoadSettings()
        {
            // Get the current configuration file.
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

            // check if user settings file already exist, if so then load it and refresh based on files
            if (config.HasFile)
            {
                // Reload happens before the folder scan, then HasChanged is cleared so the reload
                // does not count as a user change.
                Reload();
                HasChanged = false;
                CreateSettings();
            }
            else
            {
                // CreateSettings runs on both paths, so the plugin list is always rebuilt from the
                // files on disk.
                CreateSettings();
            }
        }

        /// <summary>
        /// Add all the files from our report directories ("Reports" and "ReportsCustom")
        /// Add all the files from our report directories ("Reports" and "ReportsCustom") after removing all the Alvovio proprietaty files
        /// Add all the files from our report directories ("Reports" and "ReportsCustom") to the user profile location
        /// </summary>
        private void CreateSettings()
        {
            // Add all the plugins
            List<ReportPlugin> previous = ReportPlugins;
            ReportPlugins = new List<ReportPlugin>();

            // The shipped reports are copied into the profile first, so the scan that follows
            // lists the profile copies.
            SdFile.CopyFolderAll(Path.Combine(App.Current.ExecutionDir, FolderReport), Path.Combine(UserDataFolder, FolderReport));

            CreatePlugins(Path.Combine(UserDataFolder, FolderReport), ReportPlugin.LocationType.Report);

            SdFile.CopyFolderAll(Path.Combine(App.Current.ExecutionDir, FolderCustom), Path.Combine(UserDataFolder, FolderCustom));

            CreatePlugins(Path.Combine(UserDataFolder, FolderCustom), ReportPlugin.LocationType.Custom);

            // Keep the enabled state saved for plugins that are still present.
            if (previous != null)
            {
                for (int i = 0; i < ReportPlugins.Count; i++)
                {
                    ReportPlugin current = ReportPlugins[i];
                    ReportPlugin found = previous.Find(p => p != null && p.File == current.File && p.Location == current.Location);
                    if (found != null)
                    {
                        ReportPlugins[i] = new ReportPlugin(current.File, current.Location, found.IsEnabled);
                    }
                }
            }

            // Create config based on plugins
            Save();

            // Save and the ReportPlugins assignment raise PropertyChanged, so the flag is cleared
            // again at the end.
            HasChanged = false;
        }

        /// <summary>
        /// Iterate through direcotry and add plugins, skipping the proprietary report files
        /// </summary>
        /// <param name="pluginFolder"></param>
        private void CreatePlugins(string pluginFolder, ReportPlugin.LocationType reportType)
        {
            // Only *.rpt files are listed, and a missing folder makes Directory.GetFiles throw.
            string[] Files = Directory.GetFiles(pluginFolder, @"*.rpt");
            foreach (string file in Files)
            {
                string fileName = Path.GetFileName(file);
                // Names on the list are left out of ReportPlugins, whatever their case on disk.
                if (fileName != null && !GardetecRptFiles.Contains(fileName.ToLower()))
                {
                    ReportPlugins.Add(new ReportPlugin(fileName, reportType, true));
                }
            }
        }

        /// <summary>
        /// Run all persistence plugins, load views that need to be added and check if they are active or inactive
        /// </summary>
        public void RunPlugins()
        {
            // Waiters block until the background pass sets this event again.
            PluginsFinished.Reset();
            _PluginViewsAdded = false;
            // Clearing the list and the added flag lets a fresh run write its views again through
            // AddPluginViews.
            _PluginViews.Clear();

            // Run each plugin if it's enabled, get the views
            SdBackgroundWorker.Do(() =>
            {
                try
                {
                    string PluginPath = Path.Combine(UserDataFolder, FolderReport);
                    string PluginCustomPath = Path.Combine(UserDataFolder, FolderCustom);

                    foreach (ReportPlugin plugin in ReportPlugins)
                    {
                        if (plugin.IsEnabled)
                        {
                            try
                            {
                                // A failing plugin is skipped, so the plugins after it still run.
                                RunPlugin(Path.Combine((plugin.Location == ReportPlugin.LocationType.Report) ? PluginPath : PluginCustomPath, plugin.File));
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
                finally
                {
                    // Set in finally so waiters are released even when the loop throws.
                    PluginsFinished.Set();
                }
            }, null);
        }

        private ManualResetEvent _PluginsFinished = new ManualResetEvent(false);
        public ManualResetEvent PluginsFinished { get { return _PluginsFinished; } }

        private List<SdvView> _PluginViews = new List<SdvView>();

        public void AddPluginViews()
        {
            if (!_PluginViewsAdded)
            {
                // The flag is set before writing, so a failed write is not tried again until
                // RunPlugins runs again.
                _PluginViewsAdded = true;
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    // All views are written inside one transaction that is ended even when a write
                    // throws.
                    Sql.TransactionBegin(db);
                    try
                    {
                        foreach (var view in _PluginViews)
                        {
                            view.Write(db);
                        }
                    }
                    finally
                    {
                        Sql.TransactionEnd(db);
                    }
                }
            }
        }
        private bool _PluginViewsAdded = false;

        private void RunPlugin(string file)
        {
            Alvovio.Diag.Ui.Net3.Report.Plugin plugin = Diag.Ui.Net3.Report.Plugin.Read(file);
            // run the condition to determine if we want to show the views in this plugin
            Diag.Framework.ScriptSharp ss = new ScriptSharp();
            ss.Code = plugin.Condition.Code;
            try
            {
                object result = ss.Run();
                // Only a boxed true adds the views; a non-bool result adds nothing, and a null
                // result throws into the catch.
                if (typeof(bool).Equals(result.GetType()) && ((bool)result))
                {
                    _PluginViews.AddRange(plugin.Views);
                }
            }
            catch (Exception ex)
            {
                // Script failures are reported to the user and not rethrown, so RunPlugins goes on
                // with the next plugin.
                ex.ReportToUser(string.Format("Exception running plugin {0} script with file name and path = {1}", Path.GetFileName(file), file), true);
            }
        }
    }
}
