/*
 * A Button whose background while enabled is a vertical two-stop yellow gradient; the brush and
 * Style are built once in the static constructor and shared by every instance, and the constructor
 * sets padding and applies that style.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// A button that draws itself in a signature yellow color.
	/// </summary>
	public class YellowButton : Button
	{
		static Brush _YellowBackground;
		static Style _Style;
		static YellowButton()
		{
			_YellowBackground = new LinearGradientBrush { StartPoint = new Point(0.5, 0), EndPoint = new Point(0.5, 1), GradientStops = new GradientStopCollection { new GradientStop(Color.FromRgb(253, 222, 129), 0.511), new GradientStop(Color.FromRgb(246, 170, 3), 1) } };

			_Style = new Style(typeof(YellowButton));
			{
				// The setter applies only while IsEnabled is true; a disabled button falls back to
				// its default background.
				var trigger = new Trigger { Property = IsEnabledProperty, Value = true };
				trigger.Setters.Add(new Setter(BackgroundProperty, _YellowBackground));
				_Style.Triggers.Add(trigger);
			}
		}
		public YellowButton()
		{
			Padding = new Thickness(10, 5, 10, 5);
			if (Content is TextBlock) (Content as TextBlock).FontWeight = FontWeights.Bold;
			Style = _Style;
		}
	}
}
