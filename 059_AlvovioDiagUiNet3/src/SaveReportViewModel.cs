/*
 * Drives the save-report page. It supplies translated labels, a five-field customer details list
 * prefilled from the database, a destination folder and file name, and handlers for the Save,
 * Upload, Browse and Open Location buttons. The folder and file name are reset each time the view
 * loads, and Save writes a folder the user changed back as the default. Before running, Save and
 * Upload both check that scans other than self-help ones have run, and they may send the user back
 * to collect data instead. After either dialog closes, IsSaved is read from the session's dirty
 * flag.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.UI;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    class SaveReportViewModel : NotifyPropertyChanged
    {
        internal bool IsSaved { get; set; }

        /// <summary>
        /// Holds the folder in place when the view loaded. Save compares against it so the stored
        /// default is rewritten only when the user picked another folder.
        /// </summary>
        string DefaultDestFolder;
        string _DestFolder;
        public string File { get; private set; }
        public LtString CustInfoStr { get; set; }
        public LtString FileInfoStr { get; set; }
        public LtString SaveFileStr { get; set; }
        public LtString SaveFolderStr { get; set; }
        public LtString BrowseFolderStr { get; set; }
        public LtString OpenFileLocStr { get; set; }
        public LtString SaveStr { get; set; }
        public LtString SaveSendStr { get; set; }
        public LtString OpenUpdateStr { get; set; }
        public LtString NameStr { get; set; }
        public LtString CantOpenStr { get; set; }
        public LtString FolderDoesNotExistStr { get; set; }

        /// <summary>
        /// Holds the label of the upload button, chosen between two texts by IsAutoSupportEnabled.
        /// It is raised again whenever the shared UI settings change.
        /// </summary>
        [DependsOn("SaveSendStr", "OpenUpdateStr")]
        [NonLocalize]
        public LtString UploadButtonStr
        {
            get
            {
                if (IsAutoSupportEnabled())
                    return OpenUpdateStr;
                else
                    return SaveSendStr;
            }
        }

        /// <summary>
        /// Off unless the Selsarex brand is displayed. The EnableSfdc value "1" forces it on and
        /// "0" forces it off; any other value is read as a minimum version.
        /// </summary>
        bool IsAutoSupportEnabled()
        {
            if(!UiProperties.Current.IsUiProductDisplayed(ProductBrand.Selsarex))
                return false;

            using (var db = App.Current.Sdb.OpenDb())
            {
                var enableSfdc = DbVar.Get<string>(db, "EnableSfdc", "1");

                // With no stored value, the default "1" applies, so the button offers to open or
                // update a support case.
                switch (enableSfdc)
                {
                    case "1":
                        return true;
                    case "0":
                        return false;
                }

                SdVersion nv3StartCaseVersion = new SdVersion(SdVersion.Type.Ppm, App.Current.Version);

                // Any other value is parsed as a version. The feature is on when the running app's
                // version is equal to or later than it, so a stored version newer than the app
                // turns it off.
                return (nv3StartCaseVersion.CompareTo(new SdVersion(SdVersion.Type.Ppm, enableSfdc)) != SdVersion.Result.Less);
            }
        }

        public string DestFolder
        {
            get
            {
                return _DestFolder;
            }
            set
            {
                _DestFolder = value;
                OnPropertyChanged("DestFolder");
            }
        }

        [Localize]
        public ObservableCollection<CustInfo> CustInfoList { get; set; }

        internal SaveReportViewModel()
        {
            Init();
        }

        /// <summary>
        /// The view's own view model: it becomes the view's DataContext, and the folder and file
        /// name are taken each time the view shows.
        /// </summary>
        internal SaveReportViewModel(SaveReport view) : this()
        {
            view.DataContext = this;
            view.Loaded += (sender, e) => SetDestFolderAndFile();
        }

        void Init()
        {
            CustInfoStr = "CustomerInformationOptional_LT";
            FileInfoStr = "FileInformation_LT";
            SaveFileStr = "SaveFile_LT";
            SaveFolderStr = "SaveFolder_LT";
            BrowseFolderStr = "BrowseFolder_LT";
            OpenFileLocStr = "OpenFileLoc_LT";
            SaveStr = "Save_LT";
            SaveSendStr = "SaveSend_LT";
            OpenUpdateStr = "OpenUpdateSupportCase_LT";
            CantOpenStr = "CantOpenFolder_LT";
            FolderDoesNotExistStr = "FolderDoesNotExist_LT";
            IsSaved = false;
            CustInfoList = new ObservableCollection<CustInfo>();
            CreateCustInfoList();
            // Every property change on the shared UI settings, not only the brand, re-raises
            // UploadButtonStr so the bound button fetches its text again.
            UiProperties.Current.PropertyChanged += new PropertyChangedEventHandler(UiBrandChanged);
        }

        void UiBrandChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("UploadButtonStr");
        }

        void CreateCustInfoList()
        {
            // Adds one entry for each of the five CustomerInfoType values that GetCustInfo maps
            // back into a CustomerInfo.
            CustInfoList.Add(new CustInfo("Name_LT", CustomerInfo.CustomerInfoType.Name));
            CustInfoList.Add(new CustInfo("Company_LT", CustomerInfo.CustomerInfoType.Company));
            CustInfoList.Add(new CustInfo("Case_LT", CustomerInfo.CustomerInfoType.Case));
            CustInfoList.Add(new CustInfo("Contact_LT", CustomerInfo.CustomerInfoType.Contact, 50));

            CustInfoList.Add(new CustInfo("Issue_LT", CustomerInfo.CustomerInfoType.Issue, 100));
            FillCustInfoList();

        }

        void FillCustInfoList()
        {
            try
            {
                using (var db = App.Current.Sdb.OpenDb())
                {
                    var custInfo = CustomerInfo.Lookup(db);
                    // With no stored record the fields stay blank. Any database failure is
                    // swallowed, so the page still opens with empty fields.
                    if (custInfo != null)
                    {
                        foreach (var custList in CustInfoList)
                            custList.Value = custInfo[custList.Type];
                    }
                }
                OnPropertyChanged("CustInfoList");
            }
            catch { }
        }

        void SetDestFolderAndFile()
        {
            // Both are set from the same stored default, so right after loading the folder counts
            // as unchanged.
            this.DestFolder = this.DefaultDestFolder = BrileRo.DefaultSaveFolder;
            this.File = App.Current.GetSaveFilename();
            OnPropertyChanged("File");
            OnPropertyChanged("CustInfoList");
        }

        internal static bool NonSelfHelpScansHaveRun()
        {
            // Returns true when ScanLPCompleted is set, or when the database counts at least one
            // scan that is not self-help. The flag is checked first, so the database is opened
            // only when needed.
            if (ThreatScanSettings.Current.ScanLPCompleted)
                return true;

            using (var db = App.Current.Sdb.OpenDb())
                return (SdProdScan.NonSelfHelpScans(db) > 0);
        }

        bool EnoughDataCollectedForSave()
        {
            if (NonSelfHelpScansHaveRun())
                return true;

            string action = LtMessageBox.Show(SdRptTbl.StatusType.Warn, "WarnIfOnlySelfHelpScans1_LT", "WarnIfOnlySelfHelpScans2_LT", new string[] { "CollectMoreData_LT", "SaveAnyway_LT" });
            // A null answer becomes an empty string. It and any unlisted answer fall through to
            // false, so nothing is saved.
            switch (action ?? "")
            {
                case "CollectMoreData_LT":
                    //Switch to the collect page...
                    AppUi3.Current.Navigate(AppUi.Button.Back.ToString(), "CollectDataForSupport");
                    return false;

                case "SaveAnyway_LT":
                    return true;
            }
            return false;
        }


        internal void ButtonSaveClicked()
        {
            if (EnoughDataCollectedForSave() == false)
                return;

            // The new default folder is stored before the save starts, so it is kept even if the
            // save later fails or is cancelled.
            if (DestFolder != DefaultDestFolder)
                BrileRo.DefaultSaveFolder = DestFolder;

            try
            {
                // The report is copied from the session's temp database file to DestFolder joined
                // with File. ShowDialog blocks until the Saving window closes.
                var saving = new SavingViewModel()
                {
                    SourceFile = App.Current.Sdb.FileNameInTemp,
                    DestFile = Path.Combine(DestFolder, File),
                    CustomerInfo = GetCustInfo()
                };

                saving.ShowDialog();

            }
            catch (ArgumentException)
            {
                // Path.Combine throws ArgumentException for a folder or file name containing
                // invalid path characters, and that case is reported as an invalid save location.
                LtMessageBox.Show("SaveToInvalidPath_LT", UiNames.ThisApp);
            }
            catch (Exception)
            {
                LtMessageBox.Show("NotifyFileUpload_LT", UiNames.ThisApp);
           }

            // Saved only when the save went through: the Saving window marks the session clean
            // only after a save that was neither cancelled nor failed.
            IsSaved = !App.Current.Sdb.IsDirty;
        }

        internal CustomerInfo GetCustInfo()
        {
            // Maps the list back into a CustomerInfo by type. If a type appeared twice the later
            // entry would win, and a field with no entry is left as the new CustomerInfo has it.
            var cust = new CustomerInfo();
            foreach (CustInfo cl in this.CustInfoList)
            {
                if (cl.Type == CustomerInfo.CustomerInfoType.Name)
                    cust.Name = cl.Value;
                else if (cl.Type == CustomerInfo.CustomerInfoType.Company)
                    cust.Company = cl.Value;
                else if (cl.Type == CustomerInfo.CustomerInfoType.Case)
                    cust.Case = cl.Value;
                else if (cl.Type == CustomerInfo.CustomerInfoType.Contact)
                    cust.Contact = cl.Value;
                else if (cl.Type == CustomerInfo.CustomerInfoType.Issue)
                    cust.Issue = cl.Value;
            }

            return cust;
        }

        /// <summary>
        /// Opens the support-case upload of the report, to be saved in the chosen folder under the
        /// file name, with the customer's details.
        /// </summary>
        internal void ButtonUploadClicked()
        {
            if (EnoughDataCollectedForSave() == false)
                return;

            // Unlike Save, this catches no exception, so a failure while building or showing the
            // upload window goes to the caller.
            new SfdcUploadWindowVM(Path.Combine(DestFolder, File), GetCustInfo()).ShowDialog();
            // As for Save: the upload page marks the session clean only once the report is written.
            IsSaved = !App.Current.Sdb.IsDirty;
        }

        internal void ButtonBrowseClicked()
        {
            string dir = SdFolderBrowserDialog.ShowDialog(null, DestFolder);
            // An empty or null result, as from a cancelled dialog, keeps the current folder.
            if (!string.IsNullOrEmpty(dir))
                DestFolder = dir;
        }

        /// <summary>
        /// Shows the saved report in the explorer, or the folder when the report is not there.
        /// </summary>
        internal void ButtonOpenFileLocationClicked()
        {
            // A missing folder is reported together with its path, and nothing is opened.
            if (!Directory.Exists(DestFolder))
            {
                LtMessageBox.Show(LtString.Format("{1}\n{2}", FolderDoesNotExistStr.Id, DestFolder), null);
                return;
            }
            string pathname = Path.Combine(DestFolder, File);
            try
            {
                // The report file is selected when it already exists in the folder; otherwise only
                // the folder is shown. Any failure to open is reported with the folder path.
                Framework.WinApi.FileSystem.ShowInExplorer(System.IO.File.Exists(pathname) ? pathname : DestFolder, SystemView.Details);
            }
            catch (Exception)
            {
                LtMessageBox.Show(LtString.Format("{1}\n{2}", CantOpenStr.Id, DestFolder), null);
            }
        }
    } // end of class SaveReportViewModel
}
