/*
 * Supplies the progress UI for the base report-file opener. An indeterminate overlay labelled with
 * the file name is queued, the work runs on a background worker, and the overlay is closed once
 * the completion callback finishes, even if that callback throws. A private method also reads the
 * displayed type-0 products from the language database and sends a UiActionProducts ping.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using System.IO;
using Alvovio.Help;
using Alvovio.Help.Pings;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// An OpenReportFileDlg implemented using dialogs and user controls for SharedUi.
	/// </summary>
	public class OpenReportFile : Alvovio.Diag.Ui.OpenReportFile
	{
        public OpenReportFile() : base()
        {
        }

		protected override void ShowProgressDialog(string filename, Action<BackgroundWorker> workfn, Action<RunWorkerCompletedEventArgs> work_complete_fn)
		{
			LoadingOverlayVM overlay = new LoadingOverlayVM(null);
			overlay.Label = LtString.Format("OpeningFile_LT", Path.GetFileName(filename));
			// Shown as indeterminate, though the worker's progress reports still reach
			// overlay.ProgressChanged.
			overlay.IsIndeterminate = true;

			AppUi3.Current.QueueOverlay(overlay, false);

			// Adapts the caller's Action to the worker's value-returning signature; the returned
			// true carries no meaning.
			SdBackgroundWorker.WorkFn<BackgroundWorker, bool> wrk = delegate (BackgroundWorker bw)
			{
				workfn(bw);
				return true;
			};

			SdBackgroundWorker.Do<bool>
			(
				wrk, 
				delegate (RunWorkerCompletedEventArgs e)
				{
					try
					{
						work_complete_fn(e);
					}
					finally
					{
						// Runs whether or not work_complete_fn throws; an exception still
						// propagates after the overlay closes.
						overlay.Close(this);
					}
				}, 
				overlay.ProgressChanged
			);
		}
        private void GetProductList()
        {
            List<Product> list = new List<Product>();

            // Get the products
            try
            {
                using (DbLang dbLang = App.Current.Sdb.OpenDbLang())
                {
                    SqlWhere where_clause = new SqlWhere();
                    // Keeps only rows with TypeI equal to 0 that are marked as displayed.
                    where_clause.And(SdProdTbl.TypeI, SqlWhere.Operator.Equal, 0);
                    where_clause.And(SdProdTbl.IsDisplayed, SqlWhere.Operator.Equal, true);

                    foreach (SdProd row in SdProd.LookupList(dbLang, where_clause))
                    {
                        var product = new Product(row);
                        product.SetTranslation(dbLang, App.Current.Iso);
                        list.Add(product);
                    }

                    // Sorted with Product's default comparer.
                    list.Sort();
                }
            }
            catch (Exception)
            {
            }
            // Any failure in the lookup is swallowed, so this ping is sent in every case.
            UiActionProducts action_ping = new UiActionProducts();
            action_ping.Mode = UiModeType.Opened;
            action_ping.Activity = UiActivityType.OpenedReportFile;
            action_ping.Products = ProductsScannedForPings.Create(true);
            new JsonPing<UiActionProducts>(action_ping).Send();
        }
    }
}
