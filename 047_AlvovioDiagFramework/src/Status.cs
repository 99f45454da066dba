/*
 * Defines three ping types that report status. RptStatus reports a report's result, ScanCmdError
 * reports a failed script command, and TestStatus reports one tested item and its value. Each sets
 * a module name, puts the status name in Error and places its details in ParameterList. RptStatus
 * and TestStatus send from their constructors and add the current scan guid from ScriptEngine.
 * ScanCmdError takes the scan guid as an argument, and its SendPing methods send it after
 * construction.
 */
using System;
using System.Xml.Serialization;

using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    public class RptStatus : Ping
    {
        public static void SendPing( SdRptTbl.StatusType status, string productShortName, string rptGuid)
        {
            new RptStatus(status, productShortName, rptGuid);
        }

        internal RptStatus(SdRptTbl.StatusType status, string productShortName, string rptGuid)
        {
            Module = "Report_Status";
            // Error carries the enum name as text: StatusType.Info gives "Info".
            Error = status.ToString();
            ParameterList.Add(new Parameter("Product_Name", productShortName));
            ParameterList.Add(new Parameter("Rpt_Guid", rptGuid));
            ParameterList.Add(new Parameter("Scan_Id", ScriptEngine.Current.ScanGuid));
            Send();
        }
    }

    internal class ScanCmdError : Ping
    {
        public static void SendPing(SdCmdTbl.Status status, string scanGuid, string errorId, string source, string errorStr, string product = null)
        {
            // This constructor does not send, so Send is called on the new object here.
            new ScanCmdError(status, scanGuid, errorId, source, errorStr, product).Send();
        }

        public static void SendPing(SdCmdTbl.Status status, string scanGuid, string errorId, string source, Exception ex, string product = null)
        {
            new ScanCmdError(status, scanGuid, errorId, source, ex, product).Send();
        }

        internal ScanCmdError(SdCmdTbl.Status status, string scanGuid, string errorId, string source, string errorStr, string product)
        {
            Module = "Scan_Cmd_Error";
            Error = status.ToString();
            ParameterList.Add(new Parameter("Scan_Id", scanGuid));
            ParameterList.Add(new Parameter("Error_Id", errorId));
            ParameterList.Add(new Parameter("Source", source));
            ParameterList.Add(new Parameter("ErrorStr", errorStr));
            ParameterList.Add(new Parameter("ForProduct", product));
        }

        /// <summary>
        /// ErrorStr gets ex.ToString(), and the block below adds Md5 and Title values built from
        /// the stack trace.
        /// </summary>
        internal ScanCmdError(SdCmdTbl.Status status, string scanGuid, string errorId, string source, Exception ex, string product)
            : this(status, scanGuid, errorId, source, ex.ToString(), product)
        {
            try
            {
                var lines = ex.StackTrace.Split(new[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // The title is the type name, a space, the product, then the first non-empty stack
                // line with no space before it, passed to Limit with 200. A null product adds
                // nothing to the title.
                var title = (String.Format("{0} {1}{2}", ex.GetType().Name, product, lines[0])).Limit(200);
                var txt = title + ex.StackTrace;
                // The hash covers the title plus the full stack trace, so the same exception
                // thrown from the same place gives the same Md5.
                ParameterList.Add(new Parameter("Md5", new SdMd5().ComputeHash(txt)));
                ParameterList.Add(new Parameter("Title", title));
            }
            catch
            {
            }
        }
    }


    public class TestStatus : Ping
    {
        public static void SendPing( SdRptTbl.StatusType status, string productShortName, string item, string value)
        {
            new TestStatus(status, productShortName, item, value);
        }

        internal TestStatus(SdRptTbl.StatusType status, string productShortName, string item, string value)
        {
            Module = "Test_Status";
            Error = status.ToString();
            ParameterList.Add(new Parameter("Product_Name", productShortName));
            ParameterList.Add(new Parameter("Item", item));
            ParameterList.Add(new Parameter("Value", value));
            ParameterList.Add(new Parameter("Scan_Id", ScriptEngine.Current.ScanGuid));
            Send();
        }
    }
}
