/*
 * Shows scan progress inside the analyzer window and lets the user cancel. button1 asks the host
 * to cancel. Button_Click and Window_Closing ask the view model to cancel the scan, but only while
 * the scan is unfinished. On closing, the close is cancelled unless ScanFinished became true
 * during that call.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// Interaction logic for SEPAnalyzerScanning.xaml
	/// </summary>
	public partial class SEPAnalyzerScanning : UserControl
	{
		public SEPAnalyzerScanning()
		{
			this.InitializeComponent();
		}

		internal SEPAnalyzerMain Host { get; set; }

		internal SEPAnalyzerScanningVM ViewModel
		{
			get
			{
				return DataContext as SEPAnalyzerScanningVM;
			}
		}

		private void button1_Click(object sender, RoutedEventArgs e)
		{
			if (Host != null)
				Host.OnCancel();
		}

		public void Window_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (ViewModel != null && !ViewModel.ScanFinished)
			{
				(DataContext as SEPAnalyzerScanningVM).CancelScan(true);
				e.Cancel = !ViewModel.ScanFinished;
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (ViewModel != null && !ViewModel.ScanFinished)
			{
				(DataContext as SEPAnalyzerScanningVM).CancelScan(true);
			}
		}
	}
}
