using System;
using System.Collections.Generic;
using System.Linq;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Help;
using Alvovio.Help.DC;
using RepType = Alvovio.Diag.Tables.SmrRepTbl.RepType;
using PrevalenceType = Alvovio.Diag.Tables.SmrRepTbl.PrevalenceType;

namespace Alvovio.Diag.Smr
{
    /// <summary>
    /// This class perform LTs calculation after SMR scan completes.
    /// Caller should call the exposed method SmrLpTest.Test directly after SMR scan.
    /// Each function is called to check on specific value thats needed for the LT calculation.
    /// Each function will return a SmrLpTest class instance representing the status and value of the individual LT.
    /// This class ONLY process files that failed the Signature Validation and do not have a trust/untrust from SMR.
    /// After all individual LTs is calculated, the grand total of the LPScore will be compiled, and the SmrLpFile updated with the LPScore.
    /// Result can be retrieved from SmrLpFile database.
    /// </summary>
    public class SmrLpTest
    {
        #region score value
        //consts representing score value of each individual LTs
        const int LP_CHK_FILE_LASTDAYS = -60; //file is newly created.
        /// <summary>
        /// Applies to any file with no signature at all, so it stacks with the signature test's own
        /// penalty.
        /// </summary>
        const int LP_FILE_NOGUID = -300;//file has no GUID, i.e. unsigned file
        const int LP_FILE_CERT_BAD = -200; //file has invalid certificate
        const int LP_FILE_CERT_NONE = -50;//no certificate file
        const int LP_FILE_SIZE_BAD = -50;//file size suspiciously small
        const int LP_FILE_VERS_NONE = -50;// no file version
        const int LP_FILE_VERS_1 = -30;// file version 1
        const int LP_FILE_COMPANY_BAD /*not used-> Safer LT */ = -50;//company known to have malware files
        const int LP_FILE_EXT_BAD = -105;//double file extensions

        //Consts used for representing rep strength
        const int RepUnproven = 0;
        const int RepTrustSome = 200;
        const int RepAlvovioTrusted = 300;
        /// <summary>
        /// Either NoTrust score alone is below the Delete threshold, but CalculateLPScore
        /// quarantines on these reps before it looks at the total.
        /// </summary>
        const int RepNoTrustSome = -400;
        const int RepNoTrustMany = -500;
        //Consts used for representing register value strength
        const int LP_REGVALUE_POS = -20;

        //consts represent score/strength value above zero
        const int LP_FILE_PROTECTED = 250; //file is OS protected
        const int LP_FILE_CERT_GOOD = 300; //file has good certificate
        const int LP_FILE_SIZE_GOOD = 0; //file size okay
        /// <summary>
        /// Also caps the file-age score in ScoreFileDate, so changing it moves both the small-file
        /// bonus and that cap.
        /// </summary>
        const int LP_FILE_SIZE_GOOD_SMALL = 100; //file size okay and smaller than 10K -> edit this for good LP (100)
        /// <summary>
        /// ScoreFileDate uses this value, not 60, as the age in days at which the date score
        /// crosses zero.
        /// </summary>
        const int LP_CHK_FILE_GREATER_LASTDAYS = 150; //File created and modified date > 60 days
        const int LP_FILE_CERT_NOT_SUPPORTED = 0; //file is a type of file with no certificate - ex. script file
        const int LP_CHK_FILE_LASTGOODDAYS = 60; //file is time window > 120 days
        #endregion

        #region const test name
        //correspond to "Yes" / "No" text in a LT result table
        const string LpTestYes = "Yes_LT";
        const string LpTestNo = "No_LT";
        #endregion

        #region Test
        /// <summary>
        /// This class perform LTs calculation after SMR scan completes.
        /// Caller should call the exposed method SmrLpTest.Test directly after SMR scan.
        /// Each function is called to check on specific value thats needed for the LT calculation.
        /// Each function will return a SmrLpTest class instance representing the status and value of the individual LT.
        /// This class ONLY process files that failed the Signature Validation and do not have a trust/untrust from SMR.
        /// After all individual LTs is calculated, the grand total of the LPScore will be compiled, and the SmrLpFile updated with the LPScore.
        /// Result can be retrieved from SmrLpFile database.
        /// </summary>
        public void Test()
        {
            // One connection serves the whole loop, and every test row and score update goes
            // through it inside the single transaction.
            using (Db db = App.Current.Sdb.OpenDb())
            {
                IFileInfo file;
                Sql.TransactionBegin(db);  // avoid frequent(!) re-opening of this DB (which takes ~0.5 second each time, and really slows down the entire loop)

                //go through all the files in the SmrLPTestTbl
                List<SmrLpFile> listOfFile = SmrLpFile.LookupListNotTested(db);
                App.Current.ProgressSubItem.Reset(ProgressModeType.Numeric, new LtStringEx("RunningLoadPointTests_LT"), Convert.ToInt32(listOfFile.Count));

                foreach (SmrLpFile smrLPFile in listOfFile)
                {
                    //Call thru to each CheckFile___ and let it do the work
                    file = FileInfo.Lookup(db, smrLPFile.FileId);
                    App.Current.ProgressSubItem.Increment(file.NativePath,false);

                    // rep stays Unknown for a file with a valid signature, because the
                    // short-circuit then skips NeedMoreTests and no reputation row is written. The
                    // score is then 300 and the source is APPLOG.
                    RepType rep = RepType.Unknown;
                    bool isFileSigValid = IsFileSigValid(db, file);
                    // must do the expensive reputation query first, otherwise we don't know if sig is valid or a tiebreaker in the p7b is valid
                    if ( !isFileSigValid && NeedMoreTests(db, file, out rep))
                    {
                        //call lp test for the file
                        WasFileRecentlyChanged(db, file);
                        IsFileSize(db, file);
                        IsFileOSProtected(db, file);
                        IsFileVersion(db, file);
                        // The double-extension row is written like the others, so its score also
                        // enters the summed total.
                        new LpaTests().IsFileDoubleExt(file).Write(db);
                    }
                    // tabulate the LP score for this file
                    CalculateLPScore(db, smrLPFile, rep, isFileSigValid);
                }
                Sql.TransactionEnd(db);  // avoid frequent(!) re-opening of this DB (done above when Sql.TransactionBegin, above)
            }
        }
        /// <summary>
        /// Function for newLtA.
        /// This class perform LTs calculation after SMR scan completes.
        /// Each function is called to check on specific value thats needed for the LT calculation.
        /// Each function will return a SmrLpTest class instance representing the status and value of the individual LT.
        /// This class ONLY process files that failed the Signature Validation and do not have a trust/untrust from SMR.
        /// After all individual LTs is calculated, the grand total of the LPScore will be compiled, and the ThreatScan.Item updated with the LPScore.
        /// Result can be retrieved from the List ThreatScan.Item.
        /// </summary>
        public List<Tables.SmrLpTest> Test(IList<ThreatScan.Item> items)
        {
            // This overload writes nothing to the database. Scores land on each item, and every
            // test row is returned, flattened in item order.
            List<Tables.SmrLpTest> result = new List<Tables.SmrLpTest>();
            using (Db db = App.Current.Sdb.OpenDb())
            {
                //go through all the files in the SmrLPTestTbl
                App.Current.ProgressSubItem.Reset(ProgressModeType.Numeric, new LtStringEx("RunningLoadPointTests_LT"), Convert.ToInt32(items.Count));
                List<Tables.SmrLpTest> tempResult = new List<Tables.SmrLpTest>();
                LpaTests lpaTests = new LpaTests();
                foreach (ThreatScan.Item item in items)
                {
                    // One list is reused for every item. AddRange below copies its entries into
                    // result, so clearing it here does not empty what was already collected.
                    tempResult.Clear();
                    App.Current.ProgressSubItem.Increment(item.NativePath, false);
                    bool isFileSigValid = false;
                    RepType rep = RepType.Unknown;
                    // On any failure other than cancellation the item is left untested: it is not
                    // scored, and the rows of the tests that finished before it are not returned.
                    try
                    {
                        tempResult.Add(CheckFileSig(item.UID, item.sigStatus, out isFileSigValid));
                        if (!isFileSigValid)
                        {
                            // Reputation comes from the response carried on the item, not from a
                            // database lookup.
                            SmrRep smrRep = LpaData.BuildSmrRep(item.UID, item.ReputationResponse);
                            bool needsMoreTest;
                            tempResult.Add(CheckFileRep(item.UID, smrRep, out needsMoreTest, out rep));
                            // must do the expensive reputation query first, otherwise we don't know if sig is valid or a tiebreaker in the p7b is valid
                            if (needsMoreTest)
                            {
                                //call lp test for the file
        #region moved from IsFileDateChanged
                                IFileInfo file = FileInfo.Lookup(db, item.UID);
                                tempResult.Add(CheckFileDate(file));
        #endregion
        #region moved from IsFileSize
                                tempResult.Add(CheckFileSize(file));
        #endregion
        #region moved from IsFileOSProtected
                                tempResult.Add(CheckFileOsProtected(file));
        #endregion
        #region moved from IsFileVersion
                                tempResult.Add(CheckFileVersion(file));
        #endregion

                                tempResult.Add(lpaTests.IsFileDoubleExt(file));
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch
                    {
                        continue;
                    }

                    // tabulate the LP score for this file
                    CalculateLPScore(tempResult, item, rep, isFileSigValid);
                    result.AddRange(tempResult);
                }
            }
            return result;
        }
        #endregion

        #region IsFileSigValid Check For invalid sig
        /// <summary>
        /// This function check the file sig and output the SmrLpTest instance.
        /// </summary>
        /// <param name="db">Current database connection.</param>
        /// <param name="file">File to checked</param>
        /// <returns>true if file valid, false otherwise</returns>
        private bool IsFileSigValid(Db db, IFileInfo file)
        {
            bool is_valid;
            CheckFileSig(file.UID,file.SigStatus, out is_valid).Write(db);
            return is_valid;
        }

        private Tables.SmrLpTest CheckFileSig(long uid, SigStatusType sigstatus, out bool is_valid)
        {
            is_valid = false;
            // Valid scores 300, NotSupported scores 0, and every other status scores -50,
            // including invalid and absent signatures. is_valid is true only for Valid.
            switch (sigstatus)
            {
                case SigStatusType.Valid:
                    is_valid = true;
                    return new Tables.SmrLpTest(uid, RepAlvovioTrusted, "FileSigValidTest_LT", "ValidSig_LT", LpTestYes);
                case SigStatusType.NotSupported:
                    return new Tables.SmrLpTest(uid, LP_FILE_CERT_NOT_SUPPORTED, "FileSigValidTest_LT", "SigNotSupported_LT", "N_A_LT");
                default:
                    //invalid sig
                    return new Tables.SmrLpTest(uid, LP_FILE_CERT_NONE, "FileSigValidTest_LT", "SigNotPresent_LT", LpTestNo);
            }
        }
        #endregion

        #region SMR Reputation type NeedMoreTest
        /// <summary>
        /// Unknown, and any value not listed, maps to the not-enough-data text.
        /// </summary>
        public static string ConvertRepType(RepType type)
        {
            switch (type)
            {
                case RepType.NoTrustMany:
                    return "RepNoTrustManyStr_LT";
                case RepType.NoTrustSome:
                    return "RepNoTrustSomeStr_LT";
                case RepType.SymTrusted:
                    return "RepSymTrustedStr_LT";
                case RepType.TrustSome:
                    return "RepSomeTrustStr_LT";
                default:
                    return "RepNotEnoughStr_LT";
            }
        }
        public static string ConvertPrevalenceType(PrevalenceType type)
        {
            switch (type)
            {
                case PrevalenceType.Few:
                    return "RepPrevalenceFew_LT";
                case PrevalenceType.Many:
                    return "RepPrevalenceMany_LT";
                default:
                    // The callers in this class pass only Few or Many, so the empty string is
                    // reached only from other callers.
                    return "";
            }
        }

        /// <summary>
        /// Function to find out if the Sym SMR should be check further
        /// </summary>
        /// <param name="db">Current database connection.</param>
        /// <param name="file">File to checked</param>
        /// <param name="rep">(out) rep of the file - for later strength rep calculation</param>
        /// <returns>true if file not unknown, false otherwise</returns>
        private bool NeedMoreTests(Db db, IFileInfo file, out RepType rep)
        {
            // A file with no reputation row gives null, which CheckFileRep treats as unproven with
            // more tests needed.
            SmrRep smrRep = SmrRep.Lookup(db, file.UID);
            bool needs_more;
            CheckFileRep(file.UID, smrRep, out needs_more, out rep).Write(db);
            return needs_more;
        }
        private Tables.SmrLpTest CheckFileRep(long uid, SmrRep smrRep, out bool needs_more, out RepType rep)
        {
            //init
            needs_more = true;
            rep = RepType.Unknown;
            int Score = 0;
            string Message = string.Empty;
            string TestResult = string.Empty;
            // Only a known rep other than Unknown stops further tests. Null or Unknown leaves
            // needs_more true and scores 0.
            if (smrRep != null)
            {
                rep = smrRep.Rep;
                needs_more = false; // don't need more tests as SMR rep is known so we don't do LTA/LTC etc

                // A rep outside these five cases scores 0 with empty text, yet still stops further
                // tests.
                switch (smrRep.Rep)
                {
                    case RepType.Unknown:
                        Score = RepUnproven;
                        Message = ConvertRepType(RepType.Unknown);
                        TestResult = "RepUnproven_LT";
                        needs_more = true;//unknown 
                        break;
                    case RepType.SymTrusted:
                        Score = RepAlvovioTrusted;
                        Message = ConvertRepType(RepType.SymTrusted);
                        TestResult = "RepSymTrusted_LT";
                        break;
                    case RepType.TrustSome:
                        Score = RepTrustSome;
                        Message = ConvertRepType(RepType.TrustSome);
                        TestResult = "RepSomeTrust_LT";
                        break;
                    case RepType.NoTrustSome:
                        Score = RepNoTrustSome;
                        Message = ConvertRepType(RepType.NoTrustSome);
                        TestResult = "RepNoTrust_LT";
                        break;
                    case RepType.NoTrustMany:
                        Score = RepNoTrustMany;
                        Message = ConvertRepType(RepType.NoTrustMany);
                        TestResult = "RepNoTrust_LT";
                        break;
                }

                // The first-seen date, and the prevalence when it is Few or Many, are added only
                // for known reps.
                if (smrRep.Rep != RepType.Unknown)
                {
                    //prev formatting "dd-mm-yyyy HH:mm"
                    string firstSeen = smrRep.FirstSeen.ToShortDateString();
                    string prevalenceType;
                    switch (smrRep.Prevalence)
                    {
                        case PrevalenceType.Few:
                        case PrevalenceType.Many:
                            prevalenceType = ConvertPrevalenceType(smrRep.Prevalence);
                            Message = LtString.Format("{1}\r\n{2}\r\n{3} {4}", Message, prevalenceType, "RepFileSeen_LT", firstSeen);
                            break;
                        default:
                            Message = LtString.Format("{1}\r\n{2} {3}", Message, "RepFileSeen_LT", firstSeen);
                            break;
                    }
                }
            }
            else
            {
                Score = RepUnproven;
                Message = "RepUnprovenStr_LT";
                TestResult = "RepUnproven_LT";
            }

            return new Tables.SmrLpTest(uid, Score, "FileRepTest_LT", Message, TestResult);
        }
        #endregion

        #region CalculateLPScore 
        /// <summary>
        /// Function to calculate the grand total of the LPScore and update the SmrLpFile in the database with the score.
        /// also set status and status source in SmrLpFile
        /// </summary>
        /// <param name="db">Current database connection.</param>
        /// <param name="smrLpFile">the smrlp file</param>
        private void CalculateLPScore(Db db, SmrLpFile smrLpFile, RepType rep, bool isFileSigValid)
        {
            // Sums every stored row for this file, so the total includes the signature and
            // reputation rows written earlier in this iteration. The read runs inside the open
            // transaction.
            string query = string.Format("select sum(Score_LTH) from SmrLpTestTbl where FileIdFK='{0}'", smrLpFile.FileId);

            try
            {
                int iTotalScore = Sql.ExecuteScalar<int>(db, query);
                SmrLpFileTbl.StatusType statusType = SmrLpFileTbl.StatusType.Resolved;//decode
                SmrLpFileTbl.StatusSourceType sourceType = SmrLpFileTbl.StatusSourceType.LPA;

                // The order of these checks matters. A NoTrust rep quarantines whatever the total
                // is. Otherwise a total of -100 or lower means Delete, and -1 to -99 means
                // Investigate. For example, unsigned -50, unknown rep 0, a 30-day-old file -120, a
                // 200 KB size -50 and version "1.0" -30 give -250, which means Delete. A total of
                // 0 or more stays Resolved, and only then does the source depend on signature or
                // trusted rep.
                if (rep == RepType.NoTrustSome || rep == RepType.NoTrustMany)
                {
                    statusType = SmrLpFileTbl.StatusType.Quarantine;
                    sourceType = SmrLpFileTbl.StatusSourceType.SMR;
                }
                else if (iTotalScore < -99)
                {
                    statusType = SmrLpFileTbl.StatusType.Delete;
                }
                else if (iTotalScore < 0)
                {
                    statusType = SmrLpFileTbl.StatusType.Investigate;
                }
                else if (isFileSigValid)
                {
                    sourceType = SmrLpFileTbl.StatusSourceType.APPLOG;
                }
                else if (rep == RepType.SymTrusted || rep == RepType.TrustSome)
                {
                    sourceType = SmrLpFileTbl.StatusSourceType.SMR;
                }
                smrLpFile.UpdateScore(db, statusType, sourceType, iTotalScore);
            }
            catch (DbException)
            {
                //do nothing - Sql.TransactionActive == false - should not ever happen and db should be updated via the above, anyway)
            }
        }

        /// <summary>
        /// Function to calculate the grand total of the LPScore and update the SmrLpFile in the database with the score.
        /// also set status and status source in SmrLpFile
        /// </summary>
        /// <param name="tests">List of SmrLpTest for the file</param>
        /// <param name="item">Item expecting to be updated with the LPScore.</param>
        private void CalculateLPScore(IEnumerable<Tables.SmrLpTest> tests, ThreatScan.Item item, RepType rep, bool isFileSigValid)
        {
            try
            {
                // Only the rows gathered for this item are summed. The thresholds below match the
                // database overload.
                int iTotalScore = 0;
                foreach (Tables.SmrLpTest test in tests)
                {
                    iTotalScore += test.Score; ;
                }

                SmrLpFileTbl.StatusType statusType = SmrLpFileTbl.StatusType.Resolved;//decode
                SmrLpFileTbl.StatusSourceType sourceType = SmrLpFileTbl.StatusSourceType.LPA;

                if (rep == RepType.NoTrustSome || rep == RepType.NoTrustMany)
                {
                    statusType = SmrLpFileTbl.StatusType.Quarantine;
                    sourceType = SmrLpFileTbl.StatusSourceType.SMR;
                }
                else if (iTotalScore < -99)
                {
                    statusType = SmrLpFileTbl.StatusType.Delete;
                }
                else if (iTotalScore < 0)
                {
                    statusType = SmrLpFileTbl.StatusType.Investigate;
                }
                else if (isFileSigValid)
                {
                    sourceType = SmrLpFileTbl.StatusSourceType.APPLOG;
                }
                else if (rep == RepType.SymTrusted || rep == RepType.TrustSome)
                {
                    sourceType = SmrLpFileTbl.StatusSourceType.SMR;
                }
                item.LPScore = iTotalScore;
                item.LPStatusSource = sourceType;
                item.LPStatus = statusType;
            }
            catch (DbException)
            {
                //do nothing - Sql.TransactionActive == false - should not ever happen and db should be updated via the above, anyway)
            }
        }
        #endregion

        #region CheckFileDate for date change
        /// <summary>
        /// Function to check if file is recently changed ie. whether it has sketchy origins (installed by a dodgy installer etc)
        /// </summary>
        /// <param name="db">Current database connection.</param>
        /// <param name="file">object from rootkit</param>
        private void WasFileRecentlyChanged(Db db, IFileInfo file)
        {
            CheckFileDate(file).Write(db);
        }

        /// <summary>
        /// Function to check if file is recently changed ie. whether it has sketchy origins (installed by a dodgy installer etc)
        /// </summary>
        /// <param name="file">object from rootkit</param>
        private Tables.SmrLpTest CheckFileDate(IFileInfo file)
        {
            DateTime score_date;
            string dateType = string.Empty;
            // The later of the created and modified times is scored. When the two are equal, the
            // modified time is used.
            if (file.TimeCreated > file.TimeModified)
            {
                score_date = file.TimeCreated;
                dateType = "SmrTestShowDates_Created_LT";
            }
            else
            {
                score_date = file.TimeModified;
                dateType = "SmrTestShowDates_Modified_LT";
            }

            int score = ScoreFileDate(score_date);
            // Yes means the scored date is less than 150 days old.
            string pass = score < 0 ? LpTestYes : LpTestNo;

            string details = LtString.Format("SmrTestShowDates_LT",
                file.TimeCreated.ToShortDateString(), file.TimeModified.ToShortDateString(), dateType);
            return new Tables.SmrLpTest(file.UID, score, "SmrTestRecentDate_LT", details, pass);
        }

        private int ScoreFileDate(DateTime scoreDate)
        {
            // With lastDays at 150, the score is 0 at 150 days of age, and the cap below holds it
            // at most 100 from 250 days on.
            int lastDays = LP_CHK_FILE_GREATER_LASTDAYS;
            int days = lastDays;

            TimeSpan diff = DateTime.Now.Subtract(scoreDate);
            // For example, 30 days old gives 30 - 150 = -120. At 300 days or more the branch is
            // skipped, and the default of 150 is capped to 100. A date in the future gives
            // negative days, so the score falls below -150.
            if (diff.Days < lastDays * 2)
                days = diff.Days - lastDays;

            //cap the bonus for older files at +100
            if (days > LP_FILE_SIZE_GOOD_SMALL)
                days = LP_FILE_SIZE_GOOD_SMALL;

            return days;
        }
        #endregion

        #region CheckFileSize
        /// <summary>
        /// Function to check file size of the given file path - considered safe only if smaller than 10KB or larger than 500KB (LT wishlist)
        /// </summary>
        /// <param name="db">Current database connection.</param>
        /// <param name="file">File to checked</param>
        private void IsFileSize(Db db, IFileInfo file)
        {
            CheckFileSize(file).Write(db);
        }

        /// <summary>
        /// Function to check file size of the given file path - considered safe only if smaller than 10KB or larger than 500KB (LT wishlist)
        /// </summary>
        /// <param name="file">File to checked</param>
        private Tables.SmrLpTest CheckFileSize(IFileInfo file)
        {
            int score = LP_FILE_SIZE_GOOD;
            string pass = LpTestNo;
            // Under 10000 bytes scores +100. From 10000 to 499999 scores -50 and is marked Yes.
            // 500000 bytes or more scores 0.
            if (file.Size < 10000ul)
            {
                score = LP_FILE_SIZE_GOOD_SMALL; //tiny tiny good
            }
            else if (file.Size < 500000ul)
            {
                score = LP_FILE_SIZE_BAD;//in between bad
                pass = LpTestYes;
            }
            return new Tables.SmrLpTest(file.UID, score, "SmrTestFileSize_LT",
                SdConvert.FormatSize(Convert.ToInt64(file.Size)), pass);
        }
        #endregion

        #region CheckFileOsProtected
        /// <summary>
        /// Function to check if the file is protected by Windows
        /// </summary>
        /// <param name="db">Current database connection.</param>
        /// <param name="file">File path of the LPA file</param>
        private void IsFileOSProtected(Db db, IFileInfo file)
        {
            CheckFileOsProtected(file).Write(db);
        }

        /// <summary>
        /// Function to check if the file is protected by Windows
        /// </summary>
        /// <param name="file">File path of the LPA file</param>
        private Tables.SmrLpTest CheckFileOsProtected(IFileInfo file)
        {
            int score = 0;
            string pass = LpTestNo;
            if (file.IsProtected)
            {
                score = LP_FILE_PROTECTED;
                pass = LpTestYes;
            }
            return new Tables.SmrLpTest(file.UID, score, "SmrTestOsProtected_LT", string.Empty, pass);
        }
        #endregion

        #region CheckFileVersion
        /// <summary>
        /// Function to check if file has a version and if the version is "1".
        /// </summary>
        /// <param name="db">Current database connection.</param>
        /// <param name="file">File path of the LPA file</param>
        private void IsFileVersion(Db db, IFileInfo file)
        {
            CheckFileVersion(file).Write(db);
        }

        /// <summary>
        /// Function to check if file has a version and if the version is "1".
        /// </summary>
        /// <param name="file">File path of the LPA file</param>
        private Tables.SmrLpTest CheckFileVersion(IFileInfo file)
        {
            string testResult = string.Empty; // This is put into the LT table under "Version found:"
            List<string> failVersions = new List<string>() { "1", "1.0", "1.0.0", "1.0.0.1" };

            int score = 0;
            string pass = LpTestYes; // this is put into the correct version field, we want it under bad left column for no_LT vs right yes_lt
            // A missing record and an empty version string are treated alike and score -50.
            if (file.Version == null || string.IsNullOrEmpty(file.Version.Version))
            {
                score = LP_FILE_VERS_NONE;
                pass = LpTestNo;
            }
            else
            {
                testResult = file.Version.Version;
                // The comparison is exact and case-sensitive. Any other string scores 0, including
                // other spellings of version one.
                foreach (string s in failVersions)
                {
                    if (file.Version.Version.Equals(s))
                    {
                        score = LP_FILE_VERS_1;
                        pass = LpTestNo;
                        break;
                    }
                }
            }
            return new Tables.SmrLpTest(file.UID, score, "SmrTestFileVersion_LT", testResult, pass);
        }
        #endregion
    }
}
