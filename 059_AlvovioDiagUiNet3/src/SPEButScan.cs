/*
 * Home page button that runs an eraser scan and shows its results. Its checkbox maps to the scan's
 * rootkit option, which cannot be combined with scanning all user profiles or chosen user tokens,
 * so enabling it may ask the user to give those up. A click runs the scan through a modal scanning
 * dialog, or silently in silent mode, and then shows a results panel, a repository database prompt
 * or a no-results message. With the rootkit option on, the UI exits home with a full-scan result
 * instead. The display list keeps only programs that pass the item filters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win.SMR;
using LpaItemStatus = Alvovio.Diag.Tables.SmrLpFileTbl.StatusType;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class SPEButScan : SMRHomePageButton
    {
        public override bool HasCheckBox
        {
            get { return true; }
        }

        /// <summary>
        /// The getter reads the scan object directly, so the checkbox follows changes made
        /// elsewhere, such as in the settings panel.
        /// </summary>
        public override bool IsCheckBoxChecked
        {
            get
            {
                return SmrScan.IsScanRootKit;
            }
            set
            {
                if (value)
                {
                    // Turning the option on while all profiles or any user token is selected asks
                    // the user first: Yes clears both profile choices so only the rootkit scan
                    // remains, and No leaves the option off and keeps the profile choices.
                    if (SmrScan.ScanAllUserProfiles ||
                        SmrScan.UserTokens.Count > 0)
                    {
                        DialogResult result = LtMessageBox.Show("RootKitScanOpt_LT", MessageBoxButtons.YesNo);

                        if (result == DialogResult.Yes)
                        {
                            SmrScan.IsScanRootKit = true;
                            SmrScan.ScanAllUserProfiles = false;
                            SmrScan.UserTokens.Clear();
                        }
                        else
                        {
                            SmrScan.IsScanRootKit = false;
                        }
                    }
                    else
                    {
                        SmrScan.IsScanRootKit = value;
                    }
                }
                else
                {
                    SmrScan.IsScanRootKit = value;
                }

                // Needed to update user profile count
                OnPropertyChanged("IsCheckBoxChecked");
            }
        }

        public override string ImageSource
        {
            get { return "/CalsaNo;component/Images/Scan.jpg"; }
        }

        public override List<SmrItem> DisplayList
        {
            get { return CreateDisplayList(); }
        }

        public SPEButScan(ViewModel viewModel, SmrScanSPE _SmrScanSPE) : base(viewModel, _SmrScanSPE)
        {
            CheckBoxText1 = "SPEChkBox1_LT" + Environment.NewLine + "SPEChkBox2_LT";
            CheckBoxText2 = string.Empty;
            Info = "SPEInfo_LT";
            Title = "SPETitle_LT";

            SetInitialTranslation();
        }

        public override void Clicked()
        {
            if (IsScanOk())
            {
                SPEScan();
            }
        }

        private void SPEScan()
        {
            SMRUiScanningVM smrUiScanning = null;

            try
            {
                CreateSmr();

                // With the rootkit option on, no scan runs here and the UI exits home reporting
                // FullScan.
                if (SmrScan.IsScanRootKit == false)
                {
                    smrUiScanning = new SMRUiScanningVM(this);
                    if (App.Current.IsSilentMode)
                    {
                        smrUiScanning.Silent(this, null, true);
                    }
                    else
                    {
                        smrUiScanning.ShowDialog();
                    }

                    // ShowDialog blocks until the scanning window closes, so the program list
                    // shows the outcome: a list means there are results to show; no list and no
                    // repository database means the dialog closed early; otherwise the scan
                    // produced nothing.
                    if (SmrScan.SmrProgramList != null)
                    {
                        (ViewModel as SPEMainViewModel).SPEUiViewModel.DisplayPanel(
                            new SMRUiScanViewModel((ISMRHomeViewModel)(ViewModel as SPEMainViewModel).SPEUiViewModel, this).
                            Control as UIElement, CloseButton);
                    }
                    else if (SmrScanBase.IsRepDbAvailable == false)
                    {
                        string message = LtString.Format("SPERepDBNotAvailable_LT", "Alvovio Help");
                        // Yes opens the settings panel, and any other answer exits through the
                        // main view model.
                        if (LtMessageBox.Show(message, UiNames.ThisApp, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            (ViewModel as SPEMainViewModel).DisplaySettings();
                        }
                        else
                        {
                            (ViewModel as SPEMainViewModel).Exit();
                        } 
                    }
                    else
                    {
                        LtMessageBox.Show("NoScanResults_LT", null, MessageBoxButtons.OK);
                    }

                }
                else
                {
                    (ViewModel as SPEMainViewModel).SPEUiViewModel.ExitHome(FinalResultType.FullScan);
                }
            }
            catch (System.Exception ex)
            {
                ex.ReportToAlvovio("SpeException_LT", "", ExceptionReportType.All, true);
                // smrUiScanning is still null when CreateSmr or the rootkit path threw, so no
                // completion is sent in that case.
                if (smrUiScanning != null)
                {
                // Some thing went wrong. Send scan complete to close scanning window
                    smrUiScanning.ScanComplete(FinalResultType.Error, ex);    
                }
            }
        }

        public override void CloseButton()
        {
            if (SmrScan != null)
            {
                SmrScan.DisposeSmr();
            }

            (ViewModel as SPEMainViewModel).SPEUiViewModel.DisplayHome();
        }

        private List<SmrItem> CreateDisplayList()
        {
            var list = new List<SmrItem>();

            if (SmrScan.SmrProgramList != null)
            {
                foreach (SmrProgram program in SmrScan.SmrProgramList)
                {
                    // Each program's type and status decide, through the item filters, whether it
                    // is listed; filtered-out programs are left out, not shown as disabled.
                    LpaItemStatus stat = LpaData.GetProgramStatus(program);

                    // Check if item is to be filtered
                    bool isDisplayed = SmrItemFilters.IsSmrProgramDisplayed(program.Type, stat);

                    if (isDisplayed)
                    {
                        list.Add(new SpeSmrItem(program));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Lets the settings button refresh the checkbox binding after the settings panel may have
        /// changed the rootkit option.
        /// </summary>
        internal void UpdateCheckboxUI()
        {
            OnPropertyChanged("IsCheckBoxChecked");
        }
    }
}
