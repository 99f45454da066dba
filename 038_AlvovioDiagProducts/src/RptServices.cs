using System.Collections.Generic;
using System.Linq;

using System.Collections.Concurrent;
using System.IO;



using Alvovio.Diag.Os;
using Alvovio.Diag.Database.ProdScan;

namespace Alvovio.Diag.Products
{
   using Alvovio.Diag;
   using Alvovio.Diag.Framework;

   using Alvovio.Diag.Tables;
   using Alvovio.Diag.Database;

using System.Windows.Markup;

   /// <summary>
   /// used to check status of services
   /// </summary>
   [ContentProperty("Services")]
   public class RptServices : ParameterizedReporter
   {
      /// <summary>
      /// XAML content goes into Services, so the parameterless constructor must create an empty
      /// list for it to fill.
      /// </summary>
      public RptServices()
      {
         this.Services = new List<ScService>();
      }
      protected sealed override string ReportName
      {
         get
         {
            return "RptServices";
         }
      }
      /// <summary>
      /// Status decides which title is picked
      /// used ONLY when no ObjectListVariable is passed to Alvovio.Diag.Framework.ParameterizedReporter. 
      /// </summary>
      public static int[] StatusOk = new int[] { 0 };
      /// <summary>
      /// Status decides which title is picked
      /// used ONLY when no ObjectListVariable is passed to Alvovio.Diag.Framework.ParameterizedReporter.
      /// </summary>
      public static int[] StatusOkOrNever = new int[] { 0, 1077 };

      public RptServices(List<ScService> services)
      {
         this.Services = services;
      }
      public List<ScService> Services { get; private set; }

      public override string TitleForReporting
      {
         get
         {
            return "Check service status";
         }
      }

      public override string Title
      {
         get
         {
            foreach (var rptTitle in this.RptTitleList)
            {
               // The first title whose status matches the current status wins; otherwise the base
               // title is used.
               if (this.Status == rptTitle.Status)
               {
                  return rptTitle.Title;
               }
            }
            return base.Title;
         }
      }
      public override SdCmdTbl.Status Run()
      {
         bool is_linux = Alvovio.Help.DataCollector.FileSys.FileUtils.IsLinuxFileSystem;
         foreach (ScService item in Services)
         {
            // The scriptitem and the query should be written to the database, so just load it into current context
            // Lookup creates the item in db if it doesnt exist
            item.LookupFromResources(this);
            // Create a Service Reporter
            RptService reporter = RptService.Create(Db, item, is_linux);

            // Displayed?
            if (reporter.IsDisplayed)
            {
               AddTest(reporter.Create(LTPrefix));
            }
         }

         return SdCmdTbl.Status.Ok;
      }
   }
}
