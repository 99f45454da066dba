/*
 * Drives a DWORD delta debug level together with a hidden string value that holds a log file path
 * under the same key. The level is shown as a combo box, and every status query, default, disable,
 * read and commit is forwarded to both values so they change together. PreCommit sets the path
 * from the final level. SavePathValue and LoadPathValue let the owning submodel persist the path
 * beside the level, since the path is not one of its controls.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    public class EpSMCDeltaLevelModel : RegValueComboBox
	{
		private static List<LtString> _DisplayValues = new List<LtString>()
		{
			"Disabled_LT",
			LtString.Format("NumParen_LT", 0, "ErrorsOnly_LT"),
			LtString.Format("NumParen_LT", 1, "ErrorsAndWarnings_LT"),
			LtString.Format("NumParen_LT", 2, "All_LT"),
		};

		//we will also manage a sibling model element containing the log path
		//    since the log path is what turns the debug on/off
		internal DebugRegValue _DeltaPath;

        private static string SmcPath
        {
            get
            {
                if (EPClient.Local.MajorRelease >= EPClient.MajorRelease.SEP_12_1_3)
                {
                    return @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Alvovio\Alvovio Endpoint Protection\SMC";
                }
                return @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SMC";
            }
        }

		public override int SelectedIndex
		{
			get
			{
				object level = DisplayValue;
				if (!(level is uint)) return 0;
				// Non-uint values, including null, select 0; otherwise the index is one plus the
				// level passed through Constrain with bounds 0 and 2.
				return 1 + ((int)(uint)level).Constrain(0, DisplayValues.Count-2);
			}
			set
			{
				// Index n above 0 stores the int n - 1, so the last entry, index 3, stores 2.
				if (value == 0) Value = null;
				else Value = value - 1;
			} 
		}

        public EpSMCDeltaLevelModel() : base("EpClientDeltaDebugLevel_LT",
                           SmcPath,
                           "SymDeltaDebugLevel",
                           RegValueKind.DWord,
                           Framework.SystemView.Host,
                           DebugOption.NoChange, _DisplayValues)
		{
			// Enabling writes level 2 and the timestamped path; a missing level reads as 0.
			DefaultDebugEnabledValue = 2;
			InterpretIfMissingValue = 0;
			ToolTip = "EpClientDebugSymDeltaDebugLevelTip_LT";

            //we want have a end user friendly path that will be appended with a timestamp at apply time
            string path = null;
            path = Alvovio.Diag.Products.EPClient.Local.LogDir;
            // When LogDir is null, the path's enabled value stays null.
            if (path != null)
            {
                path = System.IO.Path.Combine(path, "symdelta-" + ScEnableSepDebug.Timestamp() + ".log");
            }

			// The path is written under the same key as the level, SmcPath.
			_DeltaPath = new DebugRegValue("", SmcPath,
                              "SymDeltaLogPath", RegValueKind.String,
                              Framework.SystemView.Host, null)
			             {
							 DefaultDebugEnabledValue = path,
							 Visible = false
			             };
		}

		public override DebugOption Clone()
		{
			return new EpSMCDeltaLevelModel(this);
		}

		public EpSMCDeltaLevelModel(EpSMCDeltaLevelModel that) : base(that)
		{
			_DeltaPath = that._DeltaPath.Clone() as DebugRegValue;
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			if (_DeltaPath != null)
			{
				object val = Value;
				if(val == null || !(val is uint)) _DeltaPath.SetDefaultEnabledValue();
				else _DeltaPath.SetDisabledValue();
			}
		}

		//prevent modifying any values if NoChange
        //extended so that we can (delete) or (reset)
        public override void PreCommit()
        {
            // Runs at commit time and overrides whatever OnValueChanged left on the path: NoChange
            // on the level passes NoChange to the path, index 0 disables the path, and any other
            // index enables it with its default.
            if (_DeltaPath != null)
            {
                if (this.Value is NoChangeValue)
                {
                    _DeltaPath.Value = DebugOption.NoChange;
                }
                else if (this.SelectedIndex == 0) //if disable, then delete value name
                {
                    _DeltaPath.SetDisabledValue();
                }
                else
                {
                    _DeltaPath.SetDefaultEnabledValue();
                }
            }
        }

		public void SavePathValue(Dictionary<string, object> value_list, string prefix)
		{
			// The key is the prefix plus the path's ValueName, the same scheme EpSMCModel2 uses
			// for its controls.
			value_list[prefix + _DeltaPath.ValueName] = _DeltaPath.Value;
		}

		public void LoadPathValue(Dictionary<string, object> value_list, string prefix)
		{
			_DeltaPath.LoadValue(value_list, prefix +  _DeltaPath.ValueName);
		}

        public override void Commit()
        {
            base.Commit();
			// The level is written before the path.
			_DeltaPath.Commit();
        }

		public override bool IsAtLeastDefaultEnabled
		{
			get
			{
				// Reports at-least-default only when both the level and the path do.
				return base.IsAtLeastDefaultEnabled &&
							_DeltaPath.IsAtLeastDefaultEnabled;
			}
		}

		public override bool IsDefaultEnabled
		{
			get
			{
				return base.IsDefaultEnabled &&
					   _DeltaPath.IsDefaultEnabled;
			}
		}

		public override bool IsDebugDisabled
		{
			get
			{
				// Counts as disabled only when both values are disabled, so a leftover path keeps
				// the option from reading as off.
				return base.IsDebugDisabled &&
					   _DeltaPath.IsDebugDisabled;
			}
		}

		public override void SetDefaultEnabledValue()
		{
			base.SetDefaultEnabledValue();
			_DeltaPath.SetDefaultEnabledValue();
		}

		public override void SetDisabledValue()
		{
			base.SetDisabledValue();
			_DeltaPath.SetDisabledValue();
		}

		public override void ReadFromSystem()
		{
			base.ReadFromSystem();
			_DeltaPath.ReadFromSystem();
		}
	}
}
