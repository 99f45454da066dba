/*
 * Hosts the performance-monitor view as a WPF control whose Source dependency property carries the
 * debug model. Each time Source changes, the registered callback builds a new PELVEZOPerfMonVM
 * from the control and sets it as the DataContext, so the bindings follow the latest model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for PELVEZOPerfMon.xaml
    /// </summary>
    public partial class PELVEZOPerfMonControl : UserControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source",
                typeof(MSMSEDebugModel),
                typeof(PELVEZOPerfMonControl),
                new UIPropertyMetadata(SourceChangedCallback));

        public PELVEZOPerfMonControl()
        {
            InitializeComponent();
        }

        public MSMSEDebugModel Source
        {
            get
            {
                return (MSMSEDebugModel)GetValue(SourceProperty);
            }
            set
            {
                SetValue(SourceProperty, value);
            }
        }

        private static void SourceChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only for this control type, so d is always an
            // PELVEZOPerfMonControl.
            PELVEZOPerfMonControl c = d as PELVEZOPerfMonControl;
            c.Source = (MSMSEDebugModel)e.NewValue;
            // The view model's constructor reads c.Source, so Source must already hold the new
            // model when this line runs.
            c.DataContext = new PELVEZOPerfMonVM(c);
        }
    }
}
