/*
 * Shows the details of one CombinedSmrItem in a window whose DataContext is
 * ThreatItemDetailsDlgVM. The view model's constructor sets the labels, the file and
 * associated-item flags and the commands. It then sorts the file tests by score and builds a
 * heuristic reason row. Finally it decides which test list produced the score, and marks the
 * scores of the other list as unused by wrapping them in brackets. DisplayTests shows only the
 * scoring list, or both lists with the scoring list first once the user asks for unused tests
 * through the mouse handlers. CopyReportToClipboard writes the same details as tab-separated text.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    
    using Alvovio.Help;
    using Alvovio.Diag;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Language;
    using Alvovio.Diag.Tables;
    using Alvovio.Diag.Framework.Win.SMR;
    using Alvovio.Diag.Smr;
    using SmrSideEffect = Alvovio.Diag.Tables.SmrSideEffect;
    using SmrLpTest = Alvovio.Diag.Smr.SmrLpTest;
    
    /// <summary>
    /// Interaction logic for ThreatItemDetailsDlg.xaml
    /// </summary>
    public partial class ThreatItemDetailsDlg : Window
    {
        public ThreatItemDetailsDlg(CombinedSmrItem item)
        {
            this.InitializeComponent();
            this.DataContext = ViewModel = new ThreatItemDetailsDlgVM( this, item);
        }

        internal ThreatItemDetailsDlgVM ViewModel { get; private set; }

        /// <summary>
        /// DisplayTests is marked as depending on ShowUnusedTests, so these handlers switch the
        /// table between the scoring list alone and both lists.
        /// </summary>
        private void ShowUnusedTests_Click(object sender, MouseButtonEventArgs e)
        {
            ViewModel.ShowUnusedTests = true;
        }

        private void HideUnusedTests_Click(object sender, MouseButtonEventArgs e)
        {
            ViewModel.ShowUnusedTests = false;
        }
    }

    /// <summary>
    /// Manages the visibility of the threat details. 
    /// </summary>
    [Localize]
    public class ThreatItemDetailsDlgVM : WindowViewModel<ThreatItemDetailsDlg>
    {
        /// <summary>
        /// Type of Item
        /// </summary>
        public LtString ItemType { get; set; }

        /// <summary>
        /// Title of the Window
        /// </summary>
        public LtString Title { get; set; }

        public LtString RecommendationStr { get; set; }

        public LtString FileDetailsStr { get; set; }

        public LtString PathStr { get; set; }

        public LtString VersionStr { get; set; }

        public LtString SHA256Str { get; set; }

        public LtString MD5Str { get; set; }

        public LtString FileReputationStr { get; set; }

        public LtString FileScoreStr { get; set; }

        public LtString TestStr { get; set; }

        public LtString ResultStr { get; set; }

        public LtString ScoreStr { get; set; }

        public LtString InformationStr { get; set; }

        public LtString AssociatedItemsStr { get; set; }

        public LtString FileStr { get; set; }

        public LtString RegistryvalueStr { get; set; }

        public LtString LocateFileStr { get; set; }

        public LtString RecommendationDetailsStr { get; set; }
        
        public LtString CopyreporttoclipboardStr { get; set; }

        public LtString ProductStr { get; set; }

        public LtString CompanyStr { get; set; }

        public LtString ReputationDetailsStr { get; set; }

        public LtString ShowUnusedTestsStr { get; set; }

        public LtString HideUnusedTestsStr { get; set; }

        public SdRptTbl.StatusType Status
        {
            get
            {
                return ThreatItem.Status.ToRptStatus();
            }
        }

        CombinedSmrItem _threatItem;
        [Localize]
        public CombinedSmrItem ThreatItem
        {
            get
            {
                return _threatItem;
            }
            set
            {
                _threatItem = value;
                OnPropertyChanged("ThreatItem");
            }
        }

        /// <summary>
        /// Holds at most one entry, the heuristic reason row. DisplayHeuristicInformation clears
        /// and refills it.
        /// </summary>
        List<LpTest_Translated> _HeuristicTest = new List<LpTest_Translated>();
        [Localize]
        public List<LpTest_Translated> HeuristicTest
        {
            get
            {
                return _HeuristicTest;
            }
        }

        /// <summary>
        /// We sometimes need to merge the data into the Heuristic and LpTestsTranslated fields.
        /// </summary>
        public List<LpTest_Translated> AllTests
        {
            get
            {
                // Puts the list that determined the score first, so when unused tests are shown
                // the scoring rows come before the bracketed ones. Each read builds a new list.
                return ScoreDeterminedByHeuristicTest ? MergeLists(HeuristicTest, LpTestsTranslated) : MergeLists(LpTestsTranslated, HeuristicTest);
            }
        }

        /// <summary>
        /// Copies a and then appends b, leaving both inputs unchanged. For example, a with 1 item
        /// and b with 3 gives 4 items: a's item, then b's items in order.
        /// </summary>
        private static List<T> MergeLists<T>(List<T> a, List<T> b)
        {
            var res = new List<T>(a);

            res.AddRange(b);

            return res;
        }

        List<LpTest_Translated> _LpTestsTranslated;
        [Localize]
        public List<LpTest_Translated> LpTestsTranslated
        {
            get
            {
                // Built from ThreatItem.LpTests on first access and then cached, so ThreatItem
                // must already be set. The constructor's sort and the bracketing in SetScoreUnused
                // change these cached objects, and later reads return them.
                if( _LpTestsTranslated == null )
                {
                    _LpTestsTranslated = new List<LpTest_Translated>();
                
                    foreach (var smrLpTest in ThreatItem.LpTests)
                    {
                        _LpTestsTranslated.Add(new LpTest_Translated(smrLpTest.Result,smrLpTest.Test,smrLpTest.Value,smrLpTest.Score));                    
                    }
                }
                
                return _LpTestsTranslated;
            }
        }

        /// <summary>
        /// Set by DisplayHeuristicInformation. It is true when the item's Score differs from its
        /// LpScore, which means the heuristic row, not the file tests, accounts for the score.
        /// </summary>
        bool ScoreDeterminedByHeuristicTest;

        /// <summary>
        /// Set only when one of the two lists has had its scores bracketed. Without it,
        /// DisplayTests ignores ShowUnusedTests.
        /// </summary>
        public bool HasUnusedTests { get; set; }

        bool _ShowUnusedTests;
        public bool ShowUnusedTests
        {
            get { return _ShowUnusedTests; }
            set { _ShowUnusedTests = value; OnPropertyChanged("ShowUnusedTests"); }
        }

        [DependsOn("ShowUnusedTests")]
        public List<LpTest_Translated> DisplayTests
        {
            get
            {
                // For example, with HasUnusedTests true and ShowUnusedTests false, only the
                // scoring list is returned. When both are true, AllTests is returned. When
                // HasUnusedTests is false, the file tests are returned regardless of the toggle.
                if( HasUnusedTests && ShowUnusedTests )
                {
                    return AllTests;
                }
                else
                {
                    return ScoreDeterminedByHeuristicTest ? HeuristicTest : LpTestsTranslated;
                }
            }
        }

        public SdRptTbl.StatusType FileReputationStatus
        {
            get
            {
                // Items without reputation data are shown as Neutral.
                if (ThreatItem.SmrRep != null)
                    return ThreatItem.SmrRep.Rep.ToRptStatus();

                return SdRptTbl.StatusType.Neutral;
            }
        }
        
        public ICommand LocateFileCmd { get; set; }
        
        public ICommand CopyReportToClipBoardCmd { get; set; }
        
        public ThreatItemDetailsDlgVM(ThreatItemDetailsDlg view,CombinedSmrItem threatItem) : base( view )
        {
            ThreatItem = threatItem;
            
            InitStrings();
            
            // A nonzero FileId marks the item as a file. CopyReportToClipboard writes file details
            // only in that case.
            if( threatItem.FileId != 0 )
            {
                IsItemFile = true;
            }
            else
            {
                IsItemFile = false;
            }
            
            // When SideEffects is null, AreAssociatedItemsPresent keeps its default of false.
            // Otherwise it is true only if the sequence has at least one element.
            if(ThreatItem.SideEffects != null)
            {
                List<SmrSideEffect> associatedItems = new List<SmrSideEffect>(ThreatItem.SideEffects);
                if(associatedItems.Count>0)
                {
                    AreAssociatedItemsPresent = true;
                }
                else
                {
                    AreAssociatedItemsPresent = false;
                }
            }

            LocateFileCmd = new RelayCommand(OnLocateFileCmd);

            CopyReportToClipBoardCmd = new RelayCommand((o) => CopyReportToClipboard());

            // Sorts by score as an integer, ascending, so the most negative scores come first.
            // This must run before DisplayHeuristicInformation brackets scores, because a string
            // such as "[-50]" cannot be converted by Convert.ToInt32.
            LpTestsTranslated.Sort((a,b) => Convert.ToInt32(a.Score).CompareTo(Convert.ToInt32(b.Score)));
            DisplayHeuristicInformation();
            UpdateIsoText();
            // Raised after the lists and flags are final, so bindings read DisplayTests again with
            // the sorted, possibly bracketed, rows.
            OnPropertyChanged("DisplayTests");
        }

        public bool IsItemFile { get; set; }

        public bool AreAssociatedItemsPresent { get; set; }

        /// <summary>
        /// RecommendationDetailsStr and ReputationDetailsStr are taken from the item, so ThreatItem
        /// must be assigned before this runs, as the constructor does.
        /// </summary>
        private void InitStrings()
        {
            Title = UiNames.ThisApp + " - ThreatItemDetails_LT";
            RecommendationStr = "Recommendation:_LT";
            FileDetailsStr = "FileDetails_LT";
            PathStr = "Path_LT";
            ProductStr = "Product:_LT";
            CompanyStr = "Company:_LT";
            VersionStr = "Version:_LT";
            SHA256Str = "SHA256_LT";
            MD5Str = "MD5_LT";
            FileReputationStr = "FileReputation_LT";
            FileScoreStr = "FileScore_LT";
            TestStr = "Test_LT";
            ResultStr = "Result_LT";
            ScoreStr = "Score_LT";
            InformationStr = "Information_LT";
            AssociatedItemsStr = "AssociatedItems_LT";
            FileStr = "File_LT";
            RegistryvalueStr = "SpeSmrItem_RegistryValue_LT";
            LocateFileStr = "LocateFile_LT";

            ItemType = (LtString)LtString.Format("({1})",ThreatItem.Type);

            ShowUnusedTestsStr = "TAS_ShowUnusedTests_LT";
            HideUnusedTestsStr = "TAS_HideUnusedTests_LT";

            CopyreporttoclipboardStr = "Copyreporttoclipboard_LT";

            RecommendationDetailsStr = GetRecommendationString();

            // Without reputation data the reputation text falls back to "Unknown_LT".
            if (ThreatItem.SmrRep != null)
                ReputationDetailsStr = SmrLpTest.ConvertRepType(ThreatItem.SmrRep.Rep);
            else
                ReputationDetailsStr = "Unknown_LT";
        }
        
        /// <summary>
        /// Create the heuristic information for the threat Item
        /// </summary>
        private void DisplayHeuristicInformation()
        {            
            // Keeps "Unknown_LT" when SmrReason matches none of the cases below, or when the
            // conversion throws and the exception is caught.
            string smrReason = "Unknown_LT";
            // The row starts with score 0 and an empty result. Result and Information are filled
            // in below, and the score only if peScore turns out nonzero.
            LpTest_Translated LpSmrReasonTest = new LpTest_Translated("", "Heuristicdetermination_LT".Translate(), "", 0);
            try
            {
                var smrReasonEnum = SdConvert.GetEnumItem<SmrReason>(ThreatItem.SmrReason);
                switch (smrReasonEnum)
                {
                    case SmrReason.ReasonUnsure:
                        smrReason = "SMRReason_ReasonUnsure_LT";
                        break;
                    case SmrReason.ReasonExternal:
                        smrReason = "SMRReason_ReasonExternal_LT";
                        break;
                    case SmrReason.ReasonSigned:
                        smrReason = "SMRReason_ReasonSigned_LT";
                        break;
                    case SmrReason.ReasonNotSuspicious:
                        smrReason = "SMRReason_ReasonNotSuspicious_LT";
                        break;
                    case SmrReason.ReasonName:
                        smrReason = "SMRReason_ReasonName_LT";
                        break;
                    case SmrReason.ReasonHidden:
                        smrReason = "SMRReason_ReasonHidden_LT";
                        break;
                    case SmrReason.ReasonContent:
                        smrReason = "SMRReason_ReasonContent_LT";
                        break;
                    case SmrReason.ReasonReputation:
                        smrReason = "SMRReason_ReasonReputation_LT";
                        break;
                }
            }
            catch (Exception)
            {

            }

            LpSmrReasonTest.Result = (LtString)ThreatItem.StatusStr.Id;
            if (smrReason != null)
            {
                LpSmrReasonTest.Information = smrReason.Translate();
            }

            int peScore = 0;

            // Only Submit, VeryBad (investigate) and NotGood (bad) yield a nonzero score, as in
            // CombinedSmrItem's score. Every other status leaves peScore at 0, so the reason row is not added.
            switch (ThreatItem.PeStatus)
            {
                case SmrLpFileTbl.StatusType.Submit:
                case SmrLpFileTbl.StatusType.VeryBad:
                    peScore = -100;
                    break;

                case SmrLpFileTbl.StatusType.NotGood:
                    peScore = -300;
                    break;
            }

            // Cleared first so the list holds nothing but the reason row built here.
            HeuristicTest.Clear();

            // For example, a NotGood status gives the row the score text "-300". Any status other
            // than Submit, VeryBad or NotGood adds no row.
            if (peScore != 0)
            {
                LpSmrReasonTest.Score = peScore.ToString();
                HeuristicTest.Add(LpSmrReasonTest);
            }

            // For example, Score -300 and LpScore -100 differ, so the heuristic decides: a file
            // test score of "-50" becomes "[-50]" and stays hidden until unused tests are shown.
            // When the two values are equal, the file tests decide and the heuristic row, if
            // present, is bracketed instead. If there is no heuristic row, HasUnusedTests stays
            // false and only the file tests appear.
            if (ThreatItem.Score != ThreatItem.LpScore)
            {
                ScoreDeterminedByHeuristicTest = true;
                HasUnusedTests = true;
                ShowUnusedTests = false;
                SetScoreUnused(LpTestsTranslated);
            }
            else
            {
                ScoreDeterminedByHeuristicTest = false;

                if (HeuristicTest.Count > 0)
                {
                    HasUnusedTests = true;
                    ShowUnusedTests = false;
                    SetScoreUnused(HeuristicTest);
                }
            }
        }

        /// <summary>
        /// Wraps each non-empty score in brackets, changing the objects in place so every list that
        /// holds them shows the change. Null or empty scores are left as they are.
        /// </summary>
        private static void SetScoreUnused(IEnumerable<LpTest_Translated> tests)
        {
            foreach (var test in tests)
            {
                if (!String.IsNullOrEmpty(test.Score))
                    test.Score = "[" + test.Score + "]";
            }
        }

        /// <summary>
        /// A null item, or a recommendation not listed below, yields "Unknown_LT".
        /// </summary>
        private LtString GetRecommendationString()
        {
            if (ThreatItem != null)
            {
                switch (ThreatItem.Recommend)
                {
                    case SmrItem.RecommendType.Good:
                        return "SmrItemRecommendType_Good_LT";
                    case SmrItem.RecommendType.Investigate:
                        return "SmrItemRecommendType_Investigate_LT";
                    case SmrItem.RecommendType.Remove:
                        return "SmrItemRecommendType_Remove_LT";
                    case SmrItem.RecommendType.Submit:
                        return "SmrItemRecommendType_Submit_LT";
                    default:
                        break;
                }
            }
            return "Unknown_LT";
        }

        /// <summary>
        /// Opens Explorer at the item's file path using the native system view. Any exception is
        /// caught, so a failure leaves the dialog unchanged.
        /// </summary>
        private void OnLocateFileCmd(object o)
        {
            try
            {
                Framework.WinApi.FileSystem.ShowInExplorer(ThreatItem.FilePath, Framework.SystemView.SysNative);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the report from the same texts the dialog shows: name and type, then the
        /// recommendation. For file items it adds path, version details and hashes, writing null
        /// values as empty text, followed by reputation, score and the test table. Associated items
        /// come last, and the result goes to the clipboard as Unicode text.
        /// </summary>
        private void CopyReportToClipboard()
        {
            StringBuilder data = new StringBuilder();
            
            data.AppendLine(ThreatItem.Name + " " + ItemType);
            data.AppendLine();
            data.AppendLine(RecommendationStr.Text + "\t" + RecommendationDetailsStr.Text);
            data.AppendLine();
            
            if (IsItemFile)
            {
                string path = "";
                string company = "";
                string product = "";
                string version = "";
                
                if (ThreatItem.FileInfo != null)
                {
                    path = ThreatItem.FileInfo.NativePath ?? "";

                    if (ThreatItem.FileInfo.Version != null)
                    {
                        company = ThreatItem.FileInfo.Version.CompanyName ?? "";
                        product = ThreatItem.FileInfo.Version.ProductName ?? "";
                        version = ThreatItem.FileInfo.Version.Version ?? "";
                    }
                }
                
                data.AppendLine(FileDetailsStr.Text);
                data.AppendLine("\t" + PathStr.Text + "\t" + path);
                data.AppendLine("\t" + VersionStr.Text + "\t" + CompanyStr.Text + " " + company);
                data.AppendLine("\t\t" + ProductStr.Text +"\t" + product);
                data.AppendLine("\t\t" + VersionStr.Text +"\t" + version);
                data.AppendLine("\t" + SHA256Str.Text + "\t" + (ThreatItem.SHA256 ?? ""));
                data.AppendLine("\t" + MD5Str.Text + "\t" + (ThreatItem.MD5 ?? ""));
                
                data.AppendLine();
                data.AppendLine(FileReputationStr.Text + "\t" + ReputationDetailsStr.Text);
                data.AppendLine();
                data.AppendLine(FileScoreStr.Text+ ThreatItem.Score);
                data.AppendLine("\t" + TestStr.Text + "\t" + ResultStr.Text + "\t" + ScoreStr.Text + "\t" + InformationStr.Text);
                // Reads DisplayTests, so the copied table matches what is currently shown,
                // including bracketed unused scores when they are visible. Information is quoted
                // because it may contain tabs or spaces.
                foreach (var tmpSmrLpTest in DisplayTests)
                {
                    data.AppendLine("\t" + tmpSmrLpTest.Test.Text + "\t" + tmpSmrLpTest.Result.Text + "\t" + tmpSmrLpTest.Score + "\t\"" + tmpSmrLpTest.Information.Text + "\"");
                }
            }
            
            if(AreAssociatedItemsPresent)
            {
                data.AppendLine(AssociatedItemsStr.Text);
                // Reached only when AreAssociatedItemsPresent is true, which the constructor sets
                // only for a non-null, non-empty SideEffects.
                foreach (var associatedItem in ThreatItem.SideEffects)
                {
                    data.AppendLine("\t" + associatedItem.SideEffect + "\t" + associatedItem.Target);
                }
            }
            
            SdClipboard.SetData(System.Windows.DataFormats.UnicodeText, data.ToString());
        }
    }
}
