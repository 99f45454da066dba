/*
 * Home page button that opens the eraser settings panel. It keeps a reference to the scan button
 * so that, when the panel closes, the scan button's checkbox binding is refreshed to reflect any
 * change to the scan type.
 */
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win.SMR;

namespace Alvovio.Diag.Ui.Net3
{
    public class SPEButSetting : SMRHomePageButton
    {
        /// <summary>
        /// Set once in the constructor; the main view model passes in the same scan button that it
        /// adds to its button list.
        /// </summary>
        internal SPEButScan SPEButScan
        {
            get;
            private set;
        }

        public override bool HasCheckBox
        {
            get { return false; }
        }

        public override bool IsCheckBoxChecked
        { get; set; }

        public override string ImageSource
        {
            get { return "/CalsaNo;component/Images/Setting.jpg"; }
        }

        public SPEButSetting(ViewModel viewModel, SmrScanSPE smrScanSPE, SPEButScan sPEButScan) : base(viewModel, smrScanSPE)
        {
            this.SPEButScan = sPEButScan;
            CheckBoxText1 = string.Empty;
            CheckBoxText2 = string.Empty;
            Info = "SPESettingInfo_LT";
            Title = "SPESettingTitle_LT";

            SetInitialTranslation();
        }

        /// <summary>
        /// CloseButton is passed as the panel's close callback.
        /// </summary>
        public override void Clicked()
        {
            (ViewModel as SPEMainViewModel).SPEUiViewModel.DisplayPanel(new SPESettingsViewModel(this).Control as UIElement, CloseButton);
        }

        public override void CloseButton()
        {
            (ViewModel as SPEMainViewModel).SPEUiViewModel.DisplayHome();

            // Update checkbox UI in case scan type has changed
            this.SPEButScan.UpdateCheckboxUI();
        }
    }
}
