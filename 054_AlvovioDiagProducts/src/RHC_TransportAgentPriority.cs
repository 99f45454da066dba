/*
 * Checks the priority of two PELVEZO transport agents using rows gathered under the
 * TransportAgentFL command. Run stops with an unsupported-version status when
 * MsftExchange.GetExchangeType reports a type below E12. Otherwise, CheckPriority runs for each
 * agent name and adds one test row per agent. Title maps Error, Ok and any other status to three
 * keys.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

using Status = Alvovio.Diag.Tables.SdCmdTbl.Status;
namespace Alvovio.Diag.Products
{
    public class RHC_TransportAgentPriority: Reporter
    {
        string _Problem = string.Empty;

        public override string ShortName
        {
            get { return "PELVEZO"; }
        }

        public override CategoryType Category
        {
            get { return CategoryType.CategoryAccessPermission; }
        }

        public override string Overview
        {
            get
            {
                return "PELVEZO_TAP_Overview_LT";
            }
        }

        public override string Problem
        {
            get { return _Problem; }
        }

        public override string Title
        {
            get
            {
                // Any status other than Error or Ok falls through to the no-data title.
                if (Status == RptTbl.StatusType.Error)
                {
                    return "PELVEZO_TAP_TitleErr_LT";
                }
                else if (Status == RptTbl.StatusType.Ok)
                {
                    return "PELVEZO_TAP_Title_LT";
                }
                else
                {
                    return "PELVEZO_TAP_TitleNoData_LT";
                }
            }
        }

        public override string TitleForReporting
        {
            get { return "Check that the transport agent priority is set correctly"; }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                return new List<RptKb>() {
                    NewKb("PELVEZO_TAP_KBTitle_LT", 0, "", "TECH95584")};
            }
        }

        public override Status Run()
        {
            MsftExchange.ExchangeVersionType exchangeType = MsftExchange.GetExchangeType(Db);
            // Relies on enum order: types that compare below E12 end the run before any test row
            // is added.
            if (exchangeType < MsftExchange.ExchangeVersionType.E12)
                return (SdCmdTbl.Status.Enum_Incomplete_UnsupportedVersion);

            CheckPriority("PELVEZORoutingAgent");
            CheckPriority("SMSMSESMTPAgent");

            return SdCmdTbl.Status.Completed;
        }

        private void CheckPriority(string agentName)
        {
            try
            {
                // Find the INodeNumber for the PELVEZO Agent
                var msExchangeTable = new Sql(Db, MSExchangeTbl.ToString());
                // The rows are key/value pairs grouped by node number. This query finds the node
                // whose Identity equals the agent name, and the next query reads the Priority pair
                // from that same node.
                msExchangeTable.AddFields(MSExchangeTbl.iNodeNumber_LTH);
                msExchangeTable.Where = new SqlWhere();
                msExchangeTable.Where.And(MSExchangeTbl.sCmdName_LTH, SqlWhere.Operator.Equal, "TransportAgentFL");
                msExchangeTable.Where.And(MSExchangeTbl.sKey_LTH, SqlWhere.Operator.Equal, "Identity");
                msExchangeTable.Where.And(MSExchangeTbl.sValue_LTH, SqlWhere.Operator.Equal, agentName);
                int inodeNumber = msExchangeTable.ExecuteScalar<int>();

                // Select the priority for the inode number.
                var sql = new Sql(Db, MSExchangeTbl.ToString());
                sql.AddFields(MSExchangeTbl.sValue_LTH);
                sql.Where = new SqlWhere();
                sql.Where.And(MSExchangeTbl.sCmdName_LTH, SqlWhere.Operator.Equal, "TransportAgentFL");
                // Filtering on the node number keeps another agent's Priority row from being read.
                sql.Where.And(MSExchangeTbl.iNodeNumber_LTH, SqlWhere.Operator.Equal, inodeNumber);
                sql.Where.And(MSExchangeTbl.sKey_LTH, SqlWhere.Operator.Equal, "Priority");
                int priority = sql.ExecuteScalar<int>();
                // Priorities of 6 and above are reported as Error, and lower ones as Info. For
                // example, 5 gives Info and 6 gives Error, and both messages carry the agent name
                // and the number as arguments.
                if(priority >= 6)
                    AddTest(new RptTestSingleCol(agentName, RptTbl.StatusType.Error,
                                                String.Format("| PELVEZO_TAP_LowerTest_LT|{0}|{1}|", agentName, priority)));
                else
                    AddTest(new RptTestSingleCol(agentName, RptTbl.StatusType.Info,
                                                String.Format("| PELVEZO_TAP_HigherTest_LT|{0}|{1}|", agentName, priority)));

            }
            catch (Exception)
            {
                // An exception from either query ends here, so an agent that cannot be read gets
                // an Info not-found row rather than an error. Run still checks the second agent
                // afterwards.
                AddTest(new RptTestSingleCol(agentName, RptTbl.StatusType.Info,
                                                String.Format("| PELVEZO_TAP_NotFound_LT|{0}|", agentName)));
            }

        }
    }
}
