/*
 * Code-behind for the WizProd finished page; its constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	/// <summary>
	/// Interaction logic for WizProdFinishedPage.xaml
	/// </summary>
	public partial class WizProdFinishedPage : System.Windows.Controls.UserControl
	{
		public WizProdFinishedPage()
		{
			this.InitializeComponent();
		}
	}
}
