/*
 * Checks, only on the operating systems in OsList, whether at least one of four hotfixes is
 * installed. RunTest looks up the system record and counts OsList entries equal to its OS type. If
 * any match, it runs CheckHotFixes and adds the created result to the reporter; on other systems
 * nothing is reported. CheckHotFixes relies on the earlier OS update command having run and reads
 * its records through IsKbInstalled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class AutoRunHotFixes : TestResultEx
    {
        public int Query { get; private set; }
        internal static List<SdOs.OsType> OsList = new List<SdOs.OsType>() { 
            SdOs.OsType.Vista, 
            SdOs.OsType.Vista_SP1,
            SdOs.OsType.Vista_SP2, 
            SdOs.OsType.Vista_SP3,
            SdOs.OsType.Win7, 
            SdOs.OsType.Win7_SP1,
            SdOs.OsType.Server2008_R2, 
            SdOs.OsType.Server2008_R2_SP1
        };
        private SdSystem _SdSystem;
        private Reporter _Reporter;

        public override string ShortName { get { return "EPClient"; } }
        private TestsSingleCol _Tests = new TestsSingleCol(true);

        public AutoRunHotFixes(Reporter report)
        {
            _Reporter = report;
            Tests = _Tests;
        }

        public void RunTest()
        {
            _SdSystem = SdSystem.Lookup(_Reporter.Db, App.Current.ExecutionDir);
            // Query holds the match count, so it is 0 for an unlisted OS and at least 1 otherwise.
            Query = OsList.Where(os => _SdSystem.OsType.Equals(os)).Count();
            if (Query > 0)
            {
                CheckHotFixes();
                _Reporter.AddTest(Create());
            }
        }

        private void CheckHotFixes()
        {
            if (!SdCmd.WasRunOk(_Reporter.Db, "Alvovio.Diag.Os.ScMsiOsUpdates"))
            {
                Status = SdRptTbl.StatusType.NoData_LT;
                Result = "UnableToDetermineHotFix_LT";
            }
            else
            {
                // Run HotFix checks
                string[] kbs = new string[] { "KB971029", "KB967715", "KB953252", "KB950582" };
                // Starts pessimistic and names the first KB, so the result stays Incorrect unless
                // the loop finds any one of the four installed; the first installed KB in array
                // order is the one named.
                Status = SdRptTbl.StatusType.Incorrect_LT;
                Result = LtString.Format("AutoRunHotFixes_HotFixKB971029NotInstalled_LT", kbs[0]);
                foreach (string kb in kbs)
                {
                    if (IsKbInstalled(kb))
                    {
                        Status = SdRptTbl.StatusType.Correct_LT;
                        Result = LtString.Format("AutoRunHotFixes_HotFixInstalled_LT", kb);
                        break;
                    }
                }
            }
        }

        private bool IsKbInstalled(string kb)
        {
            int queryResult = MSIOsUpdates.LookupList(_Reporter.Db).Where(update => update.PatchID.Equals(kb)).Count();
            // Requires at least one matching record. If the same KB appears twice, this returns
            // true.
            return queryResult >= 1;
        }
    }
}
