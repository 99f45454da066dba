/*
 * Builds grid content from data: a header row from Headers through HeaderTemplate, then one grid
 * row per ItemsSource item, where the children of each AutoGridRow template go to column 0 and the
 * item's sub-collection, read by reflection, fills columns from 1 on. A change to either
 * collection property or to any template, or a CollectionChanged event from a bound collection,
 * runs DisplayItems. DisplayItems clears and rebuilds every child, then sets Rows and Columns so
 * the inherited SdGrid definitions match.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// An omniscient grid that automatically defines rows and columns as needed.
	/// </summary>
	public class AutoGrid : SdGrid
	{
		#region Header Content Control
		
		/// <summary>
		/// Kept so the handler can be detached from the previous Headers collection when the
		/// property is replaced; null when the value does not raise change notifications.
		/// </summary>
		INotifyCollectionChanged _BoundHeaders; // the instance we bound it to

		/// <summary>Get/set the collection of header data items.</summary>
		public IList Headers
		{
			get
			{
				return GetValue(HeadersProperty) as IList;
			}
			set
			{
				SetValue(HeadersProperty, value);
			}
		}
		public static readonly DependencyProperty HeadersProperty = DependencyProperty.Register("Headers", typeof(IList), typeof(AutoGrid), new PropertyMetadata(HeadersChanged));
		static void HeadersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var me = d as AutoGrid;
			if (me != null)
			{
				// Detaching first stops a replaced collection from still forcing redraws of this
				// grid.
				if (me._BoundHeaders != null)
				{
					me._BoundHeaders.CollectionChanged -= me.CollectionChanged;
					me._BoundHeaders = null;
				}
				// A plain IList without INotifyCollectionChanged is still displayed, but later
				// edits to it show only when DisplayItems runs for another reason.
				me._BoundHeaders = e.NewValue as INotifyCollectionChanged;
				if (me._BoundHeaders != null)
				{
					me._BoundHeaders.CollectionChanged += me.CollectionChanged;
				}
				me.DisplayItems();
			}
		}
	
		#endregion
		#region Items Content Control
	
		/// <summary>
		/// Same role as _BoundHeaders, for ItemsSource.
		/// </summary>
		INotifyCollectionChanged _BoundCollection; // the instance we bound it to

		/// <summary>Get/set the collection of data items.</summary>
		public IList ItemsSource
		{
			get
			{
				return GetValue(ItemsSourceProperty) as IList;
			}
			set
			{
				SetValue(ItemsSourceProperty, value);
			}
		}
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IList), typeof(AutoGrid), new PropertyMetadata(ItemsSourceChanged));
		static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var me = d as AutoGrid;
			if (me != null)
			{
				if (me._BoundCollection != null)
				{
					me._BoundCollection.CollectionChanged -= me.CollectionChanged;
					me._BoundCollection = null;
				}
				me._BoundCollection = e.NewValue as INotifyCollectionChanged;
				if (me._BoundCollection != null)
				{
					me._BoundCollection.CollectionChanged += me.CollectionChanged;
				}
				me.DisplayItems();
			}
		}
	
		#endregion
		#region Common Code
	
		/// <summary>
		/// Shared by both bound collections; any kind of change from either one rebuilds the whole
		/// grid.
		/// </summary>
		void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			DisplayItems();
		}

		// Force a finite enumeration
		List<object> MakeList(IEnumerable enumerable)
		{
			var result = new List<object>();
			foreach (var obj in enumerable)
			{
				result.Add(obj);
			}
			return result;
		}
	
		// If an item source changes, re-generate the items in the grid
		void DisplayItems()
		{
			int row = 0;
			int x, ncols = 0;
			// Every call starts from an empty grid, so nothing created by an earlier pass
			// survives.
			Children.Clear();
			if (Headers != null)
			{
				// columns start at 1 because there is column 0 for the row header on the left
				x = 1;
				if (HeaderTemplate != null)
				{
					foreach (object header in MakeList(Headers))
					{
						if (header != null)
						{
							var template = HeaderTemplate.LoadContent() as FrameworkElement;
							if (template != null)
							{
								template.DataContext = header;
							}
							Grid.SetRow(template, 0);
							Grid.SetColumn(template, x);
							Children.Add(template);
						}
						// Counted even for a null header, so each header stays in the column
						// matching its index; e.g. headers [A, null, C] put A in column 1 and C in
						// column 3, and ncols becomes 4.
						x++;
					}
				}
				// With Headers set but no HeaderTemplate, x stays 1: no header elements are made,
				// yet row 0 is still reserved.
				ncols = x;
				row++;
			}
			if (RowTemplate != null && CellTemplate != null && ItemsSource != null)
			{
				foreach (var data in ItemsSource)
				{
					// A template whose root is not an AutoGridRow adds nothing for this item but
					// still advances row, leaving an empty row.
					var rowelement = RowTemplate.LoadContent() as AutoGridRow;
					if (rowelement != null)
					{
						// Move all the row's children to the grid
						foreach (var child in MakeList(rowelement.Children))
						{
							var element = child as FrameworkElement;
							if (element != null)
							{
								// An element can have only one parent, so it is detached from the
								// loaded row before joining this grid; all such children share
								// column 0 and overlap in that cell.
								rowelement.Children.Remove(element);
								element.DataContext = data;
								Grid.SetRow(element, row);
								Grid.SetColumn(element, 0);
								Children.Add(element);
							}
						}
						x = 1;
						if (rowelement.ItemsSourcePropertyName != null)
						{
							IList items = null;
							// Looked up on the runtime type of each item; a missing property or a
							// value that is not an IList yields no cells, so x stays 1.
							var prop = data.GetType().GetProperty(rowelement.ItemsSourcePropertyName);
							if(prop != null)
							{
								items = prop.GetValue(data, null) as IList;
							}
							if (items != null) foreach (var item in items)
								{
									if (item != null)
									{
										var cell = CellTemplate.LoadContent() as FrameworkElement;
										if (cell != null)
										{
											cell.DataContext = item;
										}
										Grid.SetRow(cell, row);
										Grid.SetColumn(cell, x);
										Children.Add(cell);
									}
									// Advanced for null items too, keeping each cell in the column
									// matching its index.
									x++;
								}
						}
						// Columns is the widest row plus the label column. Example: 3 headers give
						// ncols 4; an item with 5 sub-items ends with x at 6, so Columns becomes
						// 6.
						ncols = Math.Max(ncols, x);
					}
					row++;
				}
			}
			// Setting these runs SdGrid's change handlers, which add or remove row and column
			// definitions to match; row includes the header row when Headers is set.
			Rows = row;
			Columns = ncols;
		}

		#endregion
		#region Row Template Control
	
		/// <summary>Get/set the template to format headers.</summary>
		public DataTemplate HeaderTemplate
		{
			get
			{
				return GetValue(HeaderTemplateProperty) as DataTemplate;
			}
			set
			{
				SetValue(HeaderTemplateProperty, value);
			}
		}
		public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(AutoGrid), new PropertyMetadata(TemplateChanged));

		/// <summary>Get/set the template to format a whole row.</summary>
		public DataTemplate RowTemplate
		{
			get
			{
				return GetValue(RowTemplateProperty) as DataTemplate;
			}
			set
			{
				SetValue(RowTemplateProperty, value);
			}
		}
		public static readonly DependencyProperty RowTemplateProperty = DependencyProperty.Register("RowTemplate", typeof(DataTemplate), typeof(AutoGrid), new PropertyMetadata(TemplateChanged));

		/// <summary>Get/set the template to use for each element within a row.</summary>
		public DataTemplate CellTemplate
		{
			get
			{
				return GetValue(CellTemplateProperty) as DataTemplate;
			}
			set
			{
				SetValue(CellTemplateProperty, value);
			}
		}
		public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(AutoGrid), new PropertyMetadata(TemplateChanged));
		/// <summary>
		/// Any template change rebuilds, since elements already on the grid were loaded from the
		/// old template.
		/// </summary>
		static void TemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var me = d as AutoGrid;
			if (me != null)
			{
				me.DisplayItems();
			}
		}

		#endregion
	}

}
