using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System.Security.Permissions;


namespace Alvovio.Diag.Os
{
    [ContentProperty("Commands")]
    public class ScExternalCmds : Collector
    {
        public List<ScExternalCmd> Commands { get; private set; }

        private SdCmdTbl.Status _CmdStatus = SdCmdTbl.Status.NOT_RUN;
        protected override bool AddNameToSource { get { return true; } }

        public ScExternalCmds()
        {
            Commands = new List<ScExternalCmd>();
        }

        /// <summary>
        /// Runs this script cmd.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public override SdCmdTbl.Status Run()
        {
            // The final status is that of the last command that finished without throwing. An
            // exception is logged and leaves the earlier status in place.
            foreach (var cmd in Commands)
            {
                try
                {
                    cmd.Collect(this);
                    _CmdStatus = cmd.CmdStatus;
                }
                catch (Exception e)
                {
                    var entry = new Alvovio.Diag.Tables.CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.EXCEPTIONMSG,
                                                    "Exception Caught: " + e);
                    Log(entry);
                }
            }
            // If no command finished, including when the list is empty, the result is NS.
            if (_CmdStatus == SdCmdTbl.Status.NOT_RUN)
                _CmdStatus = SdCmdTbl.Status.NS;
            return _CmdStatus;
        }

    }
}
