/*
 * Column control for one home-page button. Each time the SourceButton dependency property changes,
 * a fresh SMRUiMainColViewModel becomes the DataContext and receives the new button.
 */
using System.Windows;
using System.Windows.Controls;

using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
	public partial class SMRUiMainCol : UserControl
	{
        public static readonly DependencyProperty SourceButtonProperty =
            DependencyProperty.Register("SourceButton", typeof(SMRHomePageButton), typeof(SMRUiMainCol),
                new UIPropertyMetadata(SourceChangedCallback));

        private static void SourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SMRUiMainCol ctrl = d as SMRUiMainCol;
            // Writing the value the property already holds raises no further change callback, so
            // this does not recurse.
            ctrl.SourceButton = (SMRHomePageButton)e.NewValue;
            // The previous view model is dropped, so state held by it does not carry over to the
            // new button.
            ctrl.DataContext = new SMRUiMainColViewModel();
            (ctrl.DataContext as SMRUiMainColViewModel).OnChanged(ctrl.SourceButton);
        }

        public SMRHomePageButton SourceButton
        {
            get { return (SMRHomePageButton)GetValue(SourceButtonProperty); }
            set { SetValue(SourceButtonProperty, value); }
        }

		public SMRUiMainCol()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Each button's Tag carries its SMRHomePageButton, and the click is forwarded to that
        /// model.
        /// </summary>
        private void SmrButton_Click(object sender, RoutedEventArgs e)
        {
            ((sender as Button).Tag as SMRHomePageButton).Clicked();
        }
    }
}
