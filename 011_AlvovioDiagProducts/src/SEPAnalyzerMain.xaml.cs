using System.Windows;

namespace Alvovio.Diag.Products
{
    public partial class SEPAnalyzerMain : Window
    {
        public SEPAnalyzerMain()
        {
            InitializeComponent();
            this.DataContext = new SEPAnalyzerMainVM(this);
        }

        /// <summary>
        /// Whether this window added a report; not set in this file.
        /// </summary>
        internal bool AddedReport { get; set; }

        internal SEPAnalyzerMainVM ViewModel { get { return this.DataContext as SEPAnalyzerMainVM; } }

        /// <summary>
        /// Passes closing to the view model, which can cancel through e.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.OnClosing(sender, e);
            }
        }

        /// <summary>
        /// According to human factors, on some screens we want the Cancel button to act as a Close.
        /// </summary>
        internal void OnCancel()
        {
            this.Close();
        }
    }
}
