/*
 * Main view model for eraser mode. On Created it makes one scan object and shares it with the
 * scan, history and settings buttons, in that list order; the settings button also gets the scan
 * button. On Loaded after a reboot during a rootkit scan, it clears the reboot state, marks the
 * scan to use rootkit results and replays a scan-button click to show them.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class SPEMainViewModel : SMRUiMainViewModel, ISMRUi
    {
        private SmrScanSPE _SmrScanSPE;

        #region Data Binding Properties

        internal SPEButScan SPEButScan { get; set; }
        SPEButSetting SPEButSetting;
        internal SPEUiViewModel SPEUiViewModel { get; private set; }

        #endregion

        public SPEMainViewModel(SPEUiViewModel sPEUiViewModel)
        {
            Title = "SPETitleA1_LT";
            Title1 = "SPETitleA2_LT";
            this.SPEUiViewModel = sPEUiViewModel;
            Created += new ViewModelEventHandler(SPEMainViewModel_Created);
            Loaded += new ViewModelEventHandler(SPEMainViewModel_Loaded);
        }

        private void SPEMainViewModel_Created(object sender, object eventArgs)
        {
            _SmrScanSPE = new SmrScanSPE();
            // The list is replaced rather than filled, so a change notification is raised after
            // the buttons are added.
            ButtonList = new ObservableCollection<SMRHomePageButton>();
            SPEButScan = new SPEButScan(this, _SmrScanSPE);
            SPEButSetting = new SPEButSetting(this, _SmrScanSPE, SPEButScan);
            ButtonList.Add(SPEButScan);
            ButtonList.Add(new SPEButHistory(this, _SmrScanSPE));
            ButtonList.Add(SPEButSetting);
            OnPropertyChanged("ButtonList");
        }

        internal void DisplaySettings()
        {
            // Called by the scan button when no repository database is available and the user
            // chooses to open settings.
            SPEButSetting.Clicked();
        }

        private void SPEMainViewModel_Loaded(object sender, object eventArgs)
        {
            // Check for. "Ready to Start Scan" button badging after machine restart during RootKit scan
            if (AppUi.Current.RebootState == AppUi.RebootType.AfterRootKit)
            {
                AppUi.Current.ClearReboot();

                // Needed to set root kit report this run
                _SmrScanSPE.SmrSetting.UseRootKitResults = true;

                // Display the results
                SPEButScan.Clicked();
            }
        }

        public override void Exit()
        {
            SPEUiViewModel.Exit();
        }

        /// <summary>
        /// Silent mode clicks the first button, which is the scan button, and then closes this view
        /// model.
        /// </summary>
        public override void RunningSilent(object sender, object eventArgs)
        {
            ButtonList[0].Clicked();
            Close(this);
        }
    }
}
