/*
 * Code-behind for a scan-results user control. It picks its view model from the CreatedBy
 * dependency property and forwards user actions to that view model. Most handlers branch on
 * CreatedBy and call the same-named method through either SMRUiScanViewModel or
 * SMRUiScanViewModelBase. Double-clicking a row, or clicking an item's text, opens a modal detail
 * dialog for the SmrItem held in the element's Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
	public partial class SMRUiScan : UserControl
	{
		/// <summary>
		/// Records which host built the control. The value decides both the DataContext type and
		/// whether the detail dialog is titled as an SPE report.
		/// </summary>
		public enum CreatedByType
		{
			ViewModel=0,
			LoadPointReport,
			SpeReport
		}
		public CreatedByType CreatedBy
		{
            get { return (CreatedByType)GetValue(CreatedByProperty); }
            set { SetValue(CreatedByProperty, value); }
		}
        /// <summary>
        /// Registered without a default value, so it starts at ViewModel (0). The callback runs
        /// only when a different value is assigned, for example from XAML.
        /// </summary>
        public static readonly DependencyProperty CreatedByProperty = DependencyProperty.Register(
             "CreatedBy", typeof(CreatedByType), typeof(SMRUiScan), new UIPropertyMetadata(new PropertyChangedCallback(SourceChangedCallback)));
        // End: CreatedByProperty 注入属性
        private static void SourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // 获得 UIControl 对象
            var dp = d as SMRUiScan;
            // Writing the new value again equals the current value, so it does not raise another
            // change. Each change to LoadPointReport or SpeReport builds a fresh view model bound
            // to this control, while ViewModel leaves DataContext untouched.
            dp.CreatedBy = (CreatedByType)e.NewValue;
            if (dp.CreatedBy == CreatedByType.LoadPointReport)
            {
                dp.DataContext = new LpReportUiScanViewModel(dp);
            }
            else if(dp.CreatedBy == CreatedByType.SpeReport)
			{
                dp.DataContext = new SpeReportUiScanViewModel(dp);
			}
        }

		public SMRUiScan()
		{
			InitializeComponent();
		}
        private void Button_Close(object sender, RoutedEventArgs e)
        {
            (DataContext as SMRUiScanViewModel).Close();
        }
        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks (ClickCount 2 or more) open the dialog; single clicks do nothing
            // here.
            if (e.ClickCount >= 2)
            {
                DisplayItem((sender as FrameworkElement).Tag as SmrItem);
            }
        }
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
			// The ViewModel branch casts to SMRUiScanViewModel and the report branch casts to
			// SMRUiScanViewModelBase; the same split recurs in the handlers below.
			if (CreatedBy == CreatedByType.ViewModel)
			{
                (DataContext as SMRUiScanViewModel).DefinitionClick();
			}
			else
			{
                (DataContext as SMRUiScanViewModelBase).DefinitionClick();
			}
        }
        private void FilterClick(object sender, MouseButtonEventArgs e)
        {
			if (CreatedBy == CreatedByType.ViewModel)
			{
                (DataContext as SMRUiScanViewModel).FilterClick();
			}
			else
			{
                (DataContext as SMRUiScanViewModelBase).FilterClick();
			}
        }
        private void TextBlock_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            DisplayItem((sender as TextBlock).Tag as SmrItem);
        }

        private void DisplayItem(SmrItem item)
        {
            // The view model's constructor fills and renders the item's details, and ShowDialog
            // then blocks until the window closes.
            var vm = new SMRUiScanInfoViewModel(item, IsSpe());
            vm.ShowDialog();
        }

        private bool IsSpe()
        {
            // Every value other than LoadPointReport, including ViewModel, is treated as SPE.
            return CreatedBy == CreatedByType.LoadPointReport ? false : true;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CreatedBy == CreatedByType.ViewModel)
            {
                (DataContext as SMRUiScanViewModel).AllRiskCheckClicked((sender as CheckBox).IsChecked.Value);
            }
            else
            {
                (DataContext as SMRUiScanViewModelBase).AllRiskCheckClicked((sender as CheckBox).IsChecked.Value);
            }
        }

        private void CheckBox_ForSmr(object sender, RoutedEventArgs e)
        {
			if (CreatedBy == CreatedByType.ViewModel)
			{
                (DataContext as SMRUiScanViewModel).SmrItemCheck();
			}
			else
			{
                (DataContext as SMRUiScanViewModelBase).SmrItemCheck();
			}
        }
        private void Button_Copy(object sender, RoutedEventArgs e)
        {
            if (CreatedBy == CreatedByType.ViewModel)
            {
                (DataContext as SMRUiScanViewModel).ButtonCopy();
            }
            else
            {
                (DataContext as SMRUiScanViewModelBase).ButtonCopy();
            }
        }
        /// <summary>
        /// This handler does not branch on CreatedBy; it always goes through SMRUiScanViewModel.
        /// </summary>
        private void Button_Remove(object sender, RoutedEventArgs e)
        {
            (DataContext as SMRUiScanViewModel).ButtonRemove();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Refreshes the load-point view model when visibility changes while Visibility is
            // Visible; other hosts are not refreshed here.
            if (CreatedBy == CreatedByType.LoadPointReport && Visibility == Visibility.Visible)
            {
                (DataContext as SMRUiScanViewModelBase).Display();
            }
        }
    }
}
