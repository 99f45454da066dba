/*
 * Code-behind for the About window; its constructor only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3 {
    public partial class About : Window  {
		public About() {
			InitializeComponent();
		}
    }
}
