/*
 * View model for a dialog showing the details of one combined item. Assigning ThreatItem rebuilds
 * the file detail rows, so the constructor sets it before anything else reads it. It then builds
 * the display strings, sorts the LP tests by score, adds the heuristic row and decides which list
 * set the score, and raises DisplayTests. The toggle command flips ShowUnusedTests, and through
 * DependsOn that refreshes DisplayTests and the toggle label. The copy command turns the same
 * state into a tab-separated text report on the clipboard.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Text;
using System.Windows.Input;
using System.Windows.Markup;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.UI;
using DependsOn = Alvovio.Diag.Framework.DependsOnAttribute;
using SmrSideEffect = Alvovio.Diag.Tables.SmrSideEffect;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// Each test list holds LpTest_Translated rows. Lists whose scores did not set the item's score
	/// get bracketed scores and are shown only on request.
	/// </summary>
	[Localize]
    public class PotentialRiskDetailsDlgVM: WindowViewModel<PotentialRiskDetailsDlg>
    {
		
		public LtString ItemType { get; set; }
		[DependsOn("ItemType")]
		public string TypeAndName
		{
			get
			{
				// Throws if ThreatItem is null, so it is read only after the constructor has set
				// ThreatItem.
				return ItemType.Text + ": " + ThreatItem.Name;
			}
		}
		public string RecommendationDetailsStr { get; set; }
		public string ReputationDetailsStr { get; set; }

		public LtString Title { get; set; }
		[DependsOn("ShowUnusedTests")]
		public string ToggleUnusedTestsLabel
		{
			get
			{
				// Returns a localisation key, not display text. It is recomputed whenever
				// ShowUnusedTests changes.
				return ShowUnusedTests ? "TAS_HideUnusedTests_LT" : "TAS_ShowUnusedTests_LT";
			}
		}
		List<KeyValuePair<string, string>> _FileDetails = new List<KeyValuePair<string,string>>();
		public List<KeyValuePair<string, string>> FileDetails
		{
			get
			{
				return _FileDetails;
			}
		}
        private void AddFileDetail(string label, string value)
        {
            // The key becomes the label followed by a colon, for example "Path_LT:".
            // CopyReportToClipboard translates it with the open language database.
            FileDetails.Add(new KeyValuePair<string,string>(LtString.Format("{1}:", label), value));
        }
        private void InitFileDetails()
        {
            // Resets the flag and rows first, so a null item leaves an empty, non-file detail
            // list.
            IsItemFile = false;
            FileDetails.Clear();
            CombinedSmrItem item = ThreatItem;
            if (item != null) 
            {
                // An item counts as a file whenever FileId is nonzero. Rows are added only when
                // FileInfo is also present.
                IsItemFile = (item.FileId != 0);
                if (IsItemFile && item.FileInfo != null)
                {
                    AddFileDetail("Path_LT", item.FileInfo.NativePath);
                    // Version, company and product rows appear only when version data exists. Path
                    // and both hashes are added for any file with FileInfo.
                    if (item.FileInfo.Version != null)
                    {
                        AddFileDetail("Version_LT", item.FileInfo.Version.Version);
                        AddFileDetail("Company_LT", item.FileInfo.Version.CompanyName);
                        AddFileDetail("Product_LT", item.FileInfo.Version.ProductName);
                    }
                    AddFileDetail("SHA256", item.SHA256);
                    AddFileDetail("MD5", item.MD5);
                }
            }
        }
		public ICommand ToggleUnusedTestsCmd 
		{ 
			get 
			{ 
				// Each read creates a new command object. Flipping the flag raises
				// ShowUnusedTests, which refreshes the views that depend on it.
				return new RelayCommand(o => 
					{
						ShowUnusedTests = !ShowUnusedTests;
					});
			} 
		}
		public SdRptTbl.StatusType Status 
		{
			get
			{
				return ThreatItem.Status.ToRptStatus();
			}
		}
		private CombinedSmrItem _threatItem;
		[Localize()]
		public CombinedSmrItem ThreatItem
		{
			get { return _threatItem; }
			set 
			{ 
				// InitFileDetails runs before the change notification, so bindings that react to
				// ThreatItem already see the matching FileDetails.
				_threatItem = value;
				InitFileDetails();
				OnPropertyChanged("ThreatItem"); 
			}
		}
		private List<LpTest_Translated> _LpTestsTranslated;
		private List<LpTest_Translated> _HeuristicTest = new List<LpTest_Translated>();
		[Localize]
        public List<LpTest_Translated> HeuristicTest
        {
            get
            {
				return _HeuristicTest;
            }
        }
		public List<LpTest_Translated> AllTests
		{
			get
			{
				// The list that set the score comes first, and the unused list follows it.
				if (ScoreDeterminedByHeuristicTest)
				{
					return MergeLists(HeuristicTest, LpTestsTranslated);
				}
				else
				{
					return MergeLists(LpTestsTranslated, HeuristicTest);
				}
			}
		}
		private static List<T> MergeLists<T>(List<T> a, List<T> b)
		{
			// Copies a so that neither source list is changed by AddRange.
			List<T> result = new List<T>(a);
			result.AddRange(b);
			return result;
		}
		[Localize]
		public List<LpTest_Translated> LpTestsTranslated
		{
			get
			{
				// Built on the first read from ThreatItem.LpTests and then cached. The
				// constructor's sort and SetScoreUnused change this cached list in place.
				if(this._LpTestsTranslated == null)
				{
					this._LpTestsTranslated = new List<LpTest_Translated>();

					foreach (SmrLpTest test in ThreatItem.LpTests)
					{
						// Only the file size test has its unit localised. Only the first of KB,
						// MB, GB or TB found in the value is replaced, checked in that order.
						// Values with none of them, or empty values, pass through unchanged.
						if(test.Test == "SmrTestFileSize_LT")
						{
							string value = test.Value;
							if (!string.IsNullOrEmpty(value) && value.Contains("KB"))
							{
								value = value.Replace("KB", LtStringEx.Translate("KB_LT", UiProperties.Current.Iso));
								this._LpTestsTranslated.Add(new LpTest_Translated(test.Result, test.Test, value, test.Score));
							}
							else if (!string.IsNullOrEmpty(value) && value.Contains("MB"))
							{
								value = value.Replace("MB", LtStringEx.Translate("MB_LT", UiProperties.Current.Iso));
								this._LpTestsTranslated.Add(new LpTest_Translated(test.Result, test.Test, value, test.Score));
							}
							else if (!string.IsNullOrEmpty(value) && value.Contains("GB"))
							{
								value = value.Replace("GB", LtStringEx.Translate("GB_LT", UiProperties.Current.Iso));
								this._LpTestsTranslated.Add(new LpTest_Translated(test.Result, test.Test, value, test.Score));
							}
							else if (!string.IsNullOrEmpty(value) && value.Contains("TB"))
							{
								value = value.Replace("TB", LtStringEx.Translate("TB_LT", UiProperties.Current.Iso));
								this._LpTestsTranslated.Add(new LpTest_Translated(test.Result, test.Test, value, test.Score));
							}
							else
							{
								this._LpTestsTranslated.Add(new LpTest_Translated(test.Result, test.Test, test.Value, test.Score));
							}
						}
						else
						{
							this._LpTestsTranslated.Add(new LpTest_Translated(test.Result, test.Test, test.Value, test.Score));
						}
					}
				}
				return this._LpTestsTranslated;
			}
		}
		
		public bool HasUnusedTests { get; set; }
		bool _ShowUnusedTests;
		public bool ShowUnusedTests
		{
			get
			{
				return _ShowUnusedTests;
			}
			set
			{
				_ShowUnusedTests = value;
				OnPropertyChanged("ShowUnusedTests");
			}
		}
		/// <summary>
		/// Set by DisplayHeuristicInformation. True when the heuristic result, not the LP tests,
		/// produced the item's score.
		/// </summary>
		bool ScoreDeterminedByHeuristicTest = false;
		[DependsOn("ShowUnusedTests")]
		public List<LpTest_Translated> DisplayTests 
		{
			get
			{
				// Unused tests appear only when some exist and the user asked for them. Otherwise
				// only the list that set the score is shown.
				if (HasUnusedTests && ShowUnusedTests)
				{
					return AllTests;
				}
				else if (ScoreDeterminedByHeuristicTest)
					return HeuristicTest;
				else
					return LpTestsTranslated;
			}
		}
		public SdRptTbl.StatusType FileReputationStatus
		{
			get
			{
				// Items without reputation data report Unknown instead of failing.
				if (ThreatItem.SmrRep != null)
				{
					return ThreatItem.SmrRep.Rep.ToRptStatus();
				}
				else
				{
					return SdRptTbl.StatusType.Unknown;
				}
			}
		}
		public ICommand LocateFileCmd { get; set; }
		public ICommand CopyReportToClipBoardCmd { get; set; }

        public PotentialRiskDetailsDlgVM(PotentialRiskDetailsDlg view, CombinedSmrItem threatItem)
            :base(view)
        {
			ThreatItem = threatItem;
			InitStrings();
            // AreAssociatedItemsPresent stays at its default false when SideEffects is null. The
            // sequence is copied into a list only to read its Count.
            if (ThreatItem.SideEffects != null)
            {
                List<SmrSideEffect> associatedItems = new List<SmrSideEffect>(ThreatItem.SideEffects);
                if (associatedItems.Count > 0)
                    AreAssociatedItemsPresent = true;
                else
                    AreAssociatedItemsPresent = false;
            }
            LocateFileCmd = new RelayCommand(OnLocateFileCmd);
			CopyReportToClipBoardCmd = new RelayCommand(o => { CopyReportToClipboard(); });
			
			// Sort LP results in ascending order
			LpTestsTranslated.Sort(new Comparison<LpTest_Translated>(
				delegate(LpTest_Translated a, LpTest_Translated b)
				{
					return Convert.ToInt32(a.Score).CompareTo(Convert.ToInt32(b.Score));
				}));
            DisplayHeuristicInformation();
			UpdateIsoText();
            // DisplayTests depends on flags that were set only during construction, so it is
            // raised explicitly here.
            OnPropertyChanged("DisplayTests");
        }
        public bool IsItemFile
        {
            get;
            set;
        }
		public bool AreAssociatedItemsPresent { get; set; }
		private void InitStrings()
		{
			ItemType = ThreatItem.Type.Id;
			// The title is the application name joined to an untranslated key. Localisation of the
			// view model is expected to resolve the key.
			Title = UiNames.ThisApp + " - ThreatItemDetails_LT";
			RecommendationDetailsStr = GetRecommendationString();
			if (ThreatItem.SmrRep != null)
			{
				ReputationDetailsStr = Smr.SmrLpTest.ConvertRepType(ThreatItem.SmrRep.Rep);
			}
			else
			{
				ReputationDetailsStr = "Unknown_LT";
			}
		}
        private void DisplayHeuristicInformation()
        {
            // Stays "Unknown_LT" when the reason is not one of the listed cases or its conversion
            // throws. The empty catch keeps the dialog opening in both cases.
            string Reason = "Unknown_LT";
			LpTest_Translated Heur = new LpTest_Translated("", LtStringEx.Translate("Heuristicdetermination_LT"), "", 0);
			SmrReason reason;
			try
			{
				reason = ThreatItem.SmrReason.GetEnumItem<SmrReason>();
				switch (reason)
				{
					case SmrReason.SmrReasonUnsure:
						Reason = "SMRReason_ReasonUnsure_LT";
						break;
					case SmrReason.SmrReasonExternal:
						Reason = "SMRReason_ReasonExternal_LT";
						break;
					case SmrReason.SmrReasonSigned:
						Reason = "SMRReason_ReasonSigned_LT";
						break;
					case SmrReason.SmrReasonNotSuspicious:
						Reason = "SMRReason_ReasonNotSuspicious_LT";
						break;
					case SmrReason.SmrReasonName:
						Reason = "SMRReason_ReasonName_LT";
						break;
					case SmrReason.SmrReasonHidden:
						Reason = "SMRReason_ReasonHidden_LT";
						break;
					case SmrReason.SmrReasonContent:
						Reason = "SMRReason_ReasonContent_LT";
						break;
					case SmrReason.SmrReasonReputation:
						Reason = "SMRReason_ReasonReputation_LT";
						break;
				}
			}
			catch(Exception)
			{
			}
			Heur.Result = ThreatItem.StatusStr.Id;
			if (Reason != null)
				Heur.Information = LtStringEx.Translate(Reason);
            int score = 0;
            // Only Hacktool or Virus (-100) and Risk (-300) give a heuristic score. Any other
            // status leaves 0, and then no heuristic row is added.
            switch (ThreatItem.PeStatus)
            {
                case SmrLpFileTbl.StatusType.Hacktool:
                case SmrLpFileTbl.StatusType.Virus:
                    score = -100;
                    break;
                case SmrLpFileTbl.StatusType.Risk:
                    score = -300;
                    break;
            }
			
			HeuristicTest.Clear();
			if (score != 0)
			{
				Heur.Score = score.ToString();
				HeuristicTest.Add(Heur);
			}
            
			// If the item's final score differs from its LP score, the heuristic decided it and
			// every LP test score is bracketed. Otherwise the heuristic row, if there is one, is
			// bracketed instead. Example: Score -300 with LpScore 25 means the LP score "25" is
			// shown as "[25]".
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
		/// Brackets visually mark scores that did not count. Empty or null scores are left alone.
		/// </summary>
		private static void SetScoreUnused(IEnumerable<LpTest_Translated> tests)
		{
			foreach (LpTest_Translated test in tests)
				if(!string.IsNullOrEmpty(test.Score))
					test.Score = "[" + test.Score + "]";
		}
		private String GetRecommendationString()
		{
			if (ThreatItem != null)
			{
				String recommend = "Unknown_LT";
				switch (ThreatItem.Recommend)
				{
					case SmrItem.RecommendType.Good:
						recommend = "SmrItemRecommendType_Good_LT";
						break;
					case SmrItem.RecommendType.Investigate:
						recommend = "SmrItemRecommendType_Investigate_LT";
						break;
					case SmrItem.RecommendType.Remove:
						recommend = "SmrItemRecommendType_Remove_LT";
						break;
					case SmrItem.RecommendType.Submit:
						recommend = "SmrItemRecommendType_Submit_LT";
						break;
				}
				return recommend;
			}
			return "Unknown_LT";
		}
        void OnLocateFileCmd(object o)
        {
			// Opens the file's location in the system file browser.
			Framework.WinApi.FileSystem.ShowInExplorer(ThreatItem.FilePath, SystemView.Default);
        }
		private void CopyReportToClipboard()
		{
			// Labels are translated through this language database, which is disposed once the
			// report is on the clipboard.
			using (DbLang dblang = App.Current.OpenDbLang())
			{
				StringBuilder report = new StringBuilder();
				report.AppendLine(TypeAndName);
				report.AppendLine(LtStringEx.Translate(LtString.Format("{1}:\t{2}", "Recommendation_LT", RecommendationDetailsStr), dblang));
				report.AppendLine();

				// File details, reputation, score and tests appear only for file items. Associated
				// items can appear for any item.
				if (IsItemFile)
				{
					if (FileDetails != null)
					{
						report.AppendLine(LtStringEx.Translate("FileDetails_LT"));
						foreach (KeyValuePair<string, string> detail in FileDetails)
						{
							report.AppendLine("\t" + LtStringEx.Translate(detail.Key, dblang) + "\t" + detail.Value);
						}
						report.AppendLine();
					}
					report.AppendLine(LtStringEx.Translate(LtString.Format("{1}\t{2}", "FileReputation_LT", ReputationDetailsStr), dblang));
					report.AppendLine();
					report.AppendLine(LtStringEx.Translate("FileScore_LT", dblang) + "\t" + ThreatItem.Score);
					report.AppendLine();

					// Uses DisplayTests, so the report lists unused tests only when they are
					// currently shown in the dialog.
					if (DisplayTests != null)
					{
						report.AppendLine(LtStringEx.Translate(LtString.Format("\t{1}\t{2}\t{3}\t{4}", "Test_LT", "Result_LT", "Score_LT", "Details_LT"), dblang));
						foreach (LpTest_Translated test in DisplayTests)
						{
							report.AppendLine(test.Test.Text + "\t" + test.Result.Text + "\t" + test.Score + "\t" + test.Information.Text);
						}
						report.AppendLine();
					}
				}
				if (AreAssociatedItemsPresent && (ThreatItem != null) && (ThreatItem.SideEffects != null))
				{
					report.AppendLine(LtStringEx.Translate("AssociatedItems_LT", dblang));
					foreach (SmrSideEffect associateditem in ThreatItem.SideEffects)
					{
						report.AppendLine("\t" + associateditem.SideEffect + "\t" + associateditem.Target);
					}
					report.AppendLine();
				}
				// The report is stored as Unicode text.
				SdClipboard.SetData(System.Windows.DataFormats.UnicodeText, report.ToString());
			}
		}
	}
}
