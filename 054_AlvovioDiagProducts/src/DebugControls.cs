/*
 * Models the debug settings for a mail-security service whose registry values sit under one server
 * key. It has two parts: a logging submodel with a hidden master switch and four per-area
 * controls, and a perfmon submodel with a single enable/disable selector. MSMSEDebugModel joins
 * the two parts and answers restart, equality and action queries by asking each submodel in turn.
 * Each submodel turns its current control values into action items: service restarts or stops,
 * perfmon start or stop, and starting or stopping a debug-string monitor. The master switch gates
 * the logging part: when it is zero, the other controls are left unchanged on commit and the
 * submodel reports itself disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Os;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Action item that starts the debug-string monitor writing to a new log file;
    /// DebugStringMonitorStop ends it. The logging submodel appends it to its enable actions.
    /// </summary>
    class DebugStringMonitorStart : DebugActionItem
    {
        public DebugStringMonitorStart() : base(DebugActionRebootType.Either) { }

        public override bool ConfirmationRequired { get { return false; } }
        public override string Name { get { return ""; } }

        protected override Tables.SdCmdTbl.Status OnTakeAction(BackgroundWorker bw)
        {
            // The file goes in the application's private temp directory, and its name carries a
            // suffix built from the current date and time, so a start at a different time gets a
            // different file name.
            OutputDebugStringMonitor.Start(App.Current.PrivateTempDir + "\\" +
                string.Format("pelvezo_debuglog_{0}.log", SdConvert.DateTimeToFileSuffix()));
            // Reported as completed as soon as Start returns; an exception from Start is not
            // caught here.
            return Tables.SdCmdTbl.Status.Completed;
        }

        public override string StatusText
        {
            get
            {
                // Maps the run status to a localizable text key. Not-yet-taken and in-process
                // share the pending wording, Completed gets the done wording, and every other
                // status falls to the failure key.
                switch (RunStatus)
                {
                    case Diag.Tables.SdCmdTbl.Status.NotTaken:
                    case Diag.Tables.SdCmdTbl.Status.InProcess:
                        return "EnableDebugStringMonitor_LT";
                    case Diag.Tables.SdCmdTbl.Status.Completed:
                        return "EnabledDebugStringMonitor_LT";
                    default:
                        return "FailedEnableDebugStringMonitor_LT";
                }
            }
        }
    }

    /// <summary>
    /// Counterpart of DebugStringMonitorStart that stops the monitor; the logging submodel appends
    /// it to its disable actions.
    /// </summary>
    class DebugStringMonitorStop : DebugActionItem
    {
        public DebugStringMonitorStop() : base(DebugActionRebootType.Either) { }

        public override bool ConfirmationRequired { get { return false; } }
        public override string Name { get { return ""; } }

        protected override Tables.SdCmdTbl.Status OnTakeAction(BackgroundWorker bw)
        {
            OutputDebugStringMonitor.Stop();
            return Tables.SdCmdTbl.Status.Completed;
        }

        public override string StatusText
        {
            get
            {
                // Same key mapping as the start action, using the disable wording.
                switch (RunStatus)
                {
                    case Diag.Tables.SdCmdTbl.Status.NotTaken:
                    case Diag.Tables.SdCmdTbl.Status.InProcess:
                        return "DisableDebugStringMonitor_LT";
                    case Diag.Tables.SdCmdTbl.Status.Completed:
                        return "DisabledDebugStringMonitor_LT";
                    default:
                        return "FailedDisableDebugStringMonitor_LT";
                }
            }
        }
    }

    /// <summary>
    /// Logging submodel whose controls all read and write values under the server key. The controls
    /// must stay in the order the RegValue_ accessors index: 0 master, 1 service, 2 real-time, 3
    /// transport, 4 manual.
    /// </summary>
    public class MSMSEDebugLoggingModel : DebugSubmodel
    {
        /// <summary>
        /// Shared with MSMSEManualControlModel, whose field initializers read it when that control
        /// is built. The constructor below assigns it before creating the control, so that ordering
        /// must be kept.
        /// </summary>
        internal static string _ServerKey;

        /// <summary>
        /// Each accessor fetches by position and uses 'as', so a control of a different type at
        /// that slot gives null.
        /// </summary>
        public DebugRegValue RegValue_DebugLogOn { get { return Controls[0] as DebugRegValue; } }
        public DebugRegValue RegValue_Service { get { return Controls[1] as DebugRegValue; } }
        public DebugRegValue RegValue_RealTime { get { return Controls[2] as DebugRegValue; } }
        public DebugRegValue RegValue_Transport { get { return Controls[3] as DebugRegValue; } }
        public DebugRegValue RegValue_Manual { get { return Controls[4] as DebugRegValue; } }

        public MSMSEDebugLoggingModel()
        {
            _ServerKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\PELVEZO\" + PELVEZO.MajorReleaseVersion + @"\Server";
            this.Controls = new List<DebugOption>() {
                new DebugRegValue("", _ServerKey, "CMDDebugEnabled", RegValueKind.REG_DWORD, SystemView.Key64Bit)
                {
                    // A missing value reads as 0 (off), and enabling sets it to 1. The control is
                    // hidden and is switched through DebugLogOn.
                    InterpretIfMissingValue = 0,
                    DefaultDebugEnabledValue = 1,
                    Visible = false
                },

                new MSMSEServiceControlModel(),
                new MSMSERealTimeControlModel(),
                new MSMSETransportAgentModel()
            };
            // The database is opened only to ask for the Exchange version type and is disposed
            // straight after.
            using (Db db = App.Current.Sdb.OpenDb())
            {
                MsftExchange.ExchangeVersionType etype = MsftExchange.GetExchangeType(db);
                // On EDGE_TRANSPORT, slot 4 is the manual model, which also switches the two EWS
                // values. Other types get a plain checkbox on the same LogAllSerialScanData value,
                // so the type at slot 4 depends on the server.
                if (etype == MsftExchange.ExchangeVersionType.EDGE_TRANSPORT)
                {
                    this.Controls.Add(new MSMSEManualControlModel());
                }
                else
                {
                    this.Controls.Add(new RegValueCheckBox("MSMSE_DL_Manual_LT", _ServerKey, "LogAllSerialScanData", RegValueKind.REG_DWORD, SystemView.Key64Bit)
                    {
                        InterpretIfMissingValue = 0,
                        DefaultDebugEnabledValue = 1
                    });
                }
            }
        }

        /// <summary>
        /// The master value gates everything: at 0 no restart is needed, whatever the others hold.
        /// Otherwise any nonzero area value needs one. For example, master 1 with transport 1 gives
        /// true, while master 1 with all four areas at 0 gives false. Restoring is not used here.
        /// </summary>
        public override bool RequiresServiceRestart(bool Restoring = false)
        {
            if (RegValue_DebugLogOn.DisplayDwordValue == 0)
            {
                return false;
            }
            if (RegValue_Service.DisplayDwordValue != 0 ||
                RegValue_RealTime.DisplayDwordValue != 0 ||
                RegValue_Transport.DisplayDwordValue != 0 ||
                RegValue_Manual.DisplayDwordValue != 0)
            {
                return true;
            }
            return false;
        }

        public MSMSEDebugLoggingModel(MSMSEDebugLoggingModel that) : base(that) { }
        /// <summary>
        /// The submodel's text is the master value's text.
        /// </summary>
        public override string ToString() { return RegValue_DebugLogOn.ToString(); }

        /// <summary>
        /// Each control is stored under 'MSMSEDebug.' plus its registry value name; then the
        /// real-time and manual controls add their own extra entries.
        /// </summary>
        public override void SaveValues(Dictionary<string, object> value_list)
        {
            // Every control is cast to DebugRegValue to read ValueName, so each one must be that
            // type.
            Controls.ForEach(c => value_list["MSMSEDebug." + (c as DebugRegValue).ValueName] = c.Value);
            (Controls[2] as MSMSERealTimeControlModel).SaveValues(value_list);
            // Slot 4 is the manual model only on edge transport servers. For the plain checkbox,
            // the 'as' gives null and the extra EWS entries are skipped.
            MSMSEManualControlModel manual = Controls[4] as MSMSEManualControlModel;
            if (manual != null)
            {
                manual.SaveValues(value_list);
            }
        }

        /// <summary>
        /// Mirror of SaveValues: reads the same keys in the same order, so a saved set restores
        /// into the matching controls.
        /// </summary>
        public override void LoadValues(Dictionary<string, object> value_list)
        {
            Controls.ForEach(c => c.LoadValue(value_list, "MSMSEDebug." + (c as DebugRegValue).ValueName));
            (Controls[2] as MSMSERealTimeControlModel).LoadValues(value_list);
            MSMSEManualControlModel manual = Controls[4] as MSMSEManualControlModel;
            if (manual != null)
            {
                manual.LoadValues(value_list);
            }
        }

        /// <summary>
        /// With the master off, every other control is set to NoChange, so committing writes only
        /// the master value and leaves the area values in the registry as they were. base.PreCommit
        /// runs afterwards, so it sees those NoChange marks.
        /// </summary>
        public override void PreCommit()
        {
            if (RegValue_DebugLogOn.DisplayDwordValue == 0)
            {
                Controls.ForEach(opt =>
                {
                    // Compared by reference, so only the master control object itself is spared.
                    if (!ReferenceEquals(opt, RegValue_DebugLogOn))
                    {
                        opt.Value = DebugOption.NoChange;
                    }
                });
            }
            base.PreCommit();
        }

        /// <summary>
        /// With the master off, the submodel reports Disabled even if area controls still hold
        /// nonzero values; otherwise the base decides.
        /// </summary>
        public override DebugModel.DebugStatus Status
        {
            get
            {
                if (RegValue_DebugLogOn.DisplayDwordValue == 0)
                {
                    return DebugModel.DebugStatus.Disabled;
                }
                return base.Status;
            }
        }

        /// <summary>
        /// Bool view of the master value: any nonzero DWORD reads true, and setting writes 1 or 0.
        /// </summary>
        public bool DebugLogOn
        {
            get { return RegValue_DebugLogOn.DisplayDwordValue != 0; }
            set { RegValue_DebugLogOn.Value = (value ? 1 : 0); }
        }

        /// <summary>
        /// Enable actions are the service restarts plus, when any control is not debug-disabled,
        /// starting the debug-string monitor. Returns null when Controls is not built, and
        /// MSMSEDebugModel skips null lists.
        /// </summary>
        public override ICollection<IDebugActionItem> DebugActionsOn
        {
            get
            {
                if (Controls == null)
                {
                    return null;
                }
                // ServiceRestartActions builds a new list on every read, so appending here touches
                // no other caller's list.
                ICollection<IDebugActionItem> LocalActions = ServiceRestartActions;
                if (Controls.TrueForAny(control => !control.IsDebugDisabled))
                {
                    LocalActions.Add(new DebugStringMonitorStart());
                }
                return LocalActions;
            }
        }

        /// <summary>
        /// Same as DebugActionsOn, but the last action stops the monitor instead of starting it;
        /// the service restarts are produced on disable as well.
        /// </summary>
        public override ICollection<IDebugActionItem> DebugActionsOff
        {
            get
            {
                if (Controls == null)
                {
                    return null;
                }
                ICollection<IDebugActionItem> LocalActions = ServiceRestartActions;
                if (Controls.TrueForAny(control => !control.IsDebugDisabled))
                {
                    LocalActions.Add(new DebugStringMonitorStop());
                }
                return LocalActions;
            }
        }

        /// <summary>
        /// Builds restart actions from the area values. Any nonzero area restarts the two product
        /// services, and a nonzero transport value also restarts the Exchange transport service.
        /// For example, transport alone at 1 gives three restarts, and manual alone at 1 gives two.
        /// The master value is not checked here.
        /// </summary>
        private ICollection<IDebugActionItem> ServiceRestartActions
        {
            get
            {
                List<IDebugActionItem> LocalActions = new List<IDebugActionItem>();

                if (RegValue_Service.DisplayDwordValue != 0 ||
                    RegValue_Manual.DisplayDwordValue != 0 ||
                    RegValue_RealTime.DisplayDwordValue != 0 ||
                    RegValue_Transport.DisplayDwordValue != 0)
                {
                    LocalActions.Add(new DebugRestartService("Alvovio Mail Security for Microsoft Exchange", DebugActionRebootType.MustBeService));
                    LocalActions.Add(new DebugRestartService("Alvovio Mail Security Utility Service", DebugActionRebootType.MustBeService));
                }
                if (RegValue_Transport.DisplayDwordValue != 0)
                {
                    LocalActions.Add(new DebugRestartService("Microsoft Exchange Transport", DebugActionRebootType.MustBeService));
                }
                return LocalActions;
            }
        }
    }

    /// <summary>
    /// Top-level model that holds the logging and perfmon submodels and answers each query by
    /// combining their answers.
    /// </summary>
    public class MSMSEDebugModel : DebugModel
    {
        public MSMSEPerfmonModel MSMSEPerfmonModel { get; private set; }
        public MSMSEDebugLoggingModel MSMSEDebugLoggingModel { get; private set; }
        /// <summary>
        /// A new array on each read, logging first, so combined action lists put logging actions
        /// before perfmon ones.
        /// </summary>
        protected override IEnumerable<DebugSubmodel> Submodels
        {
            get
            {
                return new DebugSubmodel[] { MSMSEDebugLoggingModel, MSMSEPerfmonModel };
            }
        }

        public MSMSEDebugModel()
        {
            MSMSEPerfmonModel = new MSMSEPerfmonModel();
            MSMSEDebugLoggingModel = new MSMSEDebugLoggingModel();
        }
        /// <summary>
        /// Copy constructor: each submodel is copied through its own copy constructor, so the copy
        /// gets new submodel instances.
        /// </summary>
        public MSMSEDebugModel(MSMSEDebugModel that)
        {
            MSMSEPerfmonModel = new MSMSEPerfmonModel(that.MSMSEPerfmonModel);
            MSMSEDebugLoggingModel = new MSMSEDebugLoggingModel(that.MSMSEDebugLoggingModel);
        }

        /// <summary>
        /// Equal only to another MSMSEDebugModel whose two submodels are pairwise equal; any other
        /// type, or null, gives false.
        /// </summary>
        public override bool Equals(DebugModel obj)
        {
            MSMSEDebugModel other = obj as MSMSEDebugModel;
            return other != null &&
                MSMSEPerfmonModel.Equals(other.MSMSEPerfmonModel) &&
                MSMSEDebugLoggingModel.Equals(other.MSMSEDebugLoggingModel);
        }

        public override DebugModel Clone()
        {
            return new MSMSEDebugModel(this);
        }

        /// <summary>
        /// Returns true at the first submodel that needs a restart and stops looking; false only if
        /// none does.
        /// </summary>
        public override bool RequiresServiceRestart(bool Restoring = false)
        {
            foreach (DebugSubmodel submodel in Submodels)
            {
                if (submodel.RequiresServiceRestart(Restoring))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This must be overridden because the debug options are in sub-lists.
        /// </summary>
        public override ICollection<IDebugActionItem> DebugActionsOn
        {
            get
            {
                // Concatenates each submodel's enable actions in Submodels order and skips
                // submodels that return null, so the result is a list, possibly empty, rather than
                // null.
                List<IDebugActionItem> actionList = new List<IDebugActionItem>();
                ICollection<IDebugActionItem> submodelActions;
                foreach (DebugSubmodel submodel in Submodels)
                {
                    submodelActions = submodel.DebugActionsOn;
                    if (submodelActions != null)
                    {
                        actionList.AddRange(submodelActions);
                    }
                }
                return actionList;
            }
            // Assignments go to base storage, while reads are rebuilt from the submodels each
            // time.
            set { base.DebugActionsOn = value; }
        }

        /// <summary>
        /// This must be overridden because the debug options are in sub-lists.
        /// </summary>
        public override ICollection<IDebugActionItem> DebugActionsOff
        {
            get
            {
                List<IDebugActionItem> actionList = new List<IDebugActionItem>();
                ICollection<IDebugActionItem> submodelActions;
                foreach (DebugSubmodel submodel in Submodels)
                {
                    submodelActions = submodel.DebugActionsOff;
                    if (submodelActions != null)
                    {
                        actionList.AddRange(submodelActions);
                    }
                }
                return actionList;
            }
            // Same split as DebugActionsOn: writes go to the base, reads combine the submodels'
            // disable actions.
            set { base.DebugActionsOff = value; }
        }
    }

    public class MSMSEDebugUiExt : DebugUiExt
    {
        bool _IsEnabledDebug;
        public override bool DisplayAdvanced() { return true; }
        public override void EnableDebug() { }
        public override void DisableDebug()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Commits a newly constructed model, not one being edited, so what gets written is
        /// whatever a fresh model holds after construction. It then clears the flag that
        /// IsAnyDebugEnabled reports.
        /// </summary>
        public override void DisableDebugOnly()
        {
            MSMSEDebugModel m = new MSMSEDebugModel();
            m.Commit(false);
            _IsEnabledDebug = false;
        }
        public override bool IsAnyDebugEnabled { get { return _IsEnabledDebug; } }
        /// <summary>
        /// These settings never report needing a reboot.
        /// </summary>
        public override bool IsAnyDebugEnabledWithReboot { get { return false; } }
    }

    /// <summary>
    /// Checkbox on LogAllSerialScanData that carries two hidden companion values, LogEWSFailures
    /// and EWSTraceEnabled, under the same key. Reading, defaulting, committing and every state
    /// check cover all three values.
    /// </summary>
    public class MSMSEManualControlModel : RegValueCheckBox
    {
        /// <summary>
        /// Field initializers run before the base constructor and read
        /// MSMSEDebugLoggingModel._ServerKey, so that key must already be set whenever this class
        /// is constructed.
        /// </summary>
        private DebugRegValue _MSMSELogEWSFailures = new DebugRegValue("", MSMSEDebugLoggingModel._ServerKey, "LogEWSFailures", RegValueKind.REG_DWORD, SystemView.Key64Bit)
        {
            InterpretIfMissingValue = 0,
            DefaultDebugEnabledValue = 1,
            Visible = false
        };
        private DebugRegValue _MSMSEEWSTraceEnabled = new DebugRegValue("", MSMSEDebugLoggingModel._ServerKey, "EWSTraceEnabled", RegValueKind.REG_DWORD, SystemView.Key64Bit)
        {
            InterpretIfMissingValue = 0,
            DefaultDebugEnabledValue = 1,
            Visible = false
        };

        public MSMSEManualControlModel() : base("MSMSE_DL_Manual_LT", MSMSEDebugLoggingModel._ServerKey, "LogAllSerialScanData", RegValueKind.REG_DWORD, SystemView.Key64Bit)
        {
            InterpretIfMissingValue = 0;
            DefaultDebugEnabledValue = 1;
        }
        /// <summary>
        /// Clones the companions, so the copy and the source can change them independently.
        /// </summary>
        public MSMSEManualControlModel(MSMSEManualControlModel that)
            : base(that)
        {
            _MSMSELogEWSFailures = that._MSMSELogEWSFailures.Clone() as DebugRegValue;
            _MSMSEEWSTraceEnabled = that._MSMSEEWSTraceEnabled.Clone() as DebugRegValue;
        }
        public override DebugOption Clone() { return new MSMSEManualControlModel(this); }

        public override void ReadFromSystem()
        {
            base.ReadFromSystem();
            _MSMSELogEWSFailures.ReadFromSystem();
            _MSMSEEWSTraceEnabled.ReadFromSystem();
        }
        public override void SetDefaultEnabledValue()
        {
            base.SetDefaultEnabledValue();
            _MSMSELogEWSFailures.SetDefaultEnabledValue();
            _MSMSEEWSTraceEnabled.SetDefaultEnabledValue();
        }
        /// <summary>
        /// An unchecked box marks both companions NoChange, so commit writes the main value only
        /// and leaves the EWS values as found.
        /// </summary>
        public override void PreCommit()
        {
            if (!IsChecked)
            {
                _MSMSELogEWSFailures.Value = DebugOption.NoChange;
                _MSMSEEWSTraceEnabled.Value = DebugOption.NoChange;
            }
        }

        /// <summary>
        /// Writes the main value first, then the two companions.
        /// </summary>
        public override void Commit()
        {
            base.Commit();
            _MSMSELogEWSFailures.Commit();
            _MSMSEEWSTraceEnabled.Commit();
        }

        /// <summary>
        /// The three state checks AND the main value with both companions. IsDebugDisabled is true
        /// only when all three are disabled, and either default check fails if any one value fails
        /// it.
        /// </summary>
        public override bool IsAtLeastDefaultEnabled
        {
            get
            {
                return base.IsAtLeastDefaultEnabled &&
                    _MSMSELogEWSFailures.IsAtLeastDefaultEnabled &&
                    _MSMSEEWSTraceEnabled.IsAtLeastDefaultEnabled;
            }
        }

        public override bool IsDefaultEnabled
        {
            get
            {
                return base.IsDefaultEnabled &&
                    _MSMSELogEWSFailures.IsDefaultEnabled &&
                    _MSMSEEWSTraceEnabled.IsDefaultEnabled;
            }
        }

        public override bool IsDebugDisabled
        {
            get
            {
                return base.IsDebugDisabled &&
                    _MSMSELogEWSFailures.IsDebugDisabled &&
                    _MSMSEEWSTraceEnabled.IsDebugDisabled;
            }
        }

        /// <summary>
        /// Uses its own keys rather than the 'MSMSEDebug.' prefix the parent uses; LoadValues reads
        /// the same three keys back.
        /// </summary>
        public void SaveValues(Dictionary<string, object> value_list)
        {
            value_list["MSMSEMAN.Enabled"] = Value;
            value_list["MSMSEEWSF.Enabled"] = _MSMSELogEWSFailures.Value;
            value_list["MSMSEEWST.Enabled"] = _MSMSEEWSTraceEnabled.Value;
        }

        public void LoadValues(Dictionary<string, object> value_list)
        {
            LoadValue(value_list, "MSMSEMAN.Enabled");
            _MSMSELogEWSFailures.LoadValue(value_list, "MSMSEEWSF.Enabled");
            _MSMSEEWSTraceEnabled.LoadValue(value_list, "MSMSEEWST.Enabled");
        }

        /// <summary>
        /// Turning manual logging on or off stops both product services. DebugActionsOff returns
        /// the same contents, as a new list on each read.
        /// </summary>
        public override ICollection<IDebugActionItem> DebugActionsOn
        {
            get
            {
                return new List<IDebugActionItem>() {
                    new DebugStopService("Alvovio Mail Security for Microsoft Exchange", DebugActionRebootType.MustBeService),
                    new DebugStopService("Alvovio Mail Security Utility Service", DebugActionRebootType.MustBeService),
                    };
            }
        }

        public override ICollection<IDebugActionItem> DebugActionsOff
        {
            get
            {
                return DebugActionsOn;
            }
        }
    }

    /// <summary>
    /// Perfmon counter-collection selector backed by a bool: index 0 is Disabled and 1 is Enabled.
    /// It has no registry value behind it. ReadFromSystem and SetDefaultEnabledValue set it to
    /// false, and Commit writes nothing, so it acts only through the actions MSMSEPerfmonModel
    /// builds from it.
    /// </summary>
    public class CounterCollectionComboBox : DebugOptionComboBox
    {
        bool _Value;
        /// <summary>
        /// The display order must match the bool-to-index mapping in SelectedIndex.
        /// </summary>
        private List<LtString> _DisplayValues = new List<LtString>() {
            (LtString)"Disabled_LT",
            (LtString)"Enabled_LT"};

        public CounterCollectionComboBox()
        {
            ToolTip = "MSMSEDebugCounterCollectionComboBox_LT";
            Title = "PELVEZO_DBG_Title_LT";
            DisplayValues = _DisplayValues;
            SelectedIndex = 0;
        }
        public CounterCollectionComboBox(CounterCollectionComboBox that)
        {
            // Value is copied first; SelectedIndex then takes the source's index, which maps back
            // to the same bool.
            Value = that.Value;
            DisplayValues = that.DisplayValues;
            Title = that.Title;
            ToolTip = that.ToolTip;
            DisplayValues = that.DisplayValues;
            DefaultDebugEnabledValue = that.DefaultDebugEnabledValue;
            InterpretIfMissingValue = that.InterpretIfMissingValue;
            Visible = that.Visible;
            SelectedIndex = that.SelectedIndex;
        }
        public override void Commit()
        {
            // no commit
        }

        public override object Value
        {
            get { return _Value; }
            // Value_Changed receives the new value and then the old one, before the field changes,
            // so handlers can still read the previous state. The value must be a boxed bool, or
            // the unboxing cast throws. Notifications then follow for every property derived from
            // the value.
            set
            {
                if (Value_Changed != null)
                {
                    Value_Changed(value, Value);
                }
                _Value = (bool)value;
                OnPropertyChanged("Value");
                OnPropertyChanged("DisplayValue");
                OnPropertyChanged("DisplayStringValue");
                OnPropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// Fixed at false, and the setter ignores input, so applying the enabled default leaves
        /// collection off.
        /// </summary>
        public override object DefaultDebugEnabledValue
        {
            get { return false; }
            set { }
        }
        public override object DisplayValue
        {
            get { return Value; }
            set { Value = value; }
        }

        public override object InterpretIfMissingValue
        {
            get { return false; }
            set { }
        }
        public override object InitialDisabledValue
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// IsAtLeastDefaultEnabled holds in every state because the default is off; IsDebugDisabled
        /// is simply the inverse of the bool.
        /// </summary>
        public override bool IsDefaultEnabled { get { return _Value; } }
        public override bool IsAtLeastDefaultEnabled { get { return true; } }
        public override bool IsDebugDisabled { get { return !_Value; } }

        /// <summary>
        /// Nothing is read from the system; the selector just resets to off.
        /// </summary>
        public override void ReadFromSystem()
        {
            Value = InitialDisabledValue;
        }

        public override bool RequiresReboot
        {
            get { return false; }
        }

        public override bool RequiresServiceRestart(bool Restoring = false)
        {
            return false;
        }

        public override void SetDefaultEnabledValue()
        {
            Value = DefaultDebugEnabledValue;
        }
        public override void SetDisabledValue()
        {
            Value = InitialDisabledValue;
        }

        public override DebugOption Clone()
        {
            return new CounterCollectionComboBox(this);
        }

        /// <summary>
        /// The getter maps the bool to 0 or 1, and the setter treats any nonzero index as enabled.
        /// For example, setting 2 stores true and reads back as 1.
        /// </summary>
        public override int SelectedIndex
        {
            get { return ((bool)DisplayValue) ? 1 : 0; }
            set
            {
                Value = !(value == 0);
                OnPropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// Stored under 'Perfmon.Enabled', the key LoadValues reads.
        /// </summary>
        public void SaveValues(Dictionary<string, object> value_list)
        {
            value_list["Perfmon.Enabled"] = Value;
        }

        public void LoadValues(Dictionary<string, object> value_list)
        {
            LoadValue(value_list, "Perfmon.Enabled");
        }

        public override ICollection<IDebugActionItem> DebugActionsOn
        {
            get
            {
                // handled by the perfmonmodel
                return null;
            }
        }

        public override ICollection<IDebugActionItem> DebugActionsOff
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Perfmon submodel wrapping the single selector; it produces start or stop of a perfmon
    /// collection only while the selector is at index 1.
    /// </summary>
    public class MSMSEPerfmonModel : DebugSubmodel
    {
        public CounterCollectionComboBox CounterCollectionComboBox { get { return Controls[0] as CounterCollectionComboBox; } }

        public MSMSEPerfmonModel()
        {
            Controls = new List<DebugOption>() { new CounterCollectionComboBox() };
        }

        public MSMSEPerfmonModel(MSMSEPerfmonModel that) : base(that) { }

        public override void SaveValues(Dictionary<string, object> value_list)
        {
            (Controls[0] as CounterCollectionComboBox).SaveValues(value_list);
        }

        public override void LoadValues(Dictionary<string, object> value_list)
        {
            (Controls[0] as CounterCollectionComboBox).LoadValues(value_list);
        }

        public override string ToString()
        {
            return Controls[0].ToString();
        }

        public override void Commit(bool restoring)
        {
            base.Commit(restoring);
        }

        /// <summary>
        /// Returns an empty list, not null, when collection is disabled; null only when Controls is
        /// missing.
        /// </summary>
        public override ICollection<IDebugActionItem> DebugActionsOn
        {
            get
            {
                if (Controls == null)
                {
                    return null;
                }
                List<IDebugActionItem> LocalActions = new List<IDebugActionItem>();

                if (CounterCollectionComboBox.SelectedIndex == 1)
                {
                    LocalActions.Add(new DebugStartPermon("PELVEZO_LT"));
                }
                return LocalActions;
            }
        }

        /// <summary>
        /// Uses the selector's current value, so a stop action is produced only while it still
        /// reads index 1.
        /// </summary>
        public override ICollection<IDebugActionItem> DebugActionsOff
        {
            get
            {
                if (Controls == null)
                {
                    return null;
                }
                List<IDebugActionItem> LocalActions = new List<IDebugActionItem>();

                if (CounterCollectionComboBox.SelectedIndex == 1)
                {
                    LocalActions.Add(new DebugStopPermon("PELVEZO_LT"));
                }
                return LocalActions;
            }
        }

        /// <summary>
        /// An enabled selection reports that a restart is needed, and index 0 reports none;
        /// Restoring is not used.
        /// </summary>
        public override bool RequiresServiceRestart(bool Restoring = false)
        {
            if (CounterCollectionComboBox.SelectedIndex == 0)
            {
                return false;
            }
            return true;
        }
    }
}
