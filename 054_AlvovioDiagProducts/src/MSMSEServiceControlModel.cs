using SV = Alvovio.Diag.Framework.SystemView;
using sc = Alvovio.Diag.Os.ScStopService;
using MV = Alvovio.Diag.Framework.Win.RegValueKind;
using Alvovio.Help;
using Alvovio.Diag.Os;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// This model is used to maintain the LogAllFailures debug setting, and its value will always be no change.
    /// We need this value to be set to true all the time, so we have disabled the UI control and set the default
    /// to be true.  It is difficult to get a registry value model to stop watching a registry value once it has been
    /// started, so it is easier to just ignore this control in the user interface.  Please attempt to modify
    /// the 'enable' property of this value above the 'DefaultDebugEnabledValue' and you'll have your answer as 
    /// to why we are not doing it that way.
    /// </summary>
    class MSMSEServiceControlModel : Ui.RegValueCheckBox
    {
        /// <summary>
        /// Always reports disabled, so the user cannot change it; LogAllFailures is meant to stay
        /// set.
        /// </summary>
        public MSMSEServiceControlModel()
            : base("MSMSE_DL_Service_LT"
            , MSMSEDebugLoggingModel._ServerKey
            , "LogAllFailures"
            , MV.KIND_DWORD
            , SV.EXTENDED_VIEW
            , 0
            )
        {
            InterpretIfMissingValue = 0;
            DefaultDebugEnabledValue = 1;
			// The override below is what actually keeps the control disabled.
			IsEnabled = false;	// Note: this doesn't turn off field variable 'enable', but turns off
								// checking the property 'Enable'
        }
        /// <summary>
        /// Hard-wired to false regardless of what the setter stored.
        /// </summary>
        public override bool IsEnabled { get { return false; } }

		public override ICollection<IDebugActionItem> DebugActionsOn
		{
			get
			{
				// Stops the two add-on services so a changed value is picked up.
				return new List<IDebugActionItem>() 
				{ new DebugStopService("Alvovio Mail Security for Microsoft Exchange", DebugActionRebootType.REBOOT_DISABLED)
				, new DebugStopService("Alvovio Mail Security Utility Service", DebugActionRebootType.REBOOT_DISABLED) };
			}
		}

		public override ICollection<IDebugActionItem> DebugActionsOff { get { return DebugActionsOn; } }


    }

}
