/*
 * Scan overlay for the console's proactive services, naming the single check "EPConsole". AddPages
 * builds four steps in order: database credentials, which are required and waiting for plugins and
 * shown with an introduction section; scanning; analysis of the console class; and saving. Asked
 * through ICreateDatabaseCredential, it returns the shared EpCredential.Credential.
 */
using System.Collections.Generic;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Ui.Net3.ScanPages;

namespace Alvovio.Diag.Products
{
    public class ScanOverlayForEpConsole : PsScanOverlayVm, ICreateDatabaseCredential
    { 
        protected override IEnumerable<string> ProactiveServiceAndHealthChecks
        {
            get
            { 
                    return new List<string>
                                {
                                    "EPConsole"
                                };  
            } 
        }  

        public ScanOverlayForEpConsole() :
            base(ScanOverlayVM.Mode.Default, false)
        {

        }

        protected override void AddPages()
        {
            var steps = Steps;
            var ds = new DatabaseCredentialsStep(this, new DbCredentialsModel(this)
                                                           {
                                                               Header = "EpConsoleDatabaseAccess_LT",
                                                               IsDbRequired = true,
                                                               IsWaitingForPlugins = true
                                                           });
            ds.TopSection = new EpConsoleIntroduction();
            steps.Add(ds);
          
            Steps.Add(new ScanningStep(this));
            Steps.Add(new AnalyzingEpConsoleStep(this, "Alvovio.Diag.Products.PsEpConsole"));
            Steps.Add(new SaveStep(this));
        }

        DatabaseCredential ICreateDatabaseCredential.CreateCredential()
        {
            return EpCredential.Credential;
        }
    }

    /// <summary>
    /// Analysis step whose single page is a PsAnalyzingPageVm for EpConsolePsPage, given the class
    /// name passed in.
    /// </summary>
    public class AnalyzingEpConsoleStep : ScanStep
    {
        #region Constructor (dialog)
        public AnalyzingEpConsoleStep(ScanOverlayVM dialog, string className)
            : base(dialog)
        {
            Title = "Analysis_LT";
            AddPage(new PsAnalyzingPageVm<EpConsolePsPage>(this,className));
        }
        #endregion
    }
}
