/*
 * Login page code-behind: builds its view model with a reference to the page, keeps it in a field
 * and sets it as LayoutRoot's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Sfdc;
using Alvovio.Diag.Ui.Net3.SfdcWidgets;

namespace Alvovio.Diag.Ui.Net3
{
	public partial class SfdcLoginPage : UserControl
	{
		private SfdcLoginPageVM _ViewModel;

		public SfdcLoginPage()
		{
			InitializeComponent();
			_ViewModel = new SfdcLoginPageVM(this);
			LayoutRoot.DataContext = _ViewModel;
		}

		internal SfdcLoginPageVM ViewModel { get { return _ViewModel; } }
	}
}
