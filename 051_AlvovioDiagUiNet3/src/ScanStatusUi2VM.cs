/*
 * Scan status widget for the newer widget layout. Each Update, including the one run on load,
 * empties Col and adds the report status view if it has items. It then adds the threat scan views
 * and shows the no-scans text when nothing was added.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using System.Windows.Controls;
using static Alvovio.Diag.Ui.Net3.ThreatStatus2;

namespace Alvovio.Diag.Ui.Net3
{
   public class ScanStatusUi2VM : Ui2WidgetVM
   {
      public ScanStatusUi2VM() : base("ScanStatus_LT", "NoScansRun_LT")
      {
         this.Loaded += ScanStatusUi2VM_Loaded;
      }

      private void ScanStatusUi2VM_Loaded(object sender, object eventArgs)
      {
         this.Update();
      }

      public override void Update()
      {
         Col.Clear();
         AddReportStatus();
         AddSpeLpaStatus();
         DisplayNoItems(Col.Count == 0);
         OnPropertyChanged(nameof(IsVisible));
         OnPropertyChanged(nameof(Col));
      }

      private void AddReportStatus()
      {
         RptStatus2VM RptStatus = new RptStatus2VM();
         if (RptStatus.Items.Count > 0)
         {
            Col.Add(RptStatus.View);
         }
      }

      private void AddSpeLpaStatus()
      {
         // When ScanLPCompleted is set, a single threat analysis view takes the place of the two
         // checks below. Otherwise the PowerEraser and load point views are each added on their
         // own condition, so none, one or both can appear.
         if (ThreatScanSettings.Current.ScanLPCompleted)
         {
            Col.Add(new ThreatStatus2("ThreatAnalysisScan_LT", ThreatType.TAS).View);
         }
         else
         {
            SpeStatus SpeStatus = new SpeStatus();
            if (SpeStatus.IsReportSaved)
            {
               Col.Add(new ThreatStatus2("PowerEraser_LT", ThreatType.SPE).View);
            }

            LpaStatus LpaStatus = new LpaStatus();
            if (LpaStatus.Status != LpaStatus.StatusType.NoFile)
            {
               Col.Add(new ThreatStatus2("LoadPoint_LT", ThreatType.LPA).View);
            }
         }
      }
   }
}
