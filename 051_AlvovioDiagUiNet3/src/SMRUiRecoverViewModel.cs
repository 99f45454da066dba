/*
 * The recover variant of the SMR scan page. It hides the definitions and the copy button and
 * relabels the remove button as restore. ButtonRemove sets Restore as the action on the program of
 * each selected SpeSmrItem and hands the scan's program list to RestorePrograms. It then shows how
 * many items were marked and clears those selections.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Ui;
using System.Windows.Forms;

namespace Alvovio.Diag.Ui.Net3
{
   [Localize]
   public class SMRUiRecoverViewModel : SMRUiScanViewModel
   {
      public override bool IsDisplayedDefintions
      {
         get
         {
            return false;
         }
      }

      public override bool IsVisibleCopyButton
      {
         get
         {
            return false;
         }
      }

      public SMRUiRecoverViewModel(ISMRHomeViewModel iSMRHomeViewModel, SMRHomePageButton SMRHomePageButton) : base(iSMRHomeViewModel, SMRHomePageButton)
      {
         RemoveButtonText = "Restore_LT";
      }

      /// <summary>
      /// If any programs are selected they are restored.
      /// </summary>
      public override void ButtonRemove()
      {
         int RestoredItemCount = 0;
         foreach (SmrItem item in SmrItemList)
         {
            if (item.IsSelected && item is SpeSmrItem)
            {
               RestoredItemCount++;
               (item as SpeSmrItem).SmrProgram.Action = SmrAction.Restore;
            }
         }

         // The whole SmrProgramList is passed here, not only the items marked in the loop above.
         SMRHomePageButton.SmrScan.Smr.RestorePrograms(SMRHomePageButton.SmrScan.SmrProgramList);
         LtMessageBox.Show(LtString.Format("NoItemsRestored_LT", RestoredItemCount), null, MessageBoxButtons.OK);

         // Selection is cleared only after the message box call, and only on SpeSmrItem entries;
         // other selected items stay selected.
         foreach (SmrItem item in SmrItemList)
         {
            if (item.IsSelected && item is SpeSmrItem)
            {
               item.IsSelected = false;
            }
         }
      }
   }
}
