/*
 * Makes the mouse wheel scroll a flow document viewer through the first ScrollViewer found in its
 * visual tree. The wheel handler looks that ScrollViewer up with a recursive search, moves it by
 * the wheel delta and marks the event handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for Information.xaml
    /// </summary>
    public partial class Information : UserControl
    {
        public Information()
        {
            InitializeComponent();
        }

        private void FlowDocumentScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            DependencyObject dep = sender as DependencyObject;
            ScrollViewer scrollViewer = GetScrollViewer(dep);

            if (scrollViewer != null)
            {
                // Subtracting Delta makes a forward turn, which has a positive delta, scroll up.
                // The result is clamped to 0..ExtentHeight: offset 100 with delta 120 gives -20,
                // which becomes 0.
                double nextoffset = Math.Max(0, Math.Min(scrollViewer.ExtentHeight, scrollViewer.VerticalOffset - e.Delta));

                scrollViewer.ScrollToVerticalOffset(nextoffset);
                // Marking the event handled stops the viewer's own wheel handling from scrolling a
                // second time.
                e.Handled = true;
            }
        }

        private static ScrollViewer GetScrollViewer(DependencyObject o)
        {
            // Return the DependencyObject if it is a ScrollViewer
            if (o is ScrollViewer)
            {
                return o as ScrollViewer;
            }

            // Depth-first search in child order that returns the first ScrollViewer it finds, or
            // null when the subtree has none.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(o, i);
                ScrollViewer result = GetScrollViewer(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
