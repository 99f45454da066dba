using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class InsightScan
    {
        public InsightScan()
        {
            InitializeComponent();
            // ShowActivated is set only when the runtime has that property, so the window opens
            // without taking focus.
            if (this.HasProperty("ShowActivated"))
            {
                Net35PlusFunctions.SetShowActivated(this, false);
            }
        }

        // This event manages a scroll bar to PARENT control managing the scrolling.
        // Otherwise, scrolling seems to stick after the mouse gets passed outside
        // the control and stops scrolling.
        private void FlowDocumentScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // The wheel event is consumed here and re-raised on the parent, which does the
            // scrolling. This assumes the sender is a Control whose Parent is a UIElement;
            // otherwise the cast fails.
            e.Handled = true;
            var eventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = MouseWheelEvent,
                    Source = sender
                };
            var parent = (sender as System.Windows.Controls.Control).Parent as UIElement;
            parent.RaiseEvent(eventArg);
        }
    }
}
