/*
 * Backs the save page, where the user picks a file name and folder for the collected report and
 * either saves it locally or uploads or sends it. IsConsumerMode follows the UiProperties display
 * mode and chooses which button set the page shows. InitFields loads the default name, the folder
 * and the customer info. Save copies the temp database through a SavingViewModel dialog. Upload
 * either returns to a preceding AttachToCaseVM page, asks a SaveOverlayVM to show its upload view,
 * or opens an SfdcUploadWindowVM dialog. After a finished save or upload, CloseSelf advances the
 * scan dialog or closes the overlay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Pings;
using Alvovio.Help.UI;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Smr;
using StatusType = Alvovio.Diag.Tables.SdRptTbl.StatusType;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	[Localize]
	public class SaveVM : ScanStepPageVM<Save>
	{
        /// <summary>
        /// Folder read in InitFields; Save compares against it so the default folder is written
        /// back only when the user picked another one.
        /// </summary>
        private string    _DefaultSaveDirectory;
		private ButtonItem[] _Buttons;
		/// <summary>
		/// The consumer set reuses the same Save button as _Buttons[0]; only the second button,
		/// labelled SaveSend_LT, differs.
		/// </summary>
		private ButtonItem[] _ButtonsConsumer;
        private bool      _IsConsumerMode;
        /// <summary>
        /// Starts visible; Hide and Show let the owning step, such as SaveStep, keep this page
        /// hidden behind the attach-to-case page.
        /// </summary>
        private bool      _IsVisible = true;
        private string     _FileName;
		private string     _SaveDirectory;
		private CustomerInfo _CustomerInfo;

        public SaveVM()
        {
			_Buttons = new ButtonItem[] { new ButtonItem() { Label = "Save_LT", Command = new RelayCommand((o) => Save()) },
											new ButtonItem() { Label = "OpenOrUpdateASupportCase_LT", 
																Command = new RelayCommand((o) => Upload()) } };
				_ButtonsConsumer = new ButtonItem[] { _Buttons[0] ,new ButtonItem() { Label = "SaveSend_LT", Command = new RelayCommand((o) => Upload()) } };
        }

        /// <summary>
        /// When this is a SaveOverlayVM and the page has no ScanDialog, uploading and closing go
        /// through the overlay instead of separate dialogs.
        /// </summary>
        public IOverlayViewModel Overlay { get; set; }

        public override bool IsVisible { get { return _IsVisible; } }
        public override void Hide() { _IsVisible = false; }
        public override void Show() { _IsVisible = true; }

        [DependsOn("IsConsumerMode")]
        public override IEnumerable<ButtonItem> AddButtons
        {
            get
            {
                if( IsConsumerMode)
                {
                    return _ButtonsConsumer;
                }
                else
                {
                    return _Buttons;
                }
            }
        }

        public override bool IsBackAllowed { get { return false; } }
        public override bool IsNextAllowed { get { return false; } }

        /// <summary>
        /// ScanDialog is null when the page is hosted in an overlay; otherwise RefreshUi is called
        /// so the dialog reads AddButtons again.
        /// </summary>
        public bool IsConsumerMode
        {
            get { return _IsConsumerMode; }
            set
            {
                _IsConsumerMode = value;
                OnPropertyChanged("IsConsumerMode");
                if (ScanDialog != null)
                    ScanDialog.RefreshUi();
            }
        }

        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; OnPropertyChanged("FileName"); }
        }

        public string SaveDirectory
        {
            get { return _SaveDirectory; }
            set { _SaveDirectory = value; OnPropertyChanged("SaveDirectory"); }
        }

		public CustomerInfo CustomerInfo { get { return _CustomerInfo; } }
        public bool ShowButtonsInPage { get; set; }

		/// <summary>
		/// Does nothing unless enough data is collected. A canceled saving dialog leaves the page
		/// open, while a finished one closes it.
		/// </summary>
		private void Save()
		{
			if (EnoughDataCollectedForSave())
			{
				// Save what the user already said to a default location rather than what they say here.
				if (SaveDirectory != _DefaultSaveDirectory)
					BrileRo.DefaultSaveFolder = SaveDirectory;

				try
				{
					var savingWnd = new SavingViewModel() { SourceFile = App.Current.Sdb.FileNameInTemp,
															DestFile = Path.Combine(SaveDirectory, FileName),
															CustomerInfo = CustomerInfo };
					savingWnd.ShowDialog();

					if (!savingWnd.WasCanceled)
						CloseSelf();
				}
				catch (ArgumentException)
				{
					LtMessageBox.Show("SaveToInvalidPath_LT", UiNames.ThisApp);
				}
				catch (Exception)
				{
					LtMessageBox.Show("NotifyFileUpload_LT", UiNames.ThisApp);
				}
			}
		}

		/// <summary>
		/// The database is opened only when the ScanLPCompleted flag is false.
		/// </summary>
		internal static bool NonSelfHelpScansHaveRun()
		{
			// ThreatScanSettings.Current.ScanLPCompleted is set to true if the user has run an LP Scan on either the current release/session or any previous release/session.
			// The second check only looks at scan data in the current session.
			if (ThreatScanSettings.Current.ScanLPCompleted)
				return true;

			using (Db db = App.Current.Sdb.OpenDb())
				return SdProdScan.NonSelfHelpScans(db) > 0;
		}

		/// <summary>
		/// Inside a scan dialog this returns true right away. Otherwise it warns when only
		/// self-help scans have run: "CollectMoreData_LT" queues a data-collection overlay and
		/// returns false, "SaveAnyway_LT" returns true, and any other answer returns false.
		/// </summary>
		private bool EnoughDataCollectedForSave()
		{
            #region Net3
            if (ScanDialog != null)
            return true;
            #endregion
			if (NonSelfHelpScansHaveRun())
				return true;

			var result = LtMessageBox.Show(StatusType.Warning, "WarnIfOnlySelfHelpScans1_LT", "WarnIfOnlySelfHelpScans2_LT", "CollectMoreData_LT", "SaveAnyway_LT");
            switch (result)
            {
                case "CollectMoreData_LT":
                    AppUi3.Current.QueueOverlay(new ScanOverlayVM(ScanOverlayVM.Mode.DataCollection), false);
                    return false;

                case "SaveAnyway_LT":
                    return true;
            }
            return false;
		}

        public string UploadButtonName
        {
            get { return _UploadButtonName; }
            set
            {
                _UploadButtonName = value;
                OnPropertyChanged("UploadButtonName");
            }
        }
        string _UploadButtonName = "OpenOrUpdateASupportCase_LT";


        /// <summary>
        /// Reloads the name, folder and customer info, then starts an upload at once unless the
        /// page is in consumer mode.
        /// </summary>
        internal void UpdateCase()
        {
            InitFields();
            if (!IsConsumerMode)
            {
                Upload();
            }
        }
        /// <summary>
        /// When the page before this one is an AttachToCaseVM, the user is sent back to it instead
        /// of uploading from here.
        /// </summary>
        private void Upload()
		{
            if (ScanDialog != null && ScanDialog.PreviousVisiblePage is AttachToCaseVM)
            {
                ScanDialog.MovePrevious();
                return;
            }

			if (EnoughDataCollectedForSave())
			{
                var overlay = Overlay as SaveOverlayVM;
                if( overlay != null )
                {
                    // The current customer info is written to the database before the overlay is
                    // asked to show its upload view.
                    using (var db = App.Current.Sdb.OpenDb())
                    {
                        CustomerInfo.Write(db);
                    }
                    overlay.ShowSfdcUpload();
                }
                else
                {
                    // Customer info is read again after the dialog whatever the result, and the
                    // page closes only when ShowDialog returned true rather than false or null.
                    string saveTo = Path.Combine(SaveDirectory, FileName);
                    var vm = new SfdcUploadWindowVM(saveTo, CustomerInfo);
                    var result = vm.ShowDialog();
                    LoadCustomerInfo();
                    if (result == true)
                        CloseSelf();
                }
			}
		}

        public ICommand BrowseCmd
        {
            get
            {
                // An empty or null result from the folder dialog keeps the current folder.
                return new RelayCommand(o =>
                {
                    string dir = SdFolderBrowserDialog.ShowDialog(null, SaveDirectory);
                    if (!string.IsNullOrEmpty(dir))
                        SaveDirectory = dir;
                });
            }
        }

        public ICommand LocateCmd
        {
            get
            {
                // Selects the saved file in Explorer when it exists; otherwise it opens the
                // folder. A missing folder is reported together with its path.
                return new RelayCommand(o =>
                {
                    if (Directory.Exists(SaveDirectory))
                    {
                        string pathname = Path.Combine(SaveDirectory, FileName);
                        if (File.Exists(pathname) && Locate(pathname))
                            return;
                        Locate(SaveDirectory);
                    }
                    else
                    {
                        LtMessageBox.Show(LtString.Format("{1}\n{2}", "FolderDoesNotExist_LT", SaveDirectory), null);
                    }
                });
            }
        }

        /// <summary>
        /// A failure to open Explorer is shown in a message box and still returns true; false comes
        /// only when that handling throws as well.
        /// </summary>
        private bool Locate(string location)
        {
            try
            {
                try
                {
                    Framework.WinApi.FileSystem.ShowInExplorer(location, SystemView.Details);
                }
                catch (Exception)
                {
                    LtMessageBox.Show(LtString.Format("{1}\n{2}", "CantOpenFolder_LT", SaveDirectory), null);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override void OnLoaded()
        {
            // UiModeChanged is called once by hand to set IsConsumerMode from the current mode
            // before the subscription starts. The handler ignores its arguments, so any
            // UiProperties change re-checks the mode.
            InitFields();
            UiModeChanged(this, null);
            UiProperties.Current.PropertyChanged += this.UiModeChanged;
        }

        private void InitFields()
        {
            try
            {
                // Falls back to "Report.sdbz" if the application cannot supply a name.
                FileName = App.Current.GetSaveFilename();
            }
            catch (Exception)
            {
                FileName = "Report.sdbz";
            }
            // The folder and its default start equal, so an unchanged folder is not written back
            // by Save.
            SaveDirectory = _DefaultSaveDirectory = BrileRo.DefaultSaveFolder;

            LoadCustomerInfo();
            // Only the standard button set is relabelled; the consumer set already says
            // SaveSend_LT.
            if (AutoSupport.IsAutoSupportEnabled() == AutoSupport.Status.Disabled)
            {
                _Buttons[1].Label = "SaveSend_LT";
            }
        }

        protected override void OnUnloaded()
        {
            if (UiProperties.Current != null)
                UiProperties.Current.PropertyChanged -= this.UiModeChanged;
        }

        private void UiModeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (UiProperties.Current != null)
            {
                IsConsumerMode = (UiProperties.Current.UiProductDisplayMode == ProductBrand.Selsarex);
            }
        }

        /// <summary>
        /// Any failure is swallowed and keeps the previous customer info. The change notice is
        /// raised only after a successful lookup.
        /// </summary>
        private void LoadCustomerInfo()
        {
            try
            {
                using (var db = App.Current.Sdb.OpenDb())
                    _CustomerInfo = CustomerInfo.Lookup(db);
                OnPropertyChanged("CustomerInfo");
            }
            catch
            {
            }
        }
        /// <summary>
        /// A hosting scan dialog takes priority and is advanced. Otherwise a SaveOverlayVM overlay
        /// is closed, and with neither the method does nothing.
        /// </summary>
        private void CloseSelf()
        {
            #region Net3
            if (ScanDialog != null)
            {
                ScanDialog.MoveNext();
                return;
            }
            if (Overlay != null)
            {
                var vm = Overlay as SaveOverlayVM;
                if (vm != null)
                    vm.Close(this);

                return;
            }
            #endregion
        }
	}
}
