/*
 * Compares the Backup Exec data partition ID and GUID in the registry, together with the machine
 * name, against the database's data partition records and reports which values disagree.
 * CheckDataPartition reads the registry and converts the GUID with RegGUIDtoDBGUID. MatchPartData
 * queries candidate records and flags each field per record as a MisMatchType. GenResult turns
 * those flags into either a table of rows or one solution message. Every path adds one test; Alert
 * (bad inputs, no records, or an exception) makes Run return PassedWarning, while Fail and OK
 * return Passed.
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
    public class RHC_DataPartition : Reporter
    {
        /// <summary>
        /// Per-record copy of a database partition's ID, name and GUID, with a flag for each field
        /// saying whether it equals the registry or host value.
        /// </summary>
        internal struct MisMatchType
        {
            internal string PartName;
            internal string PartGUID;
            internal int PartID;
            internal bool bPartName;
            internal bool bPartGUID;
            internal bool bPartID;
        }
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
            get { return "RHC_DataPartition_OV_LT"; }
        }
        /// <summary>
        /// The information that results from the diagnostic report
        /// successfully indentifying a problem; report with 'Fail' status.
        /// </summary>
        public override string Problem
        {
            get { return string.Empty; }
        }

        // Rpt Guid
        string RptGuid = "RHC_DataPartition";
        // Corresponds to String file
        string _Title = "RHC_DataPartition_Title_LT";
        /// <summary>
        /// RPT_ keys select the localized texts for each outcome that GenResult or MatchPartData
        /// can report.
        /// </summary>
        const string RPT_TEST_PASSED = "RHC_DataPartition_TestPassed_LT";
        const string RPT_DUPE_INFO = "RHC_DataPartition_DUPE_INFO_LT";
        const string RPT_NAME_FOUND = "RHC_DataPartition_NAME_FOUND_LT";
        const string RPT_RESET_GUID = "RHC_DataPartition_RESET_GUID_LT";
        const string RPT_RESET_PARTID = "RHC_DataPartition_RESET_PARTID_LT";
        const string RPT_RESET_NAME = "RHC_DataPartition_RESET_NAME_LT";
        const string RPT_NO_RECORDS = "RHC_DataPartition_NO_RECORDS_LT";
        string RptInternalError = "RHC_DataPartition_InternalError_LT";
        const string RSLT_TEST_PASSED = "DataParition information in the Backup Exec database matches the Backup Exec Registry";
        const string RSLT_DUPE_INFO = "Solution 1: One or more erroneous entries have been found in the database.<br/>" +
                                "  Use the link above with the table below to remove them.";
        const string RSLT_NAME_FOUND = "Solution 2: Database has the correct PartitionName.  The PartitionID and PartitionGUID need to be regenerated." +
                            "<br/>Use the link above for instructions.";
        const string RSLT_RESET_GUID = "Solution 3: Database has the correct PartitionName and PartitionID.  The PartitionGUID needs to be regenerated." +
                            "<br/>Use the link above for instructions.";
        const string RSLT_RESET_PARTID = "Solution 4: Database has the correct PartitionName and PartitionGUID.  The PartitionID needs to be regenerated.<br/>" +
                            "Use the link above for instructions.";
        const string RSLT_RESET_NAME = "Solution 5: Database has the correct PartitionID.  The PartitionName needs to be updated and the PartitionGUID needs to be regenerated.\n" +
                            "  Use the link above for instructions.";
        const string RSLT_NO_RECORDS = "Database is missing records for the PartitionName, PartitionID and PartitionGUID.<br/>" +
            "Use the link above to access the instructions for correcting this error.";
        /// <summary>
        /// Registry key read for both the partition ID and GUID values.
        /// </summary>
        const string REG_BESERVER = @"HKLM\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Server";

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
                return new List<RptKb>(new RptKb[]{new RptKb("RHC_DataPartition_KBTitle_LT", ObjName,
                                0, "RHC_DataPartition_KBPurpose_LT", "TECH136210")});
            }
        }
        public override SdCmdTbl.Status Run()
        {
            SdRptTbl.StatusType result = StatusType.OK;

            result = CheckDataPartition();
            return (result == StatusType.Alert) ? PassedWarning : Passed;
        }
        internal HCT.StatusType CheckDataPartition()
        {
            HCT.StatusType rsltStatus = HCT.StatusType.OK;
            try
            {
                // Get DataPartition values from Registry
                StRegValue regDataPartID = StRegValue.LookupByPath(this.Db, REG_BESERVER, "DataPartitionID",SystemView.Native);
                StRegValue regDataPartGUID = StRegValue.LookupByPath(this.Db, REG_BESERVER, "DataPartitionGUID",SystemView.Native);

                // get needed data
                string hostName = System.Environment.MachineName;
                // An input without the expected 16 space-separated parts becomes an empty string,
                // which sends the check down the Alert path below.
                string partGUID = RegGUIDtoDBGUID(regDataPartGUID.Value);
                // A non-numeric value throws here and is reported through the catch as Alert.
                int partID = Convert.ToInt32(regDataPartID.Value);

                RptTest rslt = null;
                // A negative ID, empty GUID or empty machine name gives Alert instead of a
                // database lookup.
                if ((!string.IsNullOrEmpty(hostName)) &&
                    (partID >= 0) &&
                    (!string.IsNullOrEmpty(partGUID)))
                {
                    // Check to see it matches
                    rsltStatus = MatchPartData(hostName, partGUID, partID, out rslt);
                }                
                else
                {
                    rsltStatus = StatusType.Alert;
                    rslt = new RptTestSingleCol(RptGuid, rsltStatus, RptInternalError);
                }
                // rslt is the test built by MatchPartData or the internal-error test set just
                // above.
                AddTest(rslt);
            }
            catch (Exception ex)
            {
                rsltStatus = StatusType.Alert;
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.ToString()));
                AddTest(new RptTestSingleCol(RptGuid, rsltStatus, RptInternalError));
            }
            return rsltStatus;
        }
        /// <summary>
        /// Returns the status and, through outResult, the test to add. The caller adds it; this
        /// method does not.
        /// </summary>
        internal HCT.StatusType MatchPartData(string inServName, string inPartGUID, int inPartID, out RptTest outResult)
        {
            HCT.StatusType rsltStatus = HCT.StatusType.OK;
            RptTest rslt = null;
            try
            {
                // set up sql where
                bool allMatch = false;
                bool dbEmpty = false;
                SqlWhere sw = new SqlWhere();
                // The three conditions are combined with And/Or, so records can be selected by ID,
                // by name or by GUID; the name and GUID comparisons ignore case.
                sw.And(BEDB_DataPartitionTbl.BEDB_DataPartition_PartitionID_LTH, SqlWhere.Operator.Equal, inPartID);
                sw.Or(BEDB_DataPartitionTbl.BEDB_DataPartition_PartitionName_LTH, SqlWhere.Operator.EqualNoCase, inServName);
                sw.Or(BEDB_DataPartitionTbl.BEDB_DataPartition_PartitionGUID_LTH, SqlWhere.Operator.EqualNoCase, inPartGUID);

                List<BEDB_DataPartition> partData = new List<BEDB_DataPartition>(BEDB_DataPartition.LookupList(this.Db, sw));
                List<MisMatchType> rsltList = new List<MisMatchType>();
                MisMatchType mismatchRecord;
                int rowCount = 0;

                // check if empty
                if (partData.Count == 0)
                {
                    // An empty result still reaches GenResult below, but the dbEmpty check
                    // afterwards replaces that outcome with Alert and RPT_NO_RECORDS.
                    dbEmpty = true;
                }
                else
                {
                    foreach (BEDB_DataPartition dp in partData)
                    {
                        // All six struct fields are set on each pass before it is used, and Add
                        // stores a copy, so reusing one variable keeps earlier entries intact.
                        mismatchRecord.bPartGUID = false;
                        mismatchRecord.bPartID = false;
                        mismatchRecord.bPartName = false;
                        
                        mismatchRecord.PartGUID = dp.PartitionGUID;
                        mismatchRecord.PartName = dp.PartitionName;
                        mismatchRecord.PartID = dp.PartitionID;
                        // The GUID and name are compared after lowercasing both sides; a null
                        // value in the record would throw and end as Alert.
                        rowCount++;                        
                        
                        // Check to see if matches record
                        if (inPartGUID.ToLower() == mismatchRecord.PartGUID.ToLower())
                        {
                            mismatchRecord.bPartGUID = true;
                        }
                        else
                        {
                            mismatchRecord.bPartGUID = false;
                        }

                        if (inServName.ToLower() == mismatchRecord.PartName.ToLower())
                        {
                            mismatchRecord.bPartName = true;
                        }
                        else
                        {
                            mismatchRecord.bPartName = false;
                        }

                        if (inPartID == mismatchRecord.PartID)
                        {
                            mismatchRecord.bPartID = true;
                        }
                        else
                        {
                            mismatchRecord.bPartID = false;
                        }

                        // allMatch becomes true if any one record matches all three values and
                        // stays true for the rest of the loop.
                        if ((mismatchRecord.bPartGUID == true) &&
                            (mismatchRecord.bPartName == true) &&
                            (mismatchRecord.bPartID == true))
                        {
                            allMatch = true;
                        }

                        // Add result to list
                        rsltList.Add(mismatchRecord);
                    }
                }
            
                // Passing needs one fully matching record and no others. For example, a full match
                // plus a second record with the same name but another ID goes to GenResult with
                // allMatch true.
                if ((allMatch) && (rowCount == 1))
                {
                    // everything match
                    rsltStatus = StatusType.OK;
                    rslt = new RptTestSingleCol(RptGuid, rsltStatus, RPT_TEST_PASSED);
                }
                else
                {
                    // there are items that does not match
                    rslt = GenResult(rsltList,allMatch);
                    // Any outcome other than a single full match is Fail, whatever message
                    // GenResult chose.
                    rsltStatus = StatusType.Fail;
                }
                if (dbEmpty)
                {
                    rsltStatus = StatusType.Alert;
                    rslt = new RptTestSingleCol(RptGuid,rsltStatus,RPT_NO_RECORDS);
                }

            }
            catch (Exception ex)
            {
                rsltStatus = StatusType.Alert;
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.ToString()));
                rslt = new RptTestSingleCol(RptGuid, rsltStatus, RptInternalError);
            }
            // The out value is set once here so every path, including the catch, assigns it.
            outResult = rslt;
            return rsltStatus;
        }

        /// <summary>
        /// Generate final result
        /// </summary>
        internal RptTest GenResult(List<MisMatchType> inMatchArray,bool AllMatched)
        {
            // Chooses between a table of all selected records, used when some record fully
            // matched, and one message naming which fields to correct.
            RptTest rslt = null;
            RptTestMultipleCol multiCol = null;

            // reset flags
            bool m_bPartName = false;
            bool m_bPartID = false;
            bool m_bPartGUID = false;
            bool m_bServName = false;
            bool m_bPartIDGUID = false;

            // Generate result
            List<TestRow> rsltList = new List<TestRow>();
            TestRow currRow;
            foreach (MisMatchType mm in inMatchArray)
            {
                // Every record becomes an Info row showing ID, name and GUID, even one that fully
                // matches.
                currRow = new TestRow(StatusType.Info, new object[] { mm.PartID, mm.PartName, mm.PartGUID});
                rsltList.Add(currRow);

                // Check result
                if (AllMatched == true)
                {
                    // The table is created on the first record that is not a full match. It later
                    // receives every row, so the fully matching entry is listed next to the ones
                    // that disagree.
                    if ((mm.bPartGUID == false) || 
                        (mm.bPartID == false) || 
                        (mm.bPartName == false))
                    {
                        if (multiCol == null)
                        {
                            multiCol = new RptTestMultipleCol(RptGuid, RPT_DUPE_INFO,
                            new List<TestColHeader>(new TestColHeader[]{new TestColHeader("BEDB_DataPartition_PartitionID_LTH", 0),
                                                                          new TestColHeader("BEDB_DataPartition_PartitionName_LTH", 0),
                                                                          new TestColHeader("BEDB_DataPartition_PartitionGUID_LTH", 0)}));
                        }
                    }
                }
                else
                {
                    // A name match marks which of the ID and GUID were wrong on that same record.
                    if (mm.bPartName == true)
                    {
                        m_bServName = true;

                        if (mm.bPartID == false)
                        {
                            m_bPartID = true;
                        }
                        if (mm.bPartGUID == false)
                        {
                            m_bPartGUID = true;
                        }
                    }
                    // An ID match and a GUID match are handled alike: each flags whichever of the
                    // other two fields differ on that record.
                    if (mm.bPartID == true)
                    {
                        m_bPartIDGUID = true;

                        if (mm.bPartName == false)
                        {
                            m_bPartName = true;
                        }
                        if (mm.bPartGUID == false)
                        {
                            m_bPartGUID = true;
                        }
                    }
                    if (mm.bPartGUID == true)
                    {
                        m_bPartIDGUID = true;

                        if (mm.bPartName == false)
                        {
                            m_bPartName = true;
                        }
                        if (mm.bPartID == false)
                        {
                            m_bPartID = true;
                        }
                    }

                }
            }
            // Rows are assigned only after the loop so the table holds all records.
            if (AllMatched == true)
            {
                multiCol.Rows = rsltList;
                rslt = multiCol;
            }
            else
            {
                // The name-matched cases come first. When both ID and GUID are flagged wrong,
                // RPT_NAME_FOUND is the one used.
                if (m_bServName == true)
                {
                    // These checks run after each other rather than as else-ifs. For example,
                    // registry ID 3, host HOST and GUID G against one record (3, HOST, X) sets
                    // only the GUID flag, giving RPT_RESET_GUID.
                    if ((m_bPartID == true) && (m_bPartGUID == true))
                    {
                        rslt = new RptTestSingleCol(RptGuid, StatusType.Fail, RPT_NAME_FOUND);
                    }
                    if ((m_bPartID == true) && (m_bPartGUID == false))
                    {
                        rslt = new RptTestSingleCol(RptGuid, StatusType.Fail, RPT_RESET_PARTID);
                    }
                    // When the name matched and the ID is not flagged, only a wrong GUID selects a
                    // message here.
                    if (m_bPartID == false)
                    {
                        if (m_bPartGUID == true)
                        {
                            rslt = new RptTestSingleCol(RptGuid, StatusType.Fail, RPT_RESET_GUID);
                        }
                    }
                }
                else if (m_bPartIDGUID == true)
                {
                    // Reached only when no record matched the name. A record matching by ID or
                    // GUID whose name differs leads to RPT_RESET_NAME.
                    if (m_bPartName == true)
                    {
                        rslt = new RptTestSingleCol(RptGuid, StatusType.Fail, RPT_RESET_NAME);
                    }
                    else
                    {
                        if (m_bPartGUID == true)
                        {
                            rslt = new RptTestSingleCol(RptGuid, StatusType.Fail, RPT_RESET_GUID);
                        }
                    }
                }
            }
            return rslt;
        }
        /// <summary>
        /// Convert GUID in Registry to DBase format
        /// </summary>
        internal string RegGUIDtoDBGUID(string RegGUID)
        {
            // Returns the empty string unless the input splits into exactly 16 parts.
            string retVal = "";

            // Expects byte values separated by single spaces; other separators change the part
            // count and give an empty result.
            string[] arrVal = RegGUID.Split(' ');

            if (arrVal.GetLength(0) == 16)
            {
                // The first three groups (4, 2 and 2 bytes) are written with their bytes reversed,
                // and the last 8 bytes keep their order. For example, "01 02 03 04 05 06 07 08 09
                // 0A 0B 0C 0D 0E 0F 10" becomes "04030201-0605-0807-090A-0B0C0D0E0F10".
                retVal = arrVal[3];
                retVal += arrVal[2];
                retVal += arrVal[1];
                retVal += arrVal[0];

                retVal += "-";

                retVal += arrVal[5];
                retVal += arrVal[4];

                retVal += "-";

                retVal += arrVal[7];
                retVal += arrVal[6];

                retVal += "-";

                retVal += arrVal[8];
                retVal += arrVal[9];

                retVal += "-";

                retVal += arrVal[10];
                retVal += arrVal[11];
                retVal += arrVal[12];
                retVal += arrVal[13];
                retVal += arrVal[14];
                retVal += arrVal[15];
            }
            // The byte text is copied as given and not changed in case; MatchPartData compares
            // GUIDs without regard to case.
            return retVal;
        }
   }
}
