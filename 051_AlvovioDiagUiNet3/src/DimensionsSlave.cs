/*
 * A UserControl that follows a master element's rendered size: when Master is set, its Width
 * and/or Height are bound one-way to the master's ActualWidth/ActualHeight, as chosen by the
 * SizeToMaster flags. Bindings are created only in MasterChanged, reading SizeToMaster at that
 * moment, so SizeToMaster must be set before Master to take effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Data;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// Markup placed inside the element in XAML is assigned to Content.
	/// </summary>
	[ContentProperty("Content")]
	public class DimensionsSlave : UserControl
	{

		/// <summary>
		/// Dimension types.
		/// </summary>
		[Flags]
		public enum Dimensions
		{
			None = 0,
			Width = 1,
			Height = 2,
			/// <summary>
			/// Equals Width | Height, so both flag tests in MasterChanged pass for it.
			/// </summary>
			WidthAndHeight = 3,
		}

		/// <summary>Get/set the size to a control and synchronize it to the size of a master control.</summary>
		public Dimensions SizeToMaster
		{
			get { return (Dimensions)GetValue(SizeToMasterProperty); }
			set { SetValue(SizeToMasterProperty, value); }
		}
		public static readonly DependencyProperty SizeToMasterProperty = DependencyProperty.Register("SizeToMaster", typeof(Dimensions), typeof(DimensionsSlave));
		
		/// <summary>Get/set the control to size this to.</summary>
		public FrameworkElement Master
		{
			get { return (FrameworkElement)GetValue(MasterProperty); }
			set { SetValue(MasterProperty, value); }
		}
		public static readonly DependencyProperty MasterProperty = DependencyProperty.Register("Master", typeof(FrameworkElement), typeof(DimensionsSlave), new PropertyMetadata(MasterChanged));
		static void MasterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var me = d as DimensionsSlave;
			var fe = e.NewValue as FrameworkElement;
			// A null or non-FrameworkElement Master creates no bindings and leaves any earlier
			// ones in place.
			if (fe != null)
			{
				if ((me.SizeToMaster & Dimensions.Width) == Dimensions.Width)
				{
					BindingOperations.SetBinding(me, FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = fe, Mode = BindingMode.OneWay });
				}
				if ((me.SizeToMaster & Dimensions.Height) == Dimensions.Height)
				{
					BindingOperations.SetBinding(me, FrameworkElement.HeightProperty, new Binding("ActualHeight") { Source = fe, Mode = BindingMode.OneWay });
				}
			}
		}
	}

}
