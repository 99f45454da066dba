/*
 * Main LP view model. Its Created handler builds the shared SmrScanLP, the default settings and
 * the two home buttons, and both buttons get this view model and the same scan object. Exit hands
 * off to the owning LPAUiViewModel, and a silent run clicks the first button and then closes.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    [Language.Localize]
    public class LPAMainViewModel : SMRUiMainViewModel, ISMRUi
	{
        #region Variable

        private SmrScanLP                                          _SmrScanLP;

        #endregion

        #region Property

        internal LpSettings LpSettings { get; set; }
        internal SmrSetting SmrProxySettings { get; set; }
        internal LPAUiViewModel LPAUiViewModel { get; private set; }

        #endregion
       
        public LPAMainViewModel(LPAUiViewModel lPAUiViewModel)
        {
            Title = "LPATitleA1_LT";
            Title1 = string.Empty;

            LPAUiViewModel = lPAUiViewModel;

            // The scan object, settings and buttons are only built when Created fires, so they are
            // null right after construction.
            Created += new ViewModelEventHandler(LPAMainViewModel_Created);
        }

        void LPAMainViewModel_Created(object sender, object eventArgs)
        {
            _SmrScanLP = new SmrScanLP();
            LpSettings = new LpSettings();
            LpSettings.ScanLP.IsSelected = true;

            SmrProxySettings = new SmrSetting();

            ButtonList = new ObservableCollection<SMRHomePageButton>();
            // Order matters: RunningSilent clicks index 0, which must stay the scan button.
            ButtonList.Add(new LPAButScan       (this, _SmrScanLP));
            ButtonList.Add(new LPAButSetting    (this, _SmrScanLP));

            OnPropertyChanged("ButtonList");
        }

        public override void Exit()
        {
            LPAUiViewModel.Exit();
        }

        public override void RunningSilent(object sender, object eventArgs)
        {
            ButtonList[0].Clicked();

            // Close runs only after Clicked returns, that is, after the silent scan and its result
            // handling.
            Close(this);
        }
    }
}
