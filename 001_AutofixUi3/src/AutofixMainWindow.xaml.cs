namespace AutofixUi3
{
    using System.Windows;

    using SD = Alvovio.Diag;
    using SH = Alvovio.Help;
    using SFra = Alvovio.Diag.Framework;

    /// <summary>
    /// The window App starts once the framework is up after the reboot: it runs the post-reboot clean-up that
    /// App registered (WindowsRebootCleanup) in the background and closes when it is done, which ends the
    /// program through App.OnExit.
    /// </summary>
    public partial class AutofixMainWindow : Window
    {
        public AutofixMainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SFra.SdBackgroundWorker.Do(
                bw => SD.SdFactory.Create<SH.IPostRebootCleanup>().PostRebootCleanup(),
                Close);
        }
    }
}
