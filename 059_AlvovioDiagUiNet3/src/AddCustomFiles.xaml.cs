/*
 * Lets the user pick files or give a wildcard path, then collects them in the background. The
 * window passes its button and checkbox events to AddCustomFilesVM. That view model keeps a
 * CollectedFileVar (cfv) that holds the current selection. After each change it re-reads the list
 * with Getobjects and raises change notices for CollectedFileNames and HasFiles. An upload first
 * uses message boxes to check for empty input and for executables. It then gives the selected
 * paths plus the wildcard path to a CustomFileCollector that runs on a BackgroundWorker, and reads
 * the list again when that finishes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class AddCustomFiles : Window
    {

        /// <summary>
        /// This is null unless DataContext holds an AddCustomFilesVM. The constructor does not set
        /// it, so every handler below needs it assigned before the first click.
        /// </summary>
        private AddCustomFilesVM ViewModel { get { return this.DataContext as AddCustomFilesVM; } }

        public AddCustomFiles()
        {
            InitializeComponent();

        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.SelectButtonClicked(null);
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.UploadFiles(txtWildCard.Text);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Each row's remove button carries its CollectedFileVar in Tag, which tells the view
            // model which entry to delete.
            this.ViewModel.RemoveFiles(button.Tag as CollectedFileVar);
              
        }

        private void CheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            // The value is only stored here; CollectFiles hands it to the collector when it starts
            // the next run.
            this.ViewModel.IncludeSubFolders = checkbox.IsChecked.Value;
        }
        
    }
}

namespace Alvovio.Diag.Ui.Net3
{
    #region Viewmodel

    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Language;
    using Alvovio.Help;
    using Alvovio.Diag.Ui;
    using Alvovio.Diag.Smr;
    using System.ComponentModel;

    /// <summary>
    /// View model for the window: localized captions for the bindings, the current file list and
    /// the upload flow. Every value of _collectedfileNames comes from cfv.Getobjects, so it is a
    /// snapshot of what cfv holds.
    /// </summary>
    [Localize()]
    public class AddCustomFilesVM : WindowViewModel<AddCustomFiles>, IWindowVMResult
    {
       #region Private Members
        private CollectedFileVar cfv;
        private CustomFileCollector cfc;
        private List<CollectedFileVar> _collectedfileNames;
        private FinalResultType _FinalResult;
         #endregion

         #region Public Members
        public List<CollectedFileVar> CollectedFileNames
        {
            get { return _collectedfileNames; }
            // The setter raises the notice for the list only. The methods below assign the field
            // directly and also raise HasFiles, which this setter does not.
            set
            {
                _collectedfileNames = value;
                OnPropertyChanged("CollectedFileNames");
            }
        }

        public LtString ColFileNameStr { get; set; }
        public LtString ColFileSuffixStr { get; set; }
        public LtString BrowseButtonStr { get; set; }
        public LtString UploadButtonStr { get; set; }
        public LtString TitleStr { get; set; }
        public LtString BrowseHeaderStr { get; set; }
        public LtString WildCardHeaderStr { get; set; }
        public LtString SubFolderStr { get; set; }
        public LtString ChkBrowseFileStr { get; set; }
        public LtString ChkWildCardStr { get; set; }
        public LtString  FileListStr { get; set; }
        public LtString FilePathStr { get; set; }
        public bool IncludeSubFolders { get; set; }
        /// <summary>
        /// True when the current snapshot holds at least one file: Count 2 gives true, Count 0
        /// gives false. It has no backing field, so bindings learn of changes only through the
        /// manual HasFiles notices.
        /// </summary>
        public bool HasFiles
        {
            get
            {
                if (_collectedfileNames.Count > 0)
                    return true;
                else
                    return false;
            }
        }
        #endregion

        #region ctor
        public AddCustomFilesVM()
         {
            BrowseButtonStr = LtStringEx.Translate("BrowseButtonStr_LT", null, null);
            UploadButtonStr = LtStringEx.Translate("UploadButtonStr_LT", null, null);
            // TitleStr and the two column headers receive the key text through the implicit
            // string-to-LtString conversion. The other captions are translated here at
            // construction.
            TitleStr = "TitleStr_LT";
            ColFileNameStr = "ColFileNameStr_LT";
            ColFileSuffixStr = "ColFileSuffixStr_LT";
            BrowseHeaderStr = LtStringEx.Translate("BrowseHeaderStr_LT", null, null);
            WildCardHeaderStr = LtStringEx.Translate("WildCardHeaderStr_LT", null, null);
            SubFolderStr = LtStringEx.Translate("SubFolderStr_LT", null, null);
            ChkBrowseFileStr = LtStringEx.Translate("ChkBrowseFileStr_LT", null, null);
            ChkWildCardStr = LtStringEx.Translate("ChkWildCardStr_LT", null, null);
            FileListStr = LtStringEx.Translate("FileListStr_LT", null, null);
            FilePathStr = LtStringEx.Translate("FilePathStr_LT", null, null);

            cfv = new CollectedFileVar() ;
            _collectedfileNames = cfv.Getobjects();
            OnPropertyChanged("CollectedFileNames");
            OnPropertyChanged("HasFiles");
        }
         #endregion

        #region Public Methods
        public void SelectButtonClicked(Db db)
         {
            // After the dialog closes, the list is re-read from cfv rather than patched, so it
            // shows whatever the dialog left in cfv.
            cfv.OpenDialog();
            _collectedfileNames = cfv.Getobjects();
            OnPropertyChanged("CollectedFileNames");
            OnPropertyChanged("HasFiles");
        }
        public  void RemoveFiles(CollectedFileVar removefile)
         {
              cfv.DeleteObject(removefile);
              _collectedfileNames.Clear();
              _collectedfileNames = cfv.Getobjects();
              OnPropertyChanged("CollectedFileNames");
              OnPropertyChanged("HasFiles");
          }
        
        public void UploadFiles( string WildCardFilePath)
        {
            // When nothing is selected and no wildcard is given, a notice is shown, and the method
            // returns when the box reports OK.
            if (_collectedfileNames.Count == 0 && string.IsNullOrEmpty(WildCardFilePath))
            {
                if (System.Windows.Forms.DialogResult.OK == LtMessageBox.Show("NoFilesStr_LT",
                                                                    "MessageBoxStr_LT",
                                                                    System.Windows.Forms.MessageBoxButtons.OK))
                    return;
            }

            // If any selected entry is flagged IsExecutable, the user must answer Yes before
            // collection starts; any other answer stops the upload. With no executables,
            // collection starts without asking.
            if (_collectedfileNames.FindAll(s => s.IsExecutable == true).Count > 0)
            {
                if (System.Windows.Forms.DialogResult.Yes != LtMessageBox.Show("FileExecutableStr_LT",
                                                                           "MessageBoxStr_LT",
                                                                           System.Windows.Forms.MessageBoxButtons.YesNo))
                {
                    return;
                }
                else
                {
                    CollectFiles(WildCardFilePath);
                }
            }
            else
                CollectFiles(WildCardFilePath);
        }

        public void CollectFiles(string WildCardFilePath)
        {
            List<String> filelist = new List<string>();
            foreach (CollectedFileVar cfv in CollectedFileNames)
            {
                filelist.Add(cfv.FilePath);
            }

            // The wildcard path is appended as the last entry even when it is empty. For example,
            // two chosen files and "*.log" give three entries.
            filelist.Add(WildCardFilePath);

            cfc = new CustomFileCollector();
            cfc.FinalFileList = filelist;
            cfc.IncludeSubFolders = IncludeSubFolders;

            // Each call builds a new worker and collector, and the collector also gets the worker.
            // RunWorkerAsync passes the collector back in as e.Argument for DoWork.
            BackgroundWorker _backgroundWorker = new BackgroundWorker();
            cfc.BackgroundWorker = _backgroundWorker;

            _backgroundWorker.DoWork += this.m_backgroundworker_DoWork;
            _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_backgroundworker_RunWorkerCompleted);
            _backgroundWorker.RunWorkerAsync(cfc);
        }

        /// <summary>
        /// When the worker was started on the WPF UI thread, this completion handler runs there, so
        /// it can refresh the list and raise notices. e.Result and e.Error are not read.
        /// </summary>
        void m_backgroundworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
         {
            UpdateStatus();
          }

        void m_backgroundworker_DoWork(object sender, DoWorkEventArgs e)
        {
            CustomFileCollector currcfc = e.Argument as CustomFileCollector;
            e.Result = currcfc.Run();
          }
         
         #endregion

        #region internal utilityFuctions
         void UpdateStatus()
         {
             // Re-reads cfv after collection, so any change the run made to the stored entries
             // shows in the list.
             List<CollectedFileVar> list = new List<CollectedFileVar>();
            list = cfv.Getobjects();
             _collectedfileNames.Clear();
            _collectedfileNames = list;
            OnPropertyChanged("CollectedFileNames");
            OnPropertyChanged("HasFiles");
        }
         #endregion

         #region IWindowVMResult
        public FinalResultType FinalResult { get { return _FinalResult; } }
         #endregion
    }

     #endregion
}
