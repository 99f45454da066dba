/*
 * Checks that the Backup Exec database schema version recorded in the registry appears in the
 * database's version table. Run calls CheckBEDBSchema, which reads the server key's DBVersion
 * value and scans every BEDB_Version record. It adds one single-column test: OK on a match, Fail
 * if none matches, or Alert with an internal-error text if any step throws. Only the Alert outcome
 * makes Run return PassedWarning.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using StatusType = Alvovio.Diag.Tables.SdRptTbl.StatusType;
using HCT = Alvovio.Diag.Tables.SdRptTbl;

using static Alvovio.Diag.Tables.SdCmdTbl.Status;
namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Reporter for the install category that shares the BE_MS short name with the other Backup
    /// Exec checks.
    /// </summary>
    public class RHC_BEDBSchema : Reporter
    {
        /// <summary>
        /// Provides source specification information.
        /// </summary>
        protected override bool AddNameToSource { get { return true; } }
        /// <summary>
        /// Provides source specification for each test.
        /// </summary>
        public override string ShortName
        {
            get { return "BE_MS"; }
        }

        /// <summary>
        /// Category for the report.
        /// </summary>
        public override Diag.Database.ProdScan.CategoryType Category
        {
            get { return Diag.Database.ProdScan.CategoryType.Install; }
        }

        /// <summary>
        /// An overview of the information returned in the report.
        /// </summary>
        public override string Overview
        {
            get { return "RHC_BEDBSchema_OV_LT"; }
        }
        /// <summary>
        /// The information that results from the diagnostic report
        /// successfully indentifying a problem; report with 'Fail' status.
        /// </summary>
        public override string Problem
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// String keys for the report GUID, its result texts and its title.
        /// </summary>
        string RptGuid = "RHC_BEDBSchema";
        string RptOK = "RHC_BEDBSchema_OK_LT";
        string RptError = "RHC_BEDBSchema_Error_LT";
        string RptInternalError = "RHC_BEDBSchema_InternalError_LT";
        string _Title = "RHC_BEDBSchema_Title_LT";

        /// <summary>
        /// Returns Report Title.
        /// </summary>
        public override string Title { get { return _Title; } }
        
        /// <summary>
        /// Returns the KB list when TechSpec is tied to the Report.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName ObjName = new ObjectName(this, ShortName);
                return new List<RptKb>(new RptKb[]{new RptKb("RHC_BEDBSchema_KBTitle_LT", ObjName,
                                0, "RHC_BEDBSchema_KBPurpose_LT", "TECH128052")});
            }
        }
        public override SdCmdTbl.Status Run()
        {
            SdRptTbl.StatusType result = StatusType.OK;

            // Fail and OK both return Passed; the Fail is carried by the test that CheckBEDBSchema
            // adds.
            result = CheckBEDBSchema();
            return (result == StatusType.Alert) ? PassedWarning : Passed;
        }

        /// <summary>
        /// Adds exactly one test on every path and returns the status it gave that test.
        /// </summary>
        internal HCT.StatusType CheckBEDBSchema()
        {
            HCT.StatusType rsltStatus = HCT.StatusType.OK;
            try
            {
                // Get Version in BESERVER Key
                StRegValue serverVer = StRegValue.LookupByPath(this.Db, @"HKLM\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Server",
                                                               "DBVersion", SystemView.Native);
                // Any exception while looking up or reading this value is caught below and
                // reported as Alert.
                string verData = serverVer.Value;
                bool bIsSchemaReg = false;

                //Get database BE_Version record with vName == BESERVER
                List<BEDB_Version> BEDBVersionRecords = new List<BEDB_Version>(BEDB_Version.LookupList(this.Db));
                // The loop does not stop at the first match, so bIsSchemaReg ends true if any
                // record matches.
                foreach (BEDB_Version record in BEDBVersionRecords)
                {
                    string vName = record.vName;
                    string vNotes = record.vNotes;

                    // The name test ignores case ("BEServer" qualifies), but the version
                    // comparison is exact and case-sensitive. A record with an empty name is
                    // skipped.
                    if ((!string.IsNullOrEmpty(vName)) &&
                        (vName.ToLower().Contains("beserver")) &&
                        (verData==vNotes))
                    {
                        bIsSchemaReg = true;
                    }

                }
                if(bIsSchemaReg)
                {
                    rsltStatus = HCT.StatusType.OK;
                    AddTest(new RptTestSingleCol(RptGuid, rsltStatus, RptOK));
                }
                else
                {
                    rsltStatus = HCT.StatusType.Fail;
                    AddTest(new RptTestSingleCol(RptGuid, rsltStatus, RptError));
                }
            }
            catch (Exception ex)
            {
                // The full exception is logged, and the test shows only the internal-error key.
                rsltStatus = StatusType.Alert;
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.ToString()));
                AddTest(new RptTestSingleCol(RptGuid, rsltStatus, RptInternalError));
            }
            return rsltStatus;
        }
    }
}
