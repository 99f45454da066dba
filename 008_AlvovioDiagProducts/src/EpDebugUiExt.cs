/*
 * Connects the Endpoint Protection debug settings to the diagnostics UI and defines the model
 * behind them. EpDebugModel2 owns one instance of each submodel, gives the SyLink and TSE
 * submodels its own SMC submodel, and picks the autologging variant from the command line.
 * Submodels chooses which of these are active for the local client release, and the action lists
 * are gathered from those. Each static preset builds a fresh model, rewrites selected named values
 * and drops the entries left at no-change. EpDebugUiExt reports the enabled state and can switch
 * debugging off by committing a freshly built model.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Os;
using System.IO;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    public class EpDebugUiExt : Alvovio.Diag.Ui.DebugUiExt
    {
        public EpDebugModel2 EpDebugModel
        {
            get;
            set;
        }

        /// <summary>
        /// Reports only the flag kept by this class, which DisableDebugOnly clears.
        /// </summary>
        public override bool IsAnyDebugEnabled
        {
            get
            {
                return _IsEnabledDebug;
            }
        }

        public override bool IsAnyDebugEnabledWithReboot
        {
            get
            {
                // False when no model is set; otherwise defers to the autologging submodel's
                // reboot requirement.
                return EpDebugModel != null && EpDebugModel.EpWPPModel.RequiresReboot;
            }
        }

        private bool _IsEnabledDebug;
        public override void DisableDebugOnly()
        {
            // A new model holds the constructor defaults, so committing it writes those defaults
            // over the current settings; restoring is passed as false.
            EpDebugModel2 model = new EpDebugModel2();
            model.Commit(false);
            _IsEnabledDebug = false;
        }

        public override void DisableDebug()
        {
            LtMessageBox.Show("Disable debug here");
        }

        public override void EnableDebug()
        {
            LtMessageBox.Show("Enable debug here");
        }

        public override bool DisplayAdvanced()
        {
            return true;
        }
    }

    public class EpDebugModel2 : Help.DebugModel
    {
        /// <summary>
        /// Registry roots for the product. The Wow6432Node forms are the 32-bit registry view on
        /// 64-bit Windows.
        /// </summary>
        internal const string EpKey =           @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\";
        internal const string WowEpKey =        @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Alvovio\Alvovio Endpoint Protection\";
        internal const string WindowsKey =      @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\WMI\Autologger\";
        internal const string SmcKey =          @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SMC";
        internal const string WowSmcKey =       @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Alvovio\Alvovio Endpoint Protection\SMC";

        public EpSnacModel2 EpSnacModel { get; private set; }
        public EpSyLinkModel2 EpSyLinkModel { get; private set; }
        public EpTSEModel2 EpSMCTSEModel { get; private set; }
        public EpSMCModel2 EpSMCModel { get; private set; }
        public EpProductControlModel2 EpProductControlModel { get; private set; }
        public EpAutoLoggingModel EpWPPModel { get; private set; }

        protected override IEnumerable<DebugSubmodel> Submodels
        {
            get
            {
                // From the 12.1.6 release onward the Snac submodel is left out of saving,
                // committing and the action lists; older clients get all six submodels.
                if (EPClient.Local.MajorRelease >= EPClient.MajorRelease.SEP_12_1_6)
                {
                    return new DebugSubmodel[] { EpSyLinkModel, EpSMCTSEModel, EpSMCModel, EpProductControlModel, EpWPPModel };
                }

                return new DebugSubmodel[] { EpSnacModel, EpSyLinkModel, EpSMCTSEModel, EpSMCModel, EpProductControlModel, EpWPPModel };
            }
        }

        /// <summary>
        /// SyLink and TSE receive the same SMC instance held by this model, so they read SMC
        /// settings from one place. With the Wpp command-line option the SEP autologging model is
        /// used, and the Windows one otherwise.
        /// </summary>
        public EpDebugModel2()
        {
            EpProductControlModel       = new EpProductControlModel2();
            EpSnacModel                 = new EpSnacModel2();
            EpSMCModel                  = new EpSMCModel2();
            EpSyLinkModel               = new EpSyLinkModel2() { SMCModel = EpSMCModel };
            EpSMCTSEModel               = new EpTSEModel2() { SMCModel = EpSMCModel };

            if(App.Current.CmdLine.IsCmdLineOption(Help.CmdLineOption.Wpp))
                EpWPPModel = new SepAutoLoggingModel();
            else
                EpWPPModel = new WindowsAutoLoggingModel();
        }

        public EpDebugModel2(EpDebugModel2 that)
        {
            // Each submodel is copied, then SyLink and TSE are pointed at the copy's own SMC model
            // so they are not linked to the source's SMC model. Clone on the autologging model
            // keeps its concrete type.
            EpProductControlModel       = new EpProductControlModel2(that.EpProductControlModel);
            EpSnacModel                 = new EpSnacModel2(that.EpSnacModel);
            EpSMCModel                  = new EpSMCModel2(that.EpSMCModel);
            EpSyLinkModel               = new EpSyLinkModel2(that.EpSyLinkModel) { SMCModel = EpSMCModel };
            EpSMCTSEModel               = new EpTSEModel2(that.EpSMCTSEModel) { SMCModel = EpSMCModel };
            EpWPPModel                  = that.EpWPPModel.Clone();
        }

        public override DebugModel Clone()
        {
            return new EpDebugModel2(this);
        }

        public override bool Equals(DebugModel obj)
        {
            // Compares all six submodels, Snac included, whatever Submodels currently returns.
            EpDebugModel2 that = obj as EpDebugModel2;
            if (null == that)
                return false;

            return EpSnacModel.Equals(that.EpSnacModel)
                && EpSyLinkModel.Equals(that.EpSyLinkModel)
                && EpSMCTSEModel.Equals(that.EpSMCTSEModel)
                && EpSMCModel.Equals(that.EpSMCModel)
                && EpProductControlModel.Equals(that.EpProductControlModel)
                && EpWPPModel.Equals(that.EpWPPModel);
        }

        public string TestValue
        {
            get
            {
                return string.Format("{0} {1} {2} {3} {4}",
                    EpProductControlModel.TestValue, EpSnacModel.TestValue,
                    EpSMCModel.TestValue, EpSyLinkModel.TestValue, EpSMCTSEModel.TestValue,
                    EpWPPModel.TestValue
                    );
            }
        }

        public override void Commit(bool restoring = false)
        {
            base.Commit(restoring);
        }

        #region Debug option presets

        /// <summary>
        /// If not modified, returns list of debug values to turn on standard debugging.
        /// </summary>
        public static List<DebugValue> StandardPreset
        {
            get
            {
                // EnableDefaultDebug switches the new model to its default debug settings before
                // they are saved. The filter then drops every entry still holding a NoChangeValue.
                EpDebugModel2 model = new EpDebugModel2();
                model.EnableDefaultDebug();
                var presetValues = model.SaveValuesAsList();

                // Leave out the no-change items to avoid changing stuff that defaults to no-change
                return presetValues.FindAll(item => !(item.Value is NoChangeValue));
            }
        }

        /// <summary>
        /// Returns list of debug values to turn on WPP debugging.
        /// </summary>
        public static List<DebugValue> WppPreset
        {
            get
            {
                // Get the default list
                EpDebugModel2 model = new EpDebugModel2();
                // Unlike StandardPreset, default debugging is not switched on first. Only the two
                // autologging entries are changed, to 200 and Information. Their names are the
                // save prefix plus the value name, as built by SaveValues.
                var presetValues = model.SaveValuesAsList();

                foreach (DebugValue item in presetValues)
                {
                    if (item.Name == "Autolog.MaxFilesizeMB")
                        item.Value = 200;
                    if (item.Name == "Autolog.WPPLogTraceLevel")
                        item.Value = Framework.WinApi.EventTracing.TraceLevel.Information;
                }

                // Leave out the no-change items to avoid changing stuff that defaults to no-change
                return presetValues.FindAll(item => !(item.Value is NoChangeValue));
            }
        }


        /// <summary>
        /// Returns list of debug values to turn on WPP debugging across a reboot.
        /// </summary>
        public static List<DebugValue> WppRebootPreset
        {
            get
            {
                // Get the default list
                EpDebugModel2 model = new EpDebugModel2();
                var presetValues = model.SaveValuesAsList();

                // Turns autologging on with a 600000 ms (ten-minute) duration, 200 MB files and 10
                // files. Entries with other names keep their defaults, and the filter drops them
                // when those defaults are no-change.
                foreach (DebugValue item in presetValues)
                {
                    switch (item.Name)
                    {
                        case "Autolog.Enabled":
                            item.Value = 1;
                            break;

                        case "Autolog.DurationMS":
                            item.Value = 10 * 60 * 1000;
                            break;

                        case "Autolog.MaxFilesizeMB":
                            item.Value = 200;
                            break;

                        case "Autolog.MaxFiles":
                            item.Value = 10;
                            break;
                    }
                }

                // Leave out the no-change items to avoid changing stuff that defaults to no-change
                return presetValues.FindAll(item => !(item.Value is NoChangeValue));
            }
        }


        /// <summary>
        /// Returns list of debug values to turn on Sylink debugging.
        /// </summary>
        public static List<DebugValue> SylinkPreset
        {
            get
            {
                // Get the default list
                EpDebugModel2 model = new EpDebugModel2();
                var presetValues = model.SaveValuesAsList();

                foreach (DebugValue item in presetValues)
                {
                    switch (item.Name)
                    {
                        case "Sylink.DumpSylink":
                            // When the client reports a log folder, the dump goes to a timestamped
                            // sylink-*.log file inside it; otherwise the folder value is stored
                            // unchanged.
                            var folder = EPClient.Local.LogDir;
                            if (folder != String.Empty)
                                folder = System.IO.Path.Combine(folder, "sylink-" + ScEnableSepDebug.Timestamp() + ".log");
                            item.Value = folder;
                            break;

                        case "Sylink.DumpSylinkLevel":
                            item.Value = 4;
                            break;

                        case "SMC.smc_debuglog_on":
                            item.Value = 1;
                            break;

                        case "SMC.smc_debug_level":
                            item.Value = 0;
                            break;

                        case "SMC.smc_debug_log_level":
                            item.Value = 0;
                            break;

                        case "SMC.debug_log_filesize":
                            item.Value = 50000;
                            break;
                    }
                }

                // Leave out the no-change items to avoid changing stuff that defaults to no-change
                return presetValues.FindAll(item => !(item.Value is NoChangeValue));
            }
        }
        #endregion

        public override ICollection<IDebugActionItem> DebugActionsOn
        {
            get
            {
                // Concatenates the lists of the active submodels in Submodels order, skipping any
                // that return null; a new list is built on every read.
                List<IDebugActionItem> aggregateActions = new List<IDebugActionItem>();
                foreach (DebugSubmodel submodel in this.Submodels)
                {
                    var actionList = submodel.DebugActionsOn;
                    if (null != actionList)
                    {
                        aggregateActions.AddRange(actionList);
                    }
                }

                return aggregateActions;
            }

            set
            {
                base.DebugActionsOn = value;
            }
        }

        public override ICollection<IDebugActionItem> DebugActionsOff
        {
            get
            {
                // Same aggregation as DebugActionsOn, over each active submodel's off actions.
                List<IDebugActionItem> aggregateActions = new List<IDebugActionItem>();
                foreach (DebugSubmodel submodel in this.Submodels)
                {
                    var actionList = submodel.DebugActionsOff;
                    if (null != actionList)
                    {
                        aggregateActions.AddRange(actionList);
                    }
                }

                return aggregateActions;
            }

            set
            {
                base.DebugActionsOff = value;
            }
        }
    }
}
