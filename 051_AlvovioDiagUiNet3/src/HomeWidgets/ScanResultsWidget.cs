/*
 * Defines the scan results widget: a title bound to the data context's Title and TitleFontSize,
 * above a two-by-two grid of four slots bound to Item1 through Item4. Each slot is a
 * ScanResultsItem that receives a ScanResult through its Source property. It copies that result's
 * status, text and command into its own dependency properties and shows them as a status icon
 * wrapping a clickable link. Slots stay collapsed until they receive a non-null result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
    public class ScanResults : UserControl
    {
		public ScanResults()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(MakeTitleTextBlock());
			panel.Children.Add(MakeWidgetsGrid());
			this.Content = panel;
        }

        LtTextBlock MakeTitleTextBlock()
        {
            LtTextBlock tb = new LtTextBlock();
            tb.SetBinding(LtTextBlock.TextProperty, "Title");
			tb.SetBinding(TextBlock.FontSizeProperty, "TitleFontSize");
            return tb;
        }

		SdGrid MakeWidgetsGrid()
        {
			SdGrid grid = new SdGrid()
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				Rows = 2,
				Columns = 2
			};

			// Item1 goes at row 0, column 0 and Item2 at row 1, column 0, so the left column fills
			// before the right one. The left slots get a right margin of 20 to space the two
			// columns apart.
			grid.Children.Add(MakeWidget("Item1", new Thickness(5, 5, 20, 5), 0, 0));
			grid.Children.Add(MakeWidget("Item2", new Thickness(5, 5, 20, 5), 1, 0));
			grid.Children.Add(MakeWidget("Item3", new Thickness(5, 5, 5, 5), 0, 1));
			grid.Children.Add(MakeWidget("Item4", new Thickness(5, 5, 5, 5), 1, 1));

            return grid;
        }

		ScanResultsItem MakeWidget(string source, Thickness margin, int row, int col)
		{
			ScanResultsItem item = new ScanResultsItem()
			{
				Margin = margin
			};
			item.SetBinding(ScanResultsItem.SourceProperty, source);
			Grid.SetRow(item, row);
			Grid.SetColumn(item, col);
			return item;
		}
    }

	/// <summary>
	/// Plain data with no change notification. A slot reads these values only when Source is set,
	/// so later edits to an assigned instance are not shown.
	/// </summary>
	public class ScanResult
	{
		public SdRptTbl.StatusType Status { get; set; }
		public string Text { get; set; }
		public ICommand Command { get; set; }
	}

	public class ScanResultsItem : UserControl
	{
		public ScanResultsItem()
		{
			StatusIconEx icon = new StatusIconEx();
			// Source = this binds to this control's own properties rather than to the inherited
			// data context.
			icon.SetBinding(StatusIconEx.StatusProperty, new Binding("Status") { Source = this });
			this.Content = icon;

			Link link = new Link();
			link.SetBinding(LtTextBlock.TextProperty, new Binding("Text") { Source = this });
			link.SetBinding(Link.CommandProperty, new Binding("Command") { Source = this });

			icon.Child = link;

			// Stays hidden until SourceChanged receives a non-null result.
			this.Visibility = Visibility.Collapsed;
		}

		public static readonly DependencyProperty StatusProperty = DependencyProperty.Register(
			"Status", typeof(Alvovio.Diag.Tables.SdRptTbl.StatusType), typeof(ScanResultsItem));
		public SdRptTbl.StatusType Status
		{
			get { return (SdRptTbl.StatusType)GetValue(StatusProperty); }
			set { SetValue(StatusProperty, value); }
		}

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text", typeof(string), typeof(ScanResultsItem));
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
			"Command", typeof(ICommand), typeof(ScanResultsItem));
		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
			"Source", typeof(ScanResult), typeof(ScanResultsItem), new PropertyMetadata(SourceChanged));
		public ScanResult Source
		{
			get { return (ScanResult)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		/// <summary>
		/// Runs whenever Source changes. Null collapses the slot; any other value makes it visible
		/// and copies in the result's status, text and command.
		/// </summary>
		static void SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ScanResultsItem item = d as ScanResultsItem;
			ScanResult newValue = (ScanResult)e.NewValue;
			if (newValue == null)
			{
				item.Visibility = Visibility.Collapsed;
			}
			else
			{
				item.Visibility = Visibility.Visible;
				item.Status = newValue.Status;
				item.Text = newValue.Text;
				item.Command = newValue.Command;
			}
		}
	}
}
