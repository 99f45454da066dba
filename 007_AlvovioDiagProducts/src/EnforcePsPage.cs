/*
 * Builds the Enforce Server proactive-services report page. The constructor hands the base page a
 * title and a document loaded for page display, then turns on a detail report button.
 * LoadPsDocument loads the "Enforce" reports and builds a Document for the given display,
 * returning null when CreateFrom fails. Otherwise it sets the cover and short titles, choosing
 * between two key sets depending on whether the display is a Word document. The button's command
 * is null unless both the Word-document check and the network check pass.
 */
using System.Windows;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Display = Alvovio.Diag.Framework.PsDoc.Display;

namespace Alvovio.Diag.Products
{
   /// <summary>Generates the Enforce Server PS report.</summary>
   public class EnforcePsPage : ProactiveServicesPage
   {

      /// <summary>
      /// The document passed to the base comes from LoadPsDocument and is null when CreateFrom
      /// finds nothing to show.
      /// </summary>
      public EnforcePsPage()
         : base( Name, LoadPsDocument(Display.Page) )
      {
         IsDetailReportButtonEnabled = true;
         DetailReportButtonTitle = "CreateBCSPremiereReport_LT";
      }

      public override ICommand DetailReportButtonCmd
      {
         get
         {
            // Either failed check yields a null command; otherwise every get builds a new
            // RelayCommand that queues a merge overlay.
            if( !Display.WordDoc.IsWordDoc() 
               || !AppUi3.Current.IsOnAlvovioNetwork() )
               return null;

            return new RelayCommand( o => 
               { AppUi3.Current.QueueOverlay( new MergePsReportsOverlayVM( (
                  new MergeDetectorReportsModel() ) ), false ); } );
         }
      }

      public static readonly string Name = LtString.Format(
         "{1}: {2}", "ProtectionOverview_LT", "Enforce Server" );


      /// <summary>Load ps document from context</summary>
      /// <param name="context">display the document is created for</param>
      internal static Document LoadPsDocument( Display context )
      {
         //load single ps report        
         var psReports = new PsReports();
         psReports.Load( "Enforce" );

         var doc = new Document();
         // A false result means no sections were created, so callers must handle a null document.
         if( !doc.CreateFrom( psReports, context ) )
            return null;    //return null if no sections to show

         //unique cover page cover title
         string productName = "Alvovio DLP Enforce Server";
         // Word output takes the titles from the BCS keys and other displays from the plain keys;
         // productName fills both formats.
         if( Display.WordDoc.IsWordDoc( context ) )
         {
            doc.Title = LtString.Format( "EnforcePsReportNameBCS_CoverPage_LT", productName );
            doc.ShortTitle = LtString.Format( "EnforcePsReportNameBCS_WithCustomer_LT", productName );
         }
         else
         {
            doc.Title = LtString.Format( "EnforcePsReportName_CoverPage_LT", productName );
            doc.ShortTitle = LtString.Format( "EnforcePsReportName_WithCustomer_LT", productName );
         }

         return doc;
      }
   }
}
