/*
 * View model for the scan status control that lists the scans having report rows. Update stores a
 * window to close later and rebuilds ScanList with at most a report scan and a best-practice scan.
 * It then sets the summary text and reapplies translations. That order matters: SetScanStatus
 * reads ScanList.Count, and SetTranslation walks the models just added.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
   [Localize]
   public class ScanStatusViewModel : UserControlViewModel<ScanStatus>
   {
      /// <summary>
      /// The window passed to the last Update. When it is null, a report click closes nothing.
      /// </summary>
      private Window _Window;

      public LtString ScanStatus { get; set; }

      public int ScanStatusLength
      {
         get
         {
            if (null == ScanStatus)
            {
               return 0;
            }
            if (string.IsNullOrEmpty(ScanStatus.Text))
            {
               return 0;
            }
            return ScanStatus.Text.Length;
         }
      }

      [Localize]
      public ObservableCollection<ScanStatusModel> ScanList { get; set; }

      public ScanStatusViewModel(ScanStatus scanStatus) : base(scanStatus)
      {
         ScanList = new ObservableCollection<ScanStatusModel>();
      }

      public void Update(System.Windows.Window window = null)
      {
         _Window = window;
         ScanList.Clear();
         AddScan(TabReportViewModel.TabType.Report);
         AddScan(TabReportViewModel.TabType.BestPractice);
         OnPropertyChanged(nameof(ScanList));
         SetScanStatus();
         SetTranslation();
      }

      void SetScanStatus()
      {
         ScanStatus = string.Empty;
         // No scan with rows gives CheckScanOptions_LT; one or two scans give
         // CheckScanOptionsDone_LT. The string key is assigned straight to the LtString property.
         if (ScanList.Count == 0)
         {
            ScanStatus = "CheckScanOptions_LT";
         }
         else
         {
            ScanStatus = "CheckScanOptionsDone_LT";
         }

         OnPropertyChanged(nameof(ScanStatus));
         OnPropertyChanged(nameof(ScanStatusLength));

         UpdateIsoText();
      }

      public void DisplayScanReport(ScanStatusError scanStatusError)
      {
         if (null != _Window)
         {
            _Window.Close();
         }
         scanStatusError.DisplayScanReport();
      }

      /// <summary>
      /// Adds if scan TabType and have been done
      /// </summary>
      void AddScan(TabReportViewModel.TabType scanType)
      {
         using (Db db = App.Current.Sdb.OpenDb())
         {
            Sql<SdRptTbl> Sql = new Sql<SdRptTbl>(db);
            // Best practice selects rows whose CategoryI equals 7, and the report scan selects
            // every other category, so the two queries never match the same row.
            SqlWhere.Operator category = scanType == TabReportViewModel.TabType.BestPractice ? SqlWhere.Operator.Equal : SqlWhere.Operator.NotEqual;
            Sql.Where.And<int>(SdRptTbl.CategoryI, category, 7);
            // This only checks whether any row matches; counts for each status are taken later
            // inside ScanStatusModel.
            if (Sql.IsRowsReturned())
            {
               ScanList.Add(new ScanStatusModel(scanType));
            }
         }
      }

      /// <summary>
      /// Sets all the translations to the current translation and then updates the bindings.
      /// This must be called each time the view is displayed to update the translation.
      /// </summary>
      public void SetTranslation()
      {
         // Read once, so every text in this pass is translated into the same language.
         string curIso = App.Current.Iso;

         using (DbLang dbLang = App.Current.OpenDbLang())
         {
            foreach (ScanStatusModel ScanModel in ScanList)
            {
               ScanModel.ScanName.SetTranslation(curIso, dbLang);
               foreach (ScanStatusError ErrorObject in ScanModel.ErrorList)
               {
                  ErrorObject.Text.SetTranslation(curIso, dbLang);
               }
            }
            OnPropertyChanged(nameof(ScanStatusModel.ScanName));
         }
      }
   }
}
