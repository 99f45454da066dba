/*
 * Code-behind for the filter dialog: where ShowActivated exists the window opens without taking
 * focus, and FilterClicked closes it with a true result, which callers read as a request to
 * rebuild their list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3{
	/// <summary>
	/// Interaction logic for SMRUiFilter.xaml
	/// </summary>
	public partial class SMRUiFilter:Window{
		public SMRUiFilter(){
			InitializeComponent();
			if(Extensions.HasProperty(this,"ShowActivated")){Net35PlusFunctions.SetShowActivated(this,false);} // ShowActivated
		}

		void FilterClicked (object sender,RoutedEventArgs e){
			this.DialogResult=true;
			this.Close();
		}
	}
}
