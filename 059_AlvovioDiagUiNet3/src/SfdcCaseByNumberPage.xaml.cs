/*
 * Lets the user enter a case number and look that case up directly through the shared session.
 * FindCaseCmd sends a UI ping, fetches the case with Parent.SfdcSession.GetCase and passes it to
 * the confirm page's view model. If that view model accepts the case, the wizard moves to
 * ConfirmCase; otherwise it returns to the cases list. All navigation goes through
 * Parent.CurrentPage.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Reporting;
using Alvovio.Help;
using Alvovio.Help.Pings;

namespace Alvovio.Diag.Ui.Net3
{
	public partial class SfdcCaseByNumberPage
	{
		public SfdcCaseByNumberPage()
		{
			InitializeComponent();
			// The view model is both the layout's data context and the ViewModel property, so
			// other pages reach it through this view.
			LayoutRoot.DataContext = ViewModel = new SfdcCaseByNumberPageVM(this);
		}

		internal SfdcCaseByNumberPageVM ViewModel { get; private set; }
	}

	[Localize]
	public class SfdcCaseByNumberPageVM : SfdcSessionViewModel<SfdcCaseByNumberPage>
	{
		private string _CaseNumber;

		public SfdcCaseByNumberPageVM(SfdcCaseByNumberPage view)
			: base(view)
		{
			MyAlvovioDescriptionStr = LtString.Format("SfdcFindCaseInMyAlvovioDescription_LT", "Alvovio Diagnostic Tool");
			Loaded += SfdcCaseByNumberPageVM_Loaded;
			// BackCmd builds a new RelayCommand on every read, so the button keeps the instance it
			// got here.
			_Buttons = new[] {new SecondaryButtonItem {Label = "Back_LT", Command = BackCmd}};
		}

		public override SfdcUploadVM.Page PageId
		{
			get { return SfdcUploadVM.Page.CaseByNumber; }
		}

		private void SfdcCaseByNumberPageVM_Loaded(object sender, object eventArgs)
		{
		}

		public string CaseNumber
		{
			get { return _CaseNumber; }
			set { _CaseNumber = value; OnPropertyChanged("CaseNumber"); }
		}

		public LtString MyAlvovioDescriptionStr { get; set; }

		[DependsOn("CaseNumber")]
		public bool IsCaseNumberFilled
		{
			// Any non-empty text counts, including whitespace only; the number's format is not
			// checked.
			get { return !String.IsNullOrEmpty(_CaseNumber); }
		}

		public ICommand BackCmd
		{
			get { return new RelayCommand(o => { Parent.CurrentPage = SfdcUploadVM.Page.Cases; }); }
		}

		public ICommand FindCaseCmd
		{
			get { return new RelayCommand(o =>
			{
				JsonPing.Send(new UiAction{ Activity = UiActivityType.CaseFindWithManagementId, Mode = UiModeType.Action});
				try
				{
					SfdcCase @case = Parent.SfdcSession.GetCase(CaseNumber);
					// SetCase returns false for a null or closed case and writes the reason into
					// the cases page's ErrorText, so the user sees it on the list this branch
					// navigates to.
					if (Parent.View.ConfirmCasePage.ViewModel.SetCase(@case))
					{
						Parent.CurrentPage = SfdcUploadVM.Page.ConfirmCase;
					}
					else
					{
						Parent.CurrentPage = SfdcUploadVM.Page.Cases;
					}
				}
				catch (Exception)
				{
					// A failed lookup also returns to the list, but no error text is set in this
					// handler.
					Parent.CurrentPage = SfdcUploadVM.Page.Cases;
				}
			}); }
		}

		public ICommand OpenNewCaseCmd
		{
			// Uses the choice page's create command, so this page loads entitlements and opens the
			// entitlements page the same way.
			get { return Parent.View.ChoicePage.ViewModel.CreateCmd; }
		}
	}
}
