/*
 * A WPF grid built once, on its first Loaded with no rows or columns, from the framework grid
 * description in FromGrid. It copies ShowGridLines and adds one auto-width, shared-size column per
 * header. It adds an optional header row of text, then one ShGridRow per source row. While visible
 * it listens for language changes and retranslates text blocks; when hidden it unsubscribes.
 * _LastIso remembers the language last applied, so showing the grid again translates only if the
 * language has changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using Alvovio.Help.UI;

using ShGrdw = Alvovio.Diag.Framework.Grid;

namespace Alvovio.Diag.Ui.Net3
{
	public class ShGrid : GridWithBorders
	{
		/// <summary>
		/// Registered without metadata or a change callback, so the grid is built from whatever
		/// value is present at Loaded.
		/// </summary>
		public static readonly DependencyProperty FromGridProperty =
									DependencyProperty.Register("FromGrid",
																typeof(ShGrdw.ShGrid),
																typeof(ShGrid)
																);
		public ShGrdw.ShGrid FromGrid
		{
			get
			{
				return (ShGrdw.ShGrid)this.GetValue(FromGridProperty);
			}
			set
			{
				this.SetValue(FromGridProperty, value);
			}
		}

		/// <summary>
		/// The language last applied, compared when the grid becomes visible to skip a redundant
		/// translation.
		/// </summary>
		string _LastIso = String.Empty;
		/// <summary>
		/// -1 means no header of that kind. CheckHeaderType sets these, and the last matching
		/// header wins.
		/// </summary>
		int _ExpanderCol = -1;
		int _StatusCol = -1;

		public ShGrid() : base()
		{
			this.Loaded += ReportDetailsGrid_Loaded;
			this.IsVisibleChanged += ShGrid_IsVisibleChanged;
		}

		void ShGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Without App.Current the grid neither subscribes nor translates.
			if (App.Current != null)
			{
				if (IsVisible)
				{
					// Paired with the -= below. IsVisibleChanged fires only on a real change, so
					// showing and hiding never stacks subscriptions.
					UiProperties.Current.IsoChanged += IsoChanged;

					// Translate if not the same
					if (_LastIso != App.Current.Iso)
					{
						IsoChanged(App.Current.Iso);
					}
				}
				else
				{
					UiProperties.Current.IsoChanged -= IsoChanged;
				}
			}
		}

		private void IsoChanged(string iso)
		{
			// Opens a database connection for this translation and disposes it afterwards.
			using (DbLang sdb = App.Current.Sdb.OpenDbLang())
			{
				IsoChanged(iso, null, sdb);
			}
		}

		private void IsoChanged(string iso, DbLang local, DbLang sdb)
		{
			// Set before translating because TranslateShGrid reads _LastIso, not the iso argument.
			_LastIso = iso;
			TranslateShGrid(this, sdb);
		}

		private void TranslateShGrid(ShGrid shgrid, DbLang dbLang)
		{
			// Only LtTextBlock elements directly inside StackPanel children are translated; text
			// blocks added straight to the grid are left unchanged.
			foreach (UIElement child in Children)
			{
				if (child is StackPanel)
				{
					var panel = (child as StackPanel);

					foreach (UIElement element in panel.Children)
					{
						if (element is LtTextBlock)
						{
							(element as LtTextBlock).Translate(dbLang, _LastIso);
						}
					}
				}
			}
		}

		void ReportDetailsGrid_Loaded(object sender, RoutedEventArgs e)
		{
			if (FromGrid != null)
			{
				this.ShowGridLines = FromGrid.ShowGridLines;

				// Builds only into an empty grid, so a later Loaded (for example after the grid is
				// re-added to the tree) does not add columns and rows again.
				if (ColumnDefinitions.Count == 0 && RowDefinitions.Count == 0)
				{
					using (var dbLang = App.Current.Sdb.OpenDbLang())
					{
						//start by creating the header row
						CreateHeader(dbLang);

						//create the rest of the rows
						AddRows(dbLang);
					}

					// Forces OnRender to redraw the lines for the newly added rows and columns.
					InvalidateVisual();
				}
			}
		}

		private void CreateHeader(DbLang dbLang)
		{
			// The header row, when shown, is row 0.
			if (FromGrid.ShowHeaders)
			{
				RowDefinitions.Add(ShGridUi.CreateRowDefinition());
			}

			int col_index = 0;
			foreach (ShGrdw.Header header in FromGrid.Headers)
			{
				CheckHeaderType(header, col_index);
				// Every header gets a column whether or not headers are shown.
				AddGridCol(header, col_index);

				if (FromGrid.ShowHeaders)
				{
					SetColumnText(dbLang, 0, col_index, header);
				}
				col_index++;
			}
		}

		private void CheckHeaderType(ShGrdw.Header header, int colIndex)
		{
			var type = header.GetType();

			if (typeof(ShGrdw.ExpanderHeader).IsAssignableFrom(type))
			{
				_ExpanderCol = colIndex;
			}
			else if (typeof(ShGrdw.StatusHeader).IsAssignableFrom(type))
			{
				_StatusCol = colIndex;
			}
		}

		/// <summary>
		/// Adds an auto-width column with no shared size group and, when headers are shown, puts
		/// the header text in it.
		/// </summary>
		private void AddGridStatusCol(DbLang dbLang, ShGrdw.Header header, int rowIndex, int colIndex)
		{
			var columnDefinition = new ColumnDefinition();

			GridLengthConverter gridLengthConverter = new GridLengthConverter();
			columnDefinition.Width = (GridLength)gridLengthConverter.ConvertFromString("Auto");
			ColumnDefinitions.Add(columnDefinition);

			if (FromGrid.ShowHeaders)
			{
				SetColumnText(dbLang, rowIndex, colIndex, header);
			}
		}

		private void SetColumnText(DbLang dbLang, int rowIndex, int colIndex, ShGrdw.ShText shText)
		{
			var textBlock = new ShGridUi(dbLang).CreateTextBlock(shText);
			textBlock.SetRowCol(rowIndex, colIndex);
			Children.Add(textBlock);
		}

		private void AddGridCol(ShGrdw.Header header, int colIndex)
		{
			var columnDefinition = new ColumnDefinition();
			// Names such as GridCol0 and GridCol1 let columns with the same index size together
			// across grids inside a shared size scope.
			columnDefinition.SharedSizeGroup = "GridCol" + colIndex.ToString();

			GridLengthConverter gridLengthConverter = new GridLengthConverter();
			columnDefinition.Width = (GridLength)gridLengthConverter.ConvertFromString("Auto");
			ColumnDefinitions.Add(columnDefinition);
		}

		private void AddRows(DbLang dbLang)
		{
			// Data rows follow the header. Example: with headers shown and three source rows, they
			// get rows 1, 2 and 3; without headers they get 0, 1 and 2.
			int header_display_row = FromGrid.ShowHeaders ? 1 : 0;
			foreach (ShGrdw.Row shRow in FromGrid.Rows)
			{
				// The post-increment gives each ShGridRow its own display row index.
				new ShGridRow(this, dbLang, shRow, header_display_row++).Add();
			}
		}
	}
}
