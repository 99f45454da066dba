/*
 * Backs the AddFile dialog in either file mode or directory mode, fixed once by the constructor
 * argument. IsDir picks the localized title and subtitle keys and decides whether Browse opens a
 * folder browser or an OpenFileDialog. The chosen path is stored in Destination, whose setter
 * raises change notification so the bound field shows it.
 */
using System.Windows;
using Microsoft.Win32;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    [Language.Localize]
    internal class AddFileViewModel : WindowViewModel<AddFile>
    {
        #region Properties

        private string _Destination;

        public LtString Title { get; set; }
        public LtString SubTitle { get; set; }
        public LtString BrowseStr { get; set; }
        public LtString DirOnlyStr { get; set; }
        public LtString OkStr { get; set; }
        public LtString CancelStr { get; set; }

        public string Destination
        {
            get
            {
                return _Destination;
            }
            set
            {
                _Destination = value;
                OnPropertyChanged("Destination");
            }
        }

        public bool IsDir { get; private set; }
        #endregion

        #region Function

        internal AddFileViewModel(bool isDir)
        {
            IsDir = isDir;

            // Each key string is turned into an LtString by implicit conversion on assignment.
            Title = IsDir ? "AddDirForScan_LT" : "AddFileForScan_LT";
            SubTitle = IsDir ? "AddDir_LT" : "AddFile_LT";
            BrowseStr = "Browse_LT";
            DirOnlyStr = "DirOnly_LT";
            OkStr = "Ok_LT";
            CancelStr = "Cancel_LT";
        }

        internal void Browse()
        {
            if (IsDir)
            {
                Destination = SdFolderBrowserDialog.ShowDialog();
            }
            else
            {
                Microsoft.Win32.OpenFileDialog dlg = new OpenFileDialog();
                // With both checks on, the dialog only accepts an existing file in an existing
                // folder.
                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;
                // ShowDialog returns bool?, so comparing with true skips both false and null; on
                // cancel, Destination keeps its earlier value.
                if (dlg.ShowDialog() == true) 
                {
                    Destination = dlg.FileName;
                } 
            }
        }

        #endregion
    }
}
