/*
 * Border that turns its Foreground color into a brush stored under "IconBrush" in its own
 * resources. Child content that looks up that resource is repainted when Foreground changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;

namespace Alvovio.Diag.Ui.Net3
{
	public class VectorIcon : Border
	{
		public static readonly DependencyProperty ForegroundProperty
				= DependencyProperty.Register("Foreground", typeof(Color), typeof(VectorIcon));

		public VectorIcon()
		{
			SnapsToDevicePixels = true;
			SolidColorBrush iconBrush = new SolidColorBrush();
			// The binding's source is this element itself, so the brush color always tracks this
			// icon's Foreground.
			BindingOperations.SetBinding(iconBrush, SolidColorBrush.ColorProperty, new Binding("Foreground") { Source = this });
			Resources.Add("IconBrush", iconBrush);
		}

		public Color Foreground
		{
			get
			{
				return (Color)GetValue(ForegroundProperty);
			}
			set
			{
				SetValue(ForegroundProperty, value);
			}
		}
	}
}
