/*
 * Shows a dialog for opening a report file. The window creates its view model as DataContext and
 * exposes the source file and the SDB file name through IOpenReportFileUi. Loading the window
 * pushes SourceFile to the bindings, and Cancel closes the window. The labels are stored as
 * localizable string keys.
 */
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class OpenReport : Window, IOpenReportFileUi
    {
        private OpenReportViewModel ViewModel { get { return DataContext as OpenReportViewModel; } }
        /// <summary>
        /// Both properties read through DataContext, so they return the view model's current values
        /// and throw if DataContext is not an OpenReportViewModel.
        /// </summary>
        public string SDBFileName { get { return (DataContext as OpenReportViewModel).SDBFileName; } }
        public string SourceFile { get { return (DataContext as OpenReportViewModel).SourceFile; } }

        public OpenReport()
        {
            InitializeComponent();

            DataContext = new OpenReportViewModel(this);
        }
        /// <summary>
        /// Constructor used to set a value not in the UI
        /// </summary>
        /// <param name="sourcefile">The report file to open</param>
        public OpenReport(string sourcefile)
            :this()
        {
            // Set after this(), so the view model already exists; the bindings pick up the value
            // once Loaded raises the change.
            ViewModel.SourceFile = sourcefile;
        }

        public void CloseDialog()
        {
            Close();    
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Loaded();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CancelClicked();
        }
    }

    [Localize]
    internal class OpenReportViewModel : WindowViewModel<OpenReport>
    {
        internal string SourceFile { get; set; }
        internal string SDBFileName { get; private set; }
        public LtString OpeningFileStr { get; set; }
        public LtString SourceFileStr { get; set; }
        public LtString DestFileStr { get; set; }
        public LtString CancelStr { get; set; }

        internal string PathInArchive = string.Empty;

        internal OpenReportViewModel()
        {
            Init();
        }

        internal OpenReportViewModel(OpenReport opening)
            : base(opening)
        {
            Init();
        }

        private void Init()
        {
            SDBFileName = "";

            // Each label is a key string converted to LtString.
            OpeningFileStr = "OpeningFile_LT";
            SourceFileStr = "SourceFile_LT";
            CancelStr = "Cancel_LT";
            DestFileStr = "DestFile_LT";
        }

        internal void Loaded()
        {
            // SourceFile raises no notification when it is set, so this is where a value passed to
            // the constructor reaches the bindings.
            OnPropertyChanged("SourceFile");
        }

        internal void CancelClicked()
        {
            View.Close();
        }

        delegate bool Func7z();
    }
}
