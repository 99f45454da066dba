/*
 * Reads the plugins.xml list beside the executable and loads the plugin files it names, in two
 * passes. Preload parses the list and loads product plugins under the name "PreInit". It does this
 * only to work out which product brands are installed or forced by the Brand option, and stores
 * the result in InstalledBrands. Load parses the list again into ordered levels, loads every file
 * under "Init" or "InitRelaunch", registers product plugins in App.Current.ProductPlugins and
 * reports progress through NewMessage. After loading, the DebugOnAll and DebugOffAll options reset
 * the debug settings of products that have debug logging.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Alvovio.Help;
using System.IO;
using Alvovio.Help.Database.ProdScan;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Plugins list
    /// Loads the plugins listed in plugins.xml.
    /// </summary>
    public class AppPlugins : ParseXmlFile
    {
        /// <summary>
        /// Supplies ExecutionDir, the folder in which plugins.xml and every listed plugin file are
        /// resolved.
        /// </summary>
        App _App;
        /// <summary>
        /// Files of the group currently being parsed. Plugins replaces this list for each group, so
        /// after parsing it holds only the last group's files.
        /// </summary>
        private List<string> _PluginList = new List<string>();
        /// <summary>
        /// Product brands installed, or forced on the command line.
        /// </summary>
        public ProductBrand InstalledBrands { get; private set; }
        /// <summary>
        /// List of plugins split into levels.
        /// </summary>
        private List<List<string>> _PluginListLevels = new List<List<string>>();

        /// <summary>
        /// Load message types.
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// Total number of load steps.
            /// </summary>
            Total,
            /// <summary>
            /// Number of load steps done.
            /// </summary>
            Loaded,
        }
        /// <summary>
        /// Reports the plugin load progress.
        /// </summary>
        public delegate void MessageEventHandler(MessageType type, int count);
        /// <summary>
        /// Event invoked when the plugin load progress changes.
        /// </summary>
        public event MessageEventHandler NewMessage;
        /// <summary>
        /// Steps reported so far in one Load. LoadPlugins adds one per file attempted and Load adds
        /// a final one, so a complete run ends equal to the announced Total.
        /// </summary>
        int _LoadCount;

        public AppPlugins(App app)
        {
            _App = app;
        }

        /// <summary>
        /// Preload all of the plugins prior to load.
        /// </summary>
        public void Preload()
        {
            XmlDocument doc = new XmlDocument();
            ObjectName object_name = new ObjectName();
            // Any failure reading or parsing the file, or inside PreloadPlugins, is only reported,
            // so InstalledBrands then keeps its earlier value.
            try
            {
                doc.Load(Path.Combine(_App.ExecutionDir, "plugins.xml"));
                for (XmlNode node = doc.DocumentElement.FirstChild; node != null; node = node.NextSibling)
                {
                    ParseXmlNode(node);
                }
                // Only the files left in _PluginList, which belong to the last parsed group, are
                // inspected here.
                PreloadPlugins();
            }
            catch (Exception e)
            {
                new ExceptionCaught(new ObjectName(), e);
            }
        }
        /// <summary>
        /// Open and process Plugins.xml.
        /// </summary>
        public void Load(bool isRunningBackground)
        {
            XmlDocument doc = new XmlDocument();
            ObjectName object_name = new ObjectName();
            // One database connection serves every log entry of the load, including those written
            // by LoadPlugins and SetDebugStates.
            using (Db db = App.Current.Sdb.OpenDb())
            {
                DbLog.Entry(db, DbLog.EntryType.Message, object_name, "Loading plugins");

                try
                {
                    doc.Load(Path.Combine(_App.ExecutionDir, "plugins.xml"));
                    // Parsing adds to _PluginListLevels, so the levels from an earlier Preload on
                    // the same instance are cleared first.
                    _PluginListLevels.Clear();
                    for (XmlNode node = doc.DocumentElement.FirstChild; node != null; node = node.NextSibling)
                    {
                        ParseXmlNode(node);
                    }

                    int files_total = 0;
                    foreach (List<string> level in _PluginListLevels)
                        files_total += level.Count;
                    // The extra step is the final increment after all levels. For levels of 3 and
                    // 2 files, Total is 6; the files report 1 to 5 and the closing report brings
                    // the count to 6.
                    OnNewMessage(MessageType.Total, files_total + 1);

                    _LoadCount = 0;
                    // Levels are loaded in file order, so plugins of an earlier level are loaded
                    // before those of a later one. A broken .NET runtime or app shutdown stops the
                    // loop before the next level.
                    foreach (List<string> level in _PluginListLevels)
                    {
                        if (App.Current.IsBrokenDotNet || App.Current.IsClosing)
                            break;
                        LoadPlugins(level, db);
                    }

                    // Runs even after an early break, so the final Loaded count can then be below
                    // Total.
                    _LoadCount++;
                    OnNewMessage(MessageType.Loaded, _LoadCount);
                }
                catch (Exception e)
                {
                    DbLog.Entry(db, DbLog.EntryType.Error, object_name, e.ToString());
                    new ExceptionCaught(new ObjectName(), e);
                }
                // Sent whether or not loading failed, since any exception is caught above.
                Singleton <Help.DC.ProductStatusPings>.Current.Send();
                
                DbLog.Entry(db, DbLog.EntryType.Message, object_name, "Loading plugins Done");

                // Either debug option triggers the reset, and it runs only after the product
                // plugins have been registered in ProductPlugins.
                if (UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.DebugOnAll) || UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.DebugOffAll))
                    SetDebugStates(db);
            }
        }
        private void SetDebugStates(Db db)
        {
            // When both options are given, disabling wins because it is tested first.
            bool disable = UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.DebugOffAll);
            bool force_enable = UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.DebugOnAll);
            List<string> products_with_debug = new List<string>();
            foreach (IProductPlugin product in App.Current.ProductPlugins.Values)
            {
                // Each product is handled in its own try, so one failing product does not stop the
                // rest.
                try
                {
                    if (product.HasDebugLogging)
                    {
                        products_with_debug.Add(product.ShortName);
                        var debug_model = product.CurrentDebugSettings;
                        if (debug_model != null)
                        {
                            if (disable)
                            {
                                debug_model.DisableDebug();
                                debug_model.Commit(false);
                                DbLog.Entry(db, DbLog.EntryType.Message, new ObjectName(), "Disabled cmdline debug for product: " + product.ShortName);
                            }
                            else if (force_enable)
                            {
                                // Debug is disabled before the defaults are enabled, so enabling
                                // starts from the disabled state.
                                debug_model.DisableDebug();
                                debug_model.EnableDefaultDebug();
                                debug_model.Commit(false);
                                DbLog.Entry(db, DbLog.EntryType.Message, new ObjectName(), "Enabled cmdline debug for product: " + product.ShortName);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    DbLog.Entry(db, DbLog.EntryType.Error, new ObjectName(), e.ToString());
                    new ExceptionCaught(new ObjectName(), e);
                }
            }

            // The reported activity depends only on DebugOnAll: it is EnableAllDebug when that
            // option is present, otherwise DisableAllDebug, and the mode is Silent.
            new Alvovio.Help.Pings.JsonPing<Alvovio.Help.Reporting.UiAction>(new Alvovio.Help.Reporting.UiAction() { Activity = (UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.DebugOnAll) ? Help.Reporting.UiActivityType.EnableAllDebug : Help.Reporting.UiActivityType.DisableAllDebug), Mode = Help.Reporting.UiModeType.Silent }).Send();
        }
        /// <summary>
        /// Handles a group node. It starts a fresh list, lets ParseXmlNodes fill it from the child
        /// nodes, and keeps it as a level only if it has at least one file, so empty groups add no
        /// level.
        /// </summary>
        private void Plugins(XmlNode node)
        {
            _PluginList = new List<string>();
            ParseXmlNodes(node);
            if (_PluginList.Count > 0)
                _PluginListLevels.Add(_PluginList);
        }
        /// <summary>
        /// Handles one file entry by appending the node's value to the group being built.
        /// </summary>
        private void Plugin(XmlNode node)
        {
            _PluginList.Add(NodeValue(node));
        }
        /// <summary>
        /// Load each plugins to inspect the ProductBrand property.
        /// </summary>
        private void PreloadPlugins()
        {
            // The Brand option value is split on commas without trimming, so "a, b" yields " b",
            // which matches no ShortName.
            List<string> brands_forced = new List<string>();
            if (App.Current != null && App.Current.CmdLine.IsCmdLineOption(CmdLineOption.Brand))
            {
                var cached = App.Current.CmdLine.GetCmdOption<string>(CmdLineOption.Brand);
                if (! string.IsNullOrEmpty(cached))
                    brands_forced.AddRange(cached.Split(','));
            }

            ObjectName object_name = new ObjectName(this);
            string name = "PreInit";
            ProductBrand brands_installed = ProductBrand.None;
            ProductBrand brands_forced_product = ProductBrand.None;
            foreach (string file in _PluginList)
            {
                string plugin_path = Path.Combine(_App.ExecutionDir, file);
                Plugin<IProductPlugin> plugin = new Plugin<IProductPlugin>();
                try
                {
                    plugin.Load(plugin_path, name);
                }
                catch (Exception e)
                {
                    new ExceptionCaught(new ObjectName().ToString() + " file: " + file, e);
                }
                // Examined even after a failed Load, because the exception is caught above.
                foreach (IProductPlugin product in plugin.PluginList)
                {
                    // Products with no brand take no part in either set. Brands from different
                    // products are combined with bitwise OR.
                    if (product.Brand != ProductBrand.None)
                    {
                        if (product.QuickIsInstalled())
                            brands_installed |= product.Brand;
                        foreach (string brand in brands_forced)
                        {
                            // Forced names match a product's ShortName ignoring case, and the
                            // first match is enough for this product.
                            if (brand.Equals(product.ShortName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                brands_forced_product |= product.Brand;
                                break;
                            }
                        }
                    }
                }
            }
            // Give priority to products specifically forced on the command line.
            if (brands_forced_product != ProductBrand.None)
                brands_installed = brands_forced_product;
            // Example: if products A and B report installed and the option names only B's product,
            // InstalledBrands is B alone. With no forced match it is A|B.
            InstalledBrands = brands_installed;
        }
        /// <summary>
        /// Plugins are loaded in two parts because some plugins are dependent on other plugins.
        /// </summary>
        private void LoadPlugins(List<string> level, Db db)
        {
            ObjectName object_name = new ObjectName(this);
            // The name passed to each plugin's Load is InitRelaunch when the Relaunch option is
            // present, otherwise Init.
            string name = UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.Relaunch) ? "InitRelaunch" : "Init";
            foreach (string file in level)
            {
                // Checked for each file as well as for each level, so shutdown stops loading
                // partway through a level.
                if (App.Current.IsBrokenDotNet || App.Current.IsClosing)
                    break;
                // Counted before loading, so a file that then fails still advances the progress.
                _LoadCount++;
                OnNewMessage(MessageType.Loaded, _LoadCount);

                string plugin_path = Path.Combine(_App.ExecutionDir, file);
                Plugin<IPlugin> plugin = new Plugin<IPlugin>();
                DbLog.Entry(db, DbLog.EntryType.Message, object_name, file);
                try
                {
                    plugin.Load(plugin_path, name);
                }
                catch (Exception e)
                {
                    DbLog.Entry(db, DbLog.EntryType.Error, object_name, e.ToString());
                    new ExceptionCaught(new ObjectName().ToString() + " file: " + file, e);
                }
                // Only plugins that also implement IProductPlugin are registered, keyed by
                // ShortName. SetDebugStates later reads them from ProductPlugins.
                foreach (IPlugin iPlugin in plugin.PluginList)
                {
                    IProductPlugin productPlugin = iPlugin as IProductPlugin;
                    if (productPlugin != null)
                        App.Current.ProductPlugins.Add(productPlugin.ShortName, productPlugin);
                }
            }
        }

        /// <summary>
        /// Raises NewMessage only when something has subscribed, so loading with no listener sends
        /// no progress.
        /// </summary>
        private void OnNewMessage(MessageType messageType, int count)
        {
            if (NewMessage != null)
                NewMessage(messageType, count);
        }
    }
}
