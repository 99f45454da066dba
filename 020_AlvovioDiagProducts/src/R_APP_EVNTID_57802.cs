/*
 * Reports on application-log error events with ID 57802 whose source matches a backup pattern. Run
 * fetches the matching entries from the scan database, ParseAndCountEntries tallies them by the
 * error-code and context markers in each message, and GenerateResults turns eight of those tallies
 * into one report row each. For each pattern that was seen, follow-up checks against the same
 * database pick the row's status and text: a running updater process, a listener on TCP port 3527,
 * event ID 1000 entries, configured folders, and a registry flag. Every row goes through
 * AddTestEX, which adds it and then resets the shared per-row state that the next block relies on.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Database.ProdScan;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The property overrides below supply fixed report metadata, and Run does the work.
    /// </summary>
    public class R_APP_EVNTID_57802 : GenericReporter
    {
        /// <summary>
        /// Owner object passed to every RptKb that GenerateResults builds, so knowledge-base links
        /// point back to this reporter's short name.
        /// </summary>
        internal ObjectName source;

        /// <summary>
        /// Report key used as the ReportName and as the key of every test this class adds,
        /// including each row from AddTestEX.
        /// </summary>
        private string RptGuid = "EVNTID_57802";
        /// <summary>
        /// Localised title keys; the constructor maps statuses onto them, and Run uses RptError,
        /// RptInfo and RptInternalError as summary cell text.
        /// </summary>
        private string RptOK = "EVNTID_57802_OK_LT";
        private string RptError = "EVNTID_57802_Error_LT";
        private string RptInfo = "EVNTID_57802_Info_LT";
        private string RptInternalError = "EVNTID_57802_InternalError_LT";

        /// <summary>
        /// Column positions in rows returned by the GeneratePortSQLObject query, counted in its
        /// AddFields order: protocol 0, state 1, local address 2, port 3, filename 4, path 5,
        /// process name 6.
        /// </summary>
        private int iLocalAddress = 2;
        private int iFilename = 4;
        private int iProcessName = 6;

        public R_APP_EVNTID_57802()
        {
            // Warning and Error share the error title, and NotApplicable shares the OK title, so
            // only three distinct titles can appear.
            this.RptTitleList.AddRange(new RptTitle[]
            {
                new RptTitle(SdRptTbl.StatusType.Ok, RptOK),
                new RptTitle(SdRptTbl.StatusType.Warning, RptError),
                new RptTitle(SdRptTbl.StatusType.Error, RptError),
                new RptTitle(SdRptTbl.StatusType.Info, RptInfo),
                new RptTitle(SdRptTbl.StatusType.NotApplicable, RptOK)
            });

            // Created once here, after ShortName is available, and reused for every knowledge-base
            // entry.
            this.source = new ObjectName(this, ShortName);
        }

        public override CategoryType Category
        {
            // Files this report under the backup category.
            get { return CategoryType.Backup; }
        }

        public override string Problem
        {
            // No problem text is supplied; per-row text comes from GenerateResults instead.
            get { return string.Empty; }
        }

        public override string Overview
        {
            // Localisation key for the report overview, not literal text.
            get { return "EVNTID_57802_OV_LT"; }
        }

        protected override string ReportName
        {
            get { return RptGuid; }
        }

        /// <summary>
        /// Returns a new empty list on every read; the knowledge-base links are attached per row in
        /// GenerateResults instead.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get { return new List<RptKb>(); }
        }

        /// <summary>
        /// Final status is Error when any matching events exist, Info when none do, and
        /// InternalError when an exception escapes. Only InternalError makes the command itself
        /// return Error.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            SdRptTbl.StatusType RptStatus = SdRptTbl.StatusType.Ok;
            // Stays null only until one of the branches below assigns it; every path reaches
            // AddTest with a value.
            RptTest reportTest = null;
            try
            {
                // The lookup object acts as a filter: ID 57802, Error type, the application log,
                // and a source wrapped in % like the patterns used with SqlWhere Like elsewhere in
                // this class.
                EventIdReportHelp.EventIDReportHelper EventReportHelper = new EventIdReportHelp.EventIDReportHelper(Db);
                EventLogEntry LookUp = new EventLogEntry();
                LookUp.EventID = 57802;
                LookUp.EventType = System.Diagnostics.EventLogEntryType.Error;
                LookUp.LogName = "application".ToLower();
                LookUp.Source = "%backup exec%".ToLower();
                List<EventLogEntry> EventEntries = EventReportHelper.GetEventEntries(LookUp);
                // An empty result is not a failure; it leads to the Info branch below.
                if (EventEntries.Count > 0)
                {
                    // Any matching entry makes the summary Error, whatever the per-row results
                    // turn out to be.
                    RptStatus = SdRptTbl.StatusType.Error;
                    reportTest = new RptTestSingleCol(RptGuid, RptStatus, RptError);

                    // Parse and count Entries
                    IntErr_N_OBJ_Counter InErrorCounts = this.ParseAndCountEntries(EventEntries);

                    TestsMultipleCol InEntriesTest = new TestsMultipleCol();
                    InEntriesTest.ShowHeaders = false;
                    InEntriesTest.ShowGridLines = false;
                    InEntriesTest.Headers = this.AddReportHeader();
                    // GenerateResults adds all the per-pattern rows as a side effect and returns
                    // the summary text, which is the formatted total entry count. Those rows are
                    // therefore added before the summary test.
                    string CellTXT = this.GenerateResults(InErrorCounts);
                    // Replaces the test created above, so the summary shows the total count rather
                    // than the plain error title.
                    reportTest = new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.Error, CellTXT);
                }
                else
                {
                    RptStatus = SdRptTbl.StatusType.Info;
                    reportTest = new RptTestSingleCol(RptGuid, RptStatus, RptInfo);
                }
            }
            catch(Exception pEx)
            {
                // Any exception from the lookup, parsing or row building lands here; the stack
                // trace is logged and the summary becomes an internal error.
                this.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.InternalException, pEx.StackTrace));
                RptStatus = SdRptTbl.StatusType.InternalError;
                reportTest = new RptTestSingleCol(RptGuid, RptStatus, RptInternalError);
            }

            // Summary test goes after any detail rows that GenerateResults already added.
            this.AddTest(reportTest);
            base.Status = RptStatus;
            
            if(RptStatus != SdRptTbl.StatusType.InternalError)
                return SdCmdTbl.Status.Success;
            else
                return SdCmdTbl.Status.Error;
        }

        /// <summary>
        /// Runs eight blocks, one per counted pattern. Each block formats a count line into
        /// CellInfo, queues its knowledge-base links, then chooses a status and text before
        /// AddTestEX emits the row and resets all four shared locals. Because of that reset, every
        /// block starts with status Ok and empty text. The final Ok-to-Warning checks in each block
        /// guarantee that a pattern which was seen is never reported as Ok.
        /// </summary>
        internal string GenerateResults(IntErr_N_OBJ_Counter InErrorCounts)
        {
            string CellString = string.Empty;
            string CellInfo = string.Empty;
            string ResultText = string.Empty;
            // Set by the two blocks whose advice involves the updater; when set,
            // RunAdditionalReports runs once at the end.
            bool LuGetUpdates_Notified = false;
            SdRptTbl.StatusType CellStatus = SdRptTbl.StatusType.Ok;
            List<RptKb> RptKbList = new List<RptKb>();

            // Setup Error / Result Title
            CellString = LtString.Format("Errors_Found_FMT_LT", new object[] { InErrorCounts.TotalCount.ToString() });

            // INTERNAL ERRORS 
            //  INTERNAL ERROR: 0xFFFFFFFF80004005, object/Context 0x10
            CellInfo = LtString.Format("IE_FFFFFFFF80004005_OBJ_10_FMT_LT", new object[] { InErrorCounts.IE_FFFFFFFF80004005_OBJ_10.ToString() });
            // Queued before the count test so the link is attached whether or not the pattern
            // occurred.
            RptKbList.Add(new RptKb("57802_TECH191335_KBTitle_LT", source, 0, "57802_TECH191335_KBPurpose_LT", "TECH191335"));
            // Count zero gives an Info row; any positive count gives at least Warning.
            if (InErrorCounts.IE_FFFFFFFF80004005_OBJ_10 > 0)
            {                
                if (CellStatus == SdRptTbl.StatusType.Ok)
                    CellStatus = SdRptTbl.StatusType.Warning;
                
                ResultText = LtStringEx.Translate("57802_TECH191335_Err_LT");
            }
            else
            {
                CellStatus = SdRptTbl.StatusType.Info;
                ResultText = LtStringEx.Translate("IE_FFFFFFFF80004005_OBJ_10_Info_LT");
            }
            // Passed by ref in the order text, status, info. AddTestEX therefore shows ResultText
            // in the cell and uses CellInfo, the count line, as the row's result title.
            this.AddTestEX(RptKbList, ref ResultText, ref CellStatus, ref CellInfo);

            // INTERNAL ERROR: 0xFFFFFFFFE00081E2, object/Context 0xC
            CellInfo = LtString.Format("IE_FFFFFFFFE00081E2_OBJ_C_Fmt_LT", new object[] { InErrorCounts.IE_FFFFFFFFE00081E2_OBJ_C.ToString() });
            RptKbList.Add(new RptKb("57802_TECH53413_KBTitle_LT", source, 0, "57802_TECH53413_KBPurpose_LT", "TECH53413"));
            // A match also requests the follow-up reports. The text adds a second line that points
            // to the schema report.
            if (InErrorCounts.IE_FFFFFFFFE00081E2_OBJ_C > 0)
            {
                LuGetUpdates_Notified = true;
                ResultText = LtStringEx.Translate("57802_TECH53413_Err_LT") + "\n"
                            + LtStringEx.Translate("Check_Schema_Report_LT");
                if (CellStatus == SdRptTbl.StatusType.Ok)
                    CellStatus = SdRptTbl.StatusType.Warning;
                
            }
            else
            {
                CellStatus = SdRptTbl.StatusType.Info;
                ResultText = LtStringEx.Translate("IE_FFFFFFFFE00081E2_OBJ_C_Info_LT");
            }
            this.AddTestEX(RptKbList, ref ResultText, ref CellStatus, ref CellInfo);

            // INTERNAL ERROR: 0xFFFFFFFFE000E1CC, object/Context 0x1
            CellInfo = LtString.Format("IE_FFFFFFFFE000E1CC_OBJ_1_Fmt_LT", new object[] { InErrorCounts.IE_FFFFFFFFE000E1CC_OBJ_1.ToString() });
            // Five links for this pattern, including one already used by the previous block; each
            // block's list is separate because AddTestEX clears it.
            RptKbList.Add(new RptKb("57802_TECH164260_KBTitle_LT", source, 0, "57802_TECH164260_KBPurpose_LT", "TECH164260"));
            RptKbList.Add(new RptKb("57802_TECH53413_KBTitle_LT", source, 0, "57802_TECH53413_KBPurpose_LT", "TECH53413"));
            RptKbList.Add(new RptKb("57802_TECH206980_KBTitle_LT", source, 0, "57802_TECH206980_KBPurpose_LT", "TECH206980"));
            RptKbList.Add(new RptKb("57802_TECH63451_KBTitle_LT", source, 0, "57802_TECH63451_KBPurpose_LT", "TECH63451"));
            RptKbList.Add(new RptKb("57802_TECH127026_KBTitle_LT", source, 0, "57802_TECH127026_KBPurpose_LT", "TECH127026"));
            // Combines two checks. An updater process running raises the row to Error; otherwise a
            // warning line is used. Then event ID 1000 entries from the server raise it to Error;
            // otherwise another warning line follows. Example: updater running and no 1000 events
            // gives Error with two lines.
            if (InErrorCounts.IE_FFFFFFFFE000E1CC_OBJ_1 > 0)
            {
                LuGetUpdates_Notified = true;
                if (this.IsLuGetUpdatesRunning())
                {
                    ResultText = LtStringEx.Translate("57802_TECH164260_ERRLU_LT");
                    CellStatus = SdRptTbl.StatusType.Error;
                }
                else
                {
                    ResultText = LtStringEx.Translate("57802_TECH164260_WarnLU_LT");
                }

                // Separator only when the first message produced text, so an empty translation
                // does not leave a blank first line.
                if (!string.IsNullOrEmpty(ResultText))
                    ResultText = ResultText + "\n";

                if (this.EventID1000())
                {
                    ResultText = ResultText + LtStringEx.Translate("57802_TECH164260_Err1000_LT");
                    CellStatus = SdRptTbl.StatusType.Error;
                }
                else
                {
                    ResultText = ResultText + LtStringEx.Translate("57802_TECH164260_Warn1000_LT");
                }

                if (CellStatus == SdRptTbl.StatusType.Ok)
                    CellStatus = SdRptTbl.StatusType.Warning;

                // Strips any trailing newline left when the second message translates to empty.
                ResultText = ResultText.TrimEnd('\n');
            }
            else
            {
                CellStatus = SdRptTbl.StatusType.Info;
                ResultText = LtStringEx.Translate("IE_FFFFFFFFE000E1CC_OBJ_1_Info_LT");
            }
            this.AddTestEX(RptKbList, ref ResultText, ref CellStatus, ref CellInfo);

            // INTERNAL ERROR: 0xFFFFFFFFFFFFFFEA, object/Context 0xA
            CellInfo = LtString.Format("IE_FFFFFFFFFFFFFFEA_OBJ_A_Fmt_LT", new object[] { InErrorCounts.IE_FFFFFFFFFFFFFFEA_OBJ_A.ToString() });
            RptKbList.Add(new RptKb("57802_TECH68932_KBTitle_LT", source, 0, "57802_TECH68932_KBPurpose_LT", "TECH68932"));
            // Starts at Warning; either check below can raise the row to Error.
            if (InErrorCounts.IE_FFFFFFFFFFFFFFEA_OBJ_A > 0)
            {
                CellStatus = SdRptTbl.StatusType.Warning;
                if (this.IsLuGetUpdatesRunning())
                {
                    ResultText = LtStringEx.Translate("57802_TECH68932_Err_LU_LT");
                    CellStatus = SdRptTbl.StatusType.Error;
                }
                else
                {
                    ResultText = LtStringEx.Translate("57802_TECH68932_Warn_LU_LT");
                }

                if (!string.IsNullOrEmpty(ResultText))
                    ResultText = ResultText + "\n";

                string sPortInfo = string.Empty;
                // A listener on TCP 3527 makes the row Error, and the owning program names from
                // IsPortInUse are appended on their own lines.
                if (this.IsPortInUse(3527, "TCP", out sPortInfo))
                {
                    ResultText = ResultText + LtStringEx.Translate("57802_TECH68932_Err_Port3257_LT");
                    if (!string.IsNullOrEmpty(sPortInfo))
                        ResultText = ResultText + "\n" + sPortInfo;
                    CellStatus = SdRptTbl.StatusType.Error;
                }
                else
                {
                    ResultText = ResultText + LtStringEx.Translate("57802_TECH68932_Warn_Port3257_LT");
                }

                // Removes the trailing separator if the port message was empty.
                ResultText = ResultText.TrimEnd('\n');
                if (CellStatus == SdRptTbl.StatusType.Ok)
                    CellStatus = SdRptTbl.StatusType.Warning;                
            }
            else
            {
                CellStatus = SdRptTbl.StatusType.Info;
                ResultText = LtStringEx.Translate("IE_FFFFFFFFFFFFFFEA_OBJ_A_Info_LT");
            }
            this.AddTestEX(RptKbList, ref ResultText, ref CellStatus, ref CellInfo);

            // INTERNAL ERROR: 0xFFFFFFFFFFFFFFEA, object/Context 0xB
            CellInfo = LtString.Format("IE_FFFFFFFFFFFFFFEA_OBJ_B_Fmt_LT", new object[] { InErrorCounts.IE_FFFFFFFFFFFFFFEA_OBJ_B.ToString() });
            RptKbList.Add(new RptKb("57802_TECH140394_KBTitle_LT", source, 0, "57802_TECH140394_KBPurpose_LT", "TECH140394"));
            RptKbList.Add(new RptKb("57802_TECH69603_KBTitle_LT", source, 0, "57802_TECH69603_KBPurpose_LT", "TECH69603"));
            // Same two checks as the previous block, with that block's updater and port logic but
            // different text keys. Here status stays Ok until a check fails or the final check
            // lifts it to Warning.
            if (InErrorCounts.IE_FFFFFFFFFFFFFFEA_OBJ_B > 0)
            {
                if (this.IsLuGetUpdatesRunning())
                {
                    ResultText = LtStringEx.Translate("57802_TECH140394_Err_LU_LT");
                    CellStatus = SdRptTbl.StatusType.Error;
                }
                else
                {
                    ResultText = LtStringEx.Translate("57802_TECH140394_Warn_LU_LT");
                }

                if (!string.IsNullOrEmpty(ResultText))
                    ResultText = ResultText + "\n";

                string sPortInfo = string.Empty;
                if (this.IsPortInUse(3527, "TCP", out sPortInfo))
                {
                    ResultText = ResultText + LtStringEx.Translate("57802_TECH69603_Err_Port3257_LT");
                    if (!string.IsNullOrEmpty(sPortInfo))
                        ResultText = ResultText + "\n" + sPortInfo;
                    CellStatus = SdRptTbl.StatusType.Error;
                }
                else
                {
                    // The port message is appended after the updater text built above.
                    ResultText = ResultText + LtStringEx.Translate("57802_TECH69603_Warn_Port3257_LT");
                }

                if (CellStatus == SdRptTbl.StatusType.Ok)
                    CellStatus = SdRptTbl.StatusType.Warning;                

                ResultText = ResultText.TrimEnd('\n');                
            }
            else
            {
                CellStatus = SdRptTbl.StatusType.Info;
                ResultText = LtStringEx.Translate("IE_FFFFFFFFFFFFFFEA_OBJ_B_Info_LT");
            }
            this.AddTestEX(RptKbList, ref ResultText, ref CellStatus, ref CellInfo);

            // INTERNAL ERROR: 0xFFFFFFFFFFFFFFF2, object/Context 0xA
            CellInfo = LtString.Format("IE_FFFFFFFFFFFFFFF2_OBJ_A_Fmt_LT", new object[] { InErrorCounts.IE_FFFFFFFFFFFFFFF2_OBJ_A.ToString() });
            RptKbList.Add(new RptKb("57802_TECH37233_KBTitle_LT", source, 0, "57802_TECH37233_KBPurpose_LT", "TECH37233"));
            RptKbList.Add(new RptKb("57802_TECH68932_KBTitle_LT", source, 0, "57802_TECH68932_KBPurpose_LT", "TECH68932"));
            // Only the port check applies here; the text is assigned rather than appended because
            // it is the first message in this block.
            if (InErrorCounts.IE_FFFFFFFFFFFFFFF2_OBJ_A > 0)
            {
                string sPortInfo = string.Empty;
                if (this.IsPortInUse(3527, "TCP", out sPortInfo))
                {
                    ResultText = LtStringEx.Translate("57802_TECH68932_Err_Port3257_LT");
                    if (!string.IsNullOrEmpty(sPortInfo))
                        ResultText = ResultText + "\n" + sPortInfo;
                    CellStatus = SdRptTbl.StatusType.Error;
                }
                else
                {
                    ResultText = LtStringEx.Translate("57802_TECH68932_Warn_Port3257_LT");
                }

                if (CellStatus == SdRptTbl.StatusType.Ok)
                    CellStatus = SdRptTbl.StatusType.Warning;
            }
            else
            {
                CellStatus = SdRptTbl.StatusType.Info;
                ResultText = LtStringEx.Translate("IE_FFFFFFFFFFFFFFF2_OBJ_A_Info_LT");
            }
            this.AddTestEX(RptKbList, ref ResultText, ref CellStatus, ref CellInfo);

            // INTERNAL ERROR: 0xFFFFFFFFFFFFFFFF, object/Context 0xA
            CellInfo = LtString.Format("IE_FFFFFFFFFFFFFFFF_OBJ_A_Fmt_LT", new object[] { InErrorCounts.IE_FFFFFFFFFFFFFFFF_OBJ_A.ToString() });
            RptKbList.Add(new RptKb("57802_TECH76206_KBTitle_LT", source, 0, "57802_TECH76206_KBPurpose_LT", "TECH76206"));
            // The text here is the folder listing from AreBERegFilePathsValid, not a translated
            // message. If that method throws, the listing is empty.
            if (InErrorCounts.IE_FFFFFFFFFFFFFFFF_OBJ_A > 0)
            {
                string resultsBuilder = string.Empty;
                // When the method returns false the cell is rated Error, otherwise Warning. In both
                // cases the per-folder listing it built becomes the cell text.
                if (!this.AreBERegFilePathsValid(out resultsBuilder))
                    CellStatus = SdRptTbl.StatusType.Error;
                else
                    CellStatus = SdRptTbl.StatusType.Warning;

                // Replaces the empty reset value with the listing, one line per folder.
                ResultText = resultsBuilder;

                if (CellStatus == SdRptTbl.StatusType.Ok)
                    CellStatus = SdRptTbl.StatusType.Warning;
            }
            else
            {
                CellStatus = SdRptTbl.StatusType.Info;
                ResultText = LtStringEx.Translate("IE_FFFFFFFFFFFFFFFF_OBJ_A_Info_LT");
            }
            this.AddTestEX(RptKbList, ref ResultText, ref CellStatus, ref CellInfo);

            // INTERNAL ERROR: 0xFFFFFFFFFFFFFFFF, object/Context 0x33
            CellInfo = LtString.Format("IE_FFFFFFFFFFFFFFFF_OBJ_33_Fmt_LT", new object[] { InErrorCounts.IE_FFFFFFFFFFFFFFFF_OBJ_33.ToString() });
            RptKbList.Add(new RptKb("57802_TECH198871_KBTitle_LT", source, 0, "57802_TECH198871_KBPurpose_LT", "TECH198871"));
            RptKbList.Add(new RptKb("57802_TECH204272_KBTitle_LT", source, 0, "57802_TECH204272_KBPurpose_LT", "TECH204272"));
            // A registry flag equal to 1 makes the row Error; otherwise it is Info, then lifted to
            // Warning by the check below because the pattern was seen.
            if (InErrorCounts.IE_FFFFFFFFFFFFFFFF_OBJ_33 > 0)
            {
                if (this.BESecurityDisabled())
                {
                    CellStatus = SdRptTbl.StatusType.Error;
                    // ResultText is empty after the previous reset, so += yields just this message.
                    ResultText += LtStringEx.Translate("57802_TECH204272_ERR_LT");
                }
                else
                {
                    // Always true after the reset, so the status becomes Info here before the
                    // later check raises it to Warning.
                    if (CellStatus == SdRptTbl.StatusType.Ok)
                        CellStatus = SdRptTbl.StatusType.Info;
                    ResultText += LtStringEx.Translate("57802_TECH204272_Info_LT");
                }

                if (CellStatus == SdRptTbl.StatusType.Ok)
                    CellStatus = SdRptTbl.StatusType.Warning;
            }
            else
            {
                CellStatus = SdRptTbl.StatusType.Info;
                ResultText = LtStringEx.Translate("IE_FFFFFFFFFFFFFFFF_OBJ_33_Info_LT");
            }
            this.AddTestEX(RptKbList, ref ResultText, ref CellStatus, ref CellInfo);

            // Run additional reports            
            if(LuGetUpdates_Notified)
                this.RunAdditionalReports();

            // Only the summary text is returned; the row details have already been added as tests.
            return CellString;
        }

        /// <summary>
        /// Reflects over every public static property of BE_Var.Folder, expands each value as a
        /// path, and checks that the directory exists in the 64-bit view. It returns false if any
        /// folder is missing or anything throws. Example: two folders with one missing gives false
        /// and two lines, one missing and one OK. With no properties it returns true and empty
        /// text.
        /// </summary>
        internal bool AreBERegFilePathsValid(out string TextResult)
        {
            bool bResults = true;
            string ResultsBuilder = string.Empty;
            try
            {
                PropertyInfo[] Props = typeof(BE_Var.Folder).GetProperties(BindingFlags.Static | BindingFlags.Public);
                foreach (PropertyInfo Prop in Props)
                {
                    // For a static property the target argument of GetValue is ignored, so passing
                    // a Type object here is harmless. A null property value would throw on
                    // ToString and be caught below.
                    string sExpVal = Expand.Value(Db, Expand.By.Path, Prop.GetValue(Props.GetType(), null).ToString());
                    DirectoryInfo diVerify = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupByPath(Db, sExpVal, SystemView.Active64);
                    if (!diVerify.Exists)
                    {
                        bResults = false;
                        ResultsBuilder += LtStringEx.Translate(LtString.Format("AreBERegFilePathsValid_Missing_FMT_LT", new object[] { Prop.Name, sExpVal }));
                    }
                    else
                    {
                        ResultsBuilder += LtStringEx.Translate(LtString.Format("AreBERegFilePathsValid_OK_FMT_LT", new object[] { Prop.Name, sExpVal }));
                    }

                    // Every line gets a newline, and the trim after the loop removes only the last
                    // one.
                    ResultsBuilder += "\n";
                }

                ResultsBuilder = ResultsBuilder.TrimEnd('\n');
            }
            catch (Exception pEx)
            {
                // Failures are logged as info rather than internal exceptions, so the caller only
                // sees a false result.
                this.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.InfoException, pEx.StackTrace));
                bResults = false;
                TextResult = string.Empty;
            }

            // Runs on both paths, so the text may hold the lines built before the exception.
            TextResult = ResultsBuilder;
            return bResults;
        }

        /// <summary>
        /// True when the process lookup finds a record whose name matches the updater pattern and
        /// that name is non-empty. Lookup failures are logged and count as not running.
        /// </summary>
        private bool IsLuGetUpdatesRunning()
        {
            bool bResults = false;

            SqlWhere Constrains = new SqlWhere();
            // The % on both sides makes a contains-match on the process name.
            Constrains.And(ProcessTbl.ProcessName_LTH, SqlWhere.Operator.Like, "%lugetupdates%");
            Process ProcessLookup = null;
            try
            {
                ProcessLookup = Process.Lookup(Db, Constrains);
            }
            catch(Exception pEx)
            {
                bResults = false;
                this.Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.InternalException, pEx.ToString()));
            }

            // A null result or an empty name both mean not running.
            if ((ProcessLookup != null) && (!string.IsNullOrEmpty(ProcessLookup.Name)))
                bResults = true;
            
            return bResults;
        }

        /// <summary>
        /// True when the application log holds at least one Error event with ID 1000 whose message
        /// matches the server pattern. No exception handling here, so failures propagate to the
        /// caller's handler.
        /// </summary>
        private bool EventID1000()
        {
            bool bResult = false;
            EventIdReportHelp.EventIDReportHelper myHelper = new EventIdReportHelp.EventIDReportHelper(Db);
            EventLogEntry LookUp = new EventLogEntry();
            LookUp.EventID = 1000;
            LookUp.EventType = System.Diagnostics.EventLogEntryType.Error;
            LookUp.LogName = "application".ToLower();
            LookUp.Message = "%beserver%".ToLower();
            if (myHelper.DoEventsExist(LookUp))
                bResult = true;
            return bResult;
        }

        /// <summary>
        /// Reads the Security Disabled value under the engine agents key in the 64-bit registry
        /// view. True only when the value exists and equals 1; any other value, or a missing value,
        /// gives false.
        /// </summary>
        internal bool BESecurityDisabled()
        {
            bool bResult = false;
            StRegValue securityDisabled = StRegValue.LookupByPath(Db, new RegPath(@"HKEY_LOCAL_MACHINE\Software\Alvovio\Backup Exec for Windows\Backup Exec\Engine\Agents"), "Security Disabled", SystemView.Active64);
            if(securityDisabled.Exists)
            {
                if (securityDisabled.IntValue == 1)
                    bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        internal bool ADTrustedDelegation()
        {
            return false;
        }

        /// <summary>
        /// True when the port query returns at least one row; UsageInfo then holds one formatted
        /// line per row with the owning file name. A port of zero or less returns false with empty
        /// text. An empty protocol makes GeneratePortSQLObject return null, and the inner handler
        /// turns the resulting exception into false.
        /// </summary>
        private bool IsPortInUse(int PortToCheck, string NetProtocol, out string UsageInfo)
        {
            bool bResults = false;
            string ResultsBuilder = string.Empty;
            try
            {
                if (PortToCheck > 0)
                {
                    Sql PortSql = GeneratePortSQLObject(PortToCheck, NetProtocol);
                    try
                    {
                        // Each row is a listener on the port joined to its process, file and
                        // directory, as built by GeneratePortSQLObject.
                        DataTable dtListenerConfigTable = PortSql.ExecuteRows();
                        if (dtListenerConfigTable.Rows.Count > 0)
                        {
                            bResults = true;
                            foreach (DataRow MatchingRows in dtListenerConfigTable.Rows)
                            {
                                // Cuts the file name at its first dot, then trims and upper-cases
                                // it, e.g. "server.exe" becomes "SERVER". A name starting with a
                                // dot, or with no dot, is kept whole.
                                string myFilename = MatchingRows[iFilename].ToString().IndexOf(".") > 0 ? MatchingRows[iFilename].ToString().Remove(MatchingRows[iFilename].ToString().IndexOf(".")).Trim().ToUpper() : MatchingRows[iFilename].ToString().Trim().ToUpper();

                                ResultsBuilder += LtString.Format("57802_ProcessBAD_FMT_LT", new object[] { myFilename, NetProtocol, PortToCheck });
                                ResultsBuilder += "\n";
                            }

                            ResultsBuilder = ResultsBuilder.TrimEnd('\n');
                        }
                    }
                    catch (Exception pEx)
                    {
                        // Query failures are logged as info and report the port as free, with no
                        // text.
                        this.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.InfoException, pEx.StackTrace));
                        bResults = false;
                        ResultsBuilder = string.Empty;
                    }
                }
            }
            catch (Exception pEx)
            {
                // Outer handler for anything thrown outside the query block; it also reports the
                // port as free.
                this.Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.InternalException, pEx.ToString()));
                bResults = false;
                ResultsBuilder = string.Empty;
            }

            UsageInfo = ResultsBuilder;

            return bResults;
        }

        /// <summary>
        /// Returns null unless the port is positive and the protocol non-empty. Otherwise it
        /// selects network rows with that local port and a protocol like the given text,
        /// inner-joined to process, file and directory. Because the joins are inner, listeners
        /// whose process has no file or directory record are not returned.
        /// </summary>
        internal Sql GeneratePortSQLObject(int PortNum, string PortProtocol)
        {
            Sql PortSql = null;
            if ((PortNum > 0) && (!string.IsNullOrEmpty(PortProtocol)))
            {
                PortSql = new Sql(Db, NetworkRowTbl.ToString());
                SqlWhere PortCheck_Constraints = new SqlWhere();
                PortCheck_Constraints.And<Int32>(NetworkRowTbl.LocalPort_LTH, SqlWhere.Operator.Equal, PortNum);
                if (!string.IsNullOrEmpty(PortProtocol))
                    PortCheck_Constraints.And(NetworkRowTbl.Protocol_LTH, SqlWhere.Operator.Like, PortProtocol);
                // The field order here fixes the column indexes held in iLocalAddress, iFilename
                // and iProcessName.
                PortSql.AddFields(NetworkRowTbl.Protocol_LTH, NetworkRowTbl.State_LTHD, NetworkRowTbl.LocalAddress_LTH, NetworkRowTbl.LocalPort_LTH, FsFiles.Filename_LTH, FsDirectories.Path_LTH, ProcessTbl.ProcessName_LTH);
                PortSql.Join(SqlInst.JoinType.Inner, ProcessTbl.ProcessID_LTH, NetworkRowTbl.ProcessId_LTH);
                PortSql.Join(SqlInst.JoinType.Inner, FsFiles.UID, ProcessTbl.FileIdFK);
                PortSql.Join(SqlInst.JoinType.Inner, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
                PortSql.Where = PortCheck_Constraints;
            }
            
            return PortSql;
        }

        /// <summary>
        /// Two columns, status then results, matching the status cell and text cell of each row
        /// built in AddTestEX.
        /// </summary>
        internal List<Header> AddReportHeader()
        {
            return new List<Header>()
            {
                new Header("MsftOs_RBP_NetworkPorts_Status_LT"),
                new Header("MsftOs_RBP_NetworkPorts_Results_LT")
            };
        }

        /// <summary>
        /// Adds one test holding a single two-cell row (status, text) with its links, status and
        /// result title. It then resets all four arguments so the caller's next block starts from
        /// empty links, empty text, Ok status and empty title. Exceptions while building the row
        /// are discarded, and the reset still runs.
        /// </summary>
        internal void AddTestEX(List<RptKb> ExKBs, ref string CellString, ref SdRptTbl.StatusType CellStatus, ref string ResultTitle)
        {
            try
            {
                Row cfgRow = new Row();
                cfgRow.Cells.AddRange(new Cell[] { new StatusCell(CellStatus), new TextCell(CellString) });

                TestsMultipleCol Ex_57802_Entries = new TestsMultipleCol();
                Ex_57802_Entries.ShowHeaders = false;
                Ex_57802_Entries.ShowGridLines = false;
                Ex_57802_Entries.Headers = this.AddReportHeader();
                Ex_57802_Entries.Rows.Add(cfgRow);

                TestResultEx myTestResult = new TestResultEx(RptGuid, ShortName);
                myTestResult.Kbs = ExKBs;
                myTestResult.Tests = Ex_57802_Entries;
                myTestResult.Status = CellStatus;
                myTestResult.Result = ResultTitle;
                // Each call adds a separate test under the same report key, one per pattern block.
                AddTest(myTestResult);
            }
            catch(Exception pEx)
            {
                pEx.ToString();
            }

            // The reset must follow AddTest; GenerateResults depends on it to start each block
            // from Ok with no leftover links.
            ExKBs.Clear();
            CellString = string.Empty;
            CellStatus = SdRptTbl.StatusType.Ok;
            ResultTitle = string.Empty;
        }

        /// <summary>
        /// One counter per message pattern, plus TotalCount for every entry and NO_MATCH for
        /// entries that matched no pattern. One entry can match several patterns, so the pattern
        /// counters can sum to more than TotalCount.
        /// </summary>
        internal struct IntErr_N_OBJ_Counter
        {
            internal int TotalCount;
            internal int NO_MATCH; // fallback
            internal int IE_FFFFFFFF80004005_OBJ_10;
            internal int IE_FFFFFFFFE00081E2_OBJ_C;
            internal int IE_FFFFFFFFE000E1CC_OBJ_1;
            internal int IE_FFFFFFFFFFFFFFEA_OBJ_A;
            internal int IE_FFFFFFFFFFFFFFEA_OBJ_B;
            internal int IE_FFFFFFFFFFFFFFF2_OBJ_A;
            internal int IE_FFFFFFFFFFFFFFFF_OBJ_A;
            internal int IE_FFFFFFFFFFFFFFFF_OBJ_33;
            internal int IE_A_OBJ_D;
            internal int IE_D_OBJ_E;
            internal int IE_10D9_OBJ_FFFFFFFFFFFFFFFF;
            internal int IE_61040001_OBJ_FFFFFFFFFFFFFFF5;
            internal int IE_61040001_OBJ_FFFFFFFFFFFFFFFF;
        }

        /// <summary>
        /// Checks every entry against each pattern independently. A pattern matches when its
        /// bracketed code occurs and the last occurrence of its context text ("10.", "51." and so
        /// on) comes after the first occurrence of that code. Example: a message with "(-1)"
        /// followed later by both "10." and "51." counts once in each of the two "(-1)" counters. A
        /// null message throws, which Run's handler turns into an internal error.
        /// </summary>
        internal IntErr_N_OBJ_Counter ParseAndCountEntries(List<EventLogEntry> EventEntries)
        {
            IntErr_N_OBJ_Counter Results = new IntErr_N_OBJ_Counter();

            foreach (EventLogEntry Entry in EventEntries)
            {
                // Becomes true when any pattern matches; the NO_MATCH counter is incremented only
                // when it stays false.
                bool NO_MATCH = false;

                // *INTERNAL ERROR: 0xFFFFFFFF80004005, object/Context 0x10
                if (Entry.Message.IndexOf("(-2147467259)") >= 0 && Entry.Message.LastIndexOf("16.") > Entry.Message.IndexOf("(-2147467259)"))
                {
                    Results.IE_FFFFFFFF80004005_OBJ_10 = Results.IE_FFFFFFFF80004005_OBJ_10 + 1;
                    NO_MATCH = true;
                }

                // *INTERNAL ERROR: 0xFFFFFFFFE00081E2, object/Context 0xC
                if (Entry.Message.IndexOf("(-536837662)") >= 0 && Entry.Message.IndexOf("(-536837662)") < Entry.Message.LastIndexOf("12."))
                {
                    NO_MATCH = true;
                    Results.IE_FFFFFFFFE00081E2_OBJ_C = Results.IE_FFFFFFFFE00081E2_OBJ_C + 1;
                }

                // *INTERNAL ERROR: 0xFFFFFFFFE000E1CC, object/Context 0x1
                if (Entry.Message.IndexOf("(-536813108)") >= 0 && Entry.Message.IndexOf("(-536813108)") < Entry.Message.LastIndexOf(" 1."))
                {
                    NO_MATCH = true;
                    Results.IE_FFFFFFFFE000E1CC_OBJ_1 = Results.IE_FFFFFFFFE000E1CC_OBJ_1 + 1;
                }

                // *INTERNAL ERROR: 0xFFFFFFFFFFFFFFEA, object/Context 0xA
                if (Entry.Message.IndexOf("(-22)") >= 0 && Entry.Message.IndexOf("(-22)") < Entry.Message.LastIndexOf("10."))
                {
                    NO_MATCH = true;
                    Results.IE_FFFFFFFFFFFFFFEA_OBJ_A = Results.IE_FFFFFFFFFFFFFFEA_OBJ_A + 1;
                }

                // *INTERNAL ERROR: 0xFFFFFFFFFFFFFFEA, object/Context 0xB
                if (Entry.Message.IndexOf("(-22)") >= 0 && Entry.Message.IndexOf("(-22)") < Entry.Message.LastIndexOf("11."))
                {
                    NO_MATCH = true;
                    Results.IE_FFFFFFFFFFFFFFEA_OBJ_B = Results.IE_FFFFFFFFFFFFFFEA_OBJ_B + 1;
                }

                // *INTERNAL ERROR: 0xFFFFFFFFFFFFFFF2, object/Context 0xA
                if (Entry.Message.IndexOf("(-14)") >= 0 && Entry.Message.IndexOf("(-14)") < Entry.Message.LastIndexOf("10."))
                {
                    NO_MATCH = true;
                    Results.IE_FFFFFFFFFFFFFFF2_OBJ_A = Results.IE_FFFFFFFFFFFFFFF2_OBJ_A + 1;
                }

                // *INTERNAL ERROR: 0xFFFFFFFFFFFFFFFF, object/Context 0xA
                if (Entry.Message.IndexOf("(-1)") >= 0 && Entry.Message.IndexOf("(-1)") < Entry.Message.LastIndexOf("10."))
                {
                    NO_MATCH = true;
                    Results.IE_FFFFFFFFFFFFFFFF_OBJ_A = Results.IE_FFFFFFFFFFFFFFFF_OBJ_A + 1;
                }

                // *INTERNAL ERROR: 0xFFFFFFFFFFFFFFFF, object/Context 0x33
                if (Entry.Message.IndexOf("(-1)") >= 0 && Entry.Message.IndexOf("(-1)") < Entry.Message.LastIndexOf("51."))
                {
                    NO_MATCH = true;
                    Results.IE_FFFFFFFFFFFFFFFF_OBJ_33 = Results.IE_FFFFFFFFFFFFFFFF_OBJ_33 + 1;
                }

                // *INTERNAL ERROR: 0xA, object/Context 0xD
                if (Entry.Message.IndexOf("(10)") >= 0 && Entry.Message.IndexOf("(10)") < Entry.Message.LastIndexOf("13."))
                {
                    NO_MATCH = true;
                    Results.IE_A_OBJ_D = Results.IE_A_OBJ_D + 1;
                }

                // *INTERNAL ERROR: 0xD, object/Context 0xE
                if (Entry.Message.IndexOf("(13)") >= 0 && Entry.Message.IndexOf("(13)") < Entry.Message.LastIndexOf(" 14."))
                {
                    NO_MATCH = true;
                    Results.IE_D_OBJ_E = Results.IE_D_OBJ_E + 1;
                }

                // *INTERNAL ERROR: 0x10D9, object/Context 0xFFFFFFFFFFFFFFFF
                if (Entry.Message.IndexOf("(4313)") >= 0 && Entry.Message.IndexOf("(4313)") < Entry.Message.LastIndexOf("-1."))
                {
                    NO_MATCH = true;
                    Results.IE_10D9_OBJ_FFFFFFFFFFFFFFFF = Results.IE_10D9_OBJ_FFFFFFFFFFFFFFFF + 1;
                }

                // *INTERNAL ERROR: 0x61040001, object/Context 0xFFFFFFFFFFFFFFF5
                if (Entry.Message.IndexOf("(1627652097)") >= 0 && Entry.Message.IndexOf("(1627652097)") < Entry.Message.LastIndexOf("-11."))
                {
                    NO_MATCH = true;
                    Results.IE_61040001_OBJ_FFFFFFFFFFFFFFF5 = Results.IE_61040001_OBJ_FFFFFFFFFFFFFFF5 + 1;
                }

                // *INTERNAL ERROR: 0x61040001, object/Context 0xFFFFFFFFFFFFFFFF
                if (Entry.Message.IndexOf("(1627652097)") >= 0 && Entry.Message.IndexOf("(1627652097)") < Entry.Message.LastIndexOf("-1."))
                {
                    NO_MATCH = true;
                    Results.IE_61040001_OBJ_FFFFFFFFFFFFFFFF = Results.IE_61040001_OBJ_FFFFFFFFFFFFFFFF + 1;
                }

                if (!NO_MATCH)
                    Results.NO_MATCH = Results.NO_MATCH + 1;

                // Counted for every entry, whether or not it matched, and used as the total in the
                // summary text.
                ++Results.TotalCount;
            }

            return Results;
        }
    }
}
