/*
 * Final wizard page: Back is hidden and Next exits. Before exiting, it reads the saved flag from
 * the embedded SaveReport view model and, if the report is unsaved, asks the user whether to stay
 * and save.
 */
using System.Windows.Forms;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    internal class SaveDataViewModel : WizPageViewModel<SaveData>
    {
        public override string DisplayName
        {
            get
            {
                return LtStringEx.Translate("SaveDataViewModel_DisplayName_LT");
            }
        }
        public override string Title
        {
            get
            {
                return LtStringEx.Translate("SaveDataViewModel_Title_LT");
            }
        }
        public override bool IsBackVisible
        {
            get
            {
                return false;
            }
        }
        public override bool IsNextPageExit
        {
            get
            {
                return true;
            }
        }
        internal SaveDataViewModel()
        {
        }
        public override bool IsNextPageOk
        {
            get
            {
                // Reaches the report's state through the page control's SaveReport child and its
                // DataContext.
                SaveData mySavedata = (SaveData)Control;
                SaveReportViewModel SaveReportContext = mySavedata.SaveReport.DataContext as SaveReportViewModel;

                // Check if we've saved the data before leaving
                if (!SaveReportContext.IsSaved)
                {
                    // Yes returns false so the user stays on the page to save. No, or a report
                    // already saved, lets the wizard exit.
                    if (LtMessageBoxEx.Show("SaveDataViewModel_ExitSaveDlg_LT", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

    }
}
