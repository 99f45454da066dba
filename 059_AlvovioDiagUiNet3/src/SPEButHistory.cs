/*
 * Home page button that opens the history panel in eraser mode. A click runs CreateSmr, builds a
 * history view model and shows its control in the main UI panel, with CloseButton as the close
 * callback. DisplaySmr swaps in a recover panel that uses the same callback. CloseButton disposes
 * the scan's data before returning to the home view.
 */
using System.Collections.Generic;
using System.Windows;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
    public class SPEButHistory : SMRHomePageButton
    {
        SMRUiHistoryViewModel _SMRUiHistoryViewModel;

        public override bool HasCheckBox
        {
            get { return false; }
        }

        public override bool IsCheckBoxChecked
        { get; set; }

        public override string ImageSource
        {
            get { return "/CalsaNo;component/Images/History.jpg"; }
        }

        /// <summary>
        /// Rebuilt on every read, so each access returns a fresh list that reflects the current
        /// program list.
        /// </summary>
        public override List<SmrItem> DisplayList
        {
            get { return CreateDisplayList(); }
        }

        public SPEButHistory(ViewModel viewModel, SmrScanSPE smrScanSPE)
            : base(viewModel, smrScanSPE)
        {
            CheckBoxText1 = string.Empty;
            CheckBoxText2 = string.Empty;
            Info = "LPAHistoryInfo_LT";
            Title = "LPAHistoryTitle_LT";

            SetInitialTranslation();
        }

        public override void Clicked()
        {
            CreateSmr();

            _SMRUiHistoryViewModel = new SMRUiHistoryViewModel((ViewModel as SPEMainViewModel).SPEUiViewModel, this);
            
            (ViewModel as SPEMainViewModel).SPEUiViewModel.DisplayPanel(_SMRUiHistoryViewModel.Control as UIElement, CloseButton);

        }

        // history window close button called this
        public override void CloseButton()
        {
            // The null check lets closing work even when no scan object was supplied.
            if (SmrScan != null)
            {
                SmrScan.DisposeSmr();
            }

            (ViewModel as SPEMainViewModel).SPEUiViewModel.DisplayHome();
        }

        internal void DisplaySmr()
        {
            (ViewModel as SPEMainViewModel).SPEUiViewModel.DisplayPanel(new SMRUiRecoverViewModel((ISMRHomeViewModel)(ViewModel as SPEMainViewModel).SPEUiViewModel, this).Control as UIElement, CloseButton);            
        }

        /// <summary>
        /// Wraps every program in an item with locating turned off and applies no filtering, unlike
        /// the scan button's list; returns an empty list when there is no program list.
        /// </summary>
        private List<SmrItem> CreateDisplayList()
        {
            var list = new List<SmrItem>();

            if (SmrScan.SmrProgramList != null)
            {
                foreach (SmrProgram program in SmrScan.SmrProgramList)
                {
                    var item = new SpeSmrItem(program);
                    item.SetCanLocate(false);
                    list.Add(item);
                }
            }
            return list;
        }
    }
}
