/*
 * Shows a list of SmrItem rows in a ListView whose GridView columns are built in code instead of
 * XAML. Setting CreatedBy to LoadPointReport installs an SMRUiScanExVMLpa as DataContext. Setting
 * it to any other value keeps whatever DataContext the host supplied. CreateGridViewHeaders must
 * run after that DataContext exists, because each column is recorded in the view model's
 * MapHeaderProperties only when ViewModel is non-null. The first header click hands that list to a
 * SortableListView. Row clicks open an SMRUiScanInfoViewModel dialog for the item in the sender's
 * Tag, and check boxes forward to the view model.
 */
using System;
using System.IO;
using System.Windows.Threading;


using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3.Obsolete;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Markup;


namespace Alvovio.Diag.Ui.Net3
{
	public partial class SMRUiScanEx : UserControl
	{
		public enum CreatedByType { ViewModel, LoadPointReport, SpeReport };

		/// <summary>
		/// The default value of this enum property is ViewModel, so the callback runs only when
		/// CreatedBy changes away from that default or later changes again.
		/// </summary>
		public static readonly DependencyProperty CreatedByProperty = DependencyProperty.Register("CreatedBy", typeof(CreatedByType), typeof(SMRUiScanEx), new UIPropertyMetadata(new PropertyChangedCallback(SourceChangedCallback)));

		Obsolete.SortableListView _SortableListView;

		/// <summary>
		/// This is null whenever DataContext is not an SMRUiScanExVM, and the members that test it
		/// then skip recording columns.
		/// </summary>
		internal SMRUiScanExVM ViewModel { get { return DataContext as SMRUiScanExVM; } }

		public CreatedByType CreatedBy
		{
			get { return (CreatedByType)GetValue(CreatedByProperty); }
			set { SetValue(CreatedByProperty, value); }
		}

		static void SourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			SMRUiScanEx view = d as SMRUiScanEx;
			view.CreatedBy = (CreatedByType)e.NewValue;

			// Only LoadPointReport swaps the DataContext, so the new view model receives this
			// view; other values keep the existing DataContext.
			if (view.CreatedBy == CreatedByType.LoadPointReport)
				view.DataContext = new SMRUiScanExVMLpa(view);
		}

		public SMRUiScanEx()
		{
			InitializeComponent();
		}

		void Button_Close(object sender, RoutedEventArgs e)
		{
		}

		void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// A ClickCount of 2 or more treats the press as a double click. The DockPanel's Tag is
			// expected to hold the row's SmrItem.
			if (((e.ClickCount) >= 2))
				DisplayItem((sender as DockPanel).Tag as SmrItem);
		}


		void FilterClick(object sender, MouseButtonEventArgs e)
		{
			ViewModel.FilterClick(sender, e);
		}

		void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			(base.DataContext as SMRUiScanViewModel).DefinitionClick();
		}

		void TextBlock_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
		{
			DisplayItem((sender as TextBlock).Tag as SmrItem);
		}

		void DisplayItem(SmrItem item)
		{
			new SMRUiScanInfoViewModel(item, IsSpe()).ShowDialog();
		}

		private bool IsSpe()
		{
			// Every value other than LoadPointReport counts as SPE, including the default
			// ViewModel value.
			if (CreatedBy == CreatedByType.LoadPointReport)
				return false;
			else
				return true;

		}

		void ItemCheckBox_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.SmrItemCheck();
		}

		void CheckBox_ForSmr(object sender, RoutedEventArgs e)
		{
			ViewModel.SmrItemCheck();
		}

		void Button_Remove(object sender, RoutedEventArgs e)
		{
			(base.DataContext as SMRUiScanViewModel).ButtonRemove();
		}


		#region LPA
		
		void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// This tests the Visibility property rather than IsVisible, so it runs on a visibility
			// change only while this control's own Visibility is Visible.
			if (this.CreatedBy == CreatedByType.LoadPointReport && this.Visibility == Visibility.Visible)
			{
				// SmrScanEx is used in 2 driving scenarios, 
				// 1) When created by LPA, DataContext is expected to be SMRUiScanExVMLpa
				// 2) When created by SPE, DataContext is expected to be SMRUiScanExVM
				if (this.DataContext is SMRUiScanExVMLpa)
					(this.DataContext as SMRUiScanExVMLpa).DisplaySmrItemList(false);
				else
					(this.DataContext as SMRUiScanViewModelBase).Display();
			}
		}


		void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
		{
			// The sorter is created lazily on the first header click and takes the
			// MapHeaderProperties list as it is at that moment, so columns should already be
			// built.
			if (_SortableListView == null)
				_SortableListView = new Obsolete.SortableListView(this, ListView, ViewModel.MapHeaderProperties);

			_SortableListView.GridViewColumnHeaderClickedHandler(sender, e);
		}

		void LpaSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// As soon as the selection is selected, unselect it.
			if (ListView.SelectedIndex != -1)
				ListView.SelectedIndex = -1;
		}

		void LpaFileClickedOn(object sender, MouseButtonEventArgs e)
		{
			new SMRUiScanInfoViewModel((sender as TextBlock).Tag as SmrItem, IsSpe()).ShowDialog();
		}

		internal enum HeaderType { LpaCopy, LpaNoCopy, SpeCopy, SpeNoCopy };

		internal void CreateGridViewHeaders(HeaderType headerType)
		{
			// Exactly one column gets the status border, and it is always the first one: the check
			// column for LpaCopy and SpeCopy, Score for LpaNoCopy, and Risk for SpeNoCopy.
			if (headerType == HeaderType.LpaCopy)
			{
				AddCheckColumn();
				AddTextColumn(60, "Score_LT", "Score");
			}
			else if (headerType == HeaderType.LpaNoCopy)
			{
				AddTextColumnWithBorder(60, "Score_LT", "Score");
			}
			else if (headerType == HeaderType.SpeCopy)
			{
				AddCheckColumn();
			}
			else if (headerType == HeaderType.SpeNoCopy)
			{
				CreateRiskColumn(400, "Risk_LT", "Name", true);
			}

			// Every type except SpeNoCopy, which already added Risk with a border, gets a plain
			// 400-wide Risk column here.
			if (headerType != HeaderType.SpeNoCopy)
				CreateRiskColumn(400, "Risk_LT", "Name", false);

			AddTextColumn(100, "Type_LT", "Type");

			AddTextColumn(100, "Status_LT", "StatusStr");
			AddTextColumn(120, "Recommendation_LT", "RecommendStr");

			// For example, LpaCopy yields Check 30, Score 60, Risk 400, Type 100, Status 100,
			// Recommendation 120 and Path 200. SPE types stop after Recommendation.
			if (headerType == HeaderType.LpaCopy || headerType == HeaderType.LpaNoCopy)
				AddTextColumn(200, "Path", "FilePath");
		}

		/// <summary>
		/// The check column has the status border and a check box
		/// </summary>
		void AddCheckColumn()
		{
			DataTemplate dataTemplate = new DataTemplate();
			dataTemplate.VisualTree = CreateStatusBorder();
			dataTemplate.VisualTree.AppendChild(CreateItemCheckBox());

			GridViewColumn col = new GridViewColumn();
			col.Width = 30;
			col.Header = CreateHeaderCheckBox();
			col.CellTemplate = dataTemplate;

			// The check column has no bound text, so it is recorded under the fixed pair "Check"
			// and "NoBinding".
			AddColumn(col, headerText: "Check", textBindingName: "NoBinding");
		}


		void AddTextColumn(int width, string headerText, string displayBindingName)
		{
			GridViewColumnLT gridViewColumn = new GridViewColumnLT();
			gridViewColumn.Width = width;
			gridViewColumn.HeaderLT = headerText;
			// A GridViewColumnLT takes its header through HeaderLT, and the cell text comes
			// straight from DisplayMemberBinding, with no cell template.
			gridViewColumn.DisplayMemberBinding = new Binding(displayBindingName);

			AddColumn(gridViewColumn, headerText, displayBindingName);

			if (ViewModel != null)
				ViewModel.MapHeaderProperties.Add(new MapHeaderProperty(headerText, displayBindingName));
		}

		FrameworkElementFactory CreateStatusBorder()
		{
			FrameworkElementFactory statusBorder = new FrameworkElementFactory(typeof(Border));
			// The border is drawn only on the left edge, 4 wide. The -6 left margin pulls it out
			// to the edge of the cell.
			statusBorder.SetValue(Border.BorderThicknessProperty, new Thickness(4, 0, 0, 0));
			statusBorder.SetValue(MarginProperty, new Thickness(-6, 0, 0, 0));
			statusBorder.SetValue(HeightProperty, 30.0);

			Binding binding = new Binding("Status");
			// The converter turns the row's Status into the brush for the border colour.
			binding.Converter = new SMRUiScanEndConverter();
			statusBorder.SetBinding(Border.BorderBrushProperty, binding);
			return statusBorder;
		}

		FrameworkElementFactory CreateItemCheckBox()
		{
			// Create an item check box
			FrameworkElementFactory itemCheckBox = new FrameworkElementFactory(typeof(CheckBox));
			itemCheckBox.SetValue(MarginProperty, new Thickness(5, 0, 0, 0));
			itemCheckBox.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
			itemCheckBox.AddHandler(CheckBox.ClickEvent, new RoutedEventHandler(ItemCheckBox_Click));

			// This data context is the Smr Item 
			itemCheckBox.SetBinding(TagProperty, new Binding());

			// IsChecked binds two-way by default, so toggling the box writes the row's IsSelected.
			itemCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected"));

			return itemCheckBox;
		}

		CheckBox CreateHeaderCheckBox()
		{
			var chkBox = new CheckBox();
			// The header check box is not three-state, so after a click its IsChecked is true or
			// false, which HeaderCheckBox_Click reads through .Value.
			chkBox.Click += HeaderCheckBox_Click;
			return chkBox;
		}

		void AddTextColumnWithBorder(int width, string headerText, string textBindingName)
		{
			DataTemplate dataTemplate = new DataTemplate();
			dataTemplate.VisualTree = CreateStatusBorder();
			// The text block is nested inside the status border, so the border colour sits beside
			// the bound text in the same cell.
			dataTemplate.VisualTree.AppendChild(CreateTextBlock(textBindingName));

			GridViewColumn col = new GridViewColumn();
			col.Width = width;
			// The header is set as plain text here, unlike the HeaderLT used by GridViewColumnLT
			// columns.
			col.Header = headerText;
			col.CellTemplate = dataTemplate;

			AddColumn(col, headerText, textBindingName);
		}

		FrameworkElementFactory CreateTextBlock(string textBindingName)
		{
			FrameworkElementFactory factory = new FrameworkElementFactory(typeof(TextBlock));
			factory.SetValue(TextBlock.TextProperty, new Binding(textBindingName));
			return factory;
		}



		void CreateRiskColumn(int width, string headerText, string textBindingName, bool isStatusBorder)
		{
			GridViewColumnLT gridViewColumn = new GridViewColumnLT();
			gridViewColumn.Width = width;
			gridViewColumn.HeaderLT = headerText;

			FrameworkElementFactory riskTextBlock = CreateRiskTextBlock(textBindingName);

			FrameworkElementFactory visualTree = null;
			// With isStatusBorder set, the clickable text is nested in the status border.
			// Otherwise the text block is the whole cell.
			if (isStatusBorder)
			{
				visualTree = CreateStatusBorder();
				visualTree.AppendChild(riskTextBlock);
			}
			else
				visualTree = riskTextBlock;

			DataTemplate dataTemplate = new DataTemplate();
			dataTemplate.VisualTree = visualTree;
			gridViewColumn.CellTemplate = dataTemplate;

			AddColumn(gridViewColumn, headerText, textBindingName);
		}

		void AddColumn(GridViewColumn col, string headerText, string textBindingName)
		{
			// This is the single point where every column is added to the grid, so columns appear
			// left to right in call order.
			GridView.Columns.Add(col);

			if (ViewModel != null)
				ViewModel.MapHeaderProperties.Add(new MapHeaderProperty(headerText, textBindingName));
		}

		FrameworkElementFactory CreateRiskTextBlock(string textBindingName)
		{
			// To implement hyperlink...
			FrameworkElementFactory riskTextBlock = new FrameworkElementFactory(typeof(TextBlock));
			riskTextBlock.SetValue(TextBlock.ForegroundProperty, Brushes.Blue);
			riskTextBlock.SetValue(TextBlock.TextDecorationsProperty, new TextDecorationCollection()
			{
				TextDecorations.Underline
			});

			// The handler is attached to the preview event, so LpaFileClickedOn runs during the
			// tunnelling phase of the mouse-up.
			riskTextBlock.AddHandler(TextBlock.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(LpaFileClickedOn));

			riskTextBlock.SetBinding(TextBlock.TextProperty, new Binding(textBindingName));
			// Tag holds the row's SmrItem, which LpaFileClickedOn passes to the info dialog.
			riskTextBlock.SetBinding(TextBlock.TagProperty, new Binding());
			// The tooltip's Source is this control's DataContext at the time the column is built,
			// not the row, so every row shows the view model's ToolTipStr.
			riskTextBlock.SetBinding(TextBlock.ToolTipProperty, new Binding("ToolTipStr") { Source = DataContext });

			// This is needed for "Hyperlink UI"
			Style _style = new Style(typeof(TextBlock));
			riskTextBlock.SetValue(FrameworkElement.StyleProperty, _style);

			Trigger trigger = new Trigger();
			trigger.Value = true;
			// While the mouse is over the text, the trigger switches the cursor to a hand, which
			// together with the blue underline gives the link look.
			trigger.Property = IsMouseOverProperty;
			_style.Triggers.Add(trigger);

			trigger.Setters.Add(new Setter(CursorProperty, Cursors.Hand));

			return riskTextBlock;
		}

		void HeaderCheckBox_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.AllRiskCheckClicked(((CheckBox)sender).IsChecked.Value);
		}

		void Button_Click(object sender, RoutedEventArgs e)
		{
			(((Button)sender).Tag as ScanExButton).OnClicked(sender, e);
		}

		#endregion  // !--- LPA END ---!

	}
}
