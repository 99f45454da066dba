/*
 * Defines paired actions that turn WPP logging on and off through a shared Wrapper holding the
 * current WppLogger. Enabling disables and drops any existing logger, then builds a new one with
 * the supplied factory and enables it. Disabling turns off and clears the held logger. Actions
 * built on the same Wrapper therefore act on one logger, and both declare a Reboot reboot type and
 * need no confirmation.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.ComponentModel;
using Alvovio.Help;
using Wrapper = Alvovio.Help.Wrapper<Alvovio.Diag.Os.WppLogger>;

namespace Alvovio.Diag.Os
{
    public class DebugEnableWppAction : DebugActionItem
    {
        /// <summary>
        /// Parameterless factory; the enable action calls it once per run to get a fresh logger.
        /// </summary>
        public delegate T Fn<T>();

        public DebugEnableWppAction(Wrapper wpplogger, Fn<WppLogger> create_fn, string product_name)
            : base(DebugActionRebootType.Reboot)
        {
            _ProductName = product_name;
            logger = wpplogger;
            _CreateFn = create_fn;
        }

        public override string Name { get { return _ProductName; } }

        public override string StatusText
        {
            get
            {
                switch (RunStatus)
                {
                    case SdCmdTbl.Status.Ready: 
                    // Ready and InProgress share one key.
                    case SdCmdTbl.Status.InProgress: return "EnableWppLoggingFor_LT";
                    case SdCmdTbl.Status.Success: return "EnabledWppLoggingFor_LT";
                    default: return "FailedEnableWppLoggingFor_LT";
                }
            }
        }

        public override bool ConfirmationRequired
        {
            get { return false; }
        }

        protected override SdCmdTbl.Status OnTakeAction(BackgroundWorker bw)
        {
            // The old logger is disabled before being replaced, so it is not left enabled once the
            // wrapper loses its reference.
            if (logger.Item != null)
            {
                logger.Item.Disable();
                logger.Item = null;
            }

            // The factory must return a non-null logger, since Enable is called on the result
            // unchecked.
            logger.Item = _CreateFn();
            logger.Item.Enable();

            return SdCmdTbl.Status.Success;
        }

        Fn<WppLogger> _CreateFn;
        Wrapper logger;
        string _ProductName;
    }

    public class DebugDisableWppAction : DebugActionItem
    {
        public DebugDisableWppAction(Wrapper wpplogger, string product_name)
            : base(DebugActionRebootType.Reboot)
        {
            _ProductName = product_name;
            logger = wpplogger;
        }

        public override string Name { get { return _ProductName; } }

        public override string StatusText
        {
            get
            {
                switch (RunStatus)
                {
                    case SdCmdTbl.Status.Ready: 
                    case SdCmdTbl.Status.InProgress: return "DisableWppLoggingFor_LT";
                    case SdCmdTbl.Status.Success: return "DisabledWppLoggingFor_LT";
                    default: return "FailedDisableWppLoggingFor_LT";
                }
            }
        }

        public override bool ConfirmationRequired
        {
            get { return false; }
        }

        protected override SdCmdTbl.Status OnTakeAction(BackgroundWorker bw)
        {
            // With no logger held this is a no-op that still returns Success, so repeated disables
            // change nothing.
            if (logger.Item != null)
            {
                logger.Item.Disable();
                logger.Item = null;
            }

            return SdCmdTbl.Status.Success;
        }

        Wrapper logger;

        string _ProductName;
    }
}
