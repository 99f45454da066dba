/*
 * Shows the chosen case and confirms it before upload. SetCase is the entry point used by the list
 * and by the lookup-by-number page. It rejects missing or closed cases by writing a warning on the
 * cases page and returning false; an accepted case becomes Case. UploadCmd copies the user's
 * comment into that case, gives it to the upload page, and starts either an MFT upload or an SFDC
 * attach.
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
	/// <summary>
	/// Interaction logic for SfdcConfirmCasePage.xaml
	/// </summary>
	public partial class SfdcConfirmCasePage
	{
		public SfdcConfirmCasePage()
		{
			InitializeComponent();
			LayoutRoot.DataContext = new SfdcConfirmCasePageVM(this);
		}
		internal SfdcConfirmCasePageVM ViewModel
		{
			get { return LayoutRoot.DataContext as SfdcConfirmCasePageVM; }
		}
	}


	[Localize]
	public class SfdcConfirmCasePageVM : SfdcSessionViewModel<SfdcConfirmCasePage>
	{
		private SfdcCasesPageVM.CaseInfo _Case;

		public override SfdcUploadVM.Page PageId
		{
			get { return SfdcUploadVM.Page.ConfirmCase; }
		}

		public string Comment { get; set; }

		public bool IsSfdcCase
		{
			get { return _Case != null && !_Case.IsSFTPOnly; }
		}

		public SfdcCasesPageVM.CaseInfo Case
		{
			get { return _Case; }
			private set
			{
				_Case = value;
				// The details panel's DataContext is set directly; no change notification is
				// raised for Case.
				View.CaseDetails.DataContext = value;
			}
		}

		internal bool SetCase(SfdcCase sfdccase)
		{
			// A null case stays null, so the other overload reports it as invalid.
			return SetCase(sfdccase == null ? null : new SfdcCasesPageVM.CaseInfo(sfdccase));
		}

		internal bool SetCase(SfdcCasesPageVM.CaseInfo sfdccase)
		{
			// On either rejection the current Case is left unchanged.
			if (sfdccase == null)
			{
				Parent.View.CasesPage.ViewModel.ErrorText = "SfdcCaseInvalidWarning_LT";
				return false;
			}
			if (!sfdccase.IsOpen)
			{
				Parent.View.CasesPage.ViewModel.ErrorText = LtString.Format("SfdcCaseClosedWarning_LT", sfdccase.CaseNumberInfo.CaseNumber);
				return false;
			}
			Case = sfdccase;
			// IsSfdcCase has no notification of its own, so it is raised here after each accepted
			// case.
			OnPropertyChanged("IsSfdcCase");
			Parent.View.CasesPage.ViewModel.ErrorText = null;
			return true;
		}

		public SfdcConfirmCasePageVM(SfdcConfirmCasePage view)
			: base(view)
		{
			_Buttons = new[]
			           	{
			           		new ButtonItem {Label = "ChooseADifferentCase_LT", Command = BackCmd},
			           		new ButtonItem {Label = "BeginUpload_LT", Command = UploadCmd}
			           	};
		}

		public ICommand BackCmd
		{
			get
			{
				return new RelayCommand(o =>
				{
					// LoadCases fetches only when no load has succeeded, so this usually returns
					// to the existing list.
					Parent.View.CasesPage.ViewModel.LoadCases();
					Parent.CurrentPage = SfdcUploadVM.Page.Cases;
				});
			}
		}

		public ICommand UploadCmd
		{
			get
			{
				return new RelayCommand(o =>
				{
					JsonPing.Send(new UiAction{ Activity = UiActivityType.CaseStartUpload, Mode = UiModeType.Action});
					// The comment is stored on the same CaseInfo object that the upload page
					// receives.
					Case.Comment = Comment;
					Parent.View.UploadPage.ViewModel.Case = Case;
					// SFTP-only placeholders built from MFT numbers go through UploadMft; every
					// other case is attached to its SFDC case.
					if (Case.IsSFTPOnly)
						Parent.View.UploadPage.ViewModel.UploadMft();
					else
						Parent.View.UploadPage.ViewModel.AttachToSfdc();
					Parent.CurrentPage = SfdcUploadVM.Page.Upload;
				});
			}
		}
	}

}
