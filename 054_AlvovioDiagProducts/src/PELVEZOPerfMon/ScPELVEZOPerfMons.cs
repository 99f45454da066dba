/*
 * Runs a list of perfmon collection commands, filled as XAML content through Commands, in order
 * and reports one status for the whole set. Each child's Collect receives this collector. The
 * child's status then replaces the running status, while an exception is logged and the loop moves
 * on.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Markup;

namespace Alvovio.Diag.Products.PELVEZOPerfMon
{
    [ContentProperty("Commands")]
    public class ScPELVEZOPerfMons : Collector
    {
        public List<ScPELVEZOPerfMon> Commands { get; private set; }

        protected override bool AddNameToSource   { get { return true; } }

        Tables.SdCmdTbl.Status _CmdStatus = Tables.SdCmdTbl.Status.InProcess;

        public ScPELVEZOPerfMons()
        {
            Commands = new List<ScPELVEZOPerfMon>();
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public override Tables.SdCmdTbl.Status Run()
        {
            // The result is the status of the last child that did not throw. If the status is
            // still InProcess at the end, including with an empty list, it becomes Completed.
            foreach (ScPELVEZOPerfMon c in Commands)
            {
                try
                {
                    c.Collect(this);
                    _CmdStatus = c._CmdStatus;
                }
                catch (Exception ex)
                {
                    Log(new CmdLogEntry(new ObjectName(this),
                        Tables.SdCmdLogTbl.EntryType.Error,
                        "Exception Caught: " + ex.ToString()));
                }
            }
            if (_CmdStatus == Tables.SdCmdTbl.Status.InProcess)
            {
                _CmdStatus = Tables.SdCmdTbl.Status.Completed;
            }
            return _CmdStatus;
        }
    }
}
