using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// Like an Expander but has extended functionality.
	/// </summary>
	public class ExpanderEx : Expander
	{
		/// <summary>Get/set if the contents of this Expander can be expanded or not.</summary>
		public bool IsExpandable
		{
			// Defaults to true.
			get { return (bool)GetValue(IsExpandableProperty); }
			set { SetValue(IsExpandableProperty, value); }
		}
		public static readonly DependencyProperty IsExpandableProperty = DependencyProperty.Register("IsExpandable", typeof(bool), typeof(ExpanderEx), new PropertyMetadata(true));

	}
}
