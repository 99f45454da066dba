/*
 * Sends a Scan_Rpt_Error ping with the error Not_Enough_Info, naming the scan, the command and the
 * commands that failed. The constructor calls Send itself, so SendPing only needs to construct it.
 */
using System;
using System.Collections.Generic;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    internal class ScanRptError : Ping
    {
        public static void SendPing(String scanId, String cmdGuid, List<String> errorList)
        {
            new ScanRptError(scanId, cmdGuid, errorList);
        }

        internal ScanRptError(String scanId, String cmdGuid, List<String> errorList)
        {
            Module = "Scan_Rpt_Error";
            Error = "Not_Enough_Info";
            ParameterList.Add(new Parameter("Error", "Not_Enough_Info"));
            ParameterList.Add(new Parameter("Scan_Id", scanId));
            ParameterList.Add(new Parameter("Cmd_Guid", cmdGuid));
            // The error list is passed to SdConvert.FromList with a comma as the separator.
            ParameterList.Add(new Parameter("Error_Cmds", SdConvert.FromList(errorList, ",")));
            Send();
        }
    }
}
