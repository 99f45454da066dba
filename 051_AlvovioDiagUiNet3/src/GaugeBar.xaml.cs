/*
 * GaugeBar shows an integer percentage as a bar whose colour follows two thresholds. Setting Value
 * makes ValueChanged fill the read-only properties the XAML binds to: the percent text, the status
 * brush, the grid column, the alignment and the remainder Value2. Changing either threshold only
 * recolours the brush. The constructor points LayoutRoot's DataContext at the control itself, so
 * those bindings read these properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for GaugeBar.xaml
    /// </summary>
    public partial class GaugeBar : UserControl
    {
        /// <summary>Optional descriptive text shown with the gauge.</summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(GaugeBar));
        public string Text
        {
            get         { return (string)GetValue(TextProperty); }
            set         { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(GaugeBar), new PropertyMetadata(0, ValueChanged));
        public int Value
        {
            get         { return (int)GetValue(ValueProperty); }
            set         { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// Value is not clamped. For example, 30 gives "30%", column 2, Left and Value2 70; 70
        /// gives "30" for Value2, column 1 and Right; 120 gives Value2 -20.
        /// </summary>
        static private void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = d as GaugeBar;
            var v = (int)e.NewValue;
            // SetBrush reads Value through GetValue, which already holds the new value while this
            // callback runs.
            gauge.SetValue(DisplayValuePropertyKey, v + "%");
            gauge.SetBrush();
            gauge.SetValue(WhichColumnPropertyKey, v >= 50 ? 1 : 2);
            gauge.SetValue(AlignmentPropertyKey, v >= 50 ? HorizontalAlignment.Right : HorizontalAlignment.Left);
            gauge.SetValue(Value2PropertyKey, 100 - v);
        }
        // These read-only properties are also data bound, from the XAML, but we need to see the values too :)
        private void SetBrush()
        {
            // Error is tested first because any value at or past ErrorThreshold also passes
            // WarningThreshold. With the defaults of 85 and 90, a value of 84 is green, 88 is
            // yellow and 90 is red. TryFindResource gives null when the key is not found.
            if (Value >= ErrorThreshold)     { SetValue(StatusBrushPropertyKey, TryFindResource("ColorErrorRed"));    return; }
            if (Value >= WarningThreshold)   { SetValue(StatusBrushPropertyKey, TryFindResource("ColorWarningYellow")); return; }
                                               SetValue(StatusBrushPropertyKey, TryFindResource("ColorOkGreen")); // Unless explicitly wrong we presume good :)
        }

        public static readonly DependencyProperty WarningThresholdProperty = DependencyProperty.Register("WarningThreshold", typeof(int), typeof(GaugeBar), new PropertyMetadata(85, ThresholdChanged));
        public int WarningThreshold
        {
            get { return (int)GetValue(WarningThresholdProperty); }
            set { SetValue(WarningThresholdProperty, value); }
        }
        public static readonly DependencyProperty ErrorThresholdProperty   = DependencyProperty.Register("ErrorThreshold",   typeof(int), typeof(GaugeBar), new PropertyMetadata(90, ThresholdChanged));
        public int ErrorThreshold
        {
            get { return (int)GetValue(ErrorThresholdProperty); }
            set { SetValue(ErrorThresholdProperty, value); }
        }
        static private void ThresholdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = d as GaugeBar;
            // The null check covers callers whose object is not a GaugeBar. Before Value is ever
            // set, this is the first place the brush gets a value.
            if(gauge != null)   gauge.SetBrush();
        }

        // Normally a read-only property that can only be updated internally
        private static readonly DependencyPropertyKey StatusBrushPropertyKey = DependencyProperty.RegisterReadOnly("StatusBrush", typeof(Brush), typeof(GaugeBar), new PropertyMetadata());
        public Brush StatusBrush    => (Brush)GetValue(StatusBrushPropertyKey.DependencyProperty);

        private static readonly DependencyPropertyKey DisplayValuePropertyKey = DependencyProperty.RegisterReadOnly("DisplayValue", typeof(string), typeof(GaugeBar), new PropertyMetadata());
        public string DisplayValue => (string)GetValue(DisplayValuePropertyKey.DependencyProperty);

        /// <summary>
        /// The defaults 2 and 100 match the initial Value of 0, because ValueChanged does not run
        /// for a default value.
        /// </summary>
        private static readonly DependencyPropertyKey WhichColumnPropertyKey = DependencyProperty.RegisterReadOnly("WhichColumn", typeof(int), typeof(GaugeBar), new PropertyMetadata(2));
        public int WhichColumn => (int)GetValue(WhichColumnPropertyKey.DependencyProperty);

        private static readonly DependencyPropertyKey Value2PropertyKey = DependencyProperty.RegisterReadOnly("Value2", typeof(int), typeof(GaugeBar), new PropertyMetadata(100));
        public int Value2 => (int)GetValue(Value2PropertyKey.DependencyProperty);

        private static readonly DependencyPropertyKey AlignmentPropertyKey = DependencyProperty.RegisterReadOnly("Alignment", typeof(HorizontalAlignment), typeof(GaugeBar), new PropertyMetadata());
        public HorizontalAlignment Alignment => (HorizontalAlignment)GetValue(AlignmentPropertyKey.DependencyProperty);

        /// <summary>
        /// DataContext must be set after InitializeComponent, because LayoutRoot exists only once
        /// the XAML has loaded.
        /// </summary>
        public GaugeBar()        { InitializeComponent();   LayoutRoot.DataContext = this; }
    }
}
