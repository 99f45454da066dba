/*
 * Finds the plugin assemblies listed in plugins.config for the current platform, creates their
 * configured types and runs their init and load methods. The constructor indexes the execution
 * directory by file name, so each configured Dll value can be turned into a real path. Preload is
 * meant to run first: it creates the IProductPlugin types, registers them with PelnoFenucts and
 * works out InstalledBrands. Load then walks every configured plugin type, logs each step to the
 * user database and advances the Progress counter. Because both steps read the same cached plugin
 * list, Load reuses the instances Preload stored instead of creating them a second time.
 */
namespace Alvovio.Help
    {
    using DC;
    using Pings;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using Diag;
    using Diag.Framework;
    using Diag.Reporting;
    using Factory;
    using Globals;

    public class AppPlugins
    {
    private readonly Progress _Progress;
    /// <summary>
    /// Backing field for the lazy _Plugins property; it stays null until the first read.
    /// </summary>
    private List<ConfigFile.Plugin> __Plugins;

    /// <summary>
    /// Brand flags OR-ed together by PreloadProductPlugins; it keeps its default value if Preload
    /// throws before its last step.
    /// </summary>
    public ProductBrand InstalledBrands { get; private set; }

    private List<ConfigFile.Plugin> _Plugins
        {
        get
            {
            // The config file is read only once. GetIProductPlugins and LoadPluginTypes work on
            // the same PluginType objects, so an instance stored on an element by one of them is
            // seen by the other.
            __Plugins = __Plugins ?? new ConfigFile.Config(BrileRoProperties.Current.ExecutionDir, Globals.OsProperties.Current.CodePlatform).Read();
            return __Plugins;
            }
        }

    private IEnumerable<IProductPlugin> __IProductPlugins;

    private IEnumerable<IProductPlugin> _IProductPlugins
        {
        get
            {
            // Built on first access and kept; the result is a filled List, so iterating it again
            // creates no new plugin instances.
            __IProductPlugins = __IProductPlugins ?? GetIProductPlugins();
            return __IProductPlugins;
            }
        }

    private readonly Dictionary<string, string> _Files;
    /// <summary>
    /// Holds the IsInstalled value each product plugin reported during preload, keyed by the plugin
    /// instance.
    /// </summary>
    private readonly Dictionary<IProductPlugin, bool> _InstalledProductPlugins = new Dictionary<IProductPlugin, bool>();

    public AppPlugins(Progress progress)
        {
        _Progress = progress;
        // Keys ignore case, so a configured "Foo.dll" matches a file on disk named "FOO.DLL".
        _Files    = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string filename;
        // This is a snapshot of the directory taken at construction; files added later are not
        // found by GetFileSystemName.
        foreach (var file in Directory.GetFiles(BrileRoProperties.Current.ExecutionDir))
            {
            filename = Path.GetFileName(file);
            if (!string.IsNullOrEmpty(filename))
                _Files[filename] = file;
            }
        }

    public AppPlugins Preload()
        {
        try
            {
            PreloadProductPlugins();
            }
        catch (Exception e)
            {
            // Errors are reported but not rethrown, and the method still returns this so callers
            // can chain Load.
            e.ReportToAlvovio();
            }

        return this;
        }

    public void Load(BackgroundWorker bw = null)
        {
        ObjectName source = new ObjectName();

        using (Db db = Globals.UserSdb.Current.OpenDb())
            {
            DbLog.Entry(db, DbLog.EntryType.Success, source, "Loading plugins");

            try
                {
                // The total is every plugin type plus one. LoadPluginTypes adds one step per type
                // and the Increment after the loop adds the extra one. With two plugins of 3 and 2
                // types, the total is 6.
                _Progress.Reset(ProgressModeType.Load, "", PluginTypeCount() + 1, 1);
                foreach (ConfigFile.Plugin plugin in _Plugins)
                    {
                    Stopwatch timer = Stopwatch.StartNew();
                    LoadPluginTypes(plugin, db);
                    timer.Stop();
                    DbLog.Entry(db, DbLog.EntryType.Success, source, string.Format("Plugin {0} processed in {1} secs.", plugin.Dll, timer.Elapsed.TotalSeconds));
                    }

                _Progress.Increment();
                }
            catch (Exception ex)
                {
                // An exception here skips the remaining plugins, but the status pings and the
                // debug-state handling below still run.
                DbLog.Entry(db, DbLog.EntryType.Error, source, ex.ToString());
                ex.ReportToAlvovio();
                }

            Singleton<ProductStatusPings>.Current.Send();
            DbLog.Entry(db, DbLog.EntryType.Success, source, "Loading plugins Done");

            // Debug settings are only touched when one of the two debug command-line options is
            // present.
            if (BrileRoProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.EnableDefaultDebug) ||
                BrileRoProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.ResetDebug))
                SetDebugStates(db);
            }
        }

    private void SetDebugStates(Db db)
        {
        // When both options are given, the reset branch below takes precedence for every product.
        bool doReset          = BrileRoProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.ResetDebug);
        bool doEnableDefault  = BrileRoProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.EnableDefaultDebug);
        var  debugProductList = new List<string>();

        foreach (var product in Globals.PelnoFenucts.Current.Plugins.Values)
            {
            try
                {
                // Only products that report debug logging are added to debugProductList or have
                // their settings changed.
                if (product.HasDebugLogging)
                    {
                    debugProductList.Add(product.ShortName);
                    DebugModel dbg = product.CurrentDebugSettings;
                    if (dbg != null)
                        {
                        if (doReset)
                            {
                            dbg.DisableDebug();
                            dbg.Commit(false);
                            DbLog.Entry(db, DbLog.EntryType.Success, new ObjectName(), "Disabled cmdline debug for product: " + product.ShortName);
                            }
                        else if (doEnableDefault)
                            {
                            dbg.DisableDebug();
                            dbg.EnableDefaultDebug();
                            dbg.Commit(false);
                            DbLog.Entry(db, DbLog.EntryType.Success, new ObjectName(), "Enabled cmdline debug for product: " + product.ShortName);
                            }
                        }
                    }
                }
            catch (Exception ex)
                {
                // The error is caught per product, so a failure on one product does not stop the
                // others.
                DbLog.Entry(db, DbLog.EntryType.Error, new ObjectName(), ex.ToString());
                ex.ReportToAlvovio();
                }
            }

            {
            // Any case other than EnableDefaultDebug is reported as a reset.
            UiActivityType activityType = BrileRoProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.EnableDefaultDebug) ? UiActivityType.DebugDefault : UiActivityType.DebugReset;
            new JsonPing<UiAction>(new UiAction { Activity = activityType, Mode = UiModeType.Update }).Send();
            }
        }

    private void PreloadProductPlugins()
        {
        List<string> cmdLineList   = GetCmdLineList();
        // ProductBrand values are combined as flags with |=, starting from no brand.
        ProductBrand installedBrands = 0;
        ProductBrand allBrands = 0;
        foreach (IProductPlugin instance in _IProductPlugins)
            {
            // Plugins with brand 0 are never initialised or registered and are left out of both
            // brand sums.
            if (instance.Brand != 0) //everyone should have registered with a brand if one exists
                {
                try
                    {
                    ((IPlugin)instance).Init(new ObjectName());
                    }
                catch
                    {}

                PelnoFenucts.Current.Plugins.Add(instance.ShortName, instance);
                // IsInstalled is read once and the value is reused both for the dictionary and for
                // the brand sum.
                bool installed = instance.IsInstalled;
                _InstalledProductPlugins.Add(instance, installed);

                if (installed) //keeping here is more efficient, we don't iIsInstalled twice.
                    installedBrands |= instance.Brand;

                // A plugin counts as requested when one of the ProductList entries equals its
                // ShortName, ignoring case.
                foreach (string cmdLine in cmdLineList)
                    if (cmdLine.Equals(instance.ShortName, StringComparison.InvariantCultureIgnoreCase))
                        {
                        allBrands |= instance.Brand;
                        break;
                        }
                }
            }

        // A product list on the command line replaces the detected brands. For example, if A and B
        // are installed but only B's short name is listed, InstalledBrands becomes B's brand
        // alone.
        if (allBrands != 0)
            installedBrands = allBrands;

        InstalledBrands = installedBrands;
        }

    private IEnumerable<IProductPlugin> GetIProductPlugins()
        {
        List<IProductPlugin> plugins = new List<IProductPlugin>();
        // Keeps only the plugins that declare at least one type with the interface
        // "IProductPlugin".
        var iProductPlugins = _Plugins.FindAll(p => p.PluginTypeList().Exists(p1 => p1.Interface == "IProductPlugin"));
        foreach (var config in iProductPlugins)
            {
            string filesystemName = GetFileSystemName(config.Dll);
            foreach (var pt in config.PluginTypeList().FindAll(p => p.Interface == "IProductPlugin"))
                {
                // If creation throws, the assignment is never reached, so IsCreated stays false
                // and LoadPluginTypes tries to create that type again later.
                if (!pt.IsCreated)
                    {
                    try
                        {
                        pt.IPlugin = ObjectFactory.CreateFromFile<IProductPlugin>(filesystemName, pt.Type);
                        plugins.Add((IProductPlugin)pt.IPlugin);
                        }
                    catch (Exception ex)
                        {
                        ex.ReportToAlvovio(new ObjectName() + " file: " + config.Dll);
                        }
                    }
                }
            }

        return plugins;
        }

    private int PluginTypeCount()
        {
        int pluginTypeCount = 0;
        foreach (ConfigFile.Plugin plugin in _Plugins)
            pluginTypeCount += plugin.PluginTypes.Count;

        return pluginTypeCount;
        }

    private List<string> GetCmdLineList()
        {
        CmdLine cmdLine = BrileRoProperties.Current.CmdLine;
        List<string> cmdLineList = new List<string>();
        if (!cmdLine.IsCmdLineOption(CmdLineOption.ProductList))
            return cmdLineList;

        // Entries are split on commas without trimming, so in "a, b" the second entry is " b" with
        // a leading space.
        string str = cmdLine.GetCmdOption<string>(CmdLineOption.ProductList);
        if (!string.IsNullOrEmpty(str))
            cmdLineList.AddRange(str.Split(','));

        return cmdLineList;
        }

    private void LoadPluginTypes(ConfigFile.Plugin plugin, Db db)
        {
        ObjectName source   = new ObjectName(this);
        string     filename = GetFileSystemName(plugin.Dll);
        // With the ResetProducts option every plugin type gets Reload instead of Load after Init.
        string     method   = BrileRoProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.ResetProducts) ? "Reload" : "Load";

        foreach (var pluginType in plugin.PluginTypeList())
            {
            _Progress.Increment();
            string actionStr = string.Format("from {0}, type {1} running method {2}(ObjectName source).", plugin.Dll, pluginType.Type, method);
            try
                {
                // The break only ends this plugin's types. Each following plugin still advances
                // progress once, then breaks on its first type.
                if (BrileRoProperties.Current.IsBrokenDotNet || SdFactory.Return<IUiProperties>().IsClosing)
                    break;

                // Instances already created during preload are reused here rather than loaded
                // again from the file.
                if (!pluginType.IsCreated)
                    pluginType.IPlugin = ObjectFactory.CreateFromFile<IPlugin>(filename, pluginType.Type);

                string lm = "Not loading as not installed";
                if (RunInit(pluginType))
                    {
                    lm = "Loading as installed";
                    pluginType.IPlugin.Init(source);
                    if (method == "Load")
                        pluginType.IPlugin.Load(source);
                    else
                        pluginType.IPlugin.Reload(source);
                    }

                DbLog.Entry(db, DbLog.EntryType.Success, source, lm + " " + actionStr);
                }
            catch (DbException dbe)
                {
                // A missing database file ends this plugin's remaining types without logging an
                // error.
                if (dbe.IsFileNotPresent())
                    break;
                LogException(dbe, db, source, actionStr);
                }
            catch (Exception ex)
                {
                LogException(ex, db, source, actionStr);
                }
            }
        }

    private void LogException(Exception ex, Db db, ObjectName source, string actionStr)
        {
        DbLog.Entry(db, DbLog.EntryType.Error, source, actionStr + " " + ex);
        ex.ReportToAlvovio(actionStr);
        }

    private bool RunInit(ConfigFile.PluginType pluginType)
        {
        return true;
        }

    /// <summary>
    /// Maps a configured path to the matching file in the execution directory. For example,
    /// "sub\Foo.dll" becomes the full path of foo.dll when that file is in the index; otherwise the
    /// input is returned unchanged.
    /// </summary>
    private string GetFileSystemName(string plugin)
        {
        string filename = Path.GetFileName(plugin);

        if (string.IsNullOrEmpty(filename))
            return plugin;

        if (_Files.ContainsKey(filename))
            return _Files[filename];

        return plugin;
        }
    }
    }
