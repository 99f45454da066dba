/*
 * Modal window whose data context is DebugActionsWizViewModel. The first button swaps the warning
 * panel for the progress panel and starts the debug actions. The first cancel button asks for
 * confirmation and closes with state NotRun. The second cancel button stops the running actions,
 * sets state Cancelled and clears DialogResult. Done closes the window with a true result, but
 * only if it is still visible.
 */
using System.Windows;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for DebugActionsDlg.xaml
    /// </summary>

    public partial class DebugActionsWizPage : Window
    {
        internal DebugActionsWizViewModel ViewModel
        {
            get { return DataContext as DebugActionsWizViewModel; }
        }

        public DebugActionsWizPage()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The panels are switched before the actions start, so progress is visible while they
            // run.
            RestartProgressPanel.Visibility = Visibility.Visible;
            RestartWarningPanel.Visibility = Visibility.Hidden;
            ViewModel.ExecuteDebugActions();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Answering No leaves the window open with nothing changed.
            if (LtMessageBox.Show("DebugCancelWarning_LT", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
            {
                return;
            }
            DialogResult = false;
            ViewModel.State = DebugActionsWizViewModel.DebugActionState.NotRun;
            Close();
        }

        private void CancelButton1_Click(object sender, RoutedEventArgs e)
        {
            DebugLog.Current.WriteAlways(DebugLog.EntryType.Message, "inside second cancel click");
            ViewModel.CancelDebugActions();
            ViewModel.State = DebugActionsWizViewModel.DebugActionState.Cancelled;
            // For a window shown with ShowDialog, setting DialogResult closes it, so no Close call
            // is needed here.
            DialogResult = false;
        }

        public void Done()
        {
            // The window may already have been closed by a cancel during the run.
            if (!IsVisible)
            {
                return;
            }
            DialogResult = true;
            Close();
        }
    }
}
