/*
 * User control with a header, a child and an IsOpen flag. Each change of IsOpen sets two read-only
 * visibility properties to opposite values: one for the content, one for the closed state.
 * ToggleCmd flips IsOpen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3.Obsolete {
	[System.Windows.Markup.ContentProperty("Child")]
	public partial class Sidebar : UserControl {
		public Sidebar() {
			InitializeComponent();
		}

		public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(String), typeof(Sidebar));

		public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(object), typeof(Sidebar));

		/// <summary>
		/// The defaults match IsOpen's default of true (content visible, closed view collapsed).
		/// They have to, because the change callback does not run for a default value.
		/// </summary>
		internal static readonly DependencyPropertyKey ContentVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("ContentVisibility", typeof(Visibility), typeof(Sidebar), new PropertyMetadata(Visibility.Visible));
		internal static readonly DependencyPropertyKey NoContentVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("NoContentVisibility", typeof(Visibility), typeof(Sidebar), new PropertyMetadata(Visibility.Collapsed));

		public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
			"IsOpen", typeof(Boolean), typeof(Sidebar), new PropertyMetadata(true, IsOpenChanged));

		public String Header {
			get { return (String)GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		public object Child {
			get { return GetValue(ChildProperty); }
			set { SetValue(ChildProperty, value); }
		}

		public Boolean IsOpen {
			get { return (Boolean)GetValue(IsOpenProperty); }
			set { SetValue(IsOpenProperty, value); }
		}

		// Handlers

		private static void IsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var sidebar = d as Sidebar;
			var open = (Boolean)e.NewValue;
			// The two visibilities are always opposite, so exactly one of the content and the
			// closed view is shown.
			sidebar.SetValue(ContentVisibilityPropertyKey, open ? Visibility.Visible : Visibility.Collapsed);
			sidebar.SetValue(NoContentVisibilityPropertyKey, open ? Visibility.Collapsed : Visibility.Visible);
		}

		// Bindings

		public ICommand ToggleCmd {
			get {
				// Each read of ToggleCmd builds a new RelayCommand that captures this sidebar.
				return new RelayCommand(delegate(Object o) {
					IsOpen = ! IsOpen;
				});
			}
		}
	}
}
