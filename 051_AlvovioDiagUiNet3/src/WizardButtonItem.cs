/*
 * A wizard button described as bindable data. Label, Enabled, Visible and Default are dependency
 * properties; Enabled and Visible default to true, and Default to false. SecondaryButtonItem adds
 * no members, so it differs from ButtonItem only by its type.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net3 {
	public class ButtonItem : DependencyObject {
		public String Label {
			get { return (String)GetValue(LabelProperty); }
			set { SetValue(LabelProperty, value); }
		}
		public Boolean Enabled {
			get { return (Boolean)GetValue(EnabledProperty); }
			set { SetValue(EnabledProperty, value); }
		}
		public Boolean Visible {
			get { return (Boolean)GetValue(VisibleProperty); }
			set { SetValue(VisibleProperty, value); }
		}
		public Boolean Default {
			get { return (Boolean)GetValue(DefaultProperty); }
			set { SetValue(DefaultProperty, value); }
		}
		/// <summary>
		/// A plain auto-property, not a dependency property; it cannot be a binding target and
		/// raises no change notice.
		/// </summary>
		public ICommand Command { get; set; }

		public static readonly DependencyProperty LabelProperty   = DependencyProperty.Register( "Label",   typeof(String)  , typeof(ButtonItem) );
		public static readonly DependencyProperty EnabledProperty = DependencyProperty.Register( "Enabled", typeof(Boolean) , typeof(ButtonItem), new PropertyMetadata(true) );
		public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register( "Visible", typeof(Boolean) , typeof(ButtonItem), new PropertyMetadata(true) );
		public static readonly DependencyProperty DefaultProperty = DependencyProperty.Register( "Default", typeof(Boolean) , typeof(ButtonItem) );
	}

	public class SecondaryButtonItem : ButtonItem {

	}
}
