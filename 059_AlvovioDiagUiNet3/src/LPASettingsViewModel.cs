/*
 * Backs the load-point scan settings dialog. The constructor stores the result of Clone() on the
 * passed settings and fills AdditionalList from that instance's ScanMoreList. The three scan
 * toggles read and write the stored instance. AddFile and AddDirectory append only to
 * AdditionalList, while RemoveSelected drops matching entries from both AdditionalList and
 * LpSettings.ScanMoreList. OK and Cancel reach listeners through the ClickedOk and ClickedCancel
 * events, and the Remove button follows the list box selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework.Win;
using System.Collections.ObjectModel;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class LPASettingsViewModel : UserControlViewModel<LPASettings>
    {
        public LpSettings LpSettings { get; private set; }
        public ObservableCollection<ScanMore> AdditionalList { get; set; }

        public event EventHandler ClickedOk;
        public event EventHandler ClickedCancel;

        #region NotifyProps

        /// <summary>
        /// Writes straight to the stored settings and raises only IsOkEnabled, because the OK state
        /// depends on this flag.
        /// </summary>
        public bool IsScanLP
        {
            get { return LpSettings.ScanLP.IsSelected; }
            set
            {
                LpSettings.ScanLP.IsSelected = value;
                OnPropertyChanged("IsOkEnabled");
            }
        }

        public bool IsScanProgramFiles
        {
            get { return LpSettings.ScanProgramFiles.IsSelected; }
            set
            {
                LpSettings.ScanProgramFiles.IsSelected = value;
                OnPropertyChanged("IsOkEnabled");
            }
        }
        
        private bool _IsRemoveButtonEnabled;
        public bool IsRemoveButtonEnabled
        {
            get { return _IsRemoveButtonEnabled; }
            set
            {
                _IsRemoveButtonEnabled = value;
                OnPropertyChanged("IsRemoveButtonEnabled");
            }
        }

        /// <summary>
        /// Unlike the other two toggles, this setter also raises its own change notification.
        /// </summary>
        public bool IsScanOthers
        {
            get { return LpSettings.ScanAdditional.IsSelected; }
            set
            {
                LpSettings.ScanAdditional.IsSelected = value;
                OnPropertyChanged("IsScanOthers");
                OnPropertyChanged("IsOkEnabled");
            }
        }

        /// <summary>
        /// OK is disabled only when all three scan options are cleared; for example, LP off,
        /// program files off and additional on still yields true.
        /// </summary>
        public bool IsOkEnabled
        {
            get
            {
                if (LpSettings.ScanAdditional.IsSelected == false &&
                    LpSettings.ScanLP.IsSelected == false &&
                    LpSettings.ScanProgramFiles.IsSelected == false)
                    return false;
                return true;
            }
        }

        #endregion

        #region LtTags

        public LtString LpaScanSettingsStr { get; set; }
        public LtString LpaScanProcessCommonDirStr { get; set; }
        public LtString LpaScanProgramDirStr { get; set; }
        public LtString LpaScanAdditionalDirStr { get; set; }
        public LtString AddFileStr { get; set; }
        public LtString AddDirStr { get; set; }
        public LtString RemoveStr { get; set; }
        public LtString ProxySettingsStr { get; set; }
        public LtString OkStr { get; set; }
        public LtString CancelStr { get; set; }

        #endregion

        public LPASettingsViewModel(LpSettings lPASettingsModel)
        {
            LpaScanSettingsStr = "LpaScanSettings_LT";
            LpaScanProcessCommonDirStr = "LpaScanProcessCommonDir_LT";
            LpaScanProgramDirStr = "LpaScanProgramDir_LT";
            LpaScanAdditionalDirStr = "LpaScanAdditionalDir_LT";
            AddFileStr = "AddFile_LT";
            AddDirStr = "AddDir_LT";
            RemoveStr = "Remove_LT";
            ProxySettingsStr = "ProxySettings_LT";
            OkStr = "Ok_LT";
            CancelStr = "Cancel_LT";

            // The "as" cast yields null if Clone() returns another type, and every toggle getter
            // would then throw on first access.
            LpSettings = lPASettingsModel.Clone() as LpSettings;
            // AdditionalList is a separate collection that starts with the same entries, so later
            // Add and RemoveAt calls on one list leave the other unchanged.
            AdditionalList = new ObservableCollection<ScanMore>(LpSettings.ScanMoreList);
        }

        internal void AddFile()
        {
            AddFileViewModel dialog = new AddFileViewModel(false);
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog (false or null)
            // adds nothing.
            if (dialog.ShowDialog() == true)
            {
                AdditionalList.Add(new ScanMore(ScanMore.ScanMoreType.File, dialog.Destination));
                OnPropertyChanged("AdditionalList");
            }
        }

        internal void AddDirectory()
        {
            AddFileViewModel dialog = new AddFileViewModel(true);
            if (dialog.ShowDialog() == true)
            {
                AdditionalList.Add(new ScanMore(ScanMore.ScanMoreType.Directory, dialog.Destination));
                OnPropertyChanged("AdditionalList");
            }
        }

        internal void OnClickedOk()
        {
            if (ClickedOk != null)
                ClickedOk(this, null);
        }

        internal void OnClickedCancel()
        {
            if (ClickedCancel != null)
                ClickedCancel(this, null);
        }

        internal void RemoveSelected()
        {
            // Indices are keyed by their own value, so a path matched by several selected items is
            // stored once, and the indices come out in ascending order.
            System.Collections.SortedList selectedIndicies = new System.Collections.SortedList();

            foreach (ScanMore scan in (this.Control as LPASettings).AdditionalListBox.SelectedItems)
            {
                int selectedIndex = FindSelected(scan, this.AdditionalList as IList<ScanMore>);
                if (selectedIndex != -1)
                    selectedIndicies[selectedIndex] = selectedIndex;

                // The settings list is searched and trimmed at once; each lookup is by path, so
                // earlier removals cannot shift the index found here.
                selectedIndex = FindSelected(scan, this.LpSettings.ScanMoreList as IList<ScanMore>);
                if (selectedIndex != -1)
                {
                    this.LpSettings.ScanMoreList.RemoveAt(selectedIndex);
                }
            }

            if (selectedIndicies.Count > 0)
            {
                // Removing from the highest index down keeps the smaller indices valid. With
                // indices 1 and 3, removing 1 first would move the item at 3 to 2, so 3 goes
                // first.
                for (int i = selectedIndicies.Count - 1; i > -1; --i)
                {
                    this.AdditionalList.RemoveAt((int)selectedIndicies.GetByIndex(i));
                }

                OnPropertyChanged("AdditionalList");
            }
        }

        /// <summary>
        /// Linear search that compares Path values with Equals. It returns the index of the first
        /// entry with an equal path, or -1 when none matches, and it throws if the searched item's
        /// Path is null.
        /// </summary>
        private int FindSelected(ScanMore scan, IList<ScanMore> list)
        {
            int i = 0;
            foreach (ScanMore item in list)
            {
                if (scan.Path.Equals(item.Path))
                    return i;
                i++;
            }
            return -1;
        }

        internal void AdditionalListBox_SelectionChanged()
        {
            // Remove is enabled whenever at least one item is selected in the list box.
            IsRemoveButtonEnabled = ((this.Control as LPASettings).AdditionalListBox.SelectedItems.Count > 0);
        }
    }
}
