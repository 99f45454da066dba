/*
 * Lists saved scan sessions and restores one of them. On Loaded, every file in the history folder
 * becomes a RestoreFile entry. Selecting an entry enables Restore. Open deserializes the chosen
 * file into the history button's SmrScan and shows results only if a program list came back;
 * otherwise it shows a localized message box. Close goes back to the home view.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    internal class SMRUiHistoryViewModel : UserControlViewModel<SMRUiHistory>
    {
        private ISMRHomeViewModel _ISMRHomeViewModel;
        private SPEButHistory _SPEButHistory;

        public ObservableCollection<RestoreFile> HistoryList { get; set; }

        private RestoreFile _SelectedItem;
        /// <summary>
        /// A null selection disables Restore, and any non-null selection enables it.
        /// </summary>
        public RestoreFile SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                _SelectedItem = value;
                if (_SelectedItem == null)
                    IsRestoreEnabled = false;
                else
                    IsRestoreEnabled = true;
            }
        }

        private bool _IsRestoreEnabled;
        public bool IsRestoreEnabled
        {
            get { return _IsRestoreEnabled; }
            set
            {
                _IsRestoreEnabled = value;
                OnPropertyChanged("IsRestoreEnabled");
            }
        }

        #region LtTags

        public LtString SelectRestoreSessionStr { get; set; }
        public LtString RestoreStr { get; set; }
        public LtString ExitStr { get; set; }

        #endregion

        internal SMRUiHistoryViewModel(ISMRHomeViewModel iSMRHomeViewModel, SPEButHistory sPEButHistory)
        {
            SelectRestoreSessionStr = "SelectRestoreSession_LT";
            RestoreStr = "Restore_LT";
            ExitStr = "Exit_LT";

            _ISMRHomeViewModel = iSMRHomeViewModel;
            _SPEButHistory = sPEButHistory;
            HistoryList = new ObservableCollection<RestoreFile>();
            Loaded += new ViewModelEventHandler(SMRUiHistoryViewModel_Loaded);
        }

        void SMRUiHistoryViewModel_Loaded(object sender, object eventArgs)
        {
            // Any failure while reading the folder, such as a missing directory, is swallowed. The
            // list stays empty or holds the files added before the error.
            try
            {
                // Get each file in the history folder.
                string[] files = System.IO.Directory.GetFiles(GlobalSmr.GetSpeHistoryFolder());
                foreach (string file in files)
                {
                    HistoryList.Add(new RestoreFile(file));
                }
            }
            catch (Exception)
            {
            }
            // Raised even after a failure, so bindings always refresh with whatever entries were
            // loaded.
            OnPropertyChanged("HistoryList");
        }

        internal void Close()
        {
            // Return is delegated to the home view model passed in the constructor.
            _ISMRHomeViewModel.DisplayHome();
        }

        internal void Open()
        {
            (_SPEButHistory.SmrScan as Alvovio.Diag.Smr.SmrScanBase).DeserializePrograms(SelectedItem.FileName);
            // A null SmrProgramList after deserialization is treated as an unreadable file.
            if ((_SPEButHistory.SmrScan as Alvovio.Diag.Smr.SmrScanBase).SmrProgramList != null)
                _SPEButHistory.DisplaySmr();
            else
                Alvovio.Diag.Ui.LtMessageBox.Show("SMRUiHistoryViewModel_NotOpenRestorFile_LT", null, MessageBoxButtons.OK);

        }
    }
}
