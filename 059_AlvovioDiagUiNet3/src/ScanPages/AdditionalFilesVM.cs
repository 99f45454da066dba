/*
 * Backs the page where the user picks extra files to collect during a scan. On construction it
 * lists files already collected in the user database (group CustomFiles), paths recorded under
 * CustomFiles.Errors, and pending paths from CustomFiles.Pending. The Browse and Enter Path
 * commands resolve new paths on a background worker and add them as pending items, and Remove
 * drops only pending items. Apply writes the pending entries back to CustomFiles.Pending as
 * newline-separated text and enables the collector when any exist. Collected and error items never
 * change here; HideCollectedFiles only decides whether they are shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Os;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    [Alvovio.Diag.Framework.Language.Localize]
    public class AdditionalFilesVM : AdditionalOptionsVM<AdditionalFiles>
    {
        private bool _HideCollectedFiles;

        /// <summary>
        /// Sets itself as the page's DataContext so the XAML binds to these properties, then loads
        /// existing entries from the user database.
        /// </summary>
        public AdditionalFilesVM(ScanStep step)
        {
            Page.DataContext = this;
            PageTitle = "ChooseAdditionalFilesToCollect_LT";
            Step = step;

            ScanDialog.PropertyChanged += ScanDialog_PropertyChanged;
            Page.ListView.SelectionChanged += ListView_SelectionChanged;
            
            FillCollectedFiles();
        }

        /// <summary>
        /// Selection decides whether Remove has anything to act on, so the removable flag is raised
        /// again on every change.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnPropertyChanged("AreRemovableItemsSelected");
        }

        protected override void OnLoaded()
        {
            //Resize the columns so they look nice the first time they are visible
            ResizeColumns();

            base.OnLoaded();
        }

        /// <summary>
        /// Detaches from ScanDialog so a closed page no longer receives its change notifications.
        /// </summary>
        protected override void OnClosed()
        {
            ScanDialog.PropertyChanged -= ScanDialog_PropertyChanged;

            base.OnClosed();
        }

        /// <summary>
        /// Maps the dialog's ChooseAdditionalFiles change to this page's IsVisible, whose getter
        /// reads that same flag.
        /// </summary>
        void ScanDialog_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChooseAdditionalFiles")
            {
                OnPropertyChanged("IsVisible");
            }
        }

        public override bool IsVisible
        {
            get { return ScanDialog.ChooseAdditionalFiles; }
        }

        /// <summary>
        /// Only pending items are written; collected and error items are not stored in
        /// CustomFiles.Pending. Entries are joined with "\n", the character FillCollectedFiles
        /// splits on. An empty string is still written when nothing is pending, replacing any
        /// earlier value, and the collector is enabled only when text was written.
        /// </summary>
        public override void Apply()
        {
            StringBuilder csv = new StringBuilder();

            foreach (var file in Files)
            {
                if (file.IsPending)
                {
                    csv.AppendDelimited(file.FileSpec, "\n");
                }
            }

            using(var db = App.Current.Sdb.OpenDb())
            {
                DbVar.Set(db, "CustomFiles.Pending", csv.ToString());
            }

            if (csv.Length > 0)
            {
                CustomFileItem.EnableCollector();
            }
        }

        private ObservableCollection<CustomFileItem> _Files = new ObservableCollection<CustomFileItem>();
        public ObservableCollection<CustomFileItem> Files { get { return _Files; } set { _Files = value; OnPropertyChanged("Files"); } }

        /// <summary>
        /// Holds collected and error items apart from Files so RebuildFileList can drop or restore
        /// them without reading the database again.
        /// </summary>
        List<CustomFileItem> _collected_files = new List<CustomFileItem>();

        /// <summary>
        /// True when at least one selected row is pending, since only pending items can be removed.
        /// False while the view or list is not there yet.
        /// </summary>
        public bool AreRemovableItemsSelected
        {
            get
            {
                if (View != null && Page.ListView != null)
                {
                    foreach (var item in Page.ListView.SelectedItems)
                    {
                        var file = (item as CustomFileItem);
                        if(file != null && file.IsPending) {
                            return true;
                        }
                    }
                }
                return false;
            }

        }

        public bool HasCollectedFiles
        {
            get
            {
                return _collected_files.Count != 0;
            }
        }

        /// <summary>
        /// Setting a new value rebuilds Files; setting the same value does nothing.
        /// </summary>
        public bool HideCollectedFiles
        {

            get
            {
                return _HideCollectedFiles;
            }
            set
            {
                if (value != _HideCollectedFiles)
                {
                    _HideCollectedFiles = value;

                    RebuildFileList();
                }
            }
        }

        /// <summary>
        /// Returns with an empty list when no user database is present. Collected files come from
        /// SdGroupsTbl rows with TypeI 1 and group CustomFiles, each resolved to a native path
        /// through its UID. Error paths follow with UID 0 and IsError set. Files ends up ordered as
        /// collected, then errors, then pending.
        /// </summary>
        private void FillCollectedFiles()
        {
            if (!Globals.UserSdb.Current.IsPresent)
            {
                return;
            }
            
            var pending_items = new List<CustomFileItem>();

            using (var db = Globals.UserSdb.Current.Sdb.OpenDb())
            {
                var sql = new Sql(db, SdGroupsTbl.ToString());
                sql.AddField(SdGroupsTbl.ItemUID_LTH);
                sql.Where.And(SdGroupsTbl.TypeI_LTHD, SqlWhere.Operator.Eq, 1);
                sql.Where.And(SdGroupsTbl.Group_LTH, SqlWhere.Operator.Eq, "CustomFiles");

                var _files_table = sql.ExecuteRows();
                if (_files_table != null && _files_table.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow row in _files_table.Rows)
                    {
                        // The first selected column holds the item UID. It is parsed as a long
                        // with no catch here, so a non-numeric value throws out of the
                        // constructor.
                        var file_uid = long.Parse(row[0].ToString());
                        IFileInfo fileinfo = Alvovio.Diag.Os.FileInfo.Lookup(db, file_uid);

                        _collected_files.Add(new CustomFileItem(fileinfo.NativePath, fileinfo.UID) { IsPending = false});
                    }
                }

                //Now load the pending/error wildcard paths
                var files_pending_csv = DbVar.Get<string>(db, "CustomFiles.Pending", "");

                foreach (var file_pending in files_pending_csv.Split('\n'))
                {
                    if (!String.IsNullOrEmpty(file_pending))
                    {
                        CustomFileItem item;
                        // A leading plus marks an entry stored with subfolders included; the plus
                        // is stripped and recursive is passed as true.
                        if (file_pending.StartsWith("+"))
                        {
                            item = CreatePendingFile(db, file_pending.Substring(1), true);
                        }
                        else
                        {
                            item = CreatePendingFile(db, file_pending, false);
                        }

                        if (item != null)
                        {
                            pending_items.Add(item);
                        }
                    }
                }

                var files_error_csv= DbVar.Get<string>(db, "CustomFiles.Errors", "");
                foreach (var file_error in files_error_csv.Split('\n'))
                {
                    if (!String.IsNullOrEmpty(file_error))
                    {
                        _collected_files.Add(new CustomFileItem(file_error, 0) { IsPending = false, IsError = true });
                    }
                }
            }

            //Populate the list
            _collected_files.ForEach((file) => { Files.Add(file); });
            pending_items.ForEach((file) => { Files.Add(file); });
        }

        /// <summary>
        /// Entries that fail CustomFilesPathDlgVM.Validate are dropped silently, and valid ones go
        /// through AddFileFromPath. Files is still empty while FillCollectedFiles runs, so that
        /// method's duplicate check finds no match there.
        /// </summary>
        private CustomFileItem CreatePendingFile(Db db, string path, bool recursive)
        {
            string message;
            if (CustomFilesPathDlgVM.Validate(path, false, out message))
            {
                CustomFileItem item = null;
                AddFileFromPath(path, recursive, out item);
                return item;
            }
            return null;
        }

        /// <summary>
        /// Starts from a copy of _collected_files, or from nothing when they are hidden. It then
        /// appends the pending items of the current Files in their present order, so pending
        /// additions survive the toggle. Example: collected A and B with pending C; hiding gives
        /// [C], and showing again gives [A, B, C].
        /// </summary>
        private void RebuildFileList()
        {
            ObservableCollection<CustomFileItem> updated_range;
            if (HideCollectedFiles)
            {
                updated_range = new ObservableCollection<CustomFileItem>(); 
            }
            else
            {
                updated_range = new ObservableCollection<CustomFileItem>(new List<CustomFileItem>(_collected_files));
            }
            
            foreach (var file in Files)
            {
                if (file.IsPending)
                {
                    updated_range.Add(file);
                }
            }
            Files = updated_range;

            ResizeColumns();
        }

        /// <summary>
        /// Each read creates a new command. Chosen files are resolved on a background worker while
        /// the window is disabled and the cursor shows wait. New items gather in a local list and
        /// are added to Files only in the completion callback.
        /// </summary>
        public System.Windows.Input.ICommand BrowseCmd
        {
            get
            {
                return new RelayCommand((Object o) => {
                    var openFile = new Microsoft.Win32.OpenFileDialog();
                    openFile.CheckFileExists = true;                    
                    openFile.CheckPathExists = true;
                    openFile.Multiselect = true;
                    openFile.Filter = SaveFormat.FilterString(SaveFormats.AllFiles);
                    if (openFile.ShowDialog(FindWindow(View)) == true)
                    {
                        int executable = 0;
                        var prevcursor = Mouse.OverrideCursor;
                        Mouse.OverrideCursor = Cursors.Wait;
                        FindWindow(View).IsEnabled = false;

                        var items = new List<CustomFileItem>();
                        SdBackgroundWorker.Do(() =>
                        {
                            foreach (var path in openFile.FileNames)
                            {
                                if (!AddFileFromBrowse(path, items))
                                {
                                    ++executable;
                                }
                            }
                        }, () =>
                        {
                            Mouse.OverrideCursor = prevcursor;
                            FindWindow(View).IsEnabled = true;

                            //Now that we are done resize the columns
                            ResizeColumns();

                            foreach (var item in items)
                            {
                                Files.Add(item);
                            }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Subfolders are used only when the dialog's checkbox is set and the path has wildcards,
        /// so a plain file path never gets IncludeSubfolders.
        /// </summary>
        public System.Windows.Input.ICommand EnterPathCmd
        {
            get
            {
                return new RelayCommand((Object o) =>
                {
                    var dlg = new CustomFilesPathDlgVM(false, false);
                    dlg.View.Owner = FindWindow(View);

                    if (dlg.ShowDialog() == true)
                    {
                        var subfolders = dlg.IncludeSubfolders && dlg.PathHasWildcards;
                        bool executable = false;

                        try
                        {
                            var sFileName = Path.GetFileName(dlg.Path);
                            // Wildcards are looked for only in the file-name part of the path, not
                            // in folder names.
                            if (sFileName.IndexOf('*') >= 0 || sFileName.IndexOf('?') >= 0)
                            {
                                // Normalizes the pattern to catch any match-everything form: '?'
                                // becomes '*' and runs of '*' are collapsed by ReplaceRecursive.
                                // For example, '??.*' becomes '**.*' and then '*.*', which
                                // triggers the many-files warning, and answering No cancels the
                                // add.
                                string _sFileSpec = sFileName.Replace('?', '*').ReplaceRecursive("**", "*");
                                switch (_sFileSpec)
                                {
                                    case "*":
                                    case "*.*":
                                        if (LtMessageBox.Show(LtString.Format("CustomFilesManyFilesWarning_LT", dlg.Path), System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                                        {
                                            return;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        catch { }

                        // Also reached when the wildcard check threw, because errors there do not
                        // stop the add.
                        var prevcursor = Mouse.OverrideCursor;
                        Mouse.OverrideCursor = Cursors.Wait;
                        FindWindow(View).IsEnabled = false;

                        CustomFileItem item = null;
                        SdBackgroundWorker.Do(() =>
                        {
                            executable = !AddFileFromPath(dlg.Path, subfolders, out item);

                        }, () =>
                        {
                            Mouse.OverrideCursor = prevcursor;
                            FindWindow(View).IsEnabled = true;

                            //Now that we are done resize the columns
                            ResizeColumns();

                            // item is null when an equal entry was already listed, and then
                            // nothing is added.
                            if (item != null)
                            {
                                Files.Add(item);
                            }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Only pending items leave the list. If the new count is above the old count minus the
        /// selection size, some selected items were collected ones. Example: 5 items with 2
        /// selected, one of them collected, leave 4; that is more than 3, so the message is shown.
        /// </summary>
        public System.Windows.Input.ICommand RemoveSelectedCmd
        {
            get
            {
                return new RelayCommand((Object o) =>
                {
                    if (Page.ListView.SelectedItems.Count == 0)
                    {
                        return;
                    }

                    var prev_count = Files.Count;
                    var _remove_count = Page.ListView.SelectedItems.Count;

                    Files = FastRemove(Files, Page.ListView.SelectedItems);

                    if (Files.Count > prev_count - _remove_count)
                    {
                        //some of the items weren't removed
                        LtMessageBox.Show("CustomFilesCannotRemoveCollected_LT", null);
                    }
                    ResizeColumns();
                });
            }
        }

        /// <summary>
        /// Resize all the columns to their content so unnecessary scroll bars don't appear
        /// </summary>
        private void ResizeColumns()
        {
            // Replaces Files with a copy, which raises the Files change notification.
            Files = new ObservableCollection<CustomFileItem>(new List<CustomFileItem>(Files));
            foreach (GridViewColumn _column in Page.GridView.Columns)
            {
                // An auto-width column is first pinned to its actual width, so setting it back to
                // NaN is a real change that makes the GridView size it to content again. Columns
                // with fixed widths also end up on auto.
                if (Double.IsNaN(_column.Width))
                {
                    _column.Width = _column.ActualWidth;
                }
                _column.Width = Double.NaN;
            }
        }

        /// <summary>
        /// Walks visual parents from obj until it finds a Window. Returns null if the root is
        /// reached without one.
        /// </summary>
        private Window FindWindow(DependencyObject obj)
        {
            int depth = 0;
            while (!(obj is Window))
            {
                depth++;
                obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);
                if (obj == null)
                {
                    return null;
                }
            }
            return obj as Window;
        }

        /// <summary>
        /// Sorts the selected items by Sequence and walks list once with a pointer into them. An
        /// entry is kept unless it has the Sequence the pointer stops at and is pending. The
        /// pointer only moves forward, so matches are found when list runs in ascending Sequence.
        /// Example: selection 7 and 3 sorts to 3, 7; list 1, 3, 5, 7 keeps 1 and 5 and drops 3 and
        /// 7 if they are pending.
        /// </summary>
        private ObservableCollection<CustomFileItem> FastRemove(ObservableCollection<CustomFileItem> list, System.Collections.IList items_to_remove)
        {
            var _modelItems = new List<CustomFileItem>();
            CustomFileItem _item;
            foreach (var itemToRemove in items_to_remove)
            {
                _item = itemToRemove as CustomFileItem;
                if (_item != null)
                {
                    _modelItems.Add(_item);
                }
            }
            _modelItems.Sort((a, b) => a.Sequence.CompareTo(b.Sequence));

            var result = new ObservableCollection<CustomFileItem>();
            var index = 0;
            foreach (var entry in list)
            {
                while (index < _modelItems.Count && entry.Sequence > _modelItems[index].Sequence)
                {
                    ++index;
                }

                if (index >= _modelItems.Count || entry.Sequence < _modelItems[index].Sequence || !entry.IsPending)
                {
                    result.Add(entry);
                }
            }
            return result;
        }
    
        /// <summary>
        /// CollectFileInfo's UID is discarded and uid stays 0, so the duplicate check compares
        /// paths, ignoring case, against items without subfolders. If resolving throws, the name as
        /// chosen is used and false is returned. Only Files is checked, not items already gathered
        /// earlier in the same call.
        /// </summary>
        private bool AddFileFromBrowse(string filename, List<CustomFileItem> items)
        {
            var path = filename;
            long uid = 0L;
            var isCollectable = false;

            try{
                CollectFileInfo(filename, SystemView.Native, out path, out isCollectable);
            }catch {
                path = filename;
            }

            if (!IsFileInList(path, uid))
            {
                items.Add(new CustomFileItem(path, uid));
            }
            return isCollectable;
        }

        /// <summary>
        /// Paths containing *, ? or % are not resolved: they keep the typed text and UID 0 and are
        /// matched by path. Other paths are resolved with SystemView.Auto. item stays null when an
        /// equal entry is already in Files. Returns true when the file is not collectable, which
        /// includes every unresolved or failed path.
        /// </summary>
        private bool AddFileFromPath(string filename, bool subfolders, out CustomFileItem item)
        {
            long uid = 0L;
            var path = filename;
            bool isCollectable = false;
            item = null;

            if (!filename.Contains("*") &&
                !filename.Contains("?") && !filename.Contains("%"))
            {
                try
                {
                    uid = CollectFileInfo(filename, SystemView.Auto, out path, out isCollectable);
                }
                catch
                {
                    path = filename;
                }
            }
            if (!IsFileInList(path, uid, subfolders))
            {
                item = new CustomFileItem(path, uid) { IncludeSubfolders = subfolders };
            }
        
            return !isCollectable;
        }

        /// <summary>
        /// Takes the canonical path, collectability and UID from one CollectableFileContent built
        /// for the given filename and view.
        /// </summary>
        private long CollectFileInfo(string filename, SystemView view, out string canonical_path, out bool isCollectable)
        {
            var content = new CollectableFileContent(filename, view);
            canonical_path = content.CanonicalPath;
            isCollectable = content.IsCollectable;
            return content.FileUid;
        }

        /// <summary>
        /// UID 0 means no resolved file, so entries are compared by path, ignoring case; otherwise
        /// they are compared by UID. Both forms also require the same IncludeSubfolders value.
        /// </summary>
        private bool IsFileInList(string path, long uid, bool subfolders = false)
        {
            foreach (var item in Files)
            {
                if (uid == 0L)
                {
                    //we are dealing with wildcard
                    if (path.Equals(item.FilePath, StringComparison.OrdinalIgnoreCase) && item.IncludeSubfolders == subfolders)
                    {
                        return true;
                    }
                }
                else
                {
                    if (item.FileUid == uid && item.IncludeSubfolders == subfolders)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
