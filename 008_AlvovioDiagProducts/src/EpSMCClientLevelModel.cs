/*
 * Maps a DWORD log level under the client's SMC key onto a combo box whose first entry means no
 * stored value and whose other entries are levels 0 to 3. The key path is chosen by the local
 * client's major release.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
	public class EpSMCClientLevelModel : RegValueComboBox
	{
		private static List<LtString> _DisplayValues = new List<LtString>()
		{
			"Default_LT",
			LtString.Format("NumParen_LT", 0, "Debug_LT"),
			LtString.Format("NumParen_LT", 1, "Information_LT"),
			LtString.Format("NumParen_LT", 2, "Warning_LT"),
			LtString.Format("NumParen_LT", 3, "Fatal_LT"),
		};

        private static string SmcPath
        {
            get
            {
                // Releases at or above the threshold use the Wow6432Node view of the key.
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
				if(!(level is uint)) return 0;
				// A non-uint value, including null, selects 0; otherwise the index is one plus the
				// level passed through Constrain with bounds 0 and 3.
				return 1 + ((int)(uint)level).Constrain(0, DisplayValues.Count-2);
			}
			// Index 0 writes null; index n writes the int n - 1, so index 2 stores 1.
			set { Value = (value == 0) ? null : (object)(value - 1); }
		}

		public EpSMCClientLevelModel() : base("LogLevel_LT",
                        SmcPath,
                        "smc_debug_log_level", RegValueKind.DWord, 
                        Framework.SystemView.Host, DebugOption.NoChange,
                        _DisplayValues)
		{
			DefaultDebugEnabledValue = 0;
			ToolTip = "EpClientDebugSMCLogLevelTip_LT";
		}

		public override DebugOption Clone()
		{
			return new EpSMCClientLevelModel(this);
		}

		public EpSMCClientLevelModel(EpSMCClientLevelModel that) : base(that)
		{
		}
	}
}
