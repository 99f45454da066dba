/*
 * A checkbox model for the DWORD "TransportAgentDebugOutput" under the SMTP component key. That
 * key sits beneath the server key defined in MSMSEDebugLoggingModel. A missing value reads as 0,
 * and ticking the box writes 1. Changing the setting in either direction stops three services: the
 * two mail security services and the Exchange transport service.
 */
using SV = Alvovio.Diag.Framework.SystemView;
using MV = Alvovio.Diag.Framework.Win.RegValueKind;
using Alvovio.Help;
using Alvovio.Diag.Os;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    public class MSMSETransportAgentModel : Ui.RegValueCheckBox
    {
        public MSMSETransportAgentModel()
            : base("MSMSE_DL_Transport_LT"
            , _SMTPKey
            , "TransportAgentDebugOutput"
            , MV.KIND_DWORD
            ,SV.EXTENDED_VIEW
            , 0
            )
        {
            InterpretIfMissingValue = 0;
            DefaultDebugEnabledValue = 1;
        }
        /// <summary>
        /// Copy constructor; the class holds no fields of its own to copy.
        /// </summary>
        public MSMSETransportAgentModel(MSMSETransportAgentModel that) : base(that) { }

		public override ICollection<IDebugActionItem> DebugActionsOn
		{
			get
			{
				// A new list is built on every get, and DebugActionsOff returns the same three
				// services.
				return new List<IDebugActionItem>() 
				{ new DebugStopService("Alvovio Mail Security for Microsoft Exchange", DebugActionRebootType.REBOOT_DISABLED)
				, new DebugStopService("Alvovio Mail Security Utility Service", DebugActionRebootType.REBOOT_DISABLED)
				, new DebugStopService("Microsoft Exchange Transport", DebugActionRebootType.REBOOT_DISABLED)
                };
			}
		}

		public override ICollection<IDebugActionItem> DebugActionsOff { get { return DebugActionsOn; } }
        /// <summary>
        /// Static initialization runs before the first instance constructor, so the base(...) call
        /// in the constructor sees the full path: the server key plus "\Components\SMTP".
        /// </summary>
        internal static string _SMTPKey = MSMSEDebugLoggingModel._ServerKey + @"\Components\SMTP";

    }
}
