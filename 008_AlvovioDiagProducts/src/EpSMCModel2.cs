/*
 * Groups the SMC debug settings into one submodel: a hidden on/off flag, a debug level, a log
 * level, a log file size, and the delta level with its path. The constructor picks registry keys
 * by client release and fixes the control order that the RegValue_ accessors index into.
 * SaveValues and LoadValues persist each control under "SMC." plus its value name. PreCommit and
 * Status treat the flag as a master switch for everything else.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
	public class EpSMCModel2 : DebugSubmodel
	{
		private const string _SmcLogKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SMC\Log";
		private const string _SmcKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SMC";
		private const string _DebugLoggingKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\DebugLogging";
		private const string _WowSmcLogKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Alvovio\Alvovio Endpoint Protection\SMC\Log";
		private const string _WowSmcKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Alvovio\Alvovio Endpoint Protection\SMC";

		public DebugRegValue RegValue_DebugLogOn
        {
			get { return Controls[0] as DebugRegValue; }
        }

		public DebugRegValue RegValue_DebugLevel
		{
			get { return Controls[1] as DebugRegValue; }
		}


        public DebugRegValue RegValue_LogLevel
        {
			get { return Controls[2] as DebugRegValue; }
        }

        public DebugRegValue RegValue_LogFileSize
        {
            get { return Controls[3] as DebugRegValue; }
        }

		public EpSMCDeltaLevelModel RegValue_DeltaDebugLevel
		{
			get { return Controls[4] as EpSMCDeltaLevelModel; }
		}

        public bool SmcDebugLogOn
        {
            // Any nonzero DWORD counts as on; setting writes 1 or 0.
            get { return RegValue_DebugLogOn.DisplayDwordValue != 0; }
            set { RegValue_DebugLogOn.Value = value ? 1 : 0; }
        }

		public EpSMCModel2()
		{
			string keyToSmc = string.Empty;
			string keyToLog = string.Empty;
			// Releases at or above the threshold use the Wow6432Node view for both keys; earlier
			// ones use the plain keys.
			if (EPClient.Local.MajorRelease >= EPClient.MajorRelease.SEP_12_1_3)
			{
				keyToSmc = _WowSmcKey;
				keyToLog = _WowSmcLogKey;
			}
			else
			{
				keyToSmc = _SmcKey;
				keyToLog = _SmcLogKey;
			}

			// The accessors read positions 0 to 4, so reordering or inserting controls here breaks
			// them.
			Controls = new List<DebugOption>() { 
                new DebugRegValue("", keyToSmc,
                                  "smc_debuglog_on", RegValueKind.DWord, 
                                  Framework.SystemView.Host, 0)
                {
                    // A missing flag reads as off; enabling debug writes 1, which SmcDebugLogOn
                    // reports as true.
                    InterpretIfMissingValue = 0,
                    DefaultDebugEnabledValue = 1,
                    Visible = false,
                },

                new RegValueTextBox("DebugLevel_LT", keyToSmc,
                                    "smc_debug_level", RegValueKind.DWord,
                                    Framework.SystemView.Host, DebugOption.NoChange)
                    {DefaultDebugEnabledValue = 0},
                
				new EpSMCClientLevelModel(),

				new RegValueTextBox("LogFileSizeKB_LT", keyToLog,
                                    "debug_log_filesize", RegValueKind.DWord,
                                    Framework.SystemView.Host, DebugOption.NoChange)
                {
                    DefaultDebugEnabledValue = 50000,
                    ToolTip = "EpClientDebugSMCLogFileSizeTip_LT"
                },

				new EpSMCDeltaLevelModel()
			};
		}

        public override void SaveValues(Dictionary<string, object> value_list)
        {
			// Every control is cast to DebugRegValue for its ValueName; the delta path is saved
			// separately because it is not in Controls.
			Controls.ForEach(c => value_list["SMC." + (c as DebugRegValue).ValueName] = c.Value);
			RegValue_DeltaDebugLevel.SavePathValue(value_list, "SMC.");
        }

        public override void LoadValues(Dictionary<string, object> value_list)
        {
			Controls.ForEach(c => c.LoadValue(value_list, "SMC." + (c as DebugRegValue).ValueName));
			RegValue_DeltaDebugLevel.LoadPathValue(value_list, "SMC.");
        }

		public EpSMCModel2(EpSMCModel2 that) : base(that)
		{
		}

		public override void PreCommit()
		{
			// With the flag off, every other control becomes NoChange, so only the flag itself is
			// written.
			if (RegValue_DebugLogOn.DisplayDwordValue == 0)
			{
				Controls.ForEach(delegate(Alvovio.Help.DebugOption opt)
				{
					if (!(object.ReferenceEquals(opt, RegValue_DebugLogOn)))
					{
						opt.Value = Alvovio.Help.DebugOption.NoChange;
					}
				});
			}
			// A null flag is replaced by an explicit 0 before the base PreCommit runs.
			if (RegValue_DebugLogOn.Value == null)
            {
                RegValue_DebugLogOn.Value = 0;
            }
			base.PreCommit();
		}

		public override DebugModel.DebugStatus Status
		{
			get
			{
				// A zero flag reports Default whatever the other controls hold.
				if (RegValue_DebugLogOn.DisplayDwordValue == 0)
				{
					return DebugModel.DebugStatus.Default;
				}
				return base.Status;
			}
		}

        public string TestValue
        {
            get
            {
                // Null values print as "<d>"; the path is read through the delta level's internal
                // _DeltaPath field.
                return "{SMC:" + (RegValue_DebugLogOn.Value ?? "<d>").ToString() +
                    " Dbg:" + (RegValue_DebugLevel.Value ?? "<d>").ToString() + 
                    " Log:" + (RegValue_LogLevel.Value ?? "<d>").ToString() + 
                    " FS:" + (RegValue_LogFileSize.Value ?? "<d>").ToString() + 
                    " Dlt:" + (RegValue_DeltaDebugLevel.Value ?? "<d>").ToString() +
					"Path:" + (RegValue_DeltaDebugLevel._DeltaPath.Value ?? "<d>").ToString() + "}";
            }
        }
   }
}
