/*
 * Code-behind for the KB search window. Each input event is passed to KbSearchVM, which must
 * already be the DataContext because the constructor does not set it.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Alvovio.Help;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Tables;
    using System.ComponentModel;

    public partial class KbSearch : Window
    {
        private KbSearchVM ViewModel { get { return this.DataContext as KbSearchVM; } }

        #region ctor
        public KbSearch()
        {
            InitializeComponent();
        }

        private void Kb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each result TextBlock carries its Kb in Tag.
            this.ViewModel.KbClicked((sender as TextBlock).Tag as Kb);
        }

        private void NextKbs_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.NextKbsClicked();
        }

        private void PrevKbs_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.PrevKbsClicked();
        }

        private void Search_Clicked(object sender, RoutedEventArgs e)
        {
            // Moving focus first can raise GotFocus, and so call SearchTermsGotFocus, before
            // SearchClicked runs.
            SearchTerms.Focus();
            this.ViewModel.SearchClicked();
        }

        private void SearchTerms_GotFocus(object sender, RoutedEventArgs e)
        {
            this.ViewModel.SearchTermsGotFocus();
        }

        private void SearchTerms_LostFocus(object sender, RoutedEventArgs e)
        {
            this.ViewModel.SearchTermsLostFocus();
        }

        private void SearchEnglishKbClick(object sender, MouseButtonEventArgs e)
        {
            this.ViewModel.SearchEnglishKbClick();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Gives the view model a final call while the window is closing; the close itself is
            // not cancelled here.
            this.ViewModel.ClosingKbSearch();
        }
        #endregion
    }
}
