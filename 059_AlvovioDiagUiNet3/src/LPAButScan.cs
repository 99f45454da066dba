/*
 * Home-page button that starts the LP scan and lists its results. The constructor queries the
 * product database to decide whether an option checkbox appears and which caption it carries.
 * Clicked copies that checkbox into the shared SmrScanLP settings and runs the scan, as a dialog
 * or silently. On full success it swaps the main panel to a result view. DisplayList rereads the
 * database each time it is read.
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
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    public class LPAButScan : SMRHomePageButton
    {
        #region Variabls

        private bool        _HasCheckBox;
        private bool        _IsSelsarexInstalled;
        private bool        _IsSepInstalled;

        #endregion

        #region Property

        public override bool HasCheckBox { get { return _HasCheckBox; } }
        public override bool IsCheckBoxChecked      { get; set; }
        public override string ImageSource          { get { return "/CalsaNo;component/Images/Scan.jpg"; } }
        /// <summary>
        /// CreateDisplayList runs on every get, so each read opens the database and returns a new
        /// list.
        /// </summary>
        public override List<SmrItem> DisplayList   { get { return CreateDisplayList(); } }

        #endregion


        /// <summary>
        /// Hides the base property with a cast; it is null unless the button was built with an
        /// LPAMainViewModel, as LPAMainViewModel does.
        /// </summary>
        public new LPAMainViewModel ViewModel { get { return base.ViewModel as LPAMainViewModel; } }

        public LPAButScan(ViewModel viewModel, SmrScan smrScan) :
            base(viewModel, smrScan)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                _IsSelsarexInstalled = SdProd.IsInstalled(db, SdProd.ProductShortName.NWP.ToString()) ||
                                    SdProd.IsInstalled(db, SdProd.ProductShortName.NW.ToString());

                _IsSepInstalled = SdProd.IsInstalled(db, SdProd.ProductShortName.EPClient.ToString());
                
                // The checkbox exists when either product group is installed and starts checked
                // exactly then; with neither installed, it is absent and unchecked.
                _HasCheckBox = _IsSelsarexInstalled || _IsSepInstalled;

                IsCheckBoxChecked = _HasCheckBox;
            }

            CheckBoxText1 = ("LPAChkBox1_LT" + Environment.NewLine + "LPAChkBox2_LT");
            CheckBoxText2 = string.Empty;

            Info = "LPAInfo_LT";
            Title = "LPATitle_LT";

            // Only when NWP or NW is installed without EPClient does the first line switch to the
            // Selsarex wording; with both installed, the generic text stays.
            if(_IsSelsarexInstalled && !_IsSepInstalled)
            {
                CheckBoxText1 = "LPAChkBox1_Selsarex_LT" + Environment.NewLine + "LPAChkBox2_LT";
            }

            SetInitialTranslation();
        }

        public override void Clicked()
        {
            (SmrScan as SmrScanLP).Settings.ScanProduct.IsSelected = IsCheckBoxChecked;

            try
            {
                CreateSmr();

                if (App.Current.IsSilentMode)
                {
                    new SMRUiScanningLpVM(this).Silent(this, null);
                }
                else
                {
                    new SMRUiScanningLpVM(this).ShowDialog();
                }

                // The result panel only appears on CompleteSuceess; any other outcome leaves the
                // current panel in place. The full result view needs the reporting database and an
                // interactive session, and otherwise the no-database view is shown.
                if (ViewModel.LPAUiViewModel.FinalResult == FinalResultType.CompleteSuceess)
                {
                    if (SmrScanBase.IsRepDbAvailable && !App.Current.IsSilentMode)
                    {
                        ViewModel.LPAUiViewModel.DisplayPanel(new SMRUiScanLPAViewModel(ViewModel.LPAUiViewModel, this).Control as UIElement, new SMRUiViewModel.CloseView(CloseButton), true);
                    }
                    else
                    {
                        ViewModel.LPAUiViewModel.DisplayPanel(new LpaNoRepDbViewModel(ViewModel.LPAUiViewModel, this).Control as UIElement, new SMRUiViewModel.CloseView(CloseButton));
                    }
                   
                }

            }
            catch (Exception e)
            {
                // Exceptions from the scan or from building the panel are reported to the user
                // instead of leaving the click handler.
                e.ReportToUser("SMR exception:");
            }
        }

        /// <summary>
        /// This button has nothing to tear down when its panel closes.
        /// </summary>
        public override void CloseButton()
        {
        }

        private List<SmrItem> CreateDisplayList()
        {
            List<SmrItem> smrItems = new List<SmrItem>();

            using (Db db = App.Current.Sdb.OpenDb())
            {
                List<SmrLpFile> list = SmrLpFile.LookupListSorted(db);

                foreach (SmrLpFile lpFile in list)
                {
                    // Only files whose type and status pass the shared display filter become
                    // items; their order follows the list from LookupListSorted.
                    if (SmrItemFilters.IsSmrProgramDisplayed(lpFile.FileType, lpFile.Status))
                    {
                        smrItems.Add(new LpSmrItem(lpFile));
                    }
                }
            }
            return smrItems;
        }

    }
}
