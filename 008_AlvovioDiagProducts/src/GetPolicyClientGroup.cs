/*
 * Reads the client's group name from the registry key named by the local variable
 * EPClient.Sylink.PrimaryRegPath, using the 64-bit view, and stores it as
 * EPClient.Policy.ClientGroup. CurrentGroup is used first and PreferredGroup only when
 * CurrentGroup is empty. An empty string is stored when both are empty.
 */
using System;
using System.Xml.XPath;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// 
    /// reads the registry for the client group in which the client
    /// is currently assigned.
    /// 
    public class GetPolicyClientGroup : DataFormatter
    {
        /// 
        /// main method used to run
        /// 
        /// status
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status status = SdCmdTbl.Status.Unknown;
            DbVar dbVar = new DbVar(Db);
            string returnValue = string.Empty;
            try
            {
                StRegValue currentGroup = StRegValue.LookupByPath(Db,
                    SdVar.Get<string>(Db, "EPClient.Sylink.PrimaryRegPath",
                    SdVarTbl.VarType.Local), "CurrentGroup", SystemView.Forced64BitView);
                // Only an exactly empty CurrentGroup triggers the fallback; the key path is looked
                // up again for the second read.
                if (currentGroup.Value != string.Empty)
                {
                    returnValue = currentGroup.Value;
                }
                else
                {
                    StRegValue preferredGroup = StRegValue.LookupByPath(Db,
                        SdVar.Get<string>(Db, "EPClient.Sylink.PrimaryRegPath",
                        SdVarTbl.VarType.Local), "PreferredGroup", SystemView.Forced64BitView);
                    if (preferredGroup.Value != string.Empty)
                    {
                        returnValue = preferredGroup.Value;
                    }
                }
                dbVar.Set<string>("EPClient.Policy.ClientGroup", returnValue, this.Source);
                status = SdCmdTbl.Status.Success;
            }
            catch (Exception)
            {
                // A failed registry or variable lookup sets no variable, only the Exception
                // status.
                status = SdCmdTbl.Status.Exception;
            }
            return status;
        }
    }
}
