/*
 * Models Windows event-tracing auto-logging: an autolog mode option, a maximum log size, a WPP
 * trace level, and one autologger provider control for each provider EPWppLogger lists. The size
 * and level controls are visible only in WppOnly mode, and callbacks copy the size control and the
 * chosen trace level into the mode option. PreCommit enables tracing on provider controls in Full
 * mode, and Commit creates the ETL folder or, on restore, disables everything. DebugActionsOff
 * supplies a DebugStopWPPLogs action that sends logman stop commands for the kernel and autologger
 * sessions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using static Alvovio.Diag.Framework.WinApi.EventTracing;
using Alvovio.Diag.Os;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
	public class WindowsAutoLoggingModel : EpAutoLoggingModel
	{
		internal const string DebugLoggingKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\DebugLogging";
        internal const string SessionName = "BrileRo-SEP";
		internal const string AutologgingKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\WMI\Autologger\BrileRo-SEP";
		internal const string GlobalLoggerKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\WMI\GlobalLogger";

		public WindowsAutoLoggingModel() : base()
		{
            // Action changes on this option reach autolog_PropertyChanged, which toggles the size
            // and level controls.
            var autolog = new WindowsAutologOptionModel();
            autolog.PropertyChanged += autolog_PropertyChanged;
            // The mode at construction sets the starting visibility of both dependent controls.
            var resetValue = autolog.Action;
			var lvl = new WPPLevelDropDown();
            lvl.Value_Changed = this.wppTraceLevel_PropertyChanged;
            lvl.Visible = resetValue == AutologOptionModel.AutoLogType.WppOnly;

			// Positions are fixed: RegValue_MaxFilesizeMB reads index 1 and DebugOption_TraceLevel
			// reads index 2, and providers are appended after them.
			Controls = new List<DebugOption> { 
                autolog, 
                new Ui.RegValueTextBox("EPClientDebugMaxFilesizeMB_LT", DebugLoggingKey, "MaxFilesizeMB",
                                       RegValueKind.DWord, 
                                       SystemView.Host_64Bit,
                                       DebugOption.NoChange) {
                    InterpretIfMissingValue = 200,
                    DefaultDebugEnabledValue = 200,
                    Visible = resetValue == AutologOptionModel.AutoLogType.WppOnly
                },
                lvl,
            };

            // This must follow the Controls assignment, since both accessors index into Controls.
            this.RegValue_Enabled.MaxFilesizeValue = RegValue_MaxFilesizeMB;
            this.RegValue_Enabled.LogTraceLevel = DebugOption_TraceLevel.TraceLevelValue;

            foreach (var prov in (new EPWppLogger()).ProviderList)
            {
                // Each provider GUID gets its own control bound to the shared session name.
                this.Controls.Add(new WindowsAutologProvider(WindowsAutoLoggingModel.SessionName, prov.guid));                
            }
		}

        public WindowsAutoLoggingModel(WindowsAutoLoggingModel that) : base(that)
        {
            // Repeats the default constructor's wiring on the controls the base copy leaves in
            // place, so callbacks reach this instance.
            this.RegValue_Enabled.PropertyChanged += autolog_PropertyChanged;
            this.RegValue_Enabled.MaxFilesizeValue = RegValue_MaxFilesizeMB;
            this.RegValue_Enabled.LogTraceLevel = DebugOption_TraceLevel.TraceLevelValue;

            this.DebugOption_TraceLevel.Value_Changed = this.wppTraceLevel_PropertyChanged;
        }

        public override EpAutoLoggingModel Clone()
        {
            return new WindowsAutoLoggingModel(this);
        }

        void autolog_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property notifications are ignored.
            if (e.PropertyName == "Action")
            {
                // Both dependent controls share one visibility: they are shown only in WppOnly
                // mode.
                var isWppOnly = RegValue_Enabled.Action == AutologOptionModel.AutoLogType.WppOnly;
                RegValue_MaxFilesizeMB.Visible = isWppOnly;
                DebugOption_TraceLevel.Visible = isWppOnly;
            }
        }

        void wppTraceLevel_PropertyChanged(object NewValue, object OldValue)
        {
            // Values that are not a TraceLevel are ignored, keeping the previous level.
            if (NewValue is TraceLevel)
            {
                this.RegValue_Enabled.LogTraceLevel = (TraceLevel)NewValue;
            }
        }

        public override void PreCommit()
        {
            base.PreCommit();
            // The base PreCommit runs first, and the mode is read after it.
            AutologOptionModel.AutoLogType resetValue = this.RegValue_Enabled.Action;
            switch (resetValue)
            {
                case AutologOptionModel.AutoLogType.Full:
                    foreach (var reg in Controls)
                    {
                        // Only provider controls get EnableTracing; the type checks skip the mode
                        // option, size and level controls.
                        if (reg is WindowsAutologProvider)
                        {
                            (reg as WindowsAutologProvider).EnableTracing();
                        }
                        else if (reg is GlobalLoggerProvider)
                        {
                            (reg as GlobalLoggerProvider).EnableTracing();
                        }
                    }
                    break;
                case AutologOptionModel.AutoLogType.Disabled:
                // Disabled and WppOnly leave provider controls unchanged.
                case AutologOptionModel.AutoLogType.WppOnly:
                    break;
            }
        }

        public override DebugRegValue RegValue_MaxFilesizeMB
        {
            get { return Controls[1] as DebugRegValue; }
        }

        public override WPPLevelDropDown DebugOption_TraceLevel
        {
            get { return Controls[2] as WPPLevelDropDown; }
        }

        protected override string DbValuePrefix
        {
            get
            {
                return "Autolog.";
            }
        }

        public override string TestValue
        {
            get
            {
                return "{En:" + (RegValue_Enabled.Value ?? "<d>").ToString() +
                    " Act:" + RegValue_Enabled.Action.ToString() +
                    " MFS:" + (RegValue_MaxFilesizeMB.Value ?? "<d>").ToString() + "}";
            }
        }

        //extend so we can ignore restarts if we're not using the autologger
        public override bool RequiresServiceRestart(bool Restoring = false)
        {
            if (Restoring) //don't allow restore to trigger more restarts
            {
                return false;
            }
            //only force restart if enabled
            return (RegValue_Enabled.DisplayDwordValue == 1);
        }

        //extend so that we can stop the etl logs
        public override ICollection<IDebugActionItem> DebugActionsOff
        {
            get
            {
                var actions = new List<IDebugActionItem>();
                // Only Full mode replaces the base actions with the logman stop action.
                if (this.Action == AutologOptionModel.AutoLogType.Full)
                {
                    var logman = new DebugStopWPPLogs("EPClient_LT");
                    // FilePaths starts as an empty list in the DebugStopWPPLogs constructor, so
                    // the ETL file name is added here.
                    if (logman.FilePaths != null)
                    {
                        logman.FilePaths.Add((RegValue_Enabled as WindowsAutologOptionModel)._FileName.DisplayStringValue);
                    }
                    actions.Add(logman);
                    return actions;
                }
                return base.DebugActionsOff;
            }
        }

        //extend so that we can ensure the etl output directory exists
        public override void Commit(bool restoring)
        {
            if (restoring)
            {
                // A restore forces Disabled mode and puts every control at its disabled value
                // before the base commit writes them.
                this.RegValue_Enabled.Action = AutologOptionModel.AutoLogType.Disabled;
                Controls.ForEach(c => c.SetDisabledValue());
            }
            else if (this.RegValue_Enabled.Action == AutologOptionModel.AutoLogType.Full)
            {
                // In Full mode, a symdiag_etl folder under the TEMP directory is created first;
                // CreateDirectory leaves an existing folder as it is.
                var temp = System.Environment.GetEnvironmentVariable("TEMP");
                var autolog_path = Path.Combine(temp, "symdiag_etl");
                Directory.CreateDirectory(autolog_path);
            }
            base.Commit(restoring);
        }
    }

    /// <summary>
    /// Stops WPP trace sessions through logman as one batch; it needs no reboot or confirmation,
    /// and Name shows the product label passed in.
    /// </summary>
    public class DebugStopWPPLogs : DebugActionItem
    {
        string _product = "";

        public DebugStopWPPLogs(string product)
            : base(DebugActionRebootType.None)
        {
            this._product = product;
            this.FilePaths = new List<string>();
        }

        public override bool ConfirmationRequired
        {
            get { return false; }
        }

        public List<string> FilePaths
        {
            get;
            set;
        }

        protected override Tables.SdCmdTbl.Status OnTakeAction(System.ComponentModel.BackgroundWorker bw)
        {
            const string kLogmanStop = "EPClientStopWppLog";

            try
            {
                // Builds a batch of two stop commands, the kernel logger first and then the
                // autologger session, hands it to DirectCmd and returns the batch status.
                ScLogmanCmds logmancmds = new ScLogmanCmds()
                {
                    Name = "EPClientStopWppLogs",
                };

                ScLogmanCmdItem globalCmd = this.StopCmd("NT Kernel Logger", "StopGlobalLogger");
                logmancmds.Commands.Add(globalCmd);

                ScLogmanCmdItem autologCmd = this.StopCmd("brilero-sep", "StopAutoLogger");
                logmancmds.Commands.Add(autologCmd);

                // Each run gets a fresh name from a static counter: EPClientStopWppLog.1 on the
                // first run, .2 on the next.
                logmancmds.DirectCmd(new ObjectName(this), kLogmanStop + "." + NextSerial());

                return logmancmds.CmdStatus;
            }
            catch (Exception e)
            {
                string msg = e.ToString();
            }
            // Any exception while building or running the batch ends here as Failed.
            return  Tables.SdCmdTbl.Status.Failed;
        }

        internal ScLogmanCmdItem StopCmd(string CollectorName, string cmdName)
        {
            // Every stop command targets one named collector and names no file destination.
            return new ScLogmanCmdItem()
            {
                Name = cmdName, 
                LogManCommand = ScLogmanCmdItem.LogManCommands.STOP,
                FileDestination = ScExternalCmd.CollectionDestType.None,
                CollectorName = CollectorName,
                SendToETS = true,
            };
        }

        /// <summary>
        /// Static, so numbering continues across every DebugStopWPPLogs instance in the process.
        /// </summary>
        static int serial;
        static int NextSerial()
        {
            return ++serial;
        }

        public override string Name
        {
            get { return _product; }
        }

        public override string StatusText
        {
            get
            {
                // NotStarted, Started and Succeeded each map to their own text; every other status
                // shows the failed text.
                if (RunStatus == Tables.SdCmdTbl.Status.NotStarted)
                    return "DebugLogmanStopAction_LT";

                if (RunStatus == Tables.SdCmdTbl.Status.Started)
                    return "DebugLogmanStoppingAction_LT";

                if (RunStatus == Tables.SdCmdTbl.Status.Succeeded)
                    return "DebugLogmanStoppedAction_LT";

                // Don't know what this is, assume it's the "Set/Failed" state.
                return "DebugLogmanStopFailedAction_LT";
            }
        }
    }
}
