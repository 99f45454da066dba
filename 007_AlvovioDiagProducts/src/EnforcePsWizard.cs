/*
 * Holds two pieces of the Enforce Server report flow. One is an action that builds an
 * EnforcePsPage and adds it to the application only when the page is not empty. The other is a
 * scan wizard overlay that names "Enforce" as its proactive-service check and "Detection" as its
 * health check. Its first step depends on whether the Enforce plugin is installed: a database
 * credentials step if it is, an Oracle client download step if not. Scanning, analyzing and saving
 * steps always follow, and CreateCredential supplies the static DLP Oracle credential.
 */
using System.Collections.Generic;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Diag.Ui.Net3;
using System.Windows;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Products;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3.ScanPages;

namespace Alvovio.Diag.Products
{
   /// <summary>Shows the Enforce Server PS report page.</summary>
   public class ShowDLPProactiveServiceReport : Alvovio.Help.IAction
   {

      public ShowDLPProactiveServiceReport()
      {
      }

      public void Run() //adds ps page; only if the PS report has content
      {
         // Constructing the page already loads the report through LoadPsDocument, and IsEmpty then
         // decides whether it is added.
         var page = new EnforcePsPage();
         
         //page not to be shown when report is empty (no sections created i/o no data was obtained)
         if( !page.IsEmpty )
            AppUi3.Current.AddPage( (NavBarPage) page );
      }
   }

   /// <summary>Scan wizard for the Enforce Server PS report.</summary>
   public class ScanOverlayForEnforce : PsScanOverlayVm, ICreateDatabaseCredential
   {
      #region shaping the ui

      /// <summary>
      /// Each get returns a new list.
      /// </summary>
      protected override IEnumerable<string> ProactiveServiceAndHealthChecks
      {
         get { return new List<string> { "Enforce" }; }
      }
      protected override IEnumerable<string> HealthChecks
      {
         get
         {
            return new List<string> { "Detection" };
         }
      }

      private bool IsDlpInstalled
      {
         get
         {
            // TryGetValue returns false when there is no "Enforce" key, so && stops before
            // p.IsInstalled is read.
            IProductPlugin p;
            return 
               Globals.PelnoFenucts.Current.Plugins.TryGetValue( "Enforce", out p ) && 
               p.IsInstalled;
         }
      }

      public ScanOverlayForEnforce()
         : base( Mode.ProactiveService, false )
      {
      }

      protected override void AddPages()
      {
         WizardStepCollection wsc = Steps;

         // Only the first step varies; the remaining steps are appended after it in a fixed order.
         if( IsDlpInstalled )
         {
            // The model receives this overlay, which implements ICreateDatabaseCredential, and is
            // marked as requiring a database and as waiting for plugins.
            DatabaseCredentialsStep credentialsStep =
               new DatabaseCredentialsStep(
                  this, new DbCredentialsModel( this ) {
                     IsDbRequired = true,
                     Header = "OracleDatabaseAccess_LT",
                     IsWaitingForPlugins = true
                  } );
               credentialsStep.TopSection = new Products.DLPIntroduction();
               wsc.Add( credentialsStep );
         }
         else
            AddStepsForDlpNotInstalled();

         wsc.Add( new ScanningStep( this ) );
         // The analyzing step is given its target as a type name string.
         wsc.Add( new AnalyzingEnforceStep( this, "Alvovio.Diag.Products.PsEnforce" ) );
         wsc.Add( new SaveStep( this ) );
      }

      private void AddStepsForDlpNotInstalled()
      {
         // This adds to the same Steps collection as wsc, so the download step comes before the
         // scanning step.
         Steps.Add( new DownloadOracleClientStep( this ) );
      }
      #endregion

      #region ICreateDatabaseCredential methods
      public DatabaseCredential CreateCredential()
      {
         // Returns the static DlpOracleCredential.Credential value instead of building a
         // credential here.
         return DlpOracleCredential.Credential;
      }
      #endregion
   }
}
