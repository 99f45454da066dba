/*
 * A report status entry built from a row count and a status; clicking it opens the Report menu
 * button and passes its status as the sub-command.
 */
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
   public class RptStatus2 : ScanStaus2Item
   {
      public RptStatus2(int count, SdRptTbl.StatusType status) : base(count, status)
      {
      }

      public override void Clicked()
      {
         (AppUi.Current as AppUi3).MenuButtons.OnButtonClick(AppUi.Button.Report.ToString(), false).OnSubCommand(this, new ReportMenuArgs(Status));
      }
   }
}
