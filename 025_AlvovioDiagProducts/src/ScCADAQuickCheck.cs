/*
 * Builds a plain-text health report for one customer database and hands the finished file to the
 * collection framework. Run resolves the database for ForProduct, opens a temp file named after
 * Product, writes header lines and the stored version, then calls the section writers in a fixed
 * order: sampling, searches, CaseID checks, case tree, legal hold errors and analytics. Each
 * writer sends SQL through the shared SqlDb and appends its text and result tables to the shared
 * SqlCollector, so they can only run after Run has set both fields. The sampling writer swallows
 * its own exceptions; an exception in any other writer ends the run through Run's catch, which
 * logs it, closes the file and skips collecting it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Collector subclass whose only entry point is Run; the private section writers use fields
    /// that only Run sets. AddNameToSource is overridden to true, and the progress label is
    /// formatted with ForProduct.
    /// </summary>
    public class ScCADAQuickCheck : Collector
    {
        /// <summary>
        /// Created in Run over SqlDb and Db; every section writer appends through it. Run's catch
        /// closes it only when it exists, so a failure while resolving the database leaves it null
        /// and nothing is closed.
        /// </summary>
        private SqlScriptCollector SqlCollector = null;
        /// <summary>
        /// Customer database resolved in Run from Db and ForProduct; every query in this class runs
        /// against it, while Db itself only goes to the collector constructor and to the error log.
        /// </summary>
        private CommonDb SqlDb = null;
        /// <summary>
        /// Used only to name the temp file and the collection path; the database lookup and the
        /// progress text use ForProduct instead.
        /// </summary>
        public string Product { get; set; }
        protected override bool AddNameToSource { get { return true; } }
        public override string ProgressOperation { get { return LtString.Format("ScCADAQuickCheck_LT", ForProduct); } }

        /// <summary>
        /// Returns Failed when the file cannot be opened, Completed after all sections are written
        /// and the file is collected, and Error when any exception reaches the catch. In the Error
        /// case the partial file is closed but not collected.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            try
            {
                SqlDb = EVUtils.GetCustomerDb(Db, ForProduct);

                SqlCollector = new SqlScriptCollector(SqlDb, Db);
                // The file name embeds Product: a Product of X gives QuickCheck_X.txt in the
                // private temp directory, and a null Product gives QuickCheck_.txt because string
                // concatenation treats null as empty.
                string filename = Path.Combine(App.Current.PrivateTempDir, "QuickCheck_" + Product + ".txt");
                // An open failure returns Failed with nothing logged, unlike the Error path below.
                if (!SqlCollector.OpenFile(filename))
                {
                    return (SdCmdTbl.Status.Failed);
                }

                SqlCollector.AppendToFile("Accelerator Customer information begins ...");
                SqlCollector.AppendNewLine();
                SqlCollector.AppendToFile("Accelerator Customer Database Name: " + SqlDb.DbName);
                SqlCollector.AppendNewLine();

                // Reads the value of a tblConfig key ending in Version. The string is kept and
                // passed on so the CaseID section can decide whether to add its HashType check.
                string tempVersion = Sql.ExecuteScalar<string>(SqlDb, "SELECT [Value] FROM tblConfig WITH (NOLOCK) WHERE ([Key] LIKE '%Version')");

                // A null or empty version only drops this line; the version history table below is
                // written regardless.
                if (!string.IsNullOrEmpty(tempVersion))
                {
                    SqlCollector.AppendToFile("Accelerator Database Version:  " + tempVersion);
                    SqlCollector.AppendNewLine();
                }

                SqlCollector.AppendToFile("Accelerator Database Version History:");
                SqlCollector.AppendTable("SELECT PreviousVersion, CurrentVersion FROM tblVersionHistory WITH (NOLOCK)");
                SqlCollector.AppendNewLine();

                // The call order here is the order of sections in the report. GetNonSystmeCaseInfo
                // needs tempVersion from above, and a throw in any of these except GetSamplingInfo
                // skips every later section and the collection step.
                GetSamplingInfo();
                GetSearchInfo();
                GetNonSystmeCaseInfo(tempVersion);
                GetTblTreeInfo();
                GetLegalHoldErrorInfo();
                GetAnalyticsInfo();

                // Closing comes before collecting. The collection path puts the file under a
                // folder built from Product, with CADAQuickCheck_LT as the last segment.
                SqlCollector.CloseFile();
                SqlCollector.CollectFile(filename, string.Format(@"DataByApplication_LT\Alvovio_LT\{0}_LT\CADAQuickCheck_LT", Product), null, null);
                return (SdCmdTbl.Status.Completed);
            }
            catch (Exception ex)
            {
                // The log entry carries only the exception message, is attributed to this
                // collector and is written through Db, not the customer database.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.Message).Write(Db);
                // The collector exists only if the failure came after it was created; closing here
                // leaves a partial file that is never collected.
                if (SqlCollector != null)
                {
                    SqlCollector.CloseFile();
                }
                return (SdCmdTbl.Status.Error);
            }
        }

        /// <summary>
        /// Writes the sampling section only when tblCase holds at least one case of type 101 or
        /// 102; otherwise nothing at all is written, not even the heading. Any exception, including
        /// one from the gating query, is caught and ignored so the remaining sections still run.
        /// </summary>
        private void GetSamplingInfo()
        {
            try
            {
                DataTable tempSampleCaseTbl = Sql.ExecuteRows(SqlDb, "SELECT DISTINCT(Type) FROM tblCase WITH (NOLOCK) WHERE Type BETWEEN 101 AND 102", DbException.Throw.Yes);

                if (tempSampleCaseTbl != null && tempSampleCaseTbl.Rows.Count > 0)
                {
                    SqlCollector.AppendToFile("Compliance Accelerator Sampling information:");
                    // Each UNION branch puts a label in front of the matching tblConfig values.
                    // Several keys can match each LIKE pattern and UNION removes duplicate rows,
                    // so a branch may give zero, one or several rows; %Status% matches any key
                    // containing Status.
                    string query1 = @"SELECT 'Last First Pass:  '+[Value] AS 'Sampling Status' FROM tblConfig WITH (NOLOCK) WHERE ([Key]) LIKE '%First Pass%'
                                UNION SELECT 'Last Sample:  '+[Value] FROM tblConfig WITH (NOLOCK) WHERE ([Key]) LIKE '%Last Sample%'
                                UNION SELECT 'Sample Status:  '+[Value] FROM tblConfig WITH (NOLOCK) WHERE ([Key]) LIKE '%Status%'";
                    SqlCollector.AppendTable(query1);

                    // Resolved and unresolved split on KVSSaveSetID being non-empty or empty. Rows
                    // with a NULL KVSSaveSetID match neither, because comparisons with NULL are
                    // unknown, so only the last branch, which accepts NULL or empty, counts them.
                    string query2 = @"SELECT 'Total Count in tblCapturedItems:' AS 'Sampled Item Status', COUNT(*) AS 'Counts' FROM tblCapturedItems WITH (NOLOCK)
                            UNION SELECT 'Total Count in tblVaultSamples:  ', COUNT(*) FROM tblVaultSamples WITH (NOLOCK)
                            UNION SELECT 'Resolved Items Count:  ', COUNT(*) FROM tblVaultSamples WITH (NOLOCK) WHERE KVSSaveSetID <> ''
                            UNION SELECT 'Unresolved Items Count:  ', COUNT(*) FROM tblVaultSamples WITH (NOLOCK) WHERE KVSSaveSetID = ''
                            UNION SELECT'Count of Items with NULL KVSSavesetIDs in tblVaultSamples:  ', COUNT(*) FROM tblVaultSamples WITH (NOLOCK) WHERE KVSSaveSetID IS NULL OR KVSSavesetID = ''";
                    SqlCollector.AppendTable(query2);

                    SqlCollector.AppendNewLine();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Unlike the sampling section this one has no try/catch, so a failing query ends the whole
        /// run through Run's catch. It writes single count lines, then a per-archive table for
        /// status 2 searches, then three detail tables only if some active search is old.
        /// </summary>
        private void GetSearchInfo()
        {
            SqlCollector.AppendToFile("Searches information:");
            // Statuses 2, 5 and 6 count as active here; the same set drives the over-24-hours
            // count and the detail tables further down.
            Int32 activeSearches = Sql.ExecuteScalar<int>(SqlDb, @"SELECT COUNT(*) FROM tblIntSearches tis WITH (NOLOCK) WHERE StatusID IN (2,5,6)");
            SqlCollector.AppendToFile("Number of active Searches: " + activeSearches);

            // The age test compares dates as text in CONVERT style 102 (year.month.day), which
            // sorts like the dates and drops the time. A search counts only when its run date
            // falls before yesterday's date: run yesterday at any hour it is not counted, run the
            // day before yesterday it is.
            Int32 activeSearches2 = Sql.ExecuteScalar<int>(SqlDb, @"SELECT COUNT(*) FROM tblIntSearches tis WITH (NOLOCK) WHERE StatusID IN (2,5,6) AND CONVERT(varchar(10), tis.RunDate, 102) < CONVERT(varchar(10), (DATEADD(day, -1, GETDATE())),102)");
            SqlCollector.AppendToFile("Number of active Searches over 24 hours: " + activeSearches2);

            Int32 PendingAcceptSearches = Sql.ExecuteScalar<int>(SqlDb, @"SELECT COUNT(*) FROM tblIntSearches WITH (NOLOCK) WHERE StatusID IN (3, 10)");
            SqlCollector.AppendToFile("Number of Searches in Pending Acceptance Status: " + PendingAcceptSearches);

            Int32 pausingSearches = Sql.ExecuteScalar<int>(SqlDb, @"SELECT COUNT(*) FROM tblIntSearches tis WITH (NOLOCK) WHERE StatusID IN (175, 176, 177)");
            SqlCollector.AppendToFile("Number of Searches in To Be Paused, Pausing or Paused Status: " + pausingSearches);

            // Raw row counts of the search item and search result tables, with no status filter.
            Int32 tblSearchItemsEntries = Sql.ExecuteScalar<int>(SqlDb, @"SELECT COUNT(*) FROM tblSearchItems WITH (NOLOCK)");
            SqlCollector.AppendToFile("Number of items in tblSearchItems: " + tblSearchItemsEntries);

            Int32 tblSearchResultsEntries = Sql.ExecuteScalar<int>(SqlDb, @"SELECT COUNT(*) FROM tblSearchResults WITH (NOLOCK)");
            SqlCollector.AppendToFile("Number of items in tblSearchResults: " + tblSearchResultsEntries);

            Int32 activeExports = Sql.ExecuteScalar<int>(SqlDb, @"SELECT COUNT(*) FROM tblProduction tp WITH (NOLOCK) WHERE tp.StatusID IN (50, 51, 56, 57)");
            SqlCollector.AppendToFile("Number of active Exports/Productions: " + activeExports);

            // Same date-only test as for searches, applied to the CreateDate of productions with
            // status 50, 51, 56 or 57.
            Int32 activeExportsOver24 = Sql.ExecuteScalar<int>(SqlDb, @"SELECT COUNT(*) FROM tblProduction tp WITH (NOLOCK) WHERE tp.StatusID IN (50, 51, 56, 57) AND CONVERT(varchar(10), tp.CreateDate, 102) < CONVERT(varchar(10), (DATEADD(day, -1, GETDATE())),102)");
            SqlCollector.AppendToFile("Number of active Exports/Productions over 24 hours: " + activeExportsOver24);
            SqlCollector.AppendNewLine();


            SqlCollector.AppendToFile("Archives Status of Active Searches:");

            // Groups the archive rows of each status 2 search by archive search status, so a
            // search whose archives are in two statuses gives two rows, each with its own Archive
            // Count. Inner joins drop rows whose status ID has no tblStatus entry.
            string query = @"SELECT tis.SearchID
                                 , tis.Name 'Search Name'
                                 , tis.StatusID 'Search StatusID'
                                 , ts1.Name 'Search Status'
                                 , COUNT(tsv.VaultID) 'Archive Count'
                                 , tsv.StatusID 'Archive Search StatusID'
                                 , ts2.Name 'Archive Search Status'
                            FROM tblSearchVault tsv WITH (NOLOCK)
                            JOIN tblIntSearches tis WITH (NOLOCK) ON tsv.SearchID = tis.SearchID
                            JOIN tblStatus ts1 WITH (NOLOCK) ON tis.StatusID = ts1.StatusID
                            JOIN tblStatus ts2 WITH (NOLOCK) ON tsv.StatusID = ts2.StatusID
                            WHERE tis.StatusID = 2
                            GROUP BY tis.SearchID, tis.Name, tis.StatusID, ts1.Name, ts2.Name, tsv.StatusID
                            ORDER BY tis.SearchID, ts2.Name";
            SqlCollector.AppendTable(query);

            // The result gates the detail tables below. It counts statuses 2, 5 and 6, the
            // statuses the searching, rejecting and accepting tables list.
            Int32 over24search = Sql.ExecuteScalar<int>(SqlDb, @"SELECT COUNT(*) AS 'Number of active searches older than 24 hours'
                                                    FROM tblIntSearches tis WITH (NOLOCK)
                                                    WHERE StatusID IN (2,5,6) AND CONVERT(varchar(10), tis.RunDate,102) < CONVERT(varchar(10), (DATEADD(day, -1, GETDATE())),102)");

            // Zero skips all three detail tables and the trailing blank line. over24search is the
            // same count as activeSearches2, queried again.
            if (over24search > 0)
            {
                // The {0}, {1} and {2} placeholders are filled by string.Format with a label and a
                // troubleshooting text, each quoted as a string literal, and the search status the
                // table lists (2 searching, 5 rejecting, 6 accepting, as counted above).
                string query2 = @"SELECT '{0}' AS 'Rejecting', tc.[Name] AS 'Case Name', tis.[Name] AS 'Search Name', tis.SearchID, tis.RunDate, '{1}' AS 'Troubleshooting Steps'
                                        FROM tblIntSearches tis WITH (NOLOCK)
                                        JOIN tblCase tc WITH (NOLOCK) ON tc.CaseID = tis.CaseID
                                        WHERE tis.StatusID = {2}
                                        AND CONVERT(varchar(10), tis.RunDate, 102) < CONVERT(varchar(10), (DATEADD(day, -1, GETDATE())),102)";
                // string.Format fills the placeholders in order, and the label and text land
                // inside quotes already in the query, so a single quote in either would break the
                // SQL. The first column keeps the header Rejecting in all three tables.
                string s1 = string.Format(query2, @"Searching over 24hrs", @"Use Public TechNote:  http://www.alvovio.com/docs/TECH53400", 2);
                SqlCollector.AppendTable(s1);
                string s2 = string.Format(query2, @"Rejecting over 24hrs", @"Use Internal TechNote TECH68488", 5);
                SqlCollector.AppendTable(s2);
                string s3 = string.Format(query2, @"Accepting over 24hrs", @"Use Internal TechNote TECH68149", 6);
                SqlCollector.AppendTable(s3);

                SqlCollector.AppendNewLine();
            }
        }

        /// <summary>
        /// Always writes the CaseID 4 check, adds the HashType check only for versions parsed into
        /// the ranges below, and ends with a blank line either way.
        /// </summary>
        private void GetNonSystmeCaseInfo(string tempVersion)
        {
            SqlCollector.AppendToFile("This is a check for any non-System tblCase entries with CaseID 4.\\nAny entries shown will cause Search issues after upgrade to 9.0 SP3 and higher, or 10.0 SP1 and higher.\n If any entries are seen below, please consult Technote TECH196179/ETrack 2914521.");
            // Lists CaseID 4 only when its status is not 24 and its type is outside 100, 103, 104
            // and 106; an empty table means no such entry.
            string query = @"SELECT CaseID, Name, Type, StatusID, CreateDate FROM tblCase WITH (NOLOCK)
                                    WHERE CaseID = 4 AND StatusID != 24 AND Type NOT IN (100, 103, 104, 106)";
            SqlCollector.AppendTable(query);

            if (!string.IsNullOrEmpty(tempVersion))
            {
                // The version is read as a single invariant-culture number. Anything else, such as
                // a dotted multi-part version, leaves out the HashType check.
                float tempFloat;
                bool parsed = float.TryParse(tempVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out tempFloat);

                // Both ranges have exclusive bounds: 9.5 and 10.5 qualify, while 9.0, 10.0 and
                // 11.0 do not. A value that failed to parse never qualifies because parsed is
                // tested first.
                if (parsed && ((tempFloat > 9.030 && tempFloat < 9.99999) || (tempFloat > 10.010 && tempFloat < 10.99999)))
                {
                    SqlCollector.AppendToFile("This is a check for any non-System tblCase entries that have NULL HashType values.\\nIf any entries are seen below, please consult Technote TECH196179/ETrack 2914521.\n If any entries are seen below, please consult Technote TECH196179/ETrack 2914521.");
                    // Covers non-system cases whose HashType is NULL or anything other than
                    // SHA256. The explicit IS NULL is needed because != alone is unknown for NULL
                    // and would skip those rows.
                    string query9x = @"SELECT CaseID, Type, CreateDate, HashType FROM tblCase WITH (NOLOCK)
                                 WHERE Type NOT IN (100, 103, 104, 106) AND (HashType IS NULL OR HashType != 'SHA256')";
                    SqlCollector.AppendTable(query9x);
                }
            }
            SqlCollector.AppendNewLine();
        }

        /// <summary>
        /// One child case in the depth walk. index is the entry's position in the list, so
        /// TblTreeTable[index] reaches the same object; Level starts at 0 and the walk raises and
        /// lowers it.
        /// </summary>
        class TblTreeInfo
        {
            public int index;
            public int Level;
            public int CaseID;
            public int ParentID;

            public TblTreeInfo(int idx, int lev, int Case, int parent)
            {
                index = idx;
                Level = lev;
                CaseID = Case;
                ParentID = parent;
            }
        }
        /// <summary>
        /// Writes the tree heading, then nothing more unless at least one non-system case has a
        /// parent other than -1. It computes the depth of nested child cases in memory, then runs a
        /// set of tblTree consistency queries that share the temp table #TEMP1.
        /// </summary>
        private void GetTblTreeInfo()
        {
            SqlCollector.AppendToFile("tblTree information:");
            SqlCollector.AppendNewLine();

            // Only CaseID and ParentCaseID are read, ordered by CaseID. The (int) unboxing below
            // needs both columns to arrive as int; any other type, or DBNull, throws
            // InvalidCastException and ends the run.
            DataTable tblTreeInfoTable = Sql.ExecuteRows(SqlDb, "SELECT CaseID, ParentCaseID FROM tblCase WHERE Type NOT IN (100, 103, 104, 106) ORDER By CaseID", DbException.Throw.Yes);

            if (tblTreeInfoTable != null && tblTreeInfoTable.Rows.Count > 0)
            {
                // Keeps only child cases; top-level cases carry ParentCaseID -1 and never enter
                // the walk.
                DataRow[] filteredRows = tblTreeInfoTable.Select("ParentCaseID <> -1");
                if (filteredRows != null && filteredRows.Length > 0)
                {
                    List<TblTreeInfo> TblTreeTable = new List<TblTreeInfo>();
                    int index = 0;
                    foreach (DataRow rows in filteredRows)
                        TblTreeTable.Add(new TblTreeInfo(index++, 0, (int) rows[0], (int) rows[1]));

                    // Each pass takes the entries at currentLevel, pushes them one level deeper,
                    // then puts back those whose parent is not also at this level, so only entries
                    // with a parent still at this level stay deeper for the next pass.
                    int currentLevel = 0;
                    bool doneSearch = false;

                    // Walks the levels upward from 0 and stops at the first level with no entries,
                    // or after as many levels as there are entries (a parent cycle never empties).
                    // The depth reported afterwards is the value currentLevel has reached at that
                    // point.
                    do
                    {
                        // Trace: child A has a top-level parent, B is under A, C is under B. Level
                        // 0: all are raised to 1, and A is reset to 0 because its parent is not in
                        // the list. Level 1: B and C are raised to 2, and B is reset to 1 because
                        // A is below 1. Level 2: C is raised to 3, then reset to 2 because B is at
                        // 1. Level 3 is empty, so the report shows 3.
                        List<TblTreeInfo> filter = TblTreeTable.FindAll(p => p.Level == currentLevel);
                        if (filter != null && filter.Count > 0)
                        {
                            foreach (TblTreeInfo info in filter)
                                TblTreeTable[info.index].Level = currentLevel + 1;

                            if (currentLevel == 0)
                            {
                                // At level 0 the entries whose parent is not a child case are set back to 0.
                                foreach (TblTreeInfo info in filter)
                                    if (TblTreeTable.Find(p => p.CaseID == info.ParentID) == null)
                                        TblTreeTable[info.index].Level = currentLevel;
                            }
                            else
                            {
                                // Above level 0 an entry drops back to the current level when its
                                // parent sits on a lower level. An entry whose parent was just
                                // raised with it keeps the higher level and is looked at on the
                                // next pass.
                                foreach (TblTreeInfo curinfo in filter)
                                {
                                    TblTreeInfo parent = TblTreeTable.Find(p => p.CaseID == curinfo.ParentID);
                                    if (parent.Level < currentLevel)
                                        TblTreeTable[curinfo.index].Level = currentLevel;
                                }
                            }

                            currentLevel++;
                        }
                        else
                        {
                            doneSearch = true;
                        }
                    } while (!doneSearch && currentLevel <= TblTreeTable.Count);

                    // When every child's parent is top-level, the first pass leaves all entries at
                    // 0 and the next pass finds none, so the report shows 1.
                    SqlCollector.AppendToFile("Levels of nested Child CaseIDs: " + currentLevel);

                    // Builds #TEMP1. The FULL OUTER JOIN keeps cases without tblTree rows (ID
                    // NULL) and tree rows without cases (CaseID NULL), and the LEFT JOIN counts
                    // children whose status is not 24. Expected_lft_rgt_difference is
                    // children*2+1, so 2 children expect rgt-lft = 5. Every later query here reads
                    // #TEMP1, so this one must run before them and before the DROP.
                    string TreeInfoQuery = @"SELECT tc.CaseID, tc.Name, tc.StatusID, tc.FolderType, tc.ParentCaseID, tc.MarkedForDeletion
                            , tt.TreeNodeID, tt.ID, tt.Type, tt.lft, tt.rgt, tt.RootID
                            , (rgt - lft) lft_rgt_difference, COUNT(tc1.CaseID) Child_count, ((COUNT(tc1.CaseID) * 2)+1) Expected_lft_rgt_difference
                            INTO #TEMP1
                            FROM tblCase tc
                            FULL OUTER JOIN tblTree tt ON tc.CaseID = tt.ID
                            LEFT OUTER JOIN tblCase tc1 ON tc1.ParentCaseID = tc.CaseID AND tc1.StatusID != 24
                            GROUP BY tc.CaseID, tc.Name, tc.StatusID, tc.FolderType, tc.ParentCaseID, tc.MarkedForDeletion
                            , tt.TreeNodeID, tt.ID, tt.Type, tt.lft, tt.rgt, tt.RootID
                            ORDER BY tt.lft";
                    SqlCollector.AppendTable(TreeInfoQuery);

                    SqlCollector.AppendToFile("tblTree System entry (expecting 1 row with ID = -1 and lft = 1):");
                    // The system node is matched by TreeNodeID 1 or by ID -1, so if those two
                    // conditions hit different rows, two rows show.
                    SqlCollector.AppendTable("SELECT * FROM tblTree WHERE TreeNodeID = 1 OR ID = '-1'");

                    SqlCollector.AppendToFile("tblCase entries not in tblTree ordered by lft (only Deleted Cases and pre-8.0 Custodian Manager expected):");
                    SqlCollector.AppendTable("SELECT * FROM #TEMP1 WHERE ID IS NULL ORDER BY lft");

                    SqlCollector.AppendToFile("tblTree entries not in tblCase ordered by lft (only System entry expected):");
                    SqlCollector.AppendTable("SELECT * FROM #TEMP1 WHERE CaseID IS NULL ORDER BY lft");

                    SqlCollector.AppendToFile("Top-level Cases with entries in tblTree ordered by lft (multiple entries expected, including System Cases):");
                    SqlCollector.AppendTable("SELECT * FROM #TEMP1 WHERE ParentCaseID = '-1' AND ID IS NOT NULL ORDER BY lft");

                    SqlCollector.AppendToFile("Top-level Cases with no entries in tblTree ordered by lft (only Deleted Cases and pre-8.0 Custodian Manager expected):");
                    SqlCollector.AppendTable("SELECT * FROM #TEMP1 WHERE ParentCaseID = '-1' AND ID IS NULL ORDER BY lft");

                    SqlCollector.AppendToFile("Missing tblTree entries for open CaseIDs ordered by lft (no entries expected, pre-8.0 Custodian Manager may be expected):");
                    SqlCollector.AppendTable("SELECT * FROM #TEMP1 WHERE StatusID != 24 AND ID IS NULL ORDER BY lft");

                    SqlCollector.AppendToFile("tblTree entries with lft/rgt values outside the system values ordered by lft (only System entry expected):");
                    // Flags any tree row whose lft is at or left of the system row's lft, or whose
                    // rgt is at or right of its rgt. The system row meets its own bounds, which is
                    // why it is the one expected entry.
                    SqlCollector.AppendTable(@"SELECT * FROM #TEMP1 WHERE ID IS NOT NULL
                                    AND (lft <= (SELECT lft FROM #TEMP1 WHERE ID = '-1')
                                    OR rgt >= (SELECT rgt FROM #TEMP1 WHERE ID = '-1'))
                                    ORDER BY lft");

                    SqlCollector.AppendToFile("Cases with or without children having miss-matched lft and rgt values ordered by lft: \\n (Any entries here may be parent Cases having child Cases with child Cases)");
                    // The two branches differ only in Child_count being zero or not, so together
                    // they list every case with a positive ID whose span differs from
                    // children*2+1. A parent whose children have their own children has a wider
                    // span and appears here too.
                    SqlCollector.AppendTable(@"SELECT * FROM #TEMP1 WHERE ID > 0 AND Child_count = 0 AND lft_rgt_difference != Expected_lft_rgt_difference
                                    UNION SELECT * FROM #TEMP1 WHERE ID > 0 AND Child_count != 0 AND lft_rgt_difference != Expected_lft_rgt_difference
                                    ORDER BY lft");

                    SqlCollector.AppendToFile("tblTree entries with duplicate lft or rgt values (no entries expected):");
                    // Lists any row sharing an lft or an rgt value with another row. NULL values
                    // are never reported as duplicates because COUNT(lft) and COUNT(rgt) skip
                    // NULLs.
                    SqlCollector.AppendTable(@"SELECT * FROM #TEMP1 WHERE lft IN (SELECT lft FROM #TEMP1 GROUP BY lft HAVING COUNT (lft) > 1)
                                    OR rgt IN (SELECT rgt FROM #TEMP1 GROUP BY rgt HAVING COUNT (rgt) > 1)
                                    ORDER BY lft, rgt");

                    // Drops #TEMP1 after its last reader. It goes through ExecuteRows with
                    // Throw.Yes, so a failure here ends the run like any other query.
                    Sql.ExecuteRows(SqlDb, "DROP TABLE #TEMP1", DbException.Throw.Yes);

                    SqlCollector.AppendNewLine();
                }
            }
        }

        /// <summary>
        /// Counts items with legal status 425 or 427. Zero or less writes a single line and returns
        /// without the trailing blank line; otherwise it writes a grouped table and then one
        /// guidance block per distinct case and error code.
        /// </summary>
        private void GetLegalHoldErrorInfo()
        {
            SqlCollector.AppendToFile("Legal Hold error information:");
            SqlCollector.AppendNewLine();

            Int32 LegalHoldErrors = Sql.ExecuteScalar<int>(SqlDb, @"SELECT COUNT(DiscoveredItemID) AS 'Number of Items with Legal Hold errors'
                                        FROM tblIntDiscoveredItems tidi WITH (NOLOCK)
                                        WHERE LegalStatus IN (425, 427)");

            if (LegalHoldErrors <= 0)
            {
                SqlCollector.AppendToFile("No Legal Hold errors found.");
                return;
            }
            else
            {
                // The error code column takes up to 100 characters after the 11-character marker
                // 'Error Code:' and trims spaces; if the marker is absent, CHARINDEX gives 0 and
                // the text starts at character 11 of LegalError. The expression is repeated in
                // GROUP BY because SQL Server cannot group by a select alias. Inner joins drop
                // items whose case, search or status rows are missing.
                string query = @"SELECT DISTINCT tc.CaseID, tc.name 'Case Name'
	                                , tc.LegalHoldState
	                                , ts1.name 'Legal Hold State'
	                                , tc.LegalHoldStatus, ts2.Name 'Legal Hold Status'
	                                , tc.LegalHoldGroupID
	                                , tis.SearchID, tis.Name 'Search Name', tis.RunDate 'Search Run Date'
	                                , tidi.LegalStatus 'Item LegalStatus', ts3.name 'Item Legal Hold Status'
	                                , RTRIM(LTRIM(SUBSTRING(tidi.LegalError, CHARINDEX('Error Code:', tidi.LegalError) + 11, 100))) AS 'Legal Error Code'
	                                , COUNT(tidi.DiscoveredItemID) 'Item Count'
                                FROM tblIntDiscoveredItems tidi
                                JOIN tblCase tc ON tidi.CaseID = tc.CaseID
                                JOIN tblStatus ts1 ON tc.LegalHoldState = ts1.StatusID
                                JOIN tblStatus ts2 ON tc.LegalHoldStatus = ts2.StatusID
                                JOIN tblIntSearches tis ON tidi.SearchID = tis.SearchID
                                JOIN tblStatus ts3 ON tidi.LegalStatus = ts3.StatusID
                                WHERE tidi.LegalStatus IN (425, 427)
                                GROUP BY tc.CaseID, tc.name, tc.LegalHoldState ,ts1.name, tc.LegalHoldStatus, ts2.Name, tc.LegalHoldGroupID, tis.SearchID, tis.Name, tis.RunDate, tidi.LegalStatus, ts3.name, RTRIM(LTRIM(SUBSTRING(tidi.LegalError, CHARINDEX('Error Code:', tidi.LegalError) + 11, 100)))
                                ORDER BY tc.CaseID, tis.SearchID, tidi.LegalStatus";
                SqlCollector.AppendTable(query);

                // Uses the same extraction as the table above, giving one row per distinct CaseID
                // and code text. row[0] is the CaseID and row[1] is the code text.
                DataTable tempLegalHoldErrorsInfo = Sql.ExecuteRows(SqlDb, @"SELECT DISTINCT CaseID, RTRIM(LTRIM(SUBSTRING(LegalError, CHARINDEX('Error Code:', LegalError) + 11, 100)))
                        FROM tblIntDiscoveredItems
                        WHERE LegalStatus IN (425, 427)", DbException.Throw.Yes);

                if (tempLegalHoldErrorsInfo != null && tempLegalHoldErrorsInfo.Rows.Count > 0)
                {
                    foreach (DataRow row in tempLegalHoldErrorsInfo.Rows)
                    {
                        // When the extracted text is not a plain integer the code is taken as 0,
                        // which falls to the generic guidance below.
                        int legalErrorCode;
                        Int32.TryParse(row[1].ToString(), out legalErrorCode);
                        SqlCollector.AppendToFile(string.Format("Information for CaseID {0}, Legal Hold Error Code {1} :", row[0].ToString(), row[1].ToString()));
                        // Case labels are written in hex, but the parsed text is decimal, so the
                        // text 768 selects 0x300 and -2147220728 selects its own label. Every
                        // block, whatever the case, ends with the general pointer and a blank
                        // line.
                        switch (legalErrorCode)
                        {
                            case 0x300:
                                SqlCollector.AppendToFile("The item was unavailable, possibly due to an RPC Service being unavailable.");
                                break;
                            case 0x301:
                                SqlCollector.AppendToFile("The Archive containing the item was full.");
                                break;
                            case 0x302:
                                SqlCollector.AppendToFile("The item could not be accessed due to the Storage Service being busy.");
                                break;
                            case 0x303:
                                SqlCollector.AppendToFile("The Vault Service Account did not have access to the item due to a permission change.");
                                break;
                            case 0x304:
                                SqlCollector.AppendToFile("TA bad parameter was passed to the Legal Hold operation that prevented the item from being placed on Legal Hold.");
                                break;
                            case 0x305:
                                SqlCollector.AppendToFile("An ambiguous parameter was passed to the Legal Hold operation that prevented the item from being placed on Legal Hold.");
                                break;
                            case 0x306:
                                SqlCollector.AppendToFile("An internal failure occurred.");
                                break;
                            case 0x307:
                                SqlCollector.AppendToFile("The item was been deleted before it could be placed on hold and no longer exists in the Vault Store Database.");
                                break;
                            case 0x308:
                                SqlCollector.AppendToFile("The Archive, Vault Store or Retention Category under which the item was Archived does not exist.");
                                break;
                            case 0x309:
                                SqlCollector.AppendToFile("The Legal Hold for the item has been barred from removal.");
                                break;
                            case -2147220728:
                                SqlCollector.AppendToFile(@"There are communications issues between the Enterprise Vault Server for the associated Vault Store and the Discovery Accelerator Server.
                                            If the AcceleratorService DTrace states:
                                                 No such interface supported (0x80004002)
                                            , verify the Registry entries and EV Binaries on both Servers are the correct matched versions.
                                            If the AcceleratorService DTrace states:
                                                 Exception: An internal failure occurred. Internal Error: The parameter is incorrect. [0x80070057.
                                                 Info:{C2.EN_US} An COM error occurs [adding] holds, Error Code: -2147220730 Diag:HRESULT: 80040306
                                            , follow the instructions in Technote http://www.alvovio.com/docs/TECH180872.");
                                break;
                            case -2147220732:
                                SqlCollector.AppendToFile(@"There are communications issues between the StorageOnlineOpns Process on the Enterprise Vault Server(s) for the associated Vault Store(s) and the Discovery Accelerator Server.
                                            This issue has been found to be caused by a hung StorageOnlineOpns Process that is awaiting information from some source, such as Discovery Accelerator.
                                            The cause of the StorageOnlineOpns Process hang can be having Backtrace enabled on the EV Server for troubleshooting purposes.
                                            See Technote http://www.alvovio.com/docs/TECH66365 for steps to ensure Backtrace is fully disabled.");
                                break;
                            case -2147220736:
                                SqlCollector.AppendToFile(@"he Enterprise Vault Storage Service for the associated Vault Store is not found to be accessible");
                                break;
                            case 0x30a:
                                SqlCollector.AppendToFile(@"The license to allow Legal Hold placement does not exist.
                                            Contact your Alvovio Sales representative to obtain the applicable license required to place items on Legal Hold.
                                            Please refer to the Discovery Accelerator Installation Guide for the proper steps to install the license.");
                                break;
                            case 0x30b:
                                SqlCollector.AppendToFile(@"The license to allow Legal Hold placement has expired.
                                Contact your Alvovio Sales representative to obtain the applicable license required to place items on Legal Hold.
                                Please refer to the Discovery Accelerator Installation Guide for the proper steps to install the license.");
                                break;
                            case 0x30c:
                                SqlCollector.AppendToFile("An invalid device has been referenced. Contact Alvovio Technical Support for further assistance.");
                                break;
                            default:
                                SqlCollector.AppendToFile(@"This error code may not be listed in our database.
                                                If no information for the Legal Hold Error Code is listed above and the LegalError column shows a
                                                truncated number similar to -214722, please refer to Technote http://www.alvovio.com/docs/TECH61297
                                                for more information on how to obtain the full error code. Then refer to the same Technote for more
                                                information on the error code. Otherwise please contact Alvovio Technical Support.");
                                break;
                        }
                        SqlCollector.AppendToFile(@"For more details on Legal Hold error codes please see the following Technote:
                                            http://www.alvovio.com/docs/TECH61297");
                        SqlCollector.AppendNewLine();
                    }
                }
            }
        }

        /// <summary>
        /// Writes three parts: cases whose current or last analytics status is not 856, a full-text
        /// index condition table built by one multi-statement script, and checks for archives with
        /// a NULL VaultServerID. It has no try/catch, so any failing query ends the run.
        /// </summary>
        private void GetAnalyticsInfo()
        {
            SqlCollector.AppendToFile("Analytics information:");
            SqlCollector.AppendNewLine();

            // Because of the inner joins to tblStatus, a case whose status ID has no tblStatus row
            // is left out even when it differs from 856.
            string query = @"SELECT tc.CaseID, tc.Name, tc.LastAnalyticsStatusID, ts1.Name Last_Analytics_Status, tc.AnalyticsStatusID, ts2.Name Current_Analytics_Status
                            FROM tblCase tc WITH (NOLOCK)
                            JOIN tblStatus ts1 WITH (NOLOCK) ON tc.LastAnalyticsStatusID = ts1.StatusID
                            JOIN tblStatus ts2 WITH (NOLOCK) ON tc.AnalyticsStatusID = ts2.StatusID
                            WHERE tc.LastAnalyticsStatusID <> 856 OR tc.AnalyticsStatusID <> 856";
            SqlCollector.AppendTable(query);

            SqlCollector.AppendToFile("This is version 5 of the Analytics Condition script.");
            SqlCollector.AppendToFile("Analytics Full-Text Index data processing state and condition information:");

            // Runs as one batch that copies full-text index and catalog properties into
            // #Analytics, walks it with a cursor and returns the rows ordered by Condition before
            // dropping the table. For each row the cursor fills Case ID from the table name, Case
            // Name from tblCase and % Complete. Case ID is the name's tail from character 21 for
            // names shorter than 27 characters, otherwise from character 28. % Complete uses
            // integer division, so 150 indexed items in 200 rows gives 75, and rows with Row Count
            // 0 keep 0. The second Condition UPDATE runs last, so a row matched by both ends as
            // Working or Failed.
            string query2 = @"SELECT	[ObjectID] = o.object_id
	,	[Condition        ] = 'Good             '
	,	[Case Name]='Unknown1234567890                                                                                                                                                                                                        '
	,	[Case ID]=123456789
	,	[Table Name]=o.name
	,	[Row Count]=i.rowcnt 
	,	[Completed Item Count]=objectpropertyex (o.object_id , 'TableFulltextItemCount') 
	,	[% Complete]= 0
	,   [Crawl Status]= case f.has_crawl_completed
			when 0 then 'In Progress'
			when 1 then 'Complete'
			else		'Unknown Status' 
		end
	,	[Missing Items (0 when idle)]=i.rowcnt-cast(objectpropertyex (o.object_id ,'TableFulltextItemCount') as bigint) 
	,	[Failed Count (0 when idle)]=objectpropertyex (o.object_id , 'TableFulltextFailCount') 
	,	[Active Docs Processing (0 when idle)]=(objectpropertyex (o.object_id , 'TableFulltextDocsProcessed'))
	,	[Items Pending Change (0 when idle)]=objectpropertyex (o.object_id , 'TableFulltextPendingChanges') 
	,	[FTI Status Desc]=case objectpropertyex (o.object_id , 'TableFulltextPopulateStatus')
			when 0 then 'Idle' 
			when 1 then 'Full population in progress'
			when 2 then 'Incremental population in progress'
			when 3 then 'Propagation of tracked changes in progress'
			when 4 then 'Background update index in progress' 
			when 5 then 'Full-text indexing is throttled or paused'
			else		'Unknown Status' 
		end
	,	[Populate Status Desc]= case FULLTEXTCATALOGPROPERTY(c.name , 'PopulateStatus')
			when 0 then 'Idle'
			when 1 then 'Full population in progress'
			when 2 then 'Paused'
			when 3 then 'Throttled'
			when 4 then 'Recovering'
			when 5 then 'Shutdown'
			when 6 then 'Incremental population in progress'
			when 7 then 'Building index'
			when 8 then 'Paused. Disk is full'
			when 9 then 'Change tracking'
			else 'Unknown Status' 
		end
	,	[Date Created]=dateadd(ss, FULLTEXTCATALOGPROPERTY(c.name , 'PopulateCompletionAge'), '1990/01/01' ) 
	,	[Case Item Count]=FULLTEXTCATALOGPROPERTY(c.name , 'ItemCount')			
	,	[Folder Name]=c.name 
	,	[Folder Path]=c.path
-- Line 50
INTO #Analytics
	from sys.objects o							(nolock)
	join sysindexes  i							(nolock)	on o.object_id = i.id and i.indid = 1
	join sys.fulltext_index_catalog_usages u	(nolock)	on o.object_id = u.object_id
	join sys.fulltext_catalogs c				(nolock)	on u.fulltext_catalog_id = c.fulltext_catalog_id
	join sys.fulltext_indexes f					(nolock)	on o.object_id = f.object_id

-- Declare variables used in the CURSOR
DECLARE @TableName nvarchar(50)
DECLARE @NameLength int
DECLARE @RowCnt int
DECLARE @ObjectID int
-- Cursor used to get the CaseID and Case Name
DECLARE CaseName CURSOR FOR 
SELECT [Table Name], [Row Count], [ObjectID] FROM #Analytics
OPEN CaseName
FETCH NEXT FROM CaseName INTO @TableName, @RowCnt, @ObjectID
WHILE @@FETCH_STATUS=0
BEGIN
-- This will pull out the # from the end of the Table Name
-- add set the CaseID
SET @NameLength = LEN(@TableName)
IF @NameLength < 27
  BEGIN
    UPDATE #Analytics SET [Case ID] = 
    (SUBSTRING(@TableName, 21, (@NameLength -20))) 
    WHERE [Table Name] = @TableName
  END
ELSE
  BEGIN
    UPDATE #Analytics SET [Case ID] = 
    (SUBSTRING(@TableName, 28, (@NameLength -27))) 
    WHERE [Table Name] = @TableName
  END

-- Using the CaseID from the above query will provide the Case Name
UPDATE #Analytics SET [Case Name] = 
(SELECT [Name] FROM tblCase WHERE CaseID = [Case ID])
WHERE [Table Name] = @TableName
-- Computing the percentage comletion
IF @RowCnt>0
	UPDATE #Analytics 
	SET [% Complete]= ((cast(objectpropertyex (@ObjectID , 'TableFulltextItemCount') as bigint)*100) / @RowCnt)
	WHERE [Table Name] = @TableName

FETCH NEXT FROM CaseName INTO @TableName, @RowCnt, @ObjectID
END
CLOSE CaseName
DEALLOCATE CaseName
-- End of CURSOR

-- Changing the condition of the FTI tables if there is an issue
UPDATE #Analytics SET [Condition] = 'Failed           '
WHERE [% Complete] = 100
	AND [FTI Status Desc] = 'idle'
	AND [Populate Status Desc] = 'idle'
	AND [Missing Items (0 when idle)] > 0
	OR [Failed Count (0 when idle)] > 0
	OR [Active Docs Processing (0 when idle)] > 0
	OR [Items Pending Change (0 when idle)] > 0
UPDATE #Analytics SET [Condition] = 'Working or Failed'
WHERE [% Complete] <> 100
	OR [FTI Status Desc] <> 'idle'
	OR [Populate Status Desc] <> 'idle'

-- Results are only showing minimal information
-- Remove the two dashes to add each column
SELECT 
		[Condition        ] 
	,	[Case Name]
	,	[Case ID]
	,	[Table Name]
	,	[Row Count]
	,	[Completed Item Count] 
	,	[Missing Items (0 when idle)]
	,	[Failed Count (0 when idle)]
	,	[Active Docs Processing (0 when idle)]
	,	[Items Pending Change (0 when idle)] 
	,	[% Complete]
	,	[FTI Status Desc]
	,	[Populate Status Desc]
	,	[Crawl Status]
	,	[Date Created]
	,	[Case Item Count]	
	,	[Folder Name]
	,	[Folder Path]
	,	[ObjectID]
 FROM #Analytics
ORDER BY [Condition]
DROP TABLE #Analytics";

            // Each table of the returned DataSet is appended in order; a null result, or one with
            // no tables, writes nothing for this part.
            DataSet ds = Sql.ExecuteDataSet(SqlDb, query2, DbException.Throw.Yes);

            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataTable table in ds.Tables)
                {
                    SqlCollector.AppendTable(table);
                }
            }


            SqlCollector.AppendToFile("Identify any issues with Archives having NULL VaultServerIDs TECH142501:");

            SqlCollector.AppendToFile("Determine if any Archives have NULL VaultServerIDs");
            // Lists archives whose VaultServerID is NULL; every query below keys on this same
            // condition.
            SqlCollector.AppendTable("SELECT * FROM tblVaults WITH (NOLOCK) WHERE VaultServerID IS NULL");

            SqlCollector.AppendToFile("Determine if any items in tblIntDiscoveredItems are in such Archives");
            SqlCollector.AppendToFile("This may or may not return any results");
            // Left-joined to tblVaultServers on VaultServerID.
            SqlCollector.AppendTable(@"SELECT DISTINCT tidi.CaseID, tidi.SearchID, tidi.VaultID, tv.VaultServerID, tvs.VaultServer
                                FROM tblIntDiscoveredItems tidi WITH (NOLOCK)
                                JOIN tblVaults tv WITH (NOLOCK) ON tv.VaultID = tidi.VaultID
                                LEFT JOIN tblVaultServers tvs WITH (NOLOCK) ON tvs.VaultServerID = tv.VaultServerID
                                WHERE tv.VaultServerID IS NULL");

            SqlCollector.AppendToFile("Check if any of these Archives have items in the Review Set");
            SqlCollector.AppendToFile("If the the IndexVolumeSetID for any of these Vaults is -1, the Archives have been deleted after the Search was Accepted");

            SqlCollector.AppendToFile("Check tblIntDiscoveredItems");
            // Same query as the one above, written again under the Check tblIntDiscoveredItems
            // heading.
            SqlCollector.AppendTable(@"SELECT DISTINCT tidi.CaseID, tidi.SearchID, tidi.VaultID, tv.VaultServerID, tvs.VaultServer
                                    FROM tblIntDiscoveredItems tidi WITH (NOLOCK)
                                    JOIN tblVaults tv WITH (NOLOCK) ON tv.VaultID = tidi.VaultID
                                    LEFT JOIN tblVaultServers tvs WITH (NOLOCK) ON tvs.VaultServerID = tv.VaultServerID
                                    WHERE tv.VaultServerID IS NULL");

            SqlCollector.AppendToFile("Check tblSearchVault");
            // Lists tblSearchVault rows whose VaultID belongs to an archive with a NULL
            // VaultServerID.
            SqlCollector.AppendTable(@"SELECT * FROM tblSearchVault WITH (NOLOCK) WHERE VaultID IN (
                                SELECT VaultID FROM tblVaults WITH (NOLOCK) WHERE VaultServerID IS NULL)");

            SqlCollector.AppendToFile("Check tblSearchVaultsArchived");
            // Same VaultID filter applied to tblSearchVaultsArchived.
            SqlCollector.AppendTable(@"SELECT * FROM tblSearchVaultsArchived WITH (NOLOCK) WHERE VaultID IN (
                                SELECT VaultID FROM tblVaults WITH (NOLOCK) WHERE VaultServerID IS NULL)");

            SqlCollector.AppendToFile("Dump of tblVaultServers");
            // Full list of vault servers, written unfiltered so the VaultServerIDs in the tables
            // above can be compared against it.
            SqlCollector.AppendTable("SELECT * FROM tblVaultServers WITH (NOLOCK)");

            SqlCollector.AppendNewLine();
        }
    }
}
