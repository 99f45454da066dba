/*
 * One colored status line in a scan summary, which remembers the report tab and the status it
 * stands for. DisplayScanReport clicks that tab's menu button and sends the status name as the
 * sub-command. Any exception is reported together with both values instead of being rethrown.
 */
using System;
using System.Text;
using System.Windows.Media;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
   [Localize]
   public class ScanStatusError : NotifyPropertyChanged
   {
      public LtString Text { get; set; }
      public SolidColorBrush Color { get; set; }

      TabReportViewModel.TabType _TabType;
      SdRptTbl.StatusType _StatusType;

      /// <summary>
      /// Exposes the instance itself as a property, so a binding can hand over the whole object
      /// rather than a single value.
      /// </summary>
      public ScanStatusError ScanStatusErrorObject
      {
         get
         {
            return this;
         }
      }

      public ScanStatusError(string text, SolidColorBrush color, TabReportViewModel.TabType tabType, SdRptTbl.StatusType statusType)
      {
         Text = new LtString(text);
         Color = color;
         _TabType = tabType;
         _StatusType = statusType;
      }

      public void DisplayScanReport()
      {
         try
         {
            (AppUi.Current as AppUi3).MenuButtons.OnButtonClick(_TabType.ToString(), false).OnSubCommand(this, new MenuButtonArgs(_StatusType.ToString()));
         }
         catch (Exception ex)
         {
            StringBuilder Param = new StringBuilder();
            Param.AppendFormat("_TabType: {0}, ", _TabType.ToString());
            Param.AppendFormat("_StatusType: {0}, ", _StatusType.ToString());
            ex.ReportToAlvovio(Param.ToString());
         }
      }
   }
}
