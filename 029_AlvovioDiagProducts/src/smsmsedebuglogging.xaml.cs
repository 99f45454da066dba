/*
 * Hosts the debug-logging view as a WPF control whose Source dependency property carries the debug
 * model. Each time Source changes, the registered callback builds a new PELVEZODebugLoggingVM from
 * the control and sets it as the DataContext, so the bindings follow the latest model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for PELVEZODebugLogging.xaml
    /// </summary>
    public partial class PELVEZODebugLogging : UserControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source",
                typeof(MSMSEDebugModel),
                typeof(PELVEZODebugLogging),
                new UIPropertyMetadata(SourceChangedCallback));

        public PELVEZODebugLogging()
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
            // PELVEZODebugLogging here.
            PELVEZODebugLogging c = d as PELVEZODebugLogging;
            c.Source = (MSMSEDebugModel)e.NewValue;
            // The view model's constructor reads c.Source and subscribes to that model's registry
            // value, so Source must be set first; each change of Source builds a new view model.
            c.DataContext = new PELVEZODebugLoggingVM(c);
        }
    }
}
