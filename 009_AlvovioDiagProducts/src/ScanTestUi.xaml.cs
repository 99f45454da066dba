/*
 * Code-behind that loads the ScanTestUi XAML in its constructor, plus an empty view model typed to
 * that control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security.Principal;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Alvovio.Diag.Products {
	public partial class ScanTestUi : UserControl {
		public ScanTestUi() {
			InitializeComponent();
		}
	}
	public class ScanTestUiViewModel : UserControlViewModel<ScanTestUi> {
	}
}
