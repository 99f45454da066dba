/*
 * Builds and edits the list of custom files shown in the panel, combining files already collected
 * into the database with pending entries the user adds. The constructor loads collected, error and
 * pending items from the database into Files. Browse and Enter Path add new pending items on a
 * BackgroundWorker, and Remove deletes selected pending items. Save writes the pending list back
 * as one newline-separated database variable. Both adders reject duplicates through IsFileInList,
 * and most edits end in ResizeColumns, which swaps in a fresh Files collection so the grid rebinds
 * and re-measures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Os;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    internal class CustomFilesPanelVM : UserControlViewModel<CustomFilesPanel>
    {
        /// <summary>
        /// '%' is included so that paths with environment variables count along with '*' and '?'
        /// wildcards.
        /// </summary>
        static private char[] _wildcards_or_percent = { '*', '?', '%' };

        ObservableCollection<CustomFileItem> _Files;
        private bool _hide_collected_files;

        /// <summary>
        /// Holds the collected and error items that were loaded at construction. RebuildFileList
        /// restores them from here after they have been hidden.
        /// </summary>
        private List<CustomFileItem> _collected_files = new List<CustomFileItem>();
        
        private bool _showCustomFileTagLine = true;


        #region Labels.

        public LtString CustomFilesTagLineStr { get; set; }
        public LtString PathStr { get; set; }
        public LtString StatusStr { get; set; }
        public LtString BrowseStr { get; set; }
        public LtString EnterPathStr { get; set; }
        public LtString RemoveItemsStr { get; set; }
        public LtString HideCollectedFilesStr { get; set; }
        public LtString PlusSubfoldersStr { get; set; }
        public LtString NoExecutableFilesStr { get; set; }
        #endregion

        public ObservableCollection<CustomFileItem> Files
        {
            get
            { return _Files; }
            set
            {
                _Files = value;
                OnPropertyChanged("Files");
                OnPropertyChanged("FilesContainsEnvOrWildcard");
            }
        }

        /// <summary>
        /// True when any path in Files contains '*', '?' or '%'. An empty list gives false.
        /// </summary>
        public bool FilesContainsEnvOrWildcard
        {
            get
            {
                foreach (CustomFileItem item in Files)
                {
                    if (item.FilePath.IndexOfAny(_wildcards_or_percent) >= 0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Only selected items that are still pending count, because collected items cannot be
        /// removed. With no view or list yet, the result is false.
        /// </summary>
        public bool AreRemovableItemsSelected
        {
            get
            {
                if (View == null || View.ListView == null)
                    return false;
                foreach (object obj in ((ListBox)View.ListView).SelectedItems)
                {
                    CustomFileItem item = obj as CustomFileItem;
                    if (item == null || !item.IsPending)
                        continue;
                    return true;
                }
                return false;
            }
        }

        public bool HasCollectedFiles
        { get { return _collected_files.Count != 0; } }

        public bool HideCollectedFiles
        {
            get
            { return _hide_collected_files; }
            // The list is rebuilt only when the flag actually changes, so setting the same value
            // again does nothing.
            set
            {
                if (value != _hide_collected_files)
                {
                    _hide_collected_files = value;
                    RebuildFileList();
                }
            }
        }


        public bool ShowCustomFileTagLine
        {
            get { return _showCustomFileTagLine; }

            set
            {
                _showCustomFileTagLine = value;
                OnPropertyChanged("ShowCustomFileTagLine");
                OnPropertyChanged("ListViewMaxHeight");
            }
        }

        public int ListViewMaxHeight
        {
            get
            {
               // With the tag line shown, the list is capped at 500; with it hidden, there is no
               // limit.
               return (!_showCustomFileTagLine)?int.MaxValue:500;
            }
        }

        internal CustomFilesPanelVM(CustomFilesPanel panel) : base(panel)
        {
            CustomFilesTagLineStr = "CustomFilesTagLine_LT";
            PathStr = "Path_LT";
            StatusStr = "Status_LT";
            BrowseStr = "BrowseFile_LT";
            EnterPathStr = "EnterPath_LT";
            RemoveItemsStr = "RemoveSelectedItems_LT";
            HideCollectedFilesStr = "HideCollectedFiles_LT";
            PlusSubfoldersStr = "PlusSubfolders_LT";
            NoExecutableFilesStr = "CustomFilesExeWarning_LT";

            // Files must exist before FillCollectedFiles, because that method appends to it.
            Files = new ObservableCollection<CustomFileItem>();
            FillCollectedFiles();
            UpdateIsoText();
            // Column widths can only be measured once the view is loaded, so resizing is deferred
            // to the Loaded event.
            Loaded += new ViewModelEventHandler(CustomFilesPanelVM_Loaded);

        }

        void CustomFilesPanelVM_Loaded(object sender, object eventArgs)
        {
            ResizeColumns();
        }

        /// <summary>
        /// Loads three sources in order: group rows marked as collected custom files, the pending
        /// spec list, and the collection error list. Collected and error items go into
        /// _collected_files so they can be hidden and restored later.
        /// </summary>
        private void FillCollectedFiles()
        {
            List<CustomFileItem> pending_items = new List<CustomFileItem>();

            using (Db db = App.Current.Sdb.OpenDb())
            {
                Sql sql = new Sql(db, Tables.SdGroupsTbl.ToString());

                sql.AddField(Tables.SdGroupsTbl.ItemUID_LTH);
                // Selects only rows whose type is 1 and whose group is "CustomFiles". Each row's
                // first field is a file UID that is resolved to its native path.
                sql.Where.And(Tables.SdGroupsTbl.TypeI_LTHD, SqlWhere.Operator.EQ, 1);
                sql.Where.And(Tables.SdGroupsTbl.Group_LTH, SqlWhere.Operator.EQ, "CustomFiles");

                DataTable tbl = sql.ExecuteRows();

                if (tbl != null && tbl.Rows.Count > 0)
                {
                    foreach (DataRow row in tbl.Rows)
                    {
                        long file_uid = long.Parse(row[0].ToString());
                        IFileInfo file = FileInfo.Lookup(db, file_uid);
                        _collected_files.Add(new CustomFileItem(file.NativePath, file.UID) { IsPending = false });
                    }
                }


                CustomFileItem item;
                // process pending items
                //
                string pending_files_str = DbVar.Get<string>(db, "CustomFiles.Pending", "");
                if (!string.IsNullOrEmpty(pending_files_str))
                {
                    string[] pending_files = pending_files_str.Split('\n');
                    foreach (string spec in pending_files)
                    {
                        if (!string.IsNullOrEmpty(spec))
                        {
                            if (spec.StartsWith("+"))
                                item = CreatePendingFile(db, spec.Substring(1), true);
                            else
                                item = CreatePendingFile(db, spec, false);
                            // A spec that fails validation, or that matches an existing item,
                            // yields null and is dropped.
                            if (item != null)
                                pending_items.Add(item);
                        }
                    }
                }

                // process collection errors
                //
                pending_files_str = DbVar.Get<string>(db, "CustomFiles.Errors", "");
                if (!string.IsNullOrEmpty(pending_files_str))
                {
                    string[] pending_files = pending_files_str.Split('\n');
                    foreach (string spec in pending_files)
                    {
                        if (!string.IsNullOrEmpty(spec))
                        {
                            _collected_files.Add(new CustomFileItem(spec, 0L) { IsPending = false, IsError = true });
                        }
                    }
                }
            }


            // finally, combine the lists: collected and error items first, then pending items
            //
            _collected_files.ForEach(file => Files.Add(file));
            pending_items.ForEach(file => Files.Add(file));
        }


        /// <summary>
        /// Validates the spec with bare roots disallowed and then builds the item through
        /// AddFileFromPath. Null means the spec was invalid or already listed.
        /// </summary>
        private CustomFileItem CreatePendingFile(Db db, string path, bool recursive)
        {
            string error;
            if (CustomFilesPathDlgVM.Validate(path, false, out error))
            {
                CustomFileItem item;
                AddFileFromPath(path, recursive, out item);
                return item;
            }
            return null;
        }

        /// <summary>
        /// The new list starts empty when collected files are hidden, or with a copy of
        /// _collected_files otherwise. Pending items from the current Files are then appended, so
        /// entries added since loading survive the toggle.
        /// </summary>
        private void RebuildFileList()
        {
            ObservableCollection<CustomFileItem> list;
            if (_hide_collected_files)
            {
                list = new ObservableCollection<CustomFileItem>();
            }
            else
            {
                list = new ObservableCollection<CustomFileItem>(new List<CustomFileItem>(_collected_files));
            }

            foreach ( CustomFileItem item in Files )
            {
                if (item.IsPending)
                    list.Add(item);
            }

            // Assigning through the property raises change notifications for Files and
            // FilesContainsEnvOrWildcard.
            Files = list;
            ResizeColumns();
        }

        internal void Resize(double host_width)
        {
            View.Width = host_width - 100;
        }

        /// <summary>
        /// Only pending items are saved, joined by '\n' in the same format FillCollectedFiles reads
        /// back. The variable is written even when empty, which clears any earlier pending list.
        /// </summary>
        internal void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (CustomFileItem item in Files)
            {
                if (item.IsPending)
                    sb.AppendDelimited(item.FileSpec, "\n");
            }
            
            using (Db db = App.Current.Sdb.OpenDb())
            {
                DbVar.Set(db, "CustomFiles.Pending", sb.ToString());
            }
            
            // The collector is enabled only when at least one pending spec was saved.
            if (sb.Length > 0)
                CustomFileItem.EnableCollector();
        }

        internal void OnBrowse()
        {
            // Configure open file dialog box
            var openFile = new Microsoft.Win32.OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = true,
                Filter = "All files (*.*)|*.*",
            };

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = openFile.ShowDialog(FindWindow(View));

            // Add the selected files
            if (result == true)
            {
                // get selected files
                List<CustomFileItem> items = new List<CustomFileItem>();
                int executable = 0;

                // File lookups run on the worker while the cursor shows a wait state and the
                // window is disabled. The completion handler undoes both and only then appends the
                // results to Files.
                BackgroundWorker worker = new BackgroundWorker();

                // change cursor
                Cursor prevcursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
                FindWindow(View).IsEnabled = false;

                worker.DoWork += (sender, e) =>
                {
                    foreach (string filename in openFile.FileNames)
                    {
                        // The selected files go into the local items list rather than straight
                        // into Files, which changes only in the completion handler.
                        if (!AddFileFromBrowse(filename, items))
                            executable++;
                    }
                };

                worker.RunWorkerCompleted += (sender, e) =>
                {
                    Mouse.OverrideCursor = prevcursor;
                    FindWindow(View).IsEnabled = true;

                    ResizeColumns();
                    foreach (CustomFileItem item in items)
                        Files.Add(item);
                };

                worker.RunWorkerAsync();
            }
        }


        /// <summary>
        /// Shows the path dialog and then adds one item in the background, in the same way as
        /// OnBrowse. Subfolders apply only when the user asked for them and the path contains a
        /// wildcard.
        /// </summary>
        internal void OnEnterPath()
        {
            CustomFilesPathDlgVM dlg = new CustomFilesPathDlgVM();

            dlg.View.Owner = FindWindow( View );

            if (dlg.ShowDialog() == true)
            {
                bool subfolders = dlg.IncludeSubfolders && dlg.PathHasWildcards;

                // check if file is executable
                bool executable = false;

                // shortened extension such as *.EXE are allowed
                // just "star" asks for confirmation as it may cause long scan and collection problems
                //
                try
                {
                    string filename = System.IO.Path.GetFileName(dlg.Path);
                    if (filename.IndexOf('*') >= 0 || filename.IndexOf('?') >= 0)
                    {
                        // Normalizes the file-name pattern so that '?' counts as '*' and runs of
                        // stars collapse into one. For example, "??.*" becomes "**.*" and then
                        // "*.*", which triggers the warning, while "*.exe" passes without one.
                        string ext = filename.Replace('?','*').ReplaceRecursive("**", "*");
                        switch (ext)
                        {
                            case "*":
                            case "*.*":
                                // Answering No cancels the whole add.
                                if (LtMessageBox.Show(LtString.Format("CustomFilesManyFilesWarning_LT", dlg.Path), System.Windows.Forms.MessageBoxButtons.YesNo)  == System.Windows.Forms.DialogResult.No)
                                    return;
                                break;
                        }
                    }
                }
                catch
                {
                    // Fall through
                }

                // Add file.
                // If file is not collectable because it does not exist, for example, canonical path will be equal to path.
                
                BackgroundWorker worker = new BackgroundWorker();

                // change cursor
                Cursor prevcursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
                FindWindow(View).IsEnabled = false;

                CustomFileItem item = null;
                
                worker.DoWork += (sender, e) =>
                {
                    // The item stays null when the path is already listed, and the completion
                    // handler then adds nothing.
                    executable = !AddFileFromPath(dlg.Path, subfolders, out item);
                };

                worker.RunWorkerCompleted += (sender, e) =>
                {
                    Mouse.OverrideCursor = prevcursor;
                    FindWindow(View).IsEnabled = true;

                    ResizeColumns();
                    if ( item != null )
                        Files.Add(item);
                };

                worker.RunWorkerAsync();
            }
        }


        /// <summary>
        /// Replacing Files with a copy makes the view rebind. Setting each auto-sized column to its
        /// current width and back to NaN makes WPF size it to its content again.
        /// </summary>
        private void ResizeColumns()
        {
            Files = new ObservableCollection<CustomFileItem>(new List<CustomFileItem>(Files));
            foreach (GridViewColumn col in View.GridView.Columns)
            {
                if (double.IsNaN(col.Width))
                {
                    col.Width = col.ActualWidth;
                }
                col.Width = double.NaN;
            }
        }


        /// <summary>
        /// Walks up the visual tree from obj until it reaches a Window. It returns null when the
        /// chain ends first.
        /// </summary>
        private Window FindWindow( DependencyObject obj )
        {
            int i = 0;
            while (true)
            {
                ++i;

                if (obj is Window)
                    return obj as Window;
                
                // walk up the visual tree
                obj = VisualTreeHelper.GetParent(obj);
                if (obj == null)
                    return null; // does not belong to a window
                
            }
        }


        internal void OnRemoveItems()
        {
            int selected = ((ListBox)View.ListView).SelectedItems.Count;
            if (selected == 0)
                return;

            int count = Files.Count;
            // Compares the new count with the old count minus the number selected. If fewer items
            // vanished than were selected, then some of them were kept as collected items, and the
            // user is told so.
            int collected_selected = ((ListBox)View.ListView).SelectedItems.Count;
            Files = FastRemove(Files, ((ListBox)View.ListView).SelectedItems);
            if (Files.Count > count - collected_selected)
            {
                // MessageBox:
                //  Collected items cannot be removed,
                //  They will be ignored.
                LtMessageBox.Show("CustomFilesCannotRemoveCollected_LT");
            }
            ResizeColumns();
        }


        /// <summary>
        /// Builds a new collection without the selected pending items. The selected items are
        /// sorted by Sequence and matched against the list with a single forward index. The
        /// matching is correct when the list runs in ascending Sequence order.
        /// </summary>
        private ObservableCollection<CustomFileItem> FastRemove(ObservableCollection<CustomFileItem> list, System.Collections.IList items_to_remove)
        {
            List<CustomFileItem> sorted = new List<CustomFileItem>();
            foreach (object o in items_to_remove)
            {
                CustomFileItem item = o as CustomFileItem;
                if (item != null)
                    sorted.Add(item);
            }

            sorted.Sort((CustomFileItem a, CustomFileItem b) => { return a.Sequence.CompareTo(b.Sequence); });

            ObservableCollection<CustomFileItem> new_list = new ObservableCollection<CustomFileItem>();
            int j = 0;
            foreach (CustomFileItem item in list)
            {
                // The index skips selected entries whose Sequence is below the current item's. For
                // example, with selected {3,7}, item 5 moves the index to 7, and item 5 is kept
                // because 5 < 7.
                while (j<sorted.Count && item.Sequence > sorted[j].Sequence)
                    j++;
                // An item is kept when it matches no selected entry, or when it is not pending,
                // because collected items cannot be removed.
                if (j >= sorted.Count
                    || item.Sequence < sorted[j].Sequence
                    || !item.IsPending)
                    new_list.Add(item);
            }
            return new_list;
        }


        /// <summary>
        /// Resolves the canonical path with SystemView.First and falls back to the raw name on any
        /// exception. The returned UID is not stored, so uid stays 0 and the duplicate check
        /// compares paths. Returns false when the file is executable.
        /// </summary>
        private bool AddFileFromBrowse(string filename, List<CustomFileItem> items)
        {
            string canonical_path = filename;
            long uid = 0;
            bool executable = false;

            try
            {
                CollectFileInfo(filename, SystemView.First, out canonical_path, out executable);
            }
            catch
            {
                canonical_path = filename;
            }

            if (!IsFileInList(canonical_path, uid))
                items.Add(new CustomFileItem(canonical_path, uid));

            return !executable;
        }

        /// <summary>
        /// Paths containing '*', '?' or '%' are kept as typed. Other paths are resolved with
        /// SystemView.Scanner to obtain a UID and canonical path. A duplicate with the same
        /// subfolder flag leaves item null. Returns false for executables.
        /// </summary>
        private bool AddFileFromPath(string filename, bool subfolders, out CustomFileItem item)
        {
            long uid = 0;
            string canonical_path = filename;
            bool executable = false;
            item = null;

            // don't expand path if it has wildcards
            //
            if (!filename.Contains("*") && !filename.Contains("?") && !filename.Contains("%"))
            {
                try
                {
                    uid = CollectFileInfo(filename, SystemView.Scanner, out canonical_path, out executable);
                }
                catch
                {
                    canonical_path = filename;
                }
            }

            if (!IsFileInList(canonical_path, uid, subfolders))
                item = new CustomFileItem(canonical_path, uid) { IncludeSubfolders = subfolders };

            return !executable;
        }


        /// <summary>
        /// Collects the file into the database and returns its UID, or 0 when nothing was
        /// collected. The canonical path and executable flag change only when the UID resolves to a
        /// record. Exceptions reach the callers, which fall back to the raw name.
        /// </summary>
        private long CollectFileInfo(string filename, SystemView view, out string canonical_path, out bool executable)
        {
            canonical_path = filename;
            executable = false;
            IFileInfo file;
            long uid;

            using (Db db = App.Current.Sdb.OpenDb())
            {
                uid = FileInfoCollector.CollectFileInfo(db, filename, view);
                if (uid != 0)
                {
                    file = FileInfo.Lookup(db, uid);
                    if (file != null)
                    {
                        canonical_path = file.NativePath;
                        // A file counts as executable only if it exists and has an executable file
                        // type.
                        if (file.Exists && file.ExeFileType != ExecutableFileType.NotExecutable)
                            executable = true;
                    }
                }

                return uid;
            }
        }

        /// <summary>
        /// Items with a known UID are matched by UID; otherwise the paths are compared
        /// case-insensitively. A match also requires the same subfolder flag, so the same path with
        /// and without subfolders gives two separate items.
        /// </summary>
        private bool IsFileInList(string path, long uid, bool subfolders = false)
        {
            foreach (CustomFileItem item in Files)
            {
                if (uid == 0 )
                {
                    //path comparison is not case-sensitive
                    if (path.Equals(item.FilePath, StringComparison.InvariantCultureIgnoreCase)
                        && item.IncludeSubfolders == subfolders)
                        return true;
                }
                else
                {
                    if (item.FileUid == uid
                        && item.IncludeSubfolders == subfolders )
                        return true;
                }
            }
            return false;
        }
    }
}
