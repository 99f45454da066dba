/*
 * A rotating progress spinner. It starts its storyboard the first time it loads and scales a
 * 32-unit frame to the requested Size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace Alvovio.Diag.Ui.Net3 {
    public partial class Spinner : UserControl {
		bool started = false;

		public Spinner() {
			InitializeComponent();
			Loaded += Spinner_Loaded;
		}

		/// <summary>
		/// The flag makes the storyboard start only once, because Loaded can fire again when the
		/// control re-enters the visual tree.
		/// </summary>
		private void Spinner_Loaded(object sender, RoutedEventArgs e) {
			if (!started) {
				started = true;
				Storyboard storyboard = TryFindResource("RotateStoryboard") as Storyboard;
				storyboard.Begin(this.spinningProgress);
			}
		}

		public int Size {
			get { return (int)GetValue(SizeProperty); }
			set { SetValue(SizeProperty, value); }
		}
		public static readonly DependencyProperty SizeProperty =
		   DependencyProperty.Register("Size", typeof(int), typeof(Spinner),
			  new PropertyMetadata(32, SizePropertyChanged));
		private static void SizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var spinner = d as Spinner;
			int size = (int)e.NewValue;
			// The frame is drawn at 32 units, so Size 48 gives a scale of 1.5 and a 48 by 48
			// control.
			double scale = size / 32.0;
			spinner.Frame.RenderTransform = new System.Windows.Media.ScaleTransform(scale, scale);
			spinner.Width = spinner.Height = size;
		}
    }
}
