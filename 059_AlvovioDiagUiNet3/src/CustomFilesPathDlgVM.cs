/*
 * View model for the path dialog: holds the typed path, fills it from file or folder browse
 * dialogs, and validates it. In file mode the path must not be a bare root; in folder mode a root
 * is accepted. Browse replaces Path with the native path recorded in the database for the chosen
 * item, and only when collection succeeds. Callers read Path, IncludeSubfolders and
 * PathHasWildcards after ShowDialog returns true.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Os;
using Alvovio.Diag.Ui.Net3;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net3
{
    using FileSystem = Alvovio.Diag.Framework.WinApi.FileSystem;

    [Localize]
    internal class CustomFilesPathDlgVM : WindowViewModel<CustomFilesPathDlg>
    {
        /// <summary>
        /// Unlike the panel's set, this one leaves out '%', so environment-variable paths alone do
        /// not count as wildcards.
        /// </summary>
        private static char[] _wildcards = {'*', '?'};

        private string _path;
        public bool isFolder = false;
        public UserControlViewModel<UserControl> SourceVM;

        #region Labels

        public LtString TitleStr { get; set; }
        public string LabelStr { get; set; }
        public string AddStr { get; set; }

        #endregion

        public string Path
        {
            get { return _path; }
            set
            {
                // The setter also raises PathHasWildcards, because that value depends on the path.
                _path = value;
                OnPropertyChanged("Path");
                OnPropertyChanged("PathHasWildcards");
            }
        }

        public bool IncludeSubfolders { get; set; }
        /// <summary>
        /// This getter needs a non-null Path, which is why the constructor sets it to an empty
        /// string.
        /// </summary>
        public bool PathHasWildcards { get { return Path.IndexOfAny(_wildcards) >= 0; } }

        public ICommand BrowseCmd
        {
            get { return new RelayCommand(Browse); }
        }

        private void Browse(object o)
        {
            if (isFolder)
            {
                // In folder mode, the chosen folder is collected as a directory with
                // SystemView.First. Path changes only when that yields a record; otherwise it
                // keeps its old value.
                string path = SdFolderBrowserDialog.ShowDialog(Help.LtStringEx.Translate("AddFolderBrowseDescription_LT"),
                                                               Path);
                if (!string.IsNullOrEmpty(path))
                {
                    using (Db db = App.Current.Sdb.OpenDb())
                    {
                        var collector = new FileInfoCollector(db);
                        long uid = collector.CollectDirectoryInfo(path, SystemView.First);
                        if (uid != 0)
                        {
                            IDirectoryInfo f = DirectoryInfo.Lookup(db, uid);
                            if (f != null)
                                Path = f.NativePath;
                        }
                    }
                }

            }
            else
            {
                var dlg = new System.Windows.Forms.OpenFileDialog()
                      {
                          CheckFileExists = true,
                          CheckPathExists = true,
                          Multiselect = false,
                      };


                if (!string.IsNullOrEmpty(Path))
                {
                    // The dialog opens in the deepest existing directory of the current path.
                    string initpath = Alvovio.Diag.Framework.SdFile.GetDeepestExistingDirectory(Path);
                    dlg.InitialDirectory = initpath;
                    try
                    {
                        // The file name is preset only when that directory is shorter than Path by
                        // more than one character, meaning Path names something below it. For
                        // example, a 7-character directory under a 20-character path gives 7 < 19.
                        if (initpath.Length < Path.Length - 1)
                        {
                            dlg.FileName = System.IO.Path.GetFileName(Path);
                        }
                    }
                    catch
                    {
                        dlg.FileName = "";
                    }
                }

                // Show open file dialog box
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();

                // Process open file dialog box results 
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    using (Db db = App.Current.Sdb.OpenDb())
                    {
                        var collector = new FileInfoCollector(db);
                        long uid = collector.CollectFileInfo(dlg.FileName, SystemView.First);
                        if (uid != 0)
                        {
                            IFileInfo f = FileInfo.Lookup(db, uid);
                            if (f != null)
                                Path = f.NativePath;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The isThreatAnalysisScan flag only switches the label key, choosing between folder and
        /// file wording.
        /// </summary>
        public CustomFilesPathDlgVM(bool folder = false, bool isThreatAnalysisScan = false)
           : base(new CustomFilesPathDlg())
        {
            Path = "";
            TitleStr = LtString.Format("CustomFilesPathTitle_LT", UiNames.ThisApp);
            LabelStr = "CustomFilesPathLabel_LT";
            AddStr = "Add_LT";
            isFolder = folder;
            Loaded += CustomFilesPathDlgVM_Loaded;

            if (isThreatAnalysisScan)
            {
                if (folder)
                    LabelStr = "TAS_CustomFolderPathLabel_LT";
                else
                {
                    LabelStr = "TAS_CustomFilesPathLabel_LT";
                }
            }
        }

        void CustomFilesPathDlgVM_Loaded(object sender, object eventArgs)
        {
            View.PathBox.Focus();
        }


        /// <summary>
        /// Passes isFolder as allow_root, so folder dialogs accept a bare root that the general
        /// path check rejects.
        /// </summary>
        internal bool Validate(out string message)
        {
            return Validate(Path, isFolder, out message);
        }

        /// <summary>
        /// Returns false with a message key when the path is empty or invalid. UNC paths,
        /// environment variables and wildcards all count as valid. A path that fails the check
        /// still passes when allow_root is true and the path is a root.
        /// </summary>
        internal static bool Validate(string path, bool allow_root, out string message)
        {
            // Validate path.
            FileSystem.PathOptions options = FileSystem.PathOptions.AllowUncPath |
                                             FileSystem.PathOptions.AllowEnvironmentVariables |
                                             FileSystem.PathOptions.AllowWildcards;

            message = "";
            if (string.IsNullOrEmpty(path))
            {
                message = "PleaseEnterAPath_LT";
                return false;
            }

            if (!FileSystem.IsPathValid(path, options))
            {
                if (!allow_root || !LongPath.IsRoot(path))
                {
                    message = "EnteredPathIsInvalid_LT";
                    return false;
                }
            }

            return true;
        }
    }
}
