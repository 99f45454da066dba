/*
 * Checks whether an MSI patch whose name contains "339930" is installed, but only when both the
 * BE_MS and BE_RA products are installed at a version string containing "13.0.2896". Otherwise Run
 * sets Status to NotApplicable and adds no test. CheckHotfix searches the patch table with a LIKE
 * pattern and adds an Ok or Error test. It turns any other exception into an InternalError test, a
 * log entry and a command status of Error.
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
    public class RHC_Hotfix339930 : Reporter
    {
        private string RptGuid = "RHC_Hotfix339930";

        private string RptInternalError = "RHC_Hotfix339930_InternalError_LT";

        protected override bool AddNameToSource { get { return true;} }

        public override string ShortName { get { return "BE_MS"; } }

        public override Database.ProdScan.CategoryType Category
        {
            get { return Database.ProdScan.CategoryType.RogueHunter; }
        }

        public override string Overview
        {
            get { return "RHC_Hotfix339930_OV_LT"; }
        }

        public override String Problem
        {
            get { return String.Empty; }
        }

        public override List<RptKb> RptKbList 
        {
            get
            {
                ObjectName overviewForName = new ObjectName(this, ShortName);
                return new List<RptKb>
                {
                     new RptKb("RHC_Hotfix339930_KBTitle_LT",                          overviewForName, 0, "RHC_Hotfix339930_KBPurpose_LT",                          "TECH78520")            
                };
            }
        }

        public RHC_Hotfix339930()
        {
            RptTitleList.AddRange(new RptTitle[]
            {
                new RptTitle(SdRptTbl.StatusType.Ok, "RHC_Hotfix339930Final_PASS_LT"),
                new RptTitle(SdRptTbl.StatusType.Warn, "RHC_Hotfix339930Final_FAIL_LT"),
                new RptTitle(SdRptTbl.StatusType.Error, "RHC_Hotfix339930Final_FAIL_LT"),
                new RptTitle(SdRptTbl.StatusType.Unknown, "RHC_Hotfix339930_Title_LT")
            });
        }

        public override Tables.SdCmdTbl.Status Run()
        {
            // Stays Ok when the report is not applicable, so that path returns command status Ok.
            SdRptTbl.StatusType retStatus = SdRptTbl.StatusType.Ok;

            // Both products must be installed; if either is missing, the report is not applicable
            // and the version check is skipped, so GetVersion is only called for installed
            // products.
            if (!SdProd.IsInstalled(Db, "BE_MS") || !SdProd.IsInstalled(Db, "BE_RA"))
            {
                Status = SdRptTbl.StatusType.NotApplicable;
            }
            else
            {
                // Substring match, so any version text containing "13.0.2896", for example
                // "13.0.2896.0", qualifies for both products.
                if (!SdProd.GetVersion(Db, "BE_MS").Contains("13.0.2896") || !SdProd.GetVersion(Db, "BE_RA").Contains("13.0.2896"))
                {
                    Status = SdRptTbl.StatusType.NotApplicable;
                }
            }

            // If neither branch above set NotApplicable, Status keeps whatever value it already
            // had, and any value other than NotApplicable runs the check.
            if (Status != SdRptTbl.StatusType.NotApplicable)
            {
                retStatus = CheckHotfix();
            }

            if (retStatus != SdRptTbl.StatusType.InternalError)
            {
                return Tables.SdCmdTbl.Status.Ok;
            }
            return Tables.SdCmdTbl.Status.Error;
        }

        internal SdRptTbl.StatusType CheckHotfix()
        {
            SdRptTbl.StatusType retStatus = SdRptTbl.StatusType.Ok;
            try
            {
                SqlWhere w = new SqlWhere();
                // The pattern "%339930%" matches the number anywhere in the patch name.
                w.And(Tables.MsiPatchTbl.PatchName_LTH, SqlWhere.Operator.Like, "%" + "339930" + "%");
                string patchName = string.Empty;

                // A failed lookup, including a null result whose PatchName access throws, leaves
                // patchName empty. That falls through to the Error test rather than InternalError.
                try
                {
                    patchName = MsiPatch.Lookup(Db, w).PatchName;
                }
                catch
                {
                }

                // Re-checks the returned name; an empty name fails the check.
                if (patchName.ToLower().Contains("339930"))
                {
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.Ok, "RHC_Hotfix339930_OK_LT"));
                }
                else
                {
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.Error, "RHC_Hotfix339930_ERR_LT"));
                }
            }
            catch (Exception ex)
            {
                // Only exceptions outside the inner lookup reach here, for example one raised by
                // AddTest. The log entry carries both the message and the full exception text.
                retStatus = SdRptTbl.StatusType.InternalError;
                AddTest(new RptTestSingleCol(RptGuid, retStatus, RptInternalError));
                Log(new Tables.CmdLogEntry(new ObjectName(), Tables.SdCmdLogTbl.EntryType.ProgramFailure, "Exception in CheckHotfix " + ex.Message + "\n" + ex.ToString()));
            }

            return retStatus;
        }
    }
}
