using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for GaugeCircle.xaml
    /// </summary>
    public partial class GaugeCircle : UserControl
    {
        /// <summary>Fixed lit, optional descriptive name explaining what is being measured</summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(GaugeCircle));
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
        /// <summary>Optionally allow the whole circle to be a button you hook into to open, for example, a detailed page</summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(GaugeCircle));
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        /// <summary>Required.  The fraction (0 ... 1) at which to calculate the fill path geometry.  If the value is null the center text shows "?"</summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?), typeof(GaugeCircle), new PropertyMetadata(null, PropertyChanged, CoerceValue));
        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// Non-null values are constrained to 0 through 1. A value that cannot be read as double?
        /// becomes null, which shows "?".
        /// </summary>
        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            try
            {
                double? v = (double?)baseValue;
                if (v.HasValue)   v = v.Value.Constrain(0.0, 1.0);
                return v;
            } catch { return null; }
        }
        /// <summary>Optional.  This controls the outer diameter of the doughnut ring displayed behind the gauge showing the whole-amount in its center</summary>
        public static readonly DependencyProperty CircleSizeProperty = DependencyProperty.Register(nameof(CircleSize), typeof(double), typeof(GaugeCircle), new PropertyMetadata(100.0, PropertyChanged));
        public double CircleSize
        {
            get { return (double)GetValue(CircleSizeProperty); }
            set { SetValue(CircleSizeProperty, value); }
        }
        /// <summary>Optional.  This controls the difference between the inner (hole) diameter and the outer (background gauge) diameter too</summary>
        public static readonly DependencyProperty CircleThicknessProperty = DependencyProperty.Register(nameof(CircleThickness), typeof(double), typeof(GaugeCircle), new PropertyMetadata(10.0, PropertyChanged));
        public double CircleThickness
        {
            get { return (double)GetValue(CircleThicknessProperty); }
            set { SetValue(CircleThicknessProperty, value); }
        }
        /// <summary>Optional.  This adjusts the center point of the big white percentage text that appears in the center of the ring</summary>
        public static readonly DependencyProperty ValueOffsetProperty = DependencyProperty.Register(nameof(ValueOffset), typeof(double), typeof(GaugeCircle), new PropertyMetadata(PropertyChanged));
        public double ValueOffset
        {
            get { return (double)GetValue(ValueOffsetProperty); }
            set { SetValue(ValueOffsetProperty, value); }
        }
        /// <summary>Optional.  This lets you override the whole-number size of the percentage text in the center of the ring</summary>
        public static readonly DependencyProperty ValueFontSizeProperty = DependencyProperty.Register(nameof(ValueFontSize), typeof(double), typeof(GaugeCircle), new PropertyMetadata(PropertyChanged));
        public double ValueFontSize
        {
            get { return (double)GetValue(ValueFontSizeProperty); }
            set { SetValue(ValueFontSizeProperty, value); }
        }

        /// <summary>
        /// Every registered property recomputes the whole gauge, so all derived values stay
        /// consistent with each other.
        /// </summary>
        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GaugeCircle c = d as GaugeCircle;
            c.Recalculate();
        }

        // Private setters for the read-only properties, which the XAML binds to
        private Brush StatusBrush       { set { SetValue(StatusBrushPropertyKey,        value); } }
        private Thickness Offset        { set { SetValue(OffsetPropertyKey,             value); } }
        private Point ChordLength       { set { SetValue(ChordLengthPropertyKey,        value); } }
        private Size PathRadius         { set { SetValue(PathRadiusPropertyKey,         value); } }
        private Thickness ValueTextOffset  {set{SetValue(ValueTextOffsetPropertyKey,    value); } }
        private double ValueTextFontSize{ set { SetValue(ValueTextFontSizePropertyKey,  value); } }
        private string ValueText        { set { SetValue(ValueTextPropertyKey,          value); } }
        /// <summary>
        /// Setting one flag always sets the opposite flag as well. The XAML binds IsLargeArc to
        /// IsMoreThan50Percent.
        /// </summary>
        private bool IsLessThan50Percent{ set { SetValue(IsLessThan50PercentPropertyKey,value);    SetValue(IsMoreThan50PercentPropertyKey, !value); } }


        private void Recalculate()
        {
            // Null draws as 0. There is no red state: values of 0.95 and above are green, and
            // everything below is yellow.
            double value = Value ?? 0.0;  if(value >= 0.95)  SetValue(StatusBrushPropertyKey, TryFindResource("ColorOkGreen")); else SetValue(StatusBrushPropertyKey, TryFindResource("ColorWarningYellow"));
            // Math.Round rounds halves to even by default, so 0.125 gives 12, not 13.
            int valueInt = (int)Math.Round(value * 100);

            // Number in the center of the circle, allowed to be a different size than the circle is thick
            double internalSize        = CircleSize - 2 * CircleThickness;
            ValueText                  = Value.HasValue ? valueInt.ToString() : "?";
            // 80 / 1.6 = 50 pt. At 100 the size shrinks to about 33.3 so that three digits still
            // fit the hole.
            ValueTextFontSize          = internalSize / 1.6 * (valueInt < 100 ? 1.0 : 2.0 / 3.0);
            // 80 / 15 is about 5.3, which lifts the number slightly above the exact center.
            ValueTextOffset            = new Thickness(0,0,0,internalSize / 15);   // This is how we can move the initial placement instead of setting it to zero, shifting by design

            // Circle Graphic
            double size                = CircleSize - CircleThickness;
            PathRadius                 = new Size(size * 0.5, size * 0.5);
            // The arc spans 2 * theta, centred on the bottom of the ring. For example 0.25 gives
            // theta = pi/4 and a 90 degree arc.
            double theta               = Math.PI * value;                          // theta is in radians
            // An ArcSegment whose start and end points coincide draws nothing. The chord is
            // therefore kept above 0 at values 0 and 1, and at 1 this leaves a near-full ring. For
            // 0.25 the chord is 90 * 0.707, about 63.6.
            double ChordWithin45Deg    = size * Math.Sin(theta).Constrain(0.000001, 0.999999);     // Must be > 0 for lines to work
            // The arc start sits at center 50 plus 45 * cos(theta). For 0.25 that is about 81.8
            // from the top.
            double offsetY             = (CircleSize + size * Math.Cos(theta)) * 0.5;  // Controls the Y-axis starting point for the line within bounds established
            // The chord is centred horizontally. For 0.25, (100 - 63.6) / 2 is about 18.2.
            double offsetX             = (CircleSize - ChordWithin45Deg) * 0.5; // Controls the X-axis starting point for the line within the bounds established
            Offset                     = new Thickness(offsetX /* Left  */, offsetY /* Top */, 0 /* Right */, 0 /* Bottom */);
            ChordLength                = new Point(ChordWithin45Deg, 0.0);
            IsLessThan50Percent        = value < 0.5;
        }
        /// <summary>
        /// This runs on mouse-down with a null parameter. It does nothing when there is no command
        /// or CanExecute is false.
        /// </summary>
        private void Grid_Click(object sender, MouseButtonEventArgs e) { var c = Command;  if (c != null && c.CanExecute(null))  c.Execute(null); }
        /// <summary>
        /// Defaults raise no change callback, so Recalculate runs here. Without it the center text
        /// would stay empty instead of showing "?".
        /// </summary>
        public GaugeCircle() { InitializeComponent();  LayoutRoot.DataContext = this; Recalculate(); }


        // Normally a read-only property that can only be updated internally
        private static readonly DependencyPropertyKey StatusBrushPropertyKey              = DependencyProperty.RegisterReadOnly(nameof(StatusBrush),     typeof(Brush),       typeof(GaugeCircle), new PropertyMetadata());

        private static readonly DependencyPropertyKey OffsetPropertyKey                  = DependencyProperty.RegisterReadOnly(nameof(Offset),          typeof(Thickness),   typeof(GaugeCircle), new PropertyMetadata());

        private static readonly DependencyPropertyKey ChordLengthPropertyKey             = DependencyProperty.RegisterReadOnly(nameof(ChordLength),     typeof(Point),       typeof(GaugeCircle), new PropertyMetadata());

        private static readonly DependencyPropertyKey PathRadiusPropertyKey              = DependencyProperty.RegisterReadOnly(nameof(PathRadius),      typeof(Size),        typeof(GaugeCircle), new PropertyMetadata());

        private static readonly DependencyPropertyKey ValueTextOffsetPropertyKey         = DependencyProperty.RegisterReadOnly(nameof(ValueTextOffset), typeof(Thickness),   typeof(GaugeCircle), new PropertyMetadata());

        /// <summary>
        /// This default of 10 is overwritten by the Recalculate call in the constructor.
        /// </summary>
        private static readonly DependencyPropertyKey ValueTextFontSizePropertyKey       = DependencyProperty.RegisterReadOnly(nameof(ValueTextFontSize),typeof(double),      typeof(GaugeCircle), new PropertyMetadata(10.0));

        private static readonly DependencyPropertyKey ValueTextPropertyKey               = DependencyProperty.RegisterReadOnly(nameof(ValueText),       typeof(string),      typeof(GaugeCircle), new PropertyMetadata());

        private static readonly DependencyPropertyKey IsLessThan50PercentPropertyKey     = DependencyProperty.RegisterReadOnly(nameof(IsLessThan50Percent),typeof(bool),      typeof(GaugeCircle), new PropertyMetadata());

        private static readonly DependencyPropertyKey IsMoreThan50PercentPropertyKey     = DependencyProperty.RegisterReadOnly("IsMoreThan50Percent",   typeof(bool),      typeof(GaugeCircle), new PropertyMetadata());
    }
}
