/*
 * Code-behind for the modal window that shows one scan item's details. The button closes it, and
 * right-clicking a text block asks the view model to show the file in Explorer. Wheel scrolling
 * over the flow document is passed to the parent element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Alvovio.Diag.Tables;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Ui.Net3
{
	public partial class SMRUiScanInfo : Window
	{
		public SMRUiScanInfo()
		{
			InitializeComponent();
		}
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TextBlock_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            (DataContext as SMRUiScanInfoViewModel).Locate();
        }
        private void FlowDocumentScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the original event handled stops the viewer from scrolling itself; a copy
            // raised as MouseWheel on the parent lets the enclosing container scroll instead.
            e.Handled = true;

            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = UIElement.MouseWheelEvent;
            eventArg.Source = sender;
            var parent = (sender as Control).Parent as UIElement;
            parent.RaiseEvent(eventArg);
        }
    }
}
