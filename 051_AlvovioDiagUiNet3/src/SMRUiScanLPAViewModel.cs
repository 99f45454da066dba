/*
 * A variant of the SMR scan view model that hides the definitions display and the remove button.
 * In every other respect it behaves as its base, and the constructor passes its arguments on
 * unchanged.
 */
namespace Alvovio.Diag.Ui.Net3
{
   public class SMRUiScanLPAViewModel : SMRUiScanViewModel
   {
      public override bool IsDisplayedDefintions
      {
         get
         {
            return false;
         }
      }

      public override bool IsVisibleRemoveButton
      {
         get
         {
            return false;
         }
      }

      public SMRUiScanLPAViewModel(ISMRHomeViewModel iSMRHomeViewModel, SMRHomePageButton SMRHomePageButton) : base(iSMRHomeViewModel, SMRHomePageButton)
      {
      }
   }
}
