/*
 * Code-behind for an action button control. It forwards button clicks, context-menu closing and
 * clicks on the video image to the ActionButtonVM in its DataContext.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// Interaction logic for actionbutton.xaml
	/// </summary>
	public partial class UiActionButton : UserControl
	{
    /// <summary>
    /// Cast with as, so it is null when DataContext holds another type.
    /// </summary>
    internal ActionButtonVM ViewModel { get { return DataContext as ActionButtonVM; } }

    public UiActionButton()
    {
      InitializeComponent();
    }

    private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      ViewModel.WasClicked();
    }

    private void ContextMenu_Closed(object sender, System.Windows.RoutedEventArgs e)
    {
      ViewModel.ContextMenuClosed();
    }

    private void Image_MouseDown_GoToVideo(object sender, MouseButtonEventArgs e)
    {
      ViewModel.OpenVideoInBrowser(sender, e);
    }
	}
}
