/*
 * A two-thumb range picker built from LowerSlider and UpperSlider that keeps the lower thumb at or
 * below the upper one and reports changes through three events. Each ValueChanged handler pushes
 * the other slider so the pair never crosses. While a thumb is dragged, the drag flags hold events
 * back and the pushed flag records whether the other thumb moved; DragCompleted then raises the
 * held events once. Changes made outside a drag raise events at once. The range and colour values
 * are dependency properties, reached by the XAML through the DataContext set in the constructor.
 */
namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for RangeSelectionSlider.xaml
    /// </summary>
    public partial class RangeSelectionSlider : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Same shape as EventHandler; all three events pass an empty EventArgs.
        /// </summary>
        public delegate void ValueChangedEventHandler(object sender, System.EventArgs e);

        public static readonly System.Windows.DependencyProperty MinimumProperty = System.Windows.DependencyProperty.Register(
            "Minimum", typeof(double), typeof(RangeSelectionSlider), new System.Windows.UIPropertyMetadata((double)0));

        /// <summary>
        /// The lower and upper values bind two-way by default, so a plain binding in a parent
        /// writes the slider position back to its source. The defaults give a 0 to 1 range with the
        /// full span selected.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LowerValueProperty = System.Windows.DependencyProperty.Register(
            "LowerValue", typeof(double), typeof(RangeSelectionSlider), new System.Windows.FrameworkPropertyMetadata((double)0,
                System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly System.Windows.DependencyProperty UpperValueProperty = System.Windows.DependencyProperty.Register(
            "UpperValue", typeof(double), typeof(RangeSelectionSlider), new System.Windows.FrameworkPropertyMetadata((double)1,
                System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly System.Windows.DependencyProperty MaximumProperty = System.Windows.DependencyProperty.Register(
            "Maximum", typeof(double), typeof(RangeSelectionSlider), new System.Windows.UIPropertyMetadata((double)1));

        public static readonly System.Windows.DependencyProperty SelectedColorProperty = System.Windows.DependencyProperty.Register(
            "SelectedColor", typeof(System.Windows.Media.Brush), typeof(RangeSelectionSlider), new System.Windows.UIPropertyMetadata(
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray)));

        public static readonly System.Windows.DependencyProperty DeselectedColorProperty = System.Windows.DependencyProperty.Register(
            "DeselectedColor", typeof(System.Windows.Media.Brush), typeof(RangeSelectionSlider), new System.Windows.UIPropertyMetadata(
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.AliceBlue)));

        public double Minimum
        {
            get { return ((double)GetValue(MinimumProperty)); }
            set { SetValue(MinimumProperty, value); }
        }

        public double LowerValue
        {
            get { return ((double)GetValue(LowerValueProperty)); }
            set { SetValue(LowerValueProperty, value); }
        }

        public double UpperValue
        {
            get { return (double)GetValue(UpperValueProperty); }
            set { SetValue(UpperValueProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public System.Windows.Media.Brush SelectedColor
        {
            get { return ((System.Windows.Media.Brush)GetValue(SelectedColorProperty)); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public System.Windows.Media.Brush DeselectedColor
        {
            get { return ((System.Windows.Media.Brush)GetValue(DeselectedColorProperty)); }
            set { SetValue(DeselectedColorProperty, value); }
        }

        public event ValueChangedEventHandler LowerValueChanged;
        public event ValueChangedEventHandler UpperValueChanged;
        public event ValueChangedEventHandler RangeChanged;

        private void SendLowerUpdateEvent()
        {
            if (LowerValueChanged != null)
                LowerValueChanged(this, new System.EventArgs());
        }

        private void SendUpperUpdateEvent()
        {
            if (UpperValueChanged != null)
                UpperValueChanged(this, new System.EventArgs());
        }

        private void SendRangeUpdateEvent()
        {
            if (RangeChanged != null)
                RangeChanged(this, new System.EventArgs());
        }

        /// <summary>
        /// True from DragStarted to DragCompleted of the matching thumb.
        /// </summary>
        private bool lower_dragging = false;
        private bool upper_dragging = false;
        /// <summary>
        /// Set when the thumb not being dragged was moved by a push, so that DragCompleted also
        /// reports that thumb.
        /// </summary>
        private bool pushed = false;

        public RangeSelectionSlider()
        {
            InitializeComponent();
            // Points the XAML bindings at this control's own dependency properties.
            this.LayoutRoot.DataContext = this;
            this.Loaded += new System.Windows.RoutedEventHandler(RangeSelectionSlider_Loaded);
        }
        private void RangeSelectionSlider_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Removing a newly created delegate works because delegates compare by target and
            // method. Unsubscribing here keeps the value handlers from being attached twice if the
            // control loads again.
            this.Loaded -= new System.Windows.RoutedEventHandler(RangeSelectionSlider_Loaded);
            this.LowerSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(LowerSlider_ValueChanged);
            this.UpperSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(UpperSlider_ValueChanged);
        }

        private void LowerSlider_ValueChanged(object sender,
            System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Raising the upper thumb to at least the lower value keeps the pair ordered. When
            // this changes the value, UpperSlider_ValueChanged runs synchronously. For example,
            // dragging lower from 3 to 7 with upper at 5 moves upper to 7, and that handler sees
            // lower_dragging and sets pushed.
            this.UpperSlider.Value = System.Math.Max(this.UpperSlider.Value,
                this.LowerSlider.Value);

            // A lower move caused by a push during an upper drag is reported when that drag
            // completes.
            if (upper_dragging)
            {
                pushed = true;
                return;
            }

            // Outside a drag, a push from this handler has already raised the upper events through
            // the nested call. Listeners therefore see UpperValueChanged and RangeChanged first,
            // then LowerValueChanged and a second RangeChanged.
            if (!lower_dragging)
            {
                SendLowerUpdateEvent();
                SendRangeUpdateEvent();
            }
        }  

        private void UpperSlider_ValueChanged(object sender,
            System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Mirrors the lower handler: the lower thumb is lowered to at most the upper value.
            this.LowerSlider.Value = System.Math.Min(this.UpperSlider.Value,
                this.LowerSlider.Value);

            if (lower_dragging)
            {
                pushed = true;
                return;
            }

            if (!upper_dragging)
            {
                SendUpperUpdateEvent();
                SendRangeUpdateEvent();
            }
        }


        private void LowerSlider_DragStarted(object sender,
            System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // Cleared so that a push left over from an earlier drag is not reported again.
            pushed = false;
            lower_dragging = true;
        }

        private void LowerSlider_DragCompleted(object sender,
            System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // The dragged thumb's event fires first, then the pushed thumb's event if there was a
            // push, then a single RangeChanged. The drag flag is cleared last.
            SendLowerUpdateEvent();

            if (pushed)
                SendUpperUpdateEvent();

            SendRangeUpdateEvent();
            lower_dragging = false;
        }

        private void UpperSlider_DragStarted(object sender,
            System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            pushed = false;
            upper_dragging = true;
        }

        private void UpperSlider_DragCompleted(object sender,
            System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            SendUpperUpdateEvent();

            if (pushed)
                SendLowerUpdateEvent();

            SendRangeUpdateEvent();
            upper_dragging = false;
        }
    }
}
