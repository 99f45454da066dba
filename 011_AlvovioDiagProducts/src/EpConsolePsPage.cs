/*
 * Proactive-services page for the console. It builds its document from the collection's EPConsole
 * reports and titles it by display context. For Word output on the network, it also offers a
 * command that opens the merge overlay for other servers' data.
 */
using Alvovio.Diag.Database.ProdScan;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Display = Alvovio.Diag.Framework.PsDoc.Display;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Products
{
    public class EpConsolePsPage : ProactiveServicesPage
    {
        public EpConsolePsPage() :
            base(EPConsole.ProtectionOverviewPageName, LoadPsDocument(Display.Console))
        {
            IsDetailReportButtonEnabled = true;
        }

        /// <summary>
        /// Loads the EPConsole reports from the current collection and hands them to the overload
        /// below.
        /// </summary>
        internal static Document LoadPsDocument(Display context = Display.Console)
        {
            var reports = new PsReports(App.Current.Sdb);
            reports.Load("EPConsole");
            return LoadPsDocument(reports, context);
        }

        internal static Document LoadPsDocument(PsReports psReports, Display context)
        {
            var doc = new Document();
            // Returns null when the reports cannot form a document, so callers receive null as
            // well.
            if (!doc.CreateFrom(psReports, context)) return null;

            const string productName = "Alvovio Endpoint Protection";

            // Word contexts take the cover and short titles from the BCS string ids, and all other
            // contexts use the plain ids. Every title is formatted with the same product name.
            if (Display.Word.IsWordDoc(context))
            {
                doc.Title = LtString.Format("EpConsolePsReportNameBCS_CoverPage_LT", productName);
                doc.ShortTitle = LtString.Format("EpConsolePsReportNameBCS_WithCustomer_LT", productName);
            }
            else
            {
                doc.Title = LtString.Format("EpConsolePsReportName_CoverPage_LT", productName);
                doc.ShortTitle = LtString.Format("EpConsolePsReportName_WithCustomer_LT", productName);
            }

            return doc;
        }

        public override ICommand DetailReportButtonCmd
        {
            get
            {
                // Returns no command unless the default display is a Word document and the network
                // check passes. Each get returns a new RelayCommand, and each run of it builds a
                // new merge model, which reads the server list again.
                if (!Display.Word.IsWordDoc()) return null;
                if (!AppUi3.Current.IsOnAlvovioNetwork()) return null;
                return new RelayCommand(o => AppUi3.Current.QueueOverlay(new MergePsReportsOverlayVM(new MergeSEPMReportsModel()), false));
            }
        }
    }
}
