/*
 * Adds the analyzer report page, but only when the collection's "SEPAnalyzer.ScanCompleted" flag
 * reads true; a missing flag counts as false. The scanning step sets this flag when a scan
 * completes.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;


namespace Alvovio.Diag.Products
{
    public class SEPAnalyzerAddReport : IAction
    {
        public Object DocView { get; set; }


        public SEPAnalyzerAddReport() { }

        public SEPAnalyzerAddReport(Object view)
        {
            DocView = view;
        }

        #region IAction Members

        public void Run()
        {
            using (var db = App.Current.Sdb.OpenDb())
            {
                var scanCompleted = DbVar.Get<bool>(db, "SEPAnalyzer.ScanCompleted", false);
                if (scanCompleted)
                {
                    AppUi3.Current.AddPage(new SEPAnalyzerReportPage());
                }
            }
        }

        #endregion
    }
}
