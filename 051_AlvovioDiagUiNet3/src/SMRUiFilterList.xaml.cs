/*
 * User control for one checkable filter list; it creates its own view model, and a checkbox click
 * sets every entry's selection to that checkbox's state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3{
	/// <summary>
	/// Interaction logic for SMRUiFilterList.xaml
	/// </summary>
	public partial class SMRUiFilterList:UserControl{
		public SMRUiFilterList(){
			InitializeComponent();
			DataContext=new SMRUiFilterListViewModel(this);
		}

		void CheckBox_Click(object sender,RoutedEventArgs e){
			(DataContext as SMRUiFilterListViewModel).SetCheck(((sender as CheckBox).IsChecked.Value));
		}
	}
}
