/*
 * Checks four registry values that turn on debug or NDMP logging and adds one test per value, so
 * each run that completes adds exactly four tests. Run wraps the four checks in one database
 * transaction. Each check reads its value from the default registry view through
 * StRegValue.LookupByPath and maps the integer to an Error, Warn or Ok result. All four tests
 * share the id "DebugLogStatus". Both the report name and the short name come from ForProduct.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Database = Alvovio.Help.Database;

namespace Alvovio.Diag.Products
{
    public class RHC_DebuggingStatus : Reporter
    {
        /// <summary>
        /// Key read by the first three checks; CreateDebugLog and both NDMP level values live under
        /// it.
        /// </summary>
        private const string SYVENOR_REGKEY_BEDBUG = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Logging";
        private const string SYVENOR_REVAL_BE_CREATEDBGLOG = "CreateDebugLog";
        private const string SYVENOR_REVAL_BERANT_NDMP_LEVEL = "RANT NDMP Debug Level";
        private const string SYVENOR_REVAL_BENGINE_NDMP_LEVEL = "Engine NDMP Debug Level";
        private const string SYVENOR_REGKEY_BMSDKDBG = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Debug";
        private const string SYVENOR_REGVAL_BEMSDKLog = "BEMSDKLog";

        protected override bool AddNameToSource { get { return true; } }

        public override string ShortName { get { return ForProduct; } }

        public override Database.ProdScan.CategoryType Category
        {
            get { return Database.ProdScan.CategoryType.RogueHunter; }
        }

        public override string Overview
        {
            get { return "RHC_DebuggingStatus_OV_LT"; }
        }

        public override String Problem
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Only Ok gets the OK title; Warn, Error and any other status all use the error title.
        /// </summary>
        public override String Title
        {
            get
            {
                if (Status == Tables.SdRptTbl.StatusType.Ok)
                {
                    return "RHC_DebuggingStatusOk_LT";
                }
                else
                {
                    return "RHC_DebuggingStatusErr_LT";
                }
            }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName overviewForName = new ObjectName(this, ShortName);
                return new List<RptKb>
                {
                    new RptKb("RHC_DebuggingStatus_KBTitle_LT", overviewForName, 0, "", "TECH128046")
                };
            }
        }

        public override void InitReport()
        {
            base.InitReport();
            // Assigned after base.InitReport, so ForProduct is the Name left in place.
            Name = ForProduct; 

        }

        /// <summary>
        /// The call order sets the order of the four tests. The command status is Ok whenever the
        /// calls return; the findings are carried only by the added tests.
        /// </summary>
        public override Tables.SdCmdTbl.Status Run()
        {
            Sql.TransactionBegin(Db);
            TestDebugLoggging();
            TestNDMPLoggging();
            TestJobLevelLoggging();
            TestServerDebugLoggging();
            Sql.TransactionEnd(Db);
            return Tables.SdCmdTbl.Status.Ok;
        }

        private void TestDebugLoggging()
        {
            RegPath RegKeyPath = new RegPath(SYVENOR_REGKEY_BEDBUG);

            StRegValue szRegValue = StRegValue.LookupByPath(Db, RegKeyPath, SYVENOR_REVAL_BE_CREATEDBGLOG, SystemView.Default);

            // A missing value, or any value other than 1, counts as logging off; IsPresent is
            // checked before IntValue is read.
            if (StRegValue.IsPresent(szRegValue) && szRegValue.IntValue == 1)
            {
                // The Error and Ok messages share the same key field and differ only in the final
                // "not " segment after the second pipe.
                AddTest(new RptTestSingleCol("DebugLogStatus", Tables.SdRptTbl.StatusType.Error, "| RHC_DebuggingStatus_Debug_LT| "));
                return;
            }
            else
            {
                AddTest(new RptTestSingleCol("DebugLogStatus", Tables.SdRptTbl.StatusType.Ok, "| RHC_DebuggingStatus_Debug_LT|not "));
                return;
            }
        }

        /// <summary>
        /// NDMP levels 1 and 2 map to distinct Warn messages; an absent value, 0, or any other
        /// level reports Ok. No level here produces Error.
        /// </summary>
        private void TestNDMPLoggging()
        {
            RegPath RegKeyPath = new RegPath(SYVENOR_REGKEY_BEDBUG);

            StRegValue szRegValue = StRegValue.LookupByPath(Db, RegKeyPath, SYVENOR_REVAL_BERANT_NDMP_LEVEL, SystemView.Default);

            if (StRegValue.IsPresent(szRegValue) && szRegValue.IntValue == 1)
            {
                AddTest(new RptTestSingleCol("DebugLogStatus", Tables.SdRptTbl.StatusType.Warn, "RHC_DebuggingStatus_NDMPDebug1_LT"));
                return;
            }
            else if (StRegValue.IsPresent(szRegValue) && szRegValue.IntValue == 2)
            {
                AddTest(new RptTestSingleCol("DebugLogStatus", Tables.SdRptTbl.StatusType.Warn, "RHC_DebuggingStatus_NDMPDebug2_LT"));
                return;
            }
            else
            {
                AddTest(new RptTestSingleCol("DebugLogStatus", Tables.SdRptTbl.StatusType.Ok, "RHC_DebuggingStatus_NDMPDebug3_LT"));
                return;
            }
        }

        /// <summary>
        /// Same mapping as TestNDMPLoggging, applied to the engine NDMP level under the same key.
        /// </summary>
        private void TestJobLevelLoggging()
        {
            RegPath RegKeyPath = new RegPath(SYVENOR_REGKEY_BEDBUG);

            StRegValue szRegValue = StRegValue.LookupByPath(Db, RegKeyPath, SYVENOR_REVAL_BENGINE_NDMP_LEVEL, SystemView.Default);

            if (StRegValue.IsPresent(szRegValue) && szRegValue.IntValue == 1)
            {
                AddTest(new RptTestSingleCol("DebugLogStatus", Tables.SdRptTbl.StatusType.Warn, "RHC_DebuggingStatus_EngineNDMPDebug1_LT"));
                return;
            }
            else if (StRegValue.IsPresent(szRegValue) && szRegValue.IntValue == 2)
            {
                AddTest(new RptTestSingleCol("DebugLogStatus", Tables.SdRptTbl.StatusType.Warn, "RHC_DebuggingStatus_EngineNDMPDebug2_LT"));
                return;
            }
            else
            {
                AddTest(new RptTestSingleCol("DebugLogStatus", Tables.SdRptTbl.StatusType.Ok, "RHC_DebuggingStatus_EngineNDMPDebug3_LT"));
                return;
            }
        }

        /// <summary>
        /// Reads BEMSDKLog under a different key. As with CreateDebugLog, a value of 1 is an Error
        /// and anything else is Ok.
        /// </summary>
        private void TestServerDebugLoggging()
        {
            RegPath RegKeyPath = new RegPath(SYVENOR_REGKEY_BMSDKDBG);

            StRegValue szRegValue = StRegValue.LookupByPath(Db, RegKeyPath, SYVENOR_REGVAL_BEMSDKLog, SystemView.Default);

            if (StRegValue.IsPresent(szRegValue) && szRegValue.IntValue == 1)
            {
                AddTest(new RptTestSingleCol("DebugLogStatus", Tables.SdRptTbl.StatusType.Error, "| RHC_DebuggingStatus_ServerDebug_LT| "));
                return;
            }
            else
            {
                AddTest(new RptTestSingleCol("DebugLogStatus", Tables.SdRptTbl.StatusType.Ok, "| RHC_DebuggingStatus_ServerDebug_LT|not "));
                return;
            }
        }
    }
}
