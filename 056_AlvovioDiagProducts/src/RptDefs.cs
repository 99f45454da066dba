/*
 * Reports whether the definitions of one type are current, consistent and intact for a list of
 * products, and builds autofix actions when they are judged corrupt. Run first resolves each
 * DefProduct's registry and usage directories and reads the definition catalog into Def. It then
 * runs the checks in a fixed order; each check adds Pass, Warning or Error tests, and failures
 * also send a ping. SetTitle turns the resulting Status into the DefinitionStatus that Run and the
 * Title getter share. Finally Run stores the status in a database variable keyed by the definition
 * type, and ChkCorruptCmdLineOption reads that variable before Run writes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Help;
using System.Data;
using System.Text;
using Alvovio.Diag.Database;
using System.Windows.Markup;
using SyvenorDef = Alvovio.Diag.Os.SyvenorDef;
using SyvenorDefDir = Alvovio.Diag.Os.SyvenorDefDir;

namespace Alvovio.Diag.Products
{
    public class RptDefs : ParameterizedReporter, IReporterWithAutofixActions
    {

        /// <summary>
        /// Only Run assigns it, and only after the product directories are resolved. Every check
        /// that looks up the current definition directory or the catalog OS depends on it, so those
        /// checks must run after Run reads it.
        /// </summary>
        public SyvenorDef Def { get; private set; }
        /// <summary>
        /// Selects which definitions are checked. It is passed to SetDirs, Def.Read and FindDefDir,
        /// supplies the text shown in Title and Overview, and is the suffix of the RptDefs. and
        /// ReCheckRptDefs. database variable names.
        /// </summary>
        public SyvenorDefTbl.Type DefType { get; set; }
        public string RegistryPath { get; set; }
        /// <summary>
        /// The constructor creates it empty and Run never adds to it, so with an empty list the
        /// per-product checks add no rows. A product's RegDefDir or UsageDefDir may be null, and
        /// every check treats a null as a mismatch rather than failing.
        /// </summary>
        public List<DefProduct> DefProductList { get; set; }
        /// <summary>
        /// Run creates autofix actions only when this is true, EnableAutofix is true and SetTitle
        /// has chosen Corrupt.
        /// </summary>
        public bool IsAutofixable { get; set; }
        /// <summary>
        /// Stays null unless Run built the actions, because the backing field starts null.
        /// </summary>
        public ICollection<IDebugActionItem> AutofixActions 
        { 
            get 
            { 
                return _AutofixActions; 
            } 
        }
        
        public List<string> AutofixDeleteRegValues { get; set; }

        /// <summary>
        /// Title passes the member name through ToString as the first argument of BuildLT, so
        /// renaming a member changes the text token that is looked up.
        /// </summary>
        private enum DefinitionStatus
        {
            Unknown,
            Corrupt,
            NotCorrupt,
            NoData
        }

        /// <summary>
        /// SetTitle, Run and the Title getter all read or write this value; it stays Unknown until
        /// one of them assigns it.
        /// </summary>
        private DefinitionStatus _def_status = DefinitionStatus.Unknown;
        private ICollection<IDebugActionItem> _AutofixActions = null;


        protected override string ReportName
        {
            get
            {
                return "RptDefs";
            }
        }

        public override string TitleForReporting
        {
            get
            {
                return "Check if the definitions are corrupted";
            }
        }

        public override string Title
        {
            // Reading Title writes _def_status. A command-line status other than Indeterminate
            // replaces the value SetTitle chose, so the summary page shows the forced status,
            // while Suspect leaves the current value unchanged. Warning maps to NoData here, but
            // SetTitle maps Warning to Unknown. For example, a forced Pass calls
            // BuildLT("NotCorrupt", …) with DefType's text.
            get
            {
                // We need to set the title status for summary page
                if (App.Current.CmdLine.AllStatusType != SdRptTbl.StatusType.Indeterminate)
                {
                    switch (App.Current.CmdLine.AllStatusType)
                    {
                        case SdRptTbl.StatusType.Suspect:
                            // NOP
                            break;
                        case SdRptTbl.StatusType.Error:
                            _def_status = DefinitionStatus.Corrupt;
                            break;
                        case SdRptTbl.StatusType.Info:
                            _def_status = DefinitionStatus.Unknown;
                            break;
                        case SdRptTbl.StatusType.Pass:
                            _def_status = DefinitionStatus.NotCorrupt;
                            break;
                        case SdRptTbl.StatusType.Warning:
                            _def_status = DefinitionStatus.NoData;
                            break;
                    }
                }
                return BuildLT(_def_status.ToString(), DefType.ToLTString());
            }
        }

        public override string Overview
        {
            get
            {
                return BuildPluginLT("Overview", DefType.ToLTString());
            }
        }

        /// <summary>
        /// Both lists are created here so Run and other code can iterate them without null checks,
        /// and the report is filed under the Virus_Sig category.
        /// </summary>
        public RptDefs()
        {
            DefProductList = new List<DefProduct>();
            AutofixDeleteRegValues = new List<string>();
            SetCategory = ProdScan.CategoryType.Virus_Sig;
        }

        public override SdCmdTbl.Status Run()
        {
            foreach(DefProduct prod in DefProductList)
            {
                try
                {                    
                    // If SetDirs throws, a Warning test is added and the loop goes on to the next
                    // product. The failed product stays in DefProductList, so the later checks
                    // still see it.
                    prod.SetDirs(Db, DefType);
                }
                catch (Exception ex)
                {
                    AddTest(new RptTestSingleCol("SyvenorDef", SdRptTbl.StatusType.Warning, "RptDefs_DefDataNotFound_LT"));
                    continue;
                }
            }

            // Def must be read before the checks, because each of them calls Def.FindDefDir or
            // uses Def.CatalogOs.
            Def = new SyvenorDef();
            Def.Read(Db, DefType);

            // The order matters. ChkCorruptCmdLineOption reads the RptDefs.<type> variable before
            // Run writes it further down, and SetTitle must follow every check so that it maps the
            // Status left after all tests were added.
            ChkUsingLatestDefs();

            ChkDupProductsInUsage();

            ChkUsageRegistryMatch();

            ChkCorruptFiles();

            ChkMissingFiles();

            ChkCorruptCmdLineOption();

            SetTitle();            

            using (Db db = App.Current.Sdb.OpenDb())
            {
                // A separately opened database is used here and disposed when the block ends. The
                // autofix actions depend on _def_status, so SetTitle must already have run; only
                // an Error status becomes Corrupt.
                bool autofix = DbVar.Get<bool>(db, "EnableAutofix", true);
                if (autofix && IsAutofixable && _def_status == DefinitionStatus.Corrupt)
                {
                    _AutofixActions = new RptDefAutofix(this).Create();
                }
            }

            // Check RptDefs.IPS.Corrupt/RptDefs.AV.Corrupt
            string rptDefsStatus = DbVar.Get<string>(Db, "RptDefs." + DefType.ToString());
            // The first run for a definition type stores the status under RptDefs.<type>, for
            // example RptDefs.AV. Any later run leaves that value alone and writes
            // ReCheckRptDefs.<type> instead, so the first result is kept. Both paths return
            // Complete.
            if (String.IsNullOrEmpty(rptDefsStatus))
            {
                DbVar.Set<string>(Db, "RptDefs." + DefType.ToString(), this.Status.ToString(), new ObjectName(this));

                return SdCmdTbl.Status.Complete;
            }
            else
            {
                DbVar.Set<string>(Db, "ReCheckRptDefs." + DefType.ToString(), this.Status.ToString(), new ObjectName(this));
            }

                    

            return SdCmdTbl.Status.Complete;
        }

        /// <summary>
        /// Maps the reporter's Status to the definition status used by Title and the autofix check.
        /// Error becomes Corrupt, Pass becomes NotCorrupt, and Warning and every other status
        /// become Unknown.
        /// </summary>
        private void SetTitle()
        {
            switch (Status)
            { 
                case SdRptTbl.StatusType.Error:
                    _def_status = DefinitionStatus.Corrupt;
                    break;
                case SdRptTbl.StatusType.Warning:
                    _def_status = DefinitionStatus.Unknown;
                    break;
                case SdRptTbl.StatusType.Pass:
                    _def_status = DefinitionStatus.NotCorrupt;
                    break;
                default:
                    _def_status = DefinitionStatus.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Adds no test when there is no current definition directory or the directory is absent
        /// from the file system. A product counts as using the latest definitions only when its
        /// registry and usage directories are both known, agree with each other, and equal the
        /// current directory. For example, registry and usage both pointing at an older directory
        /// still count as not using it.
        /// </summary>
        private void ChkUsingLatestDefs()
        {
            SyvenorDefDir curDefDir = Def.FindDefDir(SyvenorDefDirTbl.Type.Current, DefType);

            if (curDefDir == null)
            { return; }

            if (FsObject.IsPresent(curDefDir.Dir))
            {
                List<DefProduct> usingCurDef = new List<DefProduct>();
                List<DefProduct> notUsingCurDef = new List<DefProduct>();

                foreach (var defProd in DefProductList)
                {
                    if (defProd.RegDefDir != null && defProd.UsageDefDir != null && defProd.UsageDefDir.UID == defProd.RegDefDir.UID)
                    {
                        if (defProd.UsageDefDir.UID == curDefDir.Dir.UID)
                        {
                            usingCurDef.Add(defProd);
                        }
                        else
                        {
                            notUsingCurDef.Add(defProd);
                        }
                    }                    
                    else
                    {
                        notUsingCurDef.Add(defProd);
                    }
                }

                // A mixed result adds both tests, so one run can show a Pass and an Error for the
                // same check.
                if (usingCurDef.Count > 0)
                {
                    //success case
                    UsingCurDefResults(curDefDir.Dir.Name, usingCurDef, notUsingCurDef);
                }
                
                if (notUsingCurDef.Count > 0)
                {
                    //failure case
                    NotUsingCurDefResults(curDefDir.Dir.Name, usingCurDef, notUsingCurDef);
                }
            }
        }

        private void UsingCurDefResults(string curDefName, List<DefProduct> usingCur, List<DefProduct> notUsingCur)
        {
            // The Pass test lists only the products on the current definitions. The token says All
            // when no product was left out and Some otherwise.
            string overallTestLTToken = (notUsingCur.Count == 0) ? "AllUsingLatest" : "SomeUsingLatest";

            string testOverallMessage = BuildLT(overallTestLTToken, curDefName);

            RptTestMultipleCol test = new RptTestMultipleCol("UsingLatest", testOverallMessage,
                new List<TestColHeader> {
                new TestColHeader("DefProdCol_LT")
            });

            test.Status = SdRptTbl.StatusType.Pass;

            foreach (DefProduct usingProd in usingCur)
            {
                test.Rows.Add(new TestRow(SdRptTbl.StatusType.Pass, usingProd.Product));
            }

            AddTest(test);
        }

        private void NotUsingCurDefResults(string curDefName, List<DefProduct> usingCur, List<DefProduct> notUsingCur)
        {
            // The Error test names each product that is not on the current definitions, with a
            // content column giving the reason. A single ping collects one detail per product,
            // separated by ", ".
            string overallTestLTToken = (usingCur.Count == 0) ? "NoneUsingLatest" : "SomeNotUsingLatest";

            string testOverallMessage = BuildLT(overallTestLTToken, curDefName);

            RptTestMultipleCol test = new RptTestMultipleCol("NotUsingLatest", testOverallMessage,
                new List<TestColHeader> {
                new TestColHeader("DefProdCol_LT"),
                new TestColHeader("DefContentCol_LT")
            });

            test.Status = SdRptTbl.StatusType.Error;


            StringBuilder PingDetails = new StringBuilder();
            foreach (DefProduct notUsingProd in notUsingCur)
            {

                string regDefName = "";

                // The content column holds the registry directory name when registry and usage
                // agree or usage is unknown. It holds a mismatch text naming both directories when
                // they differ, and RegNotFound when the registry directory is missing. Only the
                // agreeing or unknown-usage case uses RptDefs_RegUsage2_LT for the ping detail.
                if (notUsingProd.RegDefDir != null)
                {
                    regDefName = notUsingProd.RegDefDir.Name;

                    if(notUsingProd.UsageDefDir != null && notUsingProd.RegDefDir.UID != notUsingProd.UsageDefDir.UID)
                    {
                        regDefName = BuildLT("RegUsageMismatch", notUsingProd.RegDefDir.Name, notUsingProd.UsageDefDir.Name);

                        PingDetails.AppendDelimited(LtString.Format("RptDefs_RegUsage_LT", notUsingProd.Product, notUsingProd.RegDefDir.Name, notUsingProd.UsageDefDir.Name), ", ");

                    }
                    else
                    {
                        PingDetails.AppendDelimited(LtString.Format("RptDefs_RegUsage2_LT", notUsingProd.Product, notUsingProd.RegDefDir.Name), ", ");
                    }
                }
                else
                {
                    regDefName = BuildLT("RegNotFound");
                    PingDetails.AppendDelimited(regDefName, ", ");
                }

                test.Rows.Add(new TestRow(SdRptTbl.StatusType.Error, notUsingProd.Product, regDefName));
            }

            AddTest(test);

            // This ping is tagged with the test's Id; the other pings use the reporter's
            // ObjectName.
            TestStatus.SendPing(SdRptTbl.StatusType.Error, test.Id, "Not using current def: " + curDefName, PingDetails.ToString());
        }

        //dup products in the usage.dat
        private void ChkDupProductsInUsage()
        {

            // Adds a Pass when no product is duplicated and an Error table otherwise. Any
            // exception, including one from the query, ends the check without adding a test.
            string testId = "DupProdInUsage";

            try
            {

                // Counts usage rows per product among the configured products and keeps those that
                // appear more than once. Column 0 is the count and column 1 the product name,
                // which DupProdError reads as ItemArray[1].
                DataTable rows = Sql.ExecuteRows(Db, 
                String.Format("select count(*), product_lth from symcdefusage where product_lth in ({0}) group by product_lth having count(*) > 1", GetProdInStr()),
                DbException.Throw.Yes);

                if (rows.Rows.Count == 0) //we found no duplicates in either the def or the usage.dat
                {
                    RptTest test = new RptTestSingleCol(testId, SdRptTbl.StatusType.Pass, BuildLT("NoDupInUsage"));
                    AddTest(test); //add that result and return
                }
                else //we found at least one duplicate in one of them, so display the duplicates
                {                    
                    DupProdError(rows, testId);
                }
            }
            catch (Exception ex)
            {
                //table in use
                return;
            }
        }

        private String GetProdInStr()
        {
            // Builds the SQL IN list. Each name is quoted and embedded apostrophes are doubled, so
            // products A and O'B give 'A','O''B'. A null product becomes ''.
            StringBuilder strB = new StringBuilder();

            foreach (DefProduct prod in DefProductList)
            {
                strB.AppendDelimited("'" + (prod.Product ?? string.Empty).Replace("'", "''") + "'", ",");
            }

            return strB.ToString();

        }

        //Creates a multicol test that contains data about where the dups are.
        private void DupProdError(DataTable rows, string testId)
        {
            // For each duplicated product, looks up a directory name by joining the usage table to
            // the directories table on the directory key, filtered by that product name.
            RptTestMultipleCol test = new RptTestMultipleCol(testId, BuildLT("DupInUsage"),
                new List<TestColHeader> {new TestColHeader("DefProdCol_LT"),
                new TestColHeader("DefContentCol_LT")});
            StringBuilder PingDetails = new StringBuilder();
            foreach (DataRow row in rows.Rows)
            {
                var cmd = new Sql<SyvenorDefUsageTbl>(Db);
                cmd.AddField(FsDirectories.Name_LTH);
                cmd.Join(SqlInst.JoinType.Join, FsDirectories.UID, SyvenorDefUsageTbl.DirUidFK);
                cmd.Where.And(SyvenorDefUsageTbl.Product_LTH, SqlWhere.Operator.Equal, row.ItemArray[1].ToString());
                // The product name goes into the ping details before the lookup runs. A product
                // whose lookup throws is therefore still in the ping even though its row is
                // skipped.
                PingDetails.AppendDelimited(row.ItemArray[1].ToString(), ",");

                try
                {
                    test.Rows.Add(new TestRow(SdRptTbl.StatusType.Error, row.ItemArray[1], cmd.ExecuteScalar<string>()));
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            AddTest(test);

            TestStatus.SendPing(SdRptTbl.StatusType.Error, new ObjectName(this).ToString(), "Duplicate products in usage.dat", PingDetails.ToString());
            
        }

        private void ChkUsageRegistryMatch()
        {
            // A product matches only when both directories are known and share a UID; a null on
            // either side counts as no match. Unlike ChkUsingLatestDefs, the current definition
            // directory plays no part here.
            List<DefProduct> match = new List<DefProduct>();
            List<DefProduct> noMatch = new List<DefProduct>();

            foreach (var defProd in DefProductList)
            {
                if (defProd.RegDefDir == null || defProd.UsageDefDir == null || defProd.RegDefDir.UID != defProd.UsageDefDir.UID)
                {
                    noMatch.Add(defProd);
                }
                else
                {
                    match.Add(defProd);
                }
            }

            // A mixed result adds both a Pass and an Error test, as in ChkUsingLatestDefs.
            if (match.Count > 0)
            {
                //success case
                UsageRegistryMatch(match, noMatch);
            }

            if (noMatch.Count > 0)
            {
                //failure case
                UsageRegistryDoNotMatch(match, noMatch);
            }

        }

        private void UsageRegistryMatch(List<DefProduct> match, List<DefProduct> noMatch)
        {
            string overallTestLTToken = (noMatch.Count == 0) ? "AllRegUsageMatch" : "SomeRegUsageMatch"; 

            string testOverallMessage = BuildLT(overallTestLTToken);

            RptTestMultipleCol test = new RptTestMultipleCol("UsageRegistryMatch", testOverallMessage,
                new List<TestColHeader> {
                new TestColHeader("DefProdCol_LT")
            });

            test.Status = SdRptTbl.StatusType.Pass;

            foreach (DefProduct usingProd in match)
            {
                test.Rows.Add(new TestRow(SdRptTbl.StatusType.Pass, usingProd.Product));
            }

            AddTest(test);
        }

        private void UsageRegistryDoNotMatch(List<DefProduct> match, List<DefProduct> noMatch)
        {
            // The columns are product, usage content and registry content. msgForNoMatchCol fills
            // the usage column and msgForMatchCol the registry column.
            string overallTestLTToken = (match.Count == 0) ? "NoneRegUsageMatch" : "SomeRegUsageNotMatch";

            string testOverallMessage = BuildLT(overallTestLTToken);

            RptTestMultipleCol test = new RptTestMultipleCol("UsageRegistryDoNotMatch", testOverallMessage,
                new List<TestColHeader> {
                new TestColHeader("DefProdCol_LT"),
                new TestColHeader("DefContentUsageCol_LT"),
                new TestColHeader("DefContentRegCol_LT")
            });

            test.Status = SdRptTbl.StatusType.Error;

            StringBuilder PingDetails = new StringBuilder();
            foreach (DefProduct notUsingProd in noMatch)
            {

                // The missing-usage case is tested first, so when both directories are missing the
                // row and the ping describe the usage side. Ping details here are separated by ","
                // with no space.
                string msgForMatchCol = string.Empty;
                string msgForNoMatchCol = string.Empty;

                //if usage.dat is empty, or the product was not in usage.dat
                if (notUsingProd.UsageDefDir == null)
                {
                    msgForMatchCol = BuildLT("UsageDefDirNotFound");
                    PingDetails.AppendDelimited(msgForMatchCol, ",");
                    msgForNoMatchCol = "RptDefs_NotFound_LT";
                }
                //if registry is messed up
                else if (notUsingProd.RegDefDir == null)
                {
                    msgForMatchCol = BuildLT("NoRegDefFound");
                    PingDetails.AppendDelimited(msgForMatchCol, ",");
                    msgForNoMatchCol = notUsingProd.UsageDefDir.Name;
                }
                // we know both reg and usage aren't null
                else
                {
                    msgForNoMatchCol = notUsingProd.UsageDefDir.Name;

                    PingDetails.AppendDelimited(LtString.Format("RptDefs_RegUsage_LT", notUsingProd.Product, notUsingProd.RegDefDir.Name, notUsingProd.UsageDefDir.Name), ",");

                    msgForMatchCol = notUsingProd.RegDefDir.Name;
                    
                }

                test.Rows.Add(new TestRow(SdRptTbl.StatusType.Error, notUsingProd.Product, msgForNoMatchCol, msgForMatchCol));
            }

            AddTest(test);

            TestStatus.SendPing(SdRptTbl.StatusType.Error, new ObjectName(this).ToString(), "Registry and usage.dat do not match", PingDetails.ToString());
        }

        private void ChkCorruptFiles()
        {
            // With no current directory this adds a Warning and a ping. Otherwise it uses the
            // status recorded for the OS architecture of the catalog's OS. A null status adds no
            // test, an empty corrupted-file list adds a Pass, and any corrupted files add an Error
            // that lists them separated by ", ".
            SyvenorDefDir curDefDir = Def.FindDefDir(SyvenorDefDirTbl.Type.Current, DefType);
            string testId = "CorruptFiles";

            if (curDefDir == null)
            {
                AddTest(new RptTestSingleCol(testId, SdRptTbl.StatusType.Warning, 
                    BuildLT("NoStatusDefCorrupt")));
                TestStatus.SendPing(SdRptTbl.StatusType.Warning, new ObjectName(this).ToString(), "CurDefs not found", String.Empty);
                return;
            }

            SyvenorDefDirStatus status = curDefDir.FindDefStatus(SyvenorDef.GetOsArchitecture(Db, Def.CatalogOs));

            if (status != null)
            {
                if (status.CorruptedFiles.Count == 0)
                {
                    AddTest(new RptTestSingleCol(testId, SdRptTbl.StatusType.Pass, 
                        BuildLT("NoCorruptedFiles")));
                    return;
                }

                string CorruptFilesStr = SqlInst.Delimit(status.CorruptedFiles, ", ");

                AddTest(new RptTestSingleCol(testId, SdRptTbl.StatusType.Error, 
                    BuildLT("CorruptedFiles", curDefDir.Dir.Name, CorruptFilesStr)));

                TestStatus.SendPing(SdRptTbl.StatusType.Error, new ObjectName(this).ToString(),
                    curDefDir.Dir.Name + " is corrupt.", CorruptFilesStr); 
                
            }
        }

        private void ChkMissingFiles()
        {
            // Follows the same flow as ChkCorruptFiles, applied to the missing-file list with its
            // own test id and texts.
            SyvenorDefDir curDefDir = Def.FindDefDir(SyvenorDefDirTbl.Type.Current, DefType);
            string testId = "MissingFiles";

            if (curDefDir == null)
            {
                AddTest(new RptTestSingleCol(testId, SdRptTbl.StatusType.Warning, 
                    BuildLT("NoStatusMissing")));
                TestStatus.SendPing(SdRptTbl.StatusType.Warning, new ObjectName(this).ToString(), "CurDefs not found", String.Empty);
                return;
            }

            SyvenorDefDirStatus status = curDefDir.FindDefStatus(SyvenorDef.GetOsArchitecture(Db, Def.CatalogOs));

            if (status != null)
            {
                if (status.MissingFiles.Count == 0)
                {
                    AddTest(new RptTestSingleCol(testId, SdRptTbl.StatusType.Pass, 
                        BuildLT("NoMissingFiles")));
                    return;
                }

                string missingFilesStr = SqlInst.Delimit(status.MissingFiles, ", ");


                AddTest(new RptTestSingleCol(testId, SdRptTbl.StatusType.Error, 
                    BuildLT("MissingFiles", curDefDir.Dir.Name, missingFilesStr)));

                TestStatus.SendPing(SdRptTbl.StatusType.Error, new ObjectName(this).ToString(),
                    curDefDir.Dir.Name + ": missing definition ", missingFilesStr); 
                
            }
        }

        private void ChkCorruptCmdLineOption()
        {
            if (!String.IsNullOrEmpty(DbVar.Get<string>(Db, "RptDefs." + DefType.ToString())))
            {
                return; //one of the defs is corrupted so fixing the other def will not make it work.
            }

            // Handles the CorruptDefs command-line option. The first seven characters of the safe
            // command line are dropped, and the rest is split on commas with empty entries
            // skipped.
            if (App.Current.CmdLine.IsCmdLineOption(CmdLineOption.CorruptDefs))
            {
                string commandLine = App.Current.CmdLine.SafeCommandLine;

                //parse commandLine for the products specified by the user.
                string cmdsUnParsed = commandLine.Remove(0, 7);
                List<string> cmdArgs = new List<string>(cmdsUnParsed.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

                foreach (string cmdArg in cmdArgs)
                {
                    // Each name is trimmed and compared case-insensitively, so "a, B" matches
                    // products A and b. Names that match no product are ignored, and every match
                    // adds an Error test under the same FakeCorruptDef id.
                    if (DefProductList.Exists(defProd => defProd.Product.Equals(cmdArg.Trim(), StringComparison.OrdinalIgnoreCase)))
                    {
                        AddTest(new RptTestSingleCol("FakeCorruptDef", SdRptTbl.StatusType.Error, BuildLT("Corrupt", cmdArg.Trim())));
                    }
                }
            }
        }
    }

    //We create our own version of RptKbList because we need to specify the attributes for the content property for reading
    //the RC file.
    [ContentProperty("RptKbList")]
    public class VersionKbList
    {
        /// <summary>
        /// ContentProperty sends child elements in markup into RptKbList. The constructor creates
        /// the list so a markup reader can add items to it even though the setter is private.
        /// </summary>
        public VersionKbList()
        {            
            RptKbList = new List<RptKb>();
        }

        public List<RptKb> RptKbList { get; private set; }

        public string Version { get; set; }
    }
}
