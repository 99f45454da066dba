/*
 * Home-page button that opens the LP settings panel and then keeps or drops its edits. Clicked
 * builds a fresh settings view model from the main view model's LpSettings, hooks its OK and
 * Cancel events, attaches a proxy view model to the panel's proxy control and shows the panel. OK
 * writes the edited settings and proxy back to the main view model and to the shared SmrScanLP.
 * Both paths end in CloseButton, which detaches the handlers and returns to the home panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Data.SqlClient;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    public class LPAButSetting : SMRHomePageButton
    {
        #region Variables

        /// <summary>
        /// Recreated on each Clicked; CloseButton reads it, so it must only run after Clicked has
        /// set it.
        /// </summary>
        private LPASettingsViewModel            _LPASettingsViewModel;
        private SMRUiProxyViewModel             _SmrUiProxyViewModel;
        
        #endregion

        #region Property

        public override bool HasCheckBox        { get { return false; } }
        public override bool IsCheckBoxChecked  { get; set; }
        public override string ImageSource      { get { return "/CalsaNo;component/Images/Setting.jpg"; } }

        #endregion

        public LPAButSetting(ViewModel viewModel, SmrScan smrScan) :
            base(viewModel, smrScan)
        {
            CheckBoxText1   = string.Empty; 
            CheckBoxText2   = string.Empty;

            Info            = "LPASettingInfo_LT";
            Title           = "LPASettingTitle_LT";

            SetInitialTranslation();
        }

        public override void Clicked()
        {
            _LPASettingsViewModel = new LPASettingsViewModel((ViewModel as LPAMainViewModel).LpSettings);
            _LPASettingsViewModel.ClickedCancel += new EventHandler(_LPASettingsViewModel_CancelButton);
            _LPASettingsViewModel.ClickedOk     += new EventHandler(_LPASettingsViewModel_OkButton);

            _SmrUiProxyViewModel = new SMRUiProxyViewModel((_LPASettingsViewModel.Control as LPASettings).SmrUiProxy);
            _SmrUiProxyViewModel.SetSMRSettings((ViewModel as LPAMainViewModel).SmrProxySettings.Proxy);

            (ViewModel as LPAMainViewModel).LPAUiViewModel.DisplayPanel(_LPASettingsViewModel.Control as UIElement, new SMRUiViewModel.CloseView(CloseButton));
        }

        void _LPASettingsViewModel_OkButton(object sender, EventArgs e)
        {
            // A new list is filled from AdditionalList, so ScanMoreList holds exactly the panel's
            // current entries and replaces what was there before.
            _LPASettingsViewModel.LpSettings.ScanMoreList = new List<ScanMore>();
            foreach (ScanMore scanMore in _LPASettingsViewModel.AdditionalList)
            {
                _LPASettingsViewModel.LpSettings.ScanMoreList.Add(scanMore);
            }
            (ViewModel as LPAMainViewModel).LpSettings = _LPASettingsViewModel.LpSettings;

            // Proxy edits are written into the main view model's proxy setting object.
            _SmrUiProxyViewModel.OkButton((ViewModel as LPAMainViewModel).SmrProxySettings.Proxy);

            (SmrScan as SmrScanLP).Settings = _LPASettingsViewModel.LpSettings;

            CloseButton();
        }

        void _LPASettingsViewModel_CancelButton(object sender, EventArgs e)
        {
            CloseButton();
        }

        public override void CloseButton()
        {
            // Removing newly created delegates works because delegate equality compares target and
            // method; afterwards the discarded settings view model no longer references this
            // button.
            _LPASettingsViewModel.ClickedCancel -= new EventHandler(_LPASettingsViewModel_CancelButton);
            _LPASettingsViewModel.ClickedOk     -= new EventHandler(_LPASettingsViewModel_OkButton);

            (ViewModel as LPAMainViewModel).LPAUiViewModel.DisplayHome();
        }
        
    }
}
