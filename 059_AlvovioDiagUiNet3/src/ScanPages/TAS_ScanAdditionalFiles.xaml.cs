/*
 * Lets the user add extra scan targets: installed programs, and a list of custom files and
 * folders. Init copies ThreatScanSettings.Current into the view model, and CustomItems holds the
 * custom list in an ObservableCollection that the page binds to. Items are added through a path
 * dialog, edited by double-clicking and removed from the current selection; items already marked
 * Scanned can be neither edited nor removed. SaveConfig writes the program-files state only when
 * it is editable, and it always replaces the stored custom list with the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	///----------------------------------------------------------------------
	/// <summary>
	/// 	Interaction logic for TAS_ScanAdditionalFiles.xaml
	/// </summary>
	///----------------------------------------------------------------------
	public partial class TAS_ScanAdditionalFiles : System.Windows.Controls.UserControl
	{
		//----------------------------------------------------------------------
		public TAS_ScanAdditionalFiles()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
            this.DataContext = this.ViewModel = new TAS_ScanAdditionalFilesVM(this);
		}

		//----------------------------------------------------------------------
        internal TAS_ScanAdditionalFilesVM ViewModel
        {
			get;
			private set;
		}

		#region EventHandlers
		private void CustomFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Forwards the event so the enabled state of the remove button is queried again.
			if (this.ViewModel != null) this.ViewModel.OnSelectionChanged(e);
		}

		private void CustomFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (this.ViewModel != null)
			{
				// OriginalSource is the element that was hit, and its DataContext is the list item
				// under the pointer; OriginalSource must be a FrameworkElement here.
				object source = (e.OriginalSource as FrameworkElement).DataContext;
				if (source != null) this.ViewModel.OnCustomItemDoubleClicked(source);
			}
		}

		#endregion
	}

	internal class TAS_ScanAdditionalFilesVM : UserControlViewModel<TAS_ScanAdditionalFiles>
	{
		//----------------------------------------------------------------------
        internal TAS_ScanAdditionalFilesVM(TAS_ScanAdditionalFiles control) :
			base(control)
		{
            this.Init();
		}

		//----------------------------------------------------------------------
		public bool ScanInstalledPrograms {
			get;
			set;
		}

		//----------------------------------------------------------------------
		public bool EnableScanInstalledPrograms {
			get;
			set;
		}

		//----------------------------------------------------------------------
		public bool ScanCustomFiles {
			get;
			set;
		}

		//----------------------------------------------------------------------
		public bool EnableScanCustomFiles {
			get;
			set;
		}

		//----------------------------------------------------------------------
        public ObservableCollection<ThreatScanSettings.CustomItem> CustomItems {
			get;
			set;
		}

		#region Commands
		//----------------------------------------------------------------------
        /// <summary>
        /// Command to add a custom item
        /// </summary>
        ///----------------------------------------------------------------------
        public ICommand AddFileCmd
        {
            get
            {
                return new RelayCommand(AddFile);
            }
        }
        /// <summary>
        /// Method to add a custom item
        /// </summary>
        ///----------------------------------------------------------------------
        private void AddFile(object o)
        {
            // The command parameter chooses the mode: the string "Folder" adds a directory, and
            // anything else, null included, adds a file.
            bool isFolder = "Folder".Equals(o);
            var dlg = new CustomFilesPathDlgVM(isFolder, true);
            // ShowDialog returns bool?; a null result is handled like a cancel.
            if (dlg.ShowDialog() ?? false)
            {
                ThreatScanSettings.CustomItem newItem = new ThreatScanSettings.CustomItem();
                newItem.NativePath = dlg.Path;
                newItem.IncludeSubfolders = dlg.IncludeSubfolders;
                newItem.Type = isFolder ? ThreatScanSettings.CustomItem.ItemType.Directory : ThreatScanSettings.CustomItem.ItemType.File;
                // A wildcard path or included subfolders means many items. For example, a folder
                // with subfolders gets MultiDirectory.png, while a plain file path gets
                // TextFile.png.
                if (isFolder)
                {
                    if (dlg.PathHasWildcards || dlg.IncludeSubfolders)
                    {
                        newItem.IconPath = "/SharedUi3;component/Images/MultiDirectory.png";
                    }
                    else
                    {
                        newItem.IconPath = "/SharedUi3;component/Images/Directory.png";
                    }
                }
                else
                {
                    if (dlg.PathHasWildcards || dlg.IncludeSubfolders)
                    {
                        newItem.IconPath = "/SharedUi3;component/Images/MultiTextFile.png";
                    }
                    else
                    {
                        newItem.IconPath = "/SharedUi3;component/Images/TextFile.png";
                    }
                }
                this.CustomItems.Add(newItem);
            }
        }

		//----------------------------------------------------------------------
        internal void OnCustomItemDoubleClicked(object item)
		{
            ThreatScanSettings.CustomItem newItem = item as ThreatScanSettings.CustomItem;
            if (newItem != null)
            {
                // Scanned items are read-only, so the user gets a message instead of the editor.
                if (newItem.Scanned)
                {
                    LtMessageBox.Show("ScannedItemDoubleClicked_LT");
                }
                else
                {
                    // Make a dialog editable based on the item that was selected
                    bool isFolder = newItem.Type == ThreatScanSettings.CustomItem.ItemType.Directory;
                    var dlg = new CustomFilesPathDlgVM(isFolder, true);

                    // Set the values using the values from the item that was selected
                    dlg.Path = newItem.NativePath;
                    dlg.IncludeSubfolders = newItem.IncludeSubfolders;
                    dlg.AddStr = "Ok_LT"; // This changes the string from "Add" to "Ok"

                    // Display the dialog
                    if (dlg.ShowDialog() ?? false)
                    {
                        // Update the item that has been selected
                        newItem.NativePath = dlg.Path;
                        newItem.IncludeSubfolders = dlg.IncludeSubfolders;

                        // Once the item has been dealt with Icons will need to be updated accordingly
                        if (isFolder)
                        {
                            if (dlg.PathHasWildcards || dlg.IncludeSubfolders)
                            {
                                newItem.IconPath = "/SharedUi3;component/Images/MultiDirectory.png";
                            }
                            else
                            {
                                newItem.IconPath = "/SharedUi3;component/Images/Directory.png";
                            }
                        }
                        else
                        {
                            if (dlg.PathHasWildcards || dlg.IncludeSubfolders)
                            {
                                newItem.IconPath = "/SharedUi3;component/Images/MultiTextFile.png";
                            }
                            else
                            {
                                newItem.IconPath = "/SharedUi3;component/Images/TextFile.png";
                            }
                        }

                        // Update the CustomItems collection by making a call to OnPropertyChanged so that it can be
                        // updated & then Refresh the CustomFiles list box so that the new data is displayed
                        OnPropertyChanged("CustomItems");
                        this.View.CustomFiles.Items.Refresh();
                    }
                }
            }
		}

		//----------------------------------------------------------------------
		public ICommand RemoveItemsCmd
		{
			get
			{
				return new RelayCommand(RemoveItems);
			}
		}

		//----------------------------------------------------------------------
		private void RemoveItems(object selected)
		{
			try
			{
				// The selection is copied first because removing items from CustomItems also
				// changes the bound selection being enumerated. A null parameter throws, and the
				// error is passed to ReportToAlvovio.
				List<object> itemsToRemove = new List<object>((IEnumerable<object>)selected);

                ThreatScanSettings.CustomItem item;
				foreach (object o in itemsToRemove)
				{
					item = o as ThreatScanSettings.CustomItem;
					// Scanned items are skipped without notice, so a mixed selection removes only
					// the unscanned ones.
					if (item != null && !item.Scanned)
						this.CustomItems.Remove(item);
				}
			}
			catch (Exception ex)
			{
				ex.ReportToAlvovio();
			}
		}

		//----------------------------------------------------------------------
		internal void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			OnPropertyChanged("EnableRemoveCustomItems");
		}

		//----------------------------------------------------------------------
		public bool EnableRemoveCustomItems {
			get {
                // Returns true at the first unscanned selected item, and an empty selection gives
                // false. Every selected item is expected to be a CustomItem.
                foreach (object o in this.View.CustomFiles.SelectedItems)
				{
                    ThreatScanSettings.CustomItem item = o as ThreatScanSettings.CustomItem;
					if (!item.Scanned)
						return true;
				}
				return false;
			}
		}
		#endregion

		#region Logic

		//----------------------------------------------------------------------
		internal bool IsOptionSelected {
            // A checked custom-files box with an empty list still counts as selected here, even
            // though SaveConfig stores it as off.
            get { return (this.ScanInstalledPrograms || this.ScanCustomFiles); }
		}
		#endregion
		//----------------------------------------------------------------------
		private void Init()
		{
            // With no current settings the flags stay false and CustomItems is left unset.
            ThreatScanSettings settings = ThreatScanSettings.Current;
			if (settings != null)
			{
				// Program files
				ScanInstalledPrograms = settings.ScanProgramFiles != ThreatScanSettings.State.Off;
				this.EnableScanInstalledPrograms = settings.ScanProgramFiles != ThreatScanSettings.State.Required;

				// Custom Files
				ScanCustomFiles = settings.ScanCustomFiles;
				this.EnableScanCustomFiles = !settings.CustomFiles.TrueForAny(item => item.Scanned == true);	// Disables Checkbox if any item is scanned
                this.CustomItems = new ObservableCollection<ThreatScanSettings.CustomItem>(settings.CustomFiles);
            }
		}
		//----------------------------------------------------------------------
		internal void SaveConfig()
		{
			// When the checkbox is locked, program files keep their stored state, Required
			// included.
			if (this.EnableScanInstalledPrograms)
                ThreatScanSettings.Current.ScanProgramFiles = (ScanInstalledPrograms) ? ThreatScanSettings.State.On : ThreatScanSettings.State.Off;

            // Custom scanning is stored as on only when custom files are checked and at least one
            // item is listed; the listed items are always stored.
            {
                // For example, checked with zero items stores false, and unchecked with three
                // items also stores false but still keeps the three items.
                ThreatScanSettings.Current.ScanCustomFiles = this.ScanCustomFiles && this.CustomItems.Count > 0;

                // A new list is stored, so later adds or removes in CustomItems do not reach the
                // saved list.
                ThreatScanSettings.Current.CustomFiles = new List<ThreatScanSettings.CustomItem>(this.CustomItems);
            }
		}
	}
}
