using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// An omniscient grid that generates the columns and rows needed.
	/// </summary>
	public class SdGrid : Grid
	{
		#region Dependency Properties

		/// <summary>Get/Set the number of rows to create.</summary>
		public int Rows
		{
			// Setting this adds or removes RowDefinitions until the count matches.
			get { return (int)GetValue(RowsProperty); }
			set { SetValue(RowsProperty, value); }
		}
		/// <summary>Backing store for Rows.</summary>
		public static readonly DependencyProperty RowsProperty = DependencyProperty.Register("Rows", typeof(int), typeof(SdGrid), new PropertyMetadata(RowsChanged));

		/// <summary>Get/set the height to make all the rows.</summary>
		public GridLength RowHeight
		{
			get { return (GridLength)GetValue(RowHeightProperty); }
			set { SetValue(RowHeightProperty, value); }
		}
		/// <summary>Backing store for the RowHeight.</summary>
		public static readonly DependencyProperty RowHeightProperty = DependencyProperty.Register("RowHeight", typeof(GridLength), typeof(SdGrid), new PropertyMetadata(new GridLength(1, GridUnitType.Auto)));

		/// <summary>Get/Set the number of columns to create.</summary>
		public int Columns
		{
			// Setting this adds or removes ColumnDefinitions until the count matches; the last
			// column is then made Star.
			get { return (int)GetValue(ColumnsProperty); }
			set { SetValue(ColumnsProperty, value); }
		}
		/// <summary>Backing store for Columns.</summary>
		public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(int), typeof(SdGrid), new PropertyMetadata(ColumnsChanged));
		
		/// <summary>Get/set the width to make all the columns (the last of which is a J shape).</summary>
		public GridLength ColumnWidth
		{
			get { return (GridLength)GetValue(ColumnWidthProperty); }
			set { SetValue(ColumnWidthProperty, value); }
		}
		/// <summary>Backing store for the ColumnWidth.</summary>
		public static readonly DependencyProperty ColumnWidthProperty = DependencyProperty.Register("ColumnWidth", typeof(GridLength), typeof(SdGrid), new PropertyMetadata(new GridLength(1, GridUnitType.Auto)));
		#endregion
		#region Property Changed Handlers
		/// <summary>
		/// New rows are bound to RowHeight, so a later change to RowHeight resizes all generated
		/// rows at once.
		/// </summary>
		static void RowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var grid = d as Grid;
			var v = (int)e.NewValue;
			if (grid != null)
			{
				// Adds rows at the end until the count reaches the new value.
				while (grid.RowDefinitions.Count < v)
				{
					var rd = new RowDefinition();
					rd.SetBinding(RowDefinition.HeightProperty, new Binding("RowHeight") { Source = grid });
					grid.RowDefinitions.Add(rd);
				}
				// Surplus rows are always removed from the end, so lower row indexes keep their
				// definitions.
				var too_many = grid.RowDefinitions.Count - v;
				if (too_many > 0)
				{
					grid.RowDefinitions.RemoveRange(grid.RowDefinitions.Count - too_many, too_many);
				}
			}
		}
		/// <summary>
		/// Same as RowsChanged, but for columns, with one extra step for the last column.
		/// </summary>
		static void ColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var grid = d as Grid;
			var v = (int)e.NewValue;
			if (grid != null)
			{
				while (grid.ColumnDefinitions.Count < v)
				{
					var rd = new ColumnDefinition();
					// Each new column follows ColumnWidth through a binding, not a copied value.
					rd.SetBinding(ColumnDefinition.WidthProperty, new Binding("ColumnWidth") { Source = grid });
					if (grid.ColumnDefinitions.Count > 0) grid.ColumnDefinitions[grid.ColumnDefinitions.Count - 1].SetBinding(ColumnDefinition.WidthProperty, new Binding("ColumnWidth") { Source = grid });
					grid.ColumnDefinitions.Add(rd);
				}
				var too_many = grid.ColumnDefinitions.Count - v;
				if (too_many > 0)
				{
					grid.ColumnDefinitions.RemoveRange(grid.ColumnDefinitions.Count - too_many, too_many);
				}
				// Last column fills remaining width.
				if (grid.ColumnDefinitions.Count > 0) grid.ColumnDefinitions[grid.ColumnDefinitions.Count - 1].Width = new GridLength(1, GridUnitType.Star);
			}
		}
		#endregion
	}
}
