/*
 * Models an autologging settings page. All of its controls sit in one ordered Controls list, and
 * the first is an AutologOptionModel that picks Disabled, WppOnly or Full. The abstract base reads
 * that choice to derive status, commit values and debug actions, and it saves or loads each
 * control under a prefixed key. The SEP model builds the list in a fixed order that its indexed
 * accessors depend on, and its change handlers keep field visibility and the option control's
 * trace level in step with edits. PreCommit turns the chosen option into concrete values before
 * they are written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Subclasses must put an AutologOptionModel at Controls[0]; the remaining controls are located
    /// by the accessors each subclass supplies.
    /// </summary>
    public abstract class EpAutoLoggingModel : DebugSubmodel
    {
        public abstract DebugRegValue RegValue_MaxFilesizeMB { get; }

        public AutologOptionModel RegValue_Enabled
        {
            get
            {
                // The 'as' cast yields null when the first control is not an AutologOptionModel,
                // and Action, Status, PreCommit and both debug action lists would then throw.
                return this.Controls[0] as AutologOptionModel;
            }
        }

        public AutologOptionModel.AutoLogType Action
        {
            get { return RegValue_Enabled.Action; }
            set { RegValue_Enabled.Action = value; }
        }

        public abstract WPPLevelDropDown DebugOption_TraceLevel { get; }

        public abstract EpAutoLoggingModel Clone();

        public abstract string TestValue { get; }

        protected abstract string DbValuePrefix { get; }

        public EpAutoLoggingModel() { }

        public EpAutoLoggingModel(EpAutoLoggingModel that) : base(that) { }

        public override void PreCommit()
        {
            // WppOnly matches no case here, so the base leaves its values as they are. Disabled
            // writes NoChange to the file size so that registry value is left alone, while Full
            // commits the number currently shown in the box. Both of these cases force the trace
            // level to Information.
            switch (RegValue_Enabled.Action)
            {
                case AutologOptionModel.AutoLogType.Disabled:
                    RegValue_MaxFilesizeMB.Value = DebugOption.NoChange;
                    DebugOption_TraceLevel.Value = Framework.WinApi.EventTracing.TraceLevel.Information;
                    break;

                case AutologOptionModel.AutoLogType.Full:
                    RegValue_MaxFilesizeMB.Value = RegValue_MaxFilesizeMB.DisplayDwordValue;
                    DebugOption_TraceLevel.Value = Framework.WinApi.EventTracing.TraceLevel.Information;
                    break;
            }
        }

        public override DebugModel.DebugStatus Status
        {
            get
            {
                // Any option other than Disabled, WppOnly included, reports VerboseOrHigher.
                if (RegValue_Enabled.Action == AutologOptionModel.AutoLogType.Disabled)
                    return DebugModel.DebugStatus.Off;

                return DebugModel.DebugStatus.VerboseOrHigher;
            }
        }

        public override void SaveValues(Dictionary<string, object> value_list)
        {
            // Each key is the subclass prefix plus the registry value name, or the prefix plus
            // "WPPLogTraceLevel" for the trace level drop-down. With the SEP prefix "Autolog." the
            // file size box is stored as "Autolog.MaxFilesizeMB". Providers write their own keys,
            // and controls of any other type are not saved.
            this.Controls.ForEach(c =>
            {
                if (c is DebugRegValue)
                    value_list[DbValuePrefix + (c as DebugRegValue).ValueName] = c.Value;
                else if (c is WPPLevelDropDown)
                    value_list[DbValuePrefix + "WPPLogTraceLevel"] = c.Value;
                else if (c is AutologProvider)
                {
                    (c as AutologProvider).SaveValues(value_list);
                }
            });
        }

        public override void LoadValues(Dictionary<string, object> value_list)
        {
            // Mirrors SaveValues key for key, so a dictionary saved by one instance reloads into
            // another instance that uses the same prefix.
            this.Controls.ForEach(c =>
            {
                if (c is DebugRegValue)
                    c.LoadValue(value_list, DbValuePrefix + (c as DebugRegValue).ValueName);
                else if (c is WPPLevelDropDown)
                    c.LoadValue(value_list, DbValuePrefix + "WPPLogTraceLevel");
                else if (c is AutologProvider)
                {
                    (c as AutologProvider).LoadValues(value_list);
                }
            });
        }

        #region Default debug support
        /// <summary>
        /// Both action lists come from the option control, and values assigned to these properties
        /// are not kept.
        /// </summary>
        public override ICollection<IDebugActionItem> DebugActionsOn
        {
            get
            {
                return RegValue_Enabled.DebugActionsOn;
            }

            set
            {
            }
        }

        public override ICollection<IDebugActionItem> DebugActionsOff
        {
            get
            {
                return RegValue_Enabled.DebugActionsOff;
            }

            set
            {
            }
        }
        #endregion
    }

    public class SepAutoLoggingModel : EpAutoLoggingModel
    {
        /// <summary>
        /// Controls are added in the order option, duration, max file size, max files, trace level
        /// (indexes 0 to 4), which the indexed accessors below rely on; reordering the list breaks
        /// them. Initial visibility comes from the option's starting Action.
        /// </summary>
        public SepAutoLoggingModel()
        {
            AutologOptionModel enabled = new SepAutologOptionModel();
            enabled.PropertyChanged += new PropertyChangedEventHandler(autolog_PropertyChanged);

            AutologOptionModel.AutoLogType AutologOption = enabled.Action;

            WPPLevelDropDown debugWppTraceLevel;
            debugWppTraceLevel = new WPPLevelDropDown();
            debugWppTraceLevel.Value_Changed = wppTraceLevel_PropertyChanged;
            debugWppTraceLevel.Visible = (AutologOption == AutologOptionModel.AutoLogType.WppOnly);

            List<DebugOption> list = new List<DebugOption>();
            list.Add(enabled);
            // A missing registry value is read as 10 * 60 * 1000 = 600000 ms, which is ten
            // minutes; the file size and file count boxes below fall back to 50 and 10.
            list.Add(new RegValueTextBox("EPClientDebugDurationMS_LT", DebugLoggingKey, "DurationMS", Framework.Win.RegValueKind.Dword, SystemView.CollectedSystemOnly, DebugOption.NoChange)
            {
                InterpretIfMissingValue = 10 * 60 * 1000,
                DefaultDebugEnabledValue = DebugOption.NoChange,
                Visible = (AutologOption == AutologOptionModel.AutoLogType.Full)
            });
            list.Add(new RegValueTextBox("EPClientDebugMaxFilesizeMB_LT", DebugLoggingKey, "MaxFilesizeMB", Framework.Win.RegValueKind.Dword, SystemView.CollectedSystemOnly, DebugOption.NoChange)
            {
                InterpretIfMissingValue = 50,
                DefaultDebugEnabledValue = DebugOption.NoChange,
                Visible = (AutologOption == AutologOptionModel.AutoLogType.Full)
            });
            list.Add(new RegValueTextBox("EPClientDebugMaxFiles_LT", DebugLoggingKey, "MaxFiles", Framework.Win.RegValueKind.Dword, SystemView.CollectedSystemOnly, DebugOption.NoChange)
            {
                InterpretIfMissingValue = 10,
                DefaultDebugEnabledValue = DebugOption.NoChange,
                Visible = (AutologOption != AutologOptionModel.AutoLogType.Disabled)
            });
            list.Add(debugWppTraceLevel);

            // Controls must be assigned before the next two lines, because RegValue_Enabled,
            // RegValue_MaxFilesizeMB and DebugOption_TraceLevel all read from this list.
            this.Controls = list;

            // Tell the new "Enabled" control where to find the settings it needs when queried
            ((AutologOptionModel)RegValue_Enabled).MaxFilesizeValue = RegValue_MaxFilesizeMB;
            ((AutologOptionModel)RegValue_Enabled).LogTraceLevel = this.DebugOption_TraceLevel.TraceLevelValue;
        }

        public SepAutoLoggingModel(SepAutoLoggingModel that) : base(that)
        {
            // The handlers and references are attached again here so that the option control and
            // the drop-down report to this model rather than to the one it was copied from.
            RegValue_Enabled.PropertyChanged += new PropertyChangedEventHandler(autolog_PropertyChanged);

            // Tell the new "Enabled" control where to find the settings it needs when queried
            RegValue_Enabled.MaxFilesizeValue = RegValue_MaxFilesizeMB;
            RegValue_Enabled.LogTraceLevel = this.DebugOption_TraceLevel.TraceLevelValue;
            this.DebugOption_TraceLevel.Value_Changed = wppTraceLevel_PropertyChanged;
        }

        public override EpAutoLoggingModel Clone()
        {
            return new SepAutoLoggingModel(this);
        }

        void autolog_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Show only the fields that apply to the chosen logging option
            if (e.PropertyName == "Action")
            {
                // Duration and file count show only for Full, file size shows for any option but
                // Disabled, and the trace level shows only for WppOnly.
                AutologOptionModel.AutoLogType autologOption = RegValue_Enabled.Action;
                RegValue_DurationMS.Visible = (autologOption == AutologOptionModel.AutoLogType.Full);
                RegValue_MaxFiles.Visible = (autologOption == AutologOptionModel.AutoLogType.Full);
                RegValue_MaxFilesizeMB.Visible = (autologOption != AutologOptionModel.AutoLogType.Disabled);
                DebugOption_TraceLevel.Visible = (autologOption == AutologOptionModel.AutoLogType.WppOnly);
            }
        }

        void wppTraceLevel_PropertyChanged(object NewValue, object OldValue)
        {
            // Values that are not a TraceLevel are ignored, leaving the option control's level
            // unchanged.
            if (NewValue is Framework.WinApi.EventTracing.TraceLevel)
                RegValue_Enabled.LogTraceLevel = (Framework.WinApi.EventTracing.TraceLevel)NewValue;
        }

        public override void PreCommit()
        {
            // The base call settles file size and trace level first. The switch then commits the
            // displayed duration and file count only for Full, and sets them to NoChange
            // otherwise.
            base.PreCommit();

            switch (RegValue_Enabled.Action)
            {
                case AutologOptionModel.AutoLogType.Disabled:
                    RegValue_DurationMS.Value = DebugOption.NoChange;
                    RegValue_MaxFiles.Value = DebugOption.NoChange;
                    break;

                case AutologOptionModel.AutoLogType.WppOnly:
                    RegValue_DurationMS.Value = DebugOption.NoChange;
                    RegValue_MaxFiles.Value = DebugOption.NoChange;
                    break;

                case AutologOptionModel.AutoLogType.Full:
                    RegValue_DurationMS.Value = RegValue_DurationMS.DisplayDwordValue;
                    RegValue_MaxFiles.Value = RegValue_MaxFiles.DisplayDwordValue;
                    break;
            }
        }

        public DebugRegValue RegValue_DurationMS
        {
            get
            {
                // Indexes 1 to 4 match the order built in the parameterless constructor.
                return this.Controls[1] as DebugRegValue;
            }
        }

        public override DebugRegValue RegValue_MaxFilesizeMB
        {
            get
            {
                return this.Controls[2] as DebugRegValue;
            }
        }

        public DebugRegValue RegValue_MaxFiles
        {
            get
            {
                return this.Controls[3] as DebugRegValue;
            }
        }

        public override WPPLevelDropDown DebugOption_TraceLevel
        {
            get
            {
                return this.Controls[4] as WPPLevelDropDown;
            }
        }

        internal const string DebugLoggingKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\DebugLogging";

        protected override string DbValuePrefix
        {
            get { return "Autolog."; }
        }

        public override string TestValue
        {
            get
            {
                // Control values that are null print as "<d>".
                return "{"
                    +       "En:" + ((RegValue_Enabled         as DebugOption).Value ?? "<d>")
                    +      " Act:" + RegValue_Enabled.Action
                    +      " Dur:" + ((RegValue_DurationMS      as DebugOption).Value ?? "<d>")
                    +      " MFS:" + ((RegValue_MaxFilesizeMB   as DebugOption).Value ?? "<d>")
                    +      " MFC:" + ((RegValue_MaxFiles        as DebugOption).Value ?? "<d>")
                    + "}";
            }
        }
    }
}
