/*
 * Starting page of the case wizard, with two paths: create a new case or attach to an existing
 * one. CreateCmd asks the entitlements page's view model to load entitlements, switches to that
 * page and sends a UI ping. AddExistingCmd moves to the cases list and sends its own ping.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Reporting;
using Alvovio.Help;
using Alvovio.Help.Pings;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// Interaction logic for SfdcChoicePage.xaml
	/// </summary>
	public partial class SfdcChoicePage
	{
		public SfdcChoicePage()
		{
			InitializeComponent();
			LayoutRoot.DataContext = new SfdcChoicePageVM(this);
		}
		internal SfdcChoicePageVM ViewModel
		{
			// Reads the view model back from the data context, so it is null if that context is
			// replaced with another type.
			get { return LayoutRoot.DataContext as SfdcChoicePageVM; }
		}

	}

	[Localize]
	public class SfdcChoicePageVM : SfdcSessionViewModel<SfdcChoicePage>
	{
		public override SfdcUploadVM.Page PageId
		{
			get { return SfdcUploadVM.Page.Choice; }
		}

		public SfdcChoicePageVM(SfdcChoicePage view)
			: base(view)
		{
		}

		public ICommand CreateCmd
		{
			get
			{
				return new RelayCommand(o => { 
					// Loading starts before the page switch, so the entitlements page is already
					// loading when it appears.
					Parent.View.EntitlementsPage.ViewModel.LoadEntitlements();
					Parent.CurrentPage=SfdcUploadVM.Page.Entitlements;
					JsonPing.Send(new UiAction{ Activity = UiActivityType.OpenCreateCasePage, Mode = UiModeType.Action});
				});
			}
		}

		public ICommand AddExistingCmd
		{
			get
			{
				return new RelayCommand(o =>
				{
					Parent.CurrentPage = SfdcUploadVM.Page.Cases;
					JsonPing.Send(new UiAction{ Activity = UiActivityType.CaseAdd, Mode = UiModeType.Action});
				});
			}
		}
	}

}
