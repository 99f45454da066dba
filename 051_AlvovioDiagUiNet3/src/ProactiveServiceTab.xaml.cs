/*
 * Code-behind for the proactive service tab. It passes the control's Loaded event on to the view
 * model held in DataContext. It also takes over mouse-wheel scrolling for the flow document
 * viewer: it searches the viewer's visual tree for the first ScrollViewer and moves that directly.
 */
using System;
using System.Windows;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for ProactiveServiceTab.xaml
    /// </summary>
    public partial class ProactiveServiceTab
    {
        private ProactiveServiceTabVm ViewModel
        {
            get { return DataContext as ProactiveServiceTabVm; }
        }

        public ProactiveServiceTab()
        {
            InitializeComponent();
            Loaded += ProactiveServiceTab_Loaded;
        }

        /// <summary>
        /// DataContext must already be a ProactiveServiceTabVm when the control loads. The view
        /// model then sends its ping and loads or builds the document.
        /// </summary>
        void ProactiveServiceTab_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.OnViewLoaded();
        }

        private void FlowDocumentScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var dependencyObject = sender as DependencyObject;
            var scrollViewer = GetScrollViewer(dependencyObject);

            if (scrollViewer != null)
            {
                // The wheel Delta is positive when rolling away from the user, so subtracting it
                // scrolls up. For example, offset 300 with delta 120 gives 180. The result is
                // clamped to 0..ExtentHeight, and the event is only marked handled when a
                // ScrollViewer was found.
                double scroll = Math.Max(0, Math.Min(scrollViewer.ExtentHeight, scrollViewer.VerticalOffset - e.Delta));
                scrollViewer.ScrollToVerticalOffset(scroll);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Depth-first search. It returns o itself if o is a ScrollViewer; otherwise it returns the
        /// first match among the children in index order, or null if there is none.
        /// </summary>
        private static System.Windows.Controls.ScrollViewer GetScrollViewer(DependencyObject o)
        {
            if (o is System.Windows.Controls.ScrollViewer)
            { return o as System.Windows.Controls.ScrollViewer; }

            for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(o, i);

                var result = GetScrollViewer(child);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
