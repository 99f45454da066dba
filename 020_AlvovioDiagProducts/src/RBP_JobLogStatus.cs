/*
 * Reports a logging level by reading the "Log Level" value under the registry Logging key in the
 * logged-on-user view and adding one test row for it. Run wraps this single check in a database
 * transaction and always returns Success, so the finding is carried only by the test row and the
 * report status. Title picks its text key from that status.
 */
using System.Collections.Generic;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database.ProdScan;

namespace Alvovio.Diag.Products
{
    public class RBP_JobLogStatus : Reporter
    {
        const string SYVENOR_REGKEY_BEDBUG = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Backup Exec For Windows\\Backup Exec\\Engine\\Logging";

        protected override bool AddNameToSource
        {
            get { return true; }
        }

        public override string ShortName
        {
            get { return "BE_MS"; }
        }

        public override CategoryType Category
        {
            get { return Alvovio.Diag.Database.ProdScan.CategoryType.BackupandRestore; }
        }

        public override string Overview
        {
            get { return "RBP_JobLogStatus_OV_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override string Title
        {
            get
            {
                // Fail maps to the error title and Warn to the warning title; every other status,
                // Pass included, shows the OK title.
                if (Status == SdRptTbl.StatusType.Fail)
                {
                    return "RBP_JobLogStatusTitleErr_LT";
                }
                else if (Status == SdRptTbl.StatusType.Warn)
                {
                    return "RBP_JobLogStatusTitleWrn_LT";
                }
                return "RBP_JobLogStatusTitleOk_LT";
            }
        }

        #region Report Creation
        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName src = new ObjectName(this, ShortName);
                return new List<RptKb>() { 
					new RptKb("RBP_JobLogStatus_KBTitle_LT",src, 0, "","TECH128049")
				};
            }
        }
        #endregion

        public override SdCmdTbl.Status Run()
        {
            // The registry lookup and the test insert run inside one transaction on Db.
            Sql.TransactionBegin(Db);
            TestJobLogLevel();
            Sql.TransactionEnd(Db);

            return Alvovio.Diag.Tables.SdCmdTbl.Status.Success;
        }

        void TestJobLogLevel()
        {          
            // A value of 1 passes, and 2 and 3 warn with separate messages. Anything else, such as
            // 0 or 4, fails. Each branch adds exactly one test under the same id.
            StRegValue RegVal = StRegValue.LookupByPath(Db, new RegPath(SYVENOR_REGKEY_BEDBUG), "Log Level", SystemView.Logged_On_User);
            
            if (RegVal.IntValue == 1 )
            {
                AddTest(new RptTestSingleCol("JobLogLevelStatus", SdRptTbl.StatusType.Pass, "RBP_JobLogStatusTest1_LT"));
                return;
            }
            
            if (RegVal.IntValue == 2 )
            {
                AddTest(new RptTestSingleCol("JobLogLevelStatus", SdRptTbl.StatusType.Warn, "RBP_JobLogStatusTest2_LT"));
                return;
            }

            if (RegVal.IntValue == 3 )
            {
                AddTest(new RptTestSingleCol("JobLogLevelStatus", SdRptTbl.StatusType.Warn, "RBP_JobLogStatusTest3_LT"));
                return;
            }
            
            AddTest(new RptTestSingleCol("JobLogLevelStatus", SdRptTbl.StatusType.Fail, "RBP_JobLogStatusTest4_LT"));
        }          
    }
}
