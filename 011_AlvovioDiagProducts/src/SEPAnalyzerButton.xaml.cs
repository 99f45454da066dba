/*
 * Code-behind for a WPF user control that takes over mouse-wheel scrolling for its document viewer
 * and forwards bound commands to its view model. Wheel events scroll the first ScrollViewer found
 * inside the sender, and any executed command calls SaveExecuted, passing true only for
 * ApplicationCommands.Save.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for SEPAnalyzerButton.xaml
    /// </summary>
    public partial class SEPAnalyzerButton : UserControl
    {
        public SEPAnalyzerButton()
        {
            InitializeComponent();
        }

        private void FlowDocumentScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            System.Windows.DependencyObject obj = sender as System.Windows.DependencyObject;
            ScrollViewer sc = GetScrollViewer(obj);

            if (sc != null)
            {
                // A positive Delta (wheel rolled up) lowers the offset, for example 300 - 120 =
                // 180, and the result is then clamped between 0 and ExtentHeight.
                double tmp = sc.VerticalOffset - e.Delta;
                double setValueVal = Math.Max(0, Math.Min(sc.ExtentHeight, tmp));
                sc.ScrollToVerticalOffset(setValueVal);
                // Marking the event handled stops the default wheel scrolling from also running.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Depth-first search that checks the object itself first, then returns the first
        /// ScrollViewer among its descendants, or null if there is none.
        /// </summary>
        private static ScrollViewer GetScrollViewer(System.Windows.DependencyObject o)
        {
            if (o is ScrollViewer)
                return o as ScrollViewer;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(o, i);
                ScrollViewer result = GetScrollViewer(child);
                if (result != null)
                    return result;
            }

            return null;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext != null)
            {
                // The cast throws if DataContext is not a SEPAnalyzerButtonVM.
                if (e.Command == ApplicationCommands.Save)
                {
                    ((SEPAnalyzerButtonVM)DataContext).SaveExecuted(true);
                }
                else
                {
                    ((SEPAnalyzerButtonVM)DataContext).SaveExecuted(false);
                }
            }
            e.Handled = true;
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Every bound command stays enabled regardless of state.
            e.CanExecute = true;
            e.Handled = true;
        }
    }
}
