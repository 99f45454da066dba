/*
 * Stores the environment variables in the OsVar table and derives a network classification from
 * them. OnPreCollect fills the cached list once through GetLinuxVariables. Run then writes one row
 * per variable inside a single transaction and maps each scope to OsVarTbl.VarType. It also takes
 * the process-scope USERDNSDOMAIN value, matched on the name case-insensitively, to set
 * OsInfo.Current.SyvenorNetwork. If OnPreCollect did not run or failed, Run writes no rows and
 * still sets the network to external.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

using Alvovio.Diag.Os.Linux;
using System.Collections.Generic;
using System;

namespace Alvovio.Help.DC
{
    public class OsLinuxEnvironment : MultiThreadCollector
    {
        #region Fields

        private List<GetLinuxVariables.LinuxVarInfo> list;

        #endregion

        #region Abstract Methods

        public override void OnPreCollect()
        {
            if (list == null)
            {
                try
                {
                    // Any failure while reading variables is swallowed and leaves the list null,
                    // which Run treats as no variables.
                    new GetLinuxVariables().Run(out list);
                }
                catch (Exception)
                {
                }
            }
        }

        public override SdCmdTbl.Status Run()
        {
            // One OsVar object is reused for every row: Name, Value and VarType are overwritten
            // before each Write, and a scope outside the three cases keeps the previous row's
            // VarType.
            var tbl = new OsVar
            {
                SystemView = SystemView.Files
            };

            Sql.TransactionBegin(Db);

            string info = "";

            foreach (var item in list ?? new List<GetLinuxVariables.LinuxVarInfo>())
            {
                tbl.Name = item.Name;
                tbl.Value = item.Value;

                switch (item.Type)
                {
                    case System.EnvironmentVariableTarget.Machine:
                        tbl.VarType = OsVarTbl.VarType.System;
                        break;

                    case System.EnvironmentVariableTarget.Process:
                        tbl.VarType = OsVarTbl.VarType.Process;
                        if (item.Name.Equals("USERDNSDOMAIN", StringComparison.OrdinalIgnoreCase))
                        {
                            info = item.Value;
                        }
                        break;

                    case System.EnvironmentVariableTarget.User:
                        tbl.VarType = OsVarTbl.VarType.User;
                        break;
                }

                tbl.Write(Db);
            }

            SetSyvenorNetwork(info);

            Sql.TransactionEnd(Db);
            
            // return the SdCmdTbl status...
            return SdCmdTbl.Status.OK;
        }

        private void SetSyvenorNetwork(string info)
        {
            string _SyvenorNetwork = "external";
            // A lower-cased substring test, so a domain such as 'HQ.CORP-A.EXAMPLE' gives
            // internal, while an empty string, when no USERDNSDOMAIN was seen, gives external.
            string tempinfo = info.ToLower();
            if (tempinfo.Contains("corp-a.example") || tempinfo.Contains("corp-b.example"))
            {
                _SyvenorNetwork = "internal";
            }

            OsInfo.Current.SyvenorNetwork = _SyvenorNetwork;
        }

        #endregion

        #region Properties

        #endregion
    }
}
