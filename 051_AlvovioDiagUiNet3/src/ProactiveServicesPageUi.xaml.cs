/*
 * Makes the mouse wheel scroll the page's flow document viewer. On the preview event it finds the
 * first ScrollViewer inside the sender through a depth-first search of the visual tree. It moves
 * that viewer by the wheel delta and marks the event handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for ProactiveServicesPageUi.xaml
    /// </summary>
    public partial class ProactiveServicesPageUi : UserControl
    {
        public ProactiveServicesPageUi()
        {
            InitializeComponent();
        }

        private void FlowDocumentScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var depObj = sender as DependencyObject;
            ScrollViewer scrObj = GetScrollViewer(depObj);
            if (scrObj != null)
            {
                // Keep in range
                double newOffset = Math.Max(0, Math.Min(scrObj.ExtentHeight, scrObj.VerticalOffset - e.Delta));

                // The offset is clamped between 0 and ExtentHeight; for example, offset 50 with
                // delta 120 gives 0.
                scrObj.ScrollToVerticalOffset(newOffset);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Depth-first search: returns the object itself if it is a ScrollViewer, otherwise the
        /// first match found among its descendants, or null.
        /// </summary>
        private static ScrollViewer GetScrollViewer(DependencyObject o)
        {
            if (o is ScrollViewer)
                return o as ScrollViewer;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(o, i);

                var result = GetScrollViewer(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
