using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// A row of cells in an AutoGrid.
	/// </summary>
	public class AutoGridRow : Panel
	{

		/// <summary>Get/set the relative pathname of the sub-collection property. (Within each data item of the row.)</summary>
		public string ItemsSourcePropertyName
		{
			// Names a public property on each row's data item. That property must return an IList
			// whose items become the cells from column 1 onward. A null name gives a row with no
			// cells.
			get { return (string)GetValue(ItemsSourcePropertyNameProperty); }
			set { SetValue(ItemsSourcePropertyNameProperty, value); }
		}
		/// <summary>Backing store for ItemsSourcePropertyName.</summary>
		public static readonly DependencyProperty ItemsSourcePropertyNameProperty = DependencyProperty.Register("ItemsSourcePropertyName", typeof(string), typeof(AutoGridRow));

	}
}
