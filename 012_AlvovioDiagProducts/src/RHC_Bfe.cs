/*
 * Reports on the BFE service and on the permissions of its registry key, and offers a confirmed
 * autofix that rewrites them. Run loads product settings into a static field and skips every OS
 * type except the two Vista values. CheckService then builds a four-row table (install, exit code,
 * running state, start mode) whose rows fold their statuses into the shared RptServiceStatus
 * field, before PermissionsTest compares the key's DACL against a fixed SID-to-rights list. Run
 * also copies OS type, architecture and settings into the static AutofixData. The nested Autofix
 * class later uses that data, through a BackgroundWorker when started from the tools menu, to
 * apply the registry fix and record a done flag in the user database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Products.Product;
using Alvovio.Diag.Database;
using Alvovio.Diag.Products.Report.Selsarex;
using Alvovio.Diag.Reporting;
using System.Resources;
using Microsoft.Win32;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

using Alvovio.Diag.Ui;
using static Alvovio.Diag.Framework.SdOs;
using Alvovio.Help;

using AutofixResult = Alvovio.Diag.Reporting.AutofixResult;
using Globals = Alvovio.Help.Globals;
namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Status, Title, Overview and CanFixNow all read the inherited Status, which Run sets to Bad
    /// when CheckService throws, so they are meaningful only after Run.
    /// </summary>
    public class RHC_Bfe : ReporterWithAutofix
    {

        /// <summary>
        /// Serves as the second half of AutofixId and, prefixed with "Autofix_", as the
        /// user-database key of the done flag; that key does not include ShortName.
        /// </summary>
        private const string _AutofixId = "RHC_Bfe_Service";

        /// <summary>
        /// Static and assigned by Run through ProductSettingsFactory.Installed; ShortName and
        /// ServiceSettings read it, so using them before the first Run dereferences null.
        /// </summary>
        public static AlvovioSecurityProductSettings ProductSettings;
        public static IServiceSettings ServiceSettings
        {
            get { return ProductSettings; }
        }

        /// <summary>
        /// Created once in the constructor, so DoFix and GetAFResult always talk to the same
        /// handler and its last result.
        /// </summary>
        private Autofix _AutoFDoFix = null;


        /// <summary>
        /// Set only by AddInstallStatusTest when an uninstalled service is still rated None; it
        /// then replaces the summary text with the optional-service message, and since it is only
        /// ever set to true it persists for this instance.
        /// </summary>
        private bool NotInstallOK = false;
        /// <summary>
        /// Set when the service is in any state other than Running; AddPermissionTest then rates
        /// permission problems Bad instead of Warning.
        /// </summary>
        private bool bServiceNotStarted = false;
        /// <summary>
        /// Combined status of the four service rows, built up in CheckService's fixed row order and
        /// used as the status of the bfe_service result.
        /// </summary>
        private SdRptTbl.StatusType RptServiceStatus = SdRptTbl.StatusType.None;
        public RHC_Bfe()
        {
            // Registers title resources for the None, Warning and NoData statuses.
            RptTitleList.AddRange(new RptTitle[]
            {
                new RptTitle(SdRptTbl.StatusType.None, "BFE_Report_Service_Title_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning, "RHC_Bfe_Title_Warning_LT"),
                new RptTitle(SdRptTbl.StatusType.NoData, "RHC_Bfe_Title_NoData_LT")
            });

            _AutoFDoFix = new Autofix();
        }
        #region Public Properties

        public override string ShortName
        {
            get { return ProductSettings.Prod_ShortName; }
        }

        public override ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.Other; }
        }

        public override string Overview
        {
            get
            {
                // Only Bad adds the append-error text; Warning and NoData keep the plain overview
                // resource.
                if (Status == SdRptTbl.StatusType.Bad)
                    return LtString.Format("{1} {2}", "RHC_Bfe_Overview_LT", "RHC_Bfe_Overview_AppendError_LT");
                else
                    return "RHC_Bfe_Overview_LT"; 
            }
        }

        public override string Problem
        {
            get { return ""; }
        }

        public override string Title
        {
            get
            {
                // Any status other than None, including Warning and NoData, selects the error
                // title.
                if (Status != SdRptTbl.StatusType.None)
                    return "BFE_Report_Service_Title_Error_Overview_LT";
                else
                    return "BFE_Report_Service_Title_LT";
                
            }
        }

        public override List<RptKb> RptKbList
        {

            get
            {
                // The single KB entry is tied to an object named by ShortName, so ProductSettings
                // must already be loaded when this is read.
                var obj = new ObjectName(this, ShortName);
                return new List<RptKb>
                {
                    new RptKb("RHC_Bfe_Service_Failure_KBTitle_LT", obj, 0, "", "https://support.vendor.example/sp/en/us/home/current/solutions/v67301753_EndUserProfile_en_us")
                };
            }
        }

        public override string AutofixId
        {
            // For a ShortName of "Abc" this yields "Abc|RHC_Bfe_Service".
            get { return string.Format("{0}|{1}", ShortName, _AutofixId); }
        }

        protected override bool CanFixNow
        {
            get
            {
                // The autofix is offered only for Bad; a Warning or NoData status does not enable
                // it.
                if (Status == SdRptTbl.StatusType.Bad)
                    return true;
                else
                    return false;
            }
        }

        #endregion

        #region #GitHubInstall - Method to fix from Tools Autofix menu


        public void DoFix(RunWorkerCompletedEventHandler RunCompleted)
        {
            // Runs Fix on a background worker; RunCompleted fires after Fix returns or throws, and
            // the outcome is then read through GetAFResult.
            _AutoFDoFix.FixFromToolsMenu(RunCompleted);
        }

        public AutofixResult GetAFResult()
        {

            // Null until Fix has run at least once, because the handler's result field is first
            // assigned inside Fix.
            return _AutoFDoFix.AutofixResult;
        }

        #endregion #GitHubInstall

        /// <summary>
        /// Shared by every instance and by the nested Autofix class: Run fills in OS type,
        /// architecture and settings, and Autofix.Fix calls its DoFix, which returns an error
        /// result while ProductSettings is still null.
        /// </summary>
        public static RHC_BfeAutofix AutofixData = new RHC_BfeAutofix();
        #region Public Methods

        public override SdCmdTbl.Status Run()
        {

            // Settings are loaded first because ShortName and the autofix data read this static
            // field.
            new ProductSettingsFactory().Installed(out ProductSettings);

            // Any OS type other than the two Vista values hides the report and returns Skip before
            // AutofixData is updated.
            if( EPMPProductWrite.InstalledOS.OsType != OsType.Vista6x86 && EPMPProductWrite.InstalledOS.OsType != OsType.Vista6x64)
            {
                Show(false, Name);
                return SdCmdTbl.Status.Skip;
            }
            SdCmdTbl.Status retVal = SdCmdTbl.Status.Exists;
            

            // Any exception from CheckService, including from the PermissionsTest it calls, is
            // reported as a not-installed service with status Bad and command result Skip.
            try
            {
                CheckService();
            }
            catch (Exception ex)
            {
                AddTest(new RptTestSingleCol("BFE_Service_NotInstalled", SdRptTbl.StatusType.Bad, "RHC_Bfe_Not_Found_LT"));
                Status = SdRptTbl.StatusType.Bad;
                // The message stays in this local variable; nothing from it reaches the report.
                string message = ex.Message; // for debug
                retVal = SdCmdTbl.Status.Skip;
            }

            // These assignments run after the catch as well, so whenever the OS check passed the
            // autofix data matches the installed OS.
            AutofixData.osArch = EPMPProductWrite.InstalledOS.Architecture;
            AutofixData.osType = EPMPProductWrite.InstalledOS.OsType;
            AutofixData.ProductSettings = ProductSettings;

            return retVal;
        }

        #endregion

        #region Private Methods

        private void CheckService()
        {
            ScService svc;
            // With zero or several matching services the method returns at once, so neither the
            // service table nor the permission test is reported.
            if (BFEService.CurrentServices.Count != 1)
            {
                return;
            }
            svc = BFEService.CurrentServices[0]; 

            // get the correct service name
            Service service = global::Alvovio.Diag.Tables.Service.Lookup(Db, svc.ServiceName);

            var tables = new TestsMultipleCol();
            tables.ShowGridLines = false;
            tables.ShowHeaders = false;
            tables.Headers = AddReportHeader();
            // Row order matters: install, exit code and start mode overwrite RptServiceStatus
            // whenever their verdict is not None, while the running row sets it only while it is
            // still None. For example, exit code Warning, running Bad and start mode None leave
            // Warning; a Bad start mode would make it Bad.
            tables.Rows.Add(AddInstallStatusTest(svc, true));
            tables.Rows.Add(AddExitCodeTest(svc, service.ExitCode));
            tables.Rows.Add(AddRunningTest(svc, service.ServiceStatus));
            tables.Rows.Add(AddStartupModeTest(svc, service.ServiceStartMode));



            string resultText = string.Empty;
            // Info counts as good here, so a service whose worst row is Info still gets the good
            // summary text.
            if (RptServiceStatus == SdRptTbl.StatusType.None || RptServiceStatus == SdRptTbl.StatusType.Info)
            {
                resultText = LtString.Format("RptServices_StatusGood_LT", service.DisplayName);
            }
            else
            {
                resultText = LtString.Format("RptServices_StatusBad_LT", service.DisplayName);
            }

            // Checked last so it overrides both texts; this message names the service by
            // ServiceName rather than DisplayName.
            if (NotInstallOK)
            {
                resultText = LtString.Format("RptServices_StatusOptional_LT", svc.ServiceName);
            }

            AddTest(new TestResult( "bfe_service", RptServiceStatus, resultText, tables));

            // Runs only when exactly one service was found, after the service result has been
            // added.
            PermissionsTest();
        }


        /// <summary>
        /// Two headers, status and result, matching the two cells every row adds.
        /// </summary>
        internal List<Header> AddReportHeader()
        {
            return new List<Header>()
            {
                new Header("RptServices_Service_Status_LT"),
                new Header("RptServices_Service_Result_LT"),
            };
        }


        private Row AddInstallStatusTest(ScService svc, bool installed)
        {
            var row = new Row();
            // The verdict comes from the service definition, while the text depends only on the
            // installed flag, which CheckService passes as true.
            SdRptTbl.StatusType status = svc.InterpretInstallStatus(installed);
            string result = (installed ? "RptServices_Installed__OK_LT" : "RptServices_Installed__ERR_LT");

            if (status  != SdRptTbl.StatusType.None)
            {
                // A non-None install verdict overwrites the combined status.
                RptServiceStatus = status;
            }


            row.Cells.Add(new StatusCell(status));
            row.Cells.Add(new TextCell(result));

            // We need "Good" even if the service is not installed
            if (status == SdRptTbl.StatusType.None && result == "RptServices_Installed__ERR_LT")
            {
                NotInstallOK = true;
            }

            return row;
        }


        private Row AddExitCodeTest(ScService svc, int code)
        {
            var row = new Row();
            SdRptTbl.StatusType status = svc.InterpretExitCode(code);
            // The text is always the OK resource with the code inserted; only the status cell
            // carries the verdict on that code.
            string result = LtString.Format("RptServices_ExitCode_OK_LT", code);

            if (status != SdRptTbl.StatusType.None)
            {
                RptServiceStatus = status;
            }

            row.Cells.Add(new StatusCell(status));
            row.Cells.Add(new TextCell(result));
            return row;
        }


        private Row AddRunningTest(ScService svc, ServiceTbl.ServiceStatus svc_status)
        {
            var row = new Row();
            SdRptTbl.StatusType status = SdRptTbl.StatusType.None;
            string result = string.Empty;

            // A running service is rated by StatusIfRunning and any other state by
            // StatusIfNotRunning; a None rating picks the OK text, any other rating the ERR text.
            if (svc_status == ServiceTbl.ServiceStatus.Running)
            {
                if (svc.StatusIfRunning != SdRptTbl.StatusType.None)
                {
                    status = (svc_status == ServiceTbl.ServiceStatus.Running) ? svc.StatusIfRunning : SdRptTbl.StatusType.None;
                    result = "RptServices_Running_ERR_LT";
                }
                else
                {
                    status = SdRptTbl.StatusType.None;
                    result = "RptServices_Running_OK_LT";
                }
            }
            else
            {
                // Recorded for every non-Running state, so the later permission test treats its
                // mismatches as Bad.
                bServiceNotStarted = true;
                if (svc.StatusIfNotRunning != SdRptTbl.StatusType.None)
                {
                    status = (svc_status != ServiceTbl.ServiceStatus.Running) ? svc.StatusIfNotRunning : SdRptTbl.StatusType.None;
                    result = "RptServices_Stopped_ERR_LT";
                }
                else
                {
                    status = SdRptTbl.StatusType.None;
                    result = "RptServices_Stopped_OK_LT";
                }
            }

            // Unlike the other rows, this one never replaces an earlier non-None status.
            if (RptServiceStatus ==  SdRptTbl.StatusType.None)
            {
                RptServiceStatus = status;
            }

            row.Cells.Add(new StatusCell(status));
            row.Cells.Add(new TextCell(result));

            return row;
        }

        private Row AddStartupModeTest(ScService svc, ServiceTbl.ServiceStartMode mode)
        {
            var row = new Row();
            SdRptTbl.StatusType status = svc.InterpretStartMode(mode);
            string result = string.Empty;

            // None shows the current mode, NoData its own text, and any other verdict the current
            // mode together with svc.AcceptableStartModes.
            if (status == SdRptTbl.StatusType.None)
            {
                result = LtString.Format("RptServices_StartMode_OK_LT", mode.ToString());
            }
            else if (status == SdRptTbl.StatusType.NoData)
            {
                result = "RptServices_StartMode_NoData_LT";
            }
            else
            {
                result = LtString.Format("RptServices_StartMode_ERR_LT", mode.ToString(), svc.AcceptableStartModes.ToString());
                RptServiceStatus = status;
            }

            row.Cells.Add(new StatusCell(status));
            row.Cells.Add(new TextCell(result));

            // This also catches NoData, so a NoData start mode becomes the combined status even
            // though the branch above did not set it.
            if (status != SdRptTbl.StatusType.None)
            {
                RptServiceStatus = status;
            }

            return row;
        }


        /// <summary>
        /// Checks permissions for BFE subkey, chance of adding there WinDefend keys to the same check
        /// </summary>
        /// <remarks>
        /// Since BFE may be stopped by other subkeys set to disable, an extra check of these is added
        /// to the test.
        /// Hard coded to check for Selsarex products. Need custom implementation to run for other AV's
        /// or other products that stop BFE.
        /// Using Onlineissue v70339023_EndUserProfile_en_us as a guideline
        /// </remarks>
        /// <returns></returns>
        private bool PermissionsTest()
        {
            // Looks up the BFE service key and its security descriptor in Db using the _32bitTS
            // view; any exception here travels through CheckService to Run's catch.
            var key = StRegKey.LookupByPath(Db, @"HKLM\SYSTEM\CurrentControlSet\Services\BFE", SystemView._32bitTS);
            var regSD = RegKeySecurityDescriptor.Lookup(Db, key.UID);
            var tsc = new TestsSingleCol(TestsSingleCol.OptionTypes.Defect);
            var tr = 
                new TestResult("RegBFEPermissions")
                  { Tests = tsc }
                  ;

            var tmp = SdRptTbl.StatusType.None;
            var acc = SdRptTbl.StatusType.None;
            // Each expected SID-and-rights pair adds one detail line to tsc; acc keeps the latest
            // non-None verdict, and since bServiceNotStarted does not change during the loop, all
            // non-None verdicts in one run are equal.
            foreach (System.Collections.Generic.KeyValuePair<WellKnownSidType, RegistryRights> p in Product.BfeSecurityPermissions.Permissions)
            {
                tmp = AddPermissionTest(tsc, regSD, p.Value, p.Key);
                if (SdRptTbl.StatusType.None != tmp)
                    acc = tmp;
            }

            // check the result
            if (SdRptTbl.StatusType.None != acc && SdRptTbl.StatusType.Warning != acc)
            {
                tr.Status = SdRptTbl.StatusType.Bad;
                tr.Result = "BFE_Reg_Permissions_Title_Error_LT";
            }
            else
            {
                tr.Status = SdRptTbl.StatusType.None;
                tr.Result = "BFE_Reg_Permissions_Title_OK_LT";
            }

            // Because AddPermissionTest yields only None, Warning or Bad, the overall result is
            // Bad only when the service was not running; with a running service, mismatches stay
            // Warnings in the detail lines while this result keeps status None and the OK title.
            AddTest(tr);

            // False for any mismatch or missing entry, even when the result above shows OK.
            return acc == SdRptTbl.StatusType.None;
        }

        /// <summary>
        /// Add a permission test
        /// </summary>
        /// <param name="tsc">Test result to add the details</param>
        /// <param name="regSD">Registry Security Descriptor</param>
        /// <param name="rr">Desired permissions for the SID</param>
        /// <param name="wkst">>Well Known SID desired rights</param>
        /// <returns>true if the permission is as desired</returns>
        /// <remarks>
        /// See http://msdn.microsoft.com/en-us/library/system.security.principal.wellknownsidtype.aspx
        /// </remarks>
        private SdRptTbl.StatusType AddPermissionTest(TestsSingleCol tsc, RegKeySecurityDescriptor regSD, RegistryRights rr, WellKnownSidType wkst)
        {
            var status = SdRptTbl.StatusType.None;
            var dacl = regSD.DACL;

            // Builds the SID from the well-known type without a domain SID, then translates it to
            // an account name that appears only in the detail text.
            var sid = new SecurityIdentifier(wkst, null).Value;
            var account = new SecurityIdentifier(sid).Translate(typeof(NTAccount)).ToString();

            var found = false;
            bool rights_ok = false;
            var rights_wrong = "";
            // Every ACE for the SID is examined, and rights must equal rr exactly, so an ACE
            // granting more than expected counts as wrong. If any ACE for the SID matches, the
            // pair passes even when another ACE differs; rights_wrong keeps the text of the last
            // differing ACE.
            foreach (var acs in dacl)
            {
                if (acs.Entity.SID.Equals(sid))
                {
                    found = true;
                    if(acs.Rights==rr)
                    {
                        rights_ok = true;
                    }
                    else
                    {
                        rights_wrong = acs.RightsString;
                    }                    
                }
            }
            if (!found)
            {
                // A missing entry and a wrong entry share one severity: Bad when the service was
                // found not running, otherwise Warning.
                status = bServiceNotStarted ? SdRptTbl.StatusType.Bad : SdRptTbl.StatusType.Warning;
                tsc.AddTest(status, LtString.Format("BfE_Reg_Permissions_Missing_LT", rr.ToString(), account));
            }
            else if (rights_ok)
            {
                tsc.AddTest(SdRptTbl.StatusType.None, LtString.Format("BFE_Reg_Permissions_OK_LT", account, rr.ToString()));
            }
            else
            {
                status = bServiceNotStarted ? SdRptTbl.StatusType.Bad : SdRptTbl.StatusType.Warning;
                tsc.AddTest(status, LtString.Format("BfE_Reg_Permissions_Error_LT", account, rights_wrong, rr.ToString()));
            }
            return status;
        }

        #endregion

        #region #GitHubInstall - Subclass to implement the fix

        /// <summary>
        /// Implements the autofxi for context sentive menu item.
        /// </summary>
        public class Autofix : IAutofixHandlerBackground
        {
            RHC_BfeAutofix bfeAutoFix = new RHC_BfeAutofix();

            public string ErrorMesg { get; set; }
            public EventHandler Completed { get; set; }
            /// <summary>
            /// Reads the done flag that Fix writes to the user database, defaulting to false; any
            /// failure opening or reading it also yields false.
            /// </summary>
            public bool IsCompleted
            {
                get
                {
                    try
                    {
                        using (Db db = Globals.UserSdb.Current.OpenDb())
                        {
                            return DbVar.Get<bool>(db, "Autofix_" + _AutofixId, false);
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }

            }

            private BackgroundWorker _BackgroundWorker;
            public bool fromToolsMenu = false;

            private AutofixResult _AutoFixResult;
            public AutofixResult AutofixResult
            {
                // The setter ignores its value; the result changes only inside Fix.
                set
                {
                }
                get
                {
                    return _AutoFixResult;
                }
            }
            /// <summary>
            /// Execute the automatic fix - and set the sucessful run
            /// </summary>
            public void Fix()
            {
                // Initialize autofix members
                string errorMesg = "no error";

                bool bContinueFix = true;
                // Defaults to Error, then is replaced by Canceled on No or by DoFix's result
                // otherwise.
                _AutoFixResult = new AutofixResult().Error();

                // Query user for confirmation that they actually want the device changed
                DialogResult dr = LtMessageBox.Show("RHC_Bfe_Service_Fix_Confirmation_EPMP_LT", "RHC_Bfe_Service_Fix_ConfirmationCaption_LT", MessageBoxButtons.YesNo);
                // Only an explicit No cancels; any other answer runs the fix.
                if (dr.Equals(DialogResult.No))
                {
                    bContinueFix = false;
                    _AutoFixResult = new AutofixResult().Canceled();
                }

                // If user confirmed, run the fix
                if (bContinueFix)
                {
                    Cursor.Current = Cursors.WaitCursor;

                    // Uses the static data filled in by RHC_Bfe.Run; exceptions from DoFix are not
                    // caught here and end Fix before Completed is raised.
                    _AutoFixResult = RHC_Bfe.AutofixData.DoFix();

                    Cursor.Current = Cursors.Default;

                    // Declining the reboot replaces the result with a plain Succeeded, which also
                    // allows the done flag below to be written.
                    if (_AutoFixResult.IsRebootRequired)
                    {
                        DialogResult result = LtMessageBox.Show("RHC_Bfe_Service_Continue_Reboot_LT", "RHC_Bfe_Service_Continue_RebootCaption_LT", MessageBoxButtons.YesNo);
                        if (result.Equals(DialogResult.No))
                        {
                            _AutoFixResult = new AutofixResult().Succeeded();
                        }
                    }
                }
                // A failure while writing the flag is swallowed after resetting the cursor, so the
                // flag is simply not recorded for that run.
                if (_AutoFixResult.Result == AutofixResult.Type.Succeeded)
                try
                {
                    // Autofix succeeded and set flag to done for this autofix
                    using (Db db = Globals.UserSdb.Current.OpenDb())
                    {
                        // The done flag is written only after a successful run, so IsCompleted
                        // reads true only then.
                        DbVar.Set(db, "Autofix_" + _AutofixId, true, new ObjectName());
                    }
                }
                catch (Exception)
                {
                    Cursor.Current = Cursors.Default;
                }

                // ErrorMesg receives the fixed "no error" text in every case; the outcome is
                // carried only by AutofixResult.
                ErrorMesg = errorMesg;
                OnCompleted();
            }
            private void OnCompleted()
            {
                // Raised with null event args on the thread that ran Fix, after every Fix run that
                // returns normally.
                if (this.Completed != null)
                    this.Completed(this, null);
            }

            #region Tools Menu
            /// <summary> 
            /// Implements a call to fix event. to ensure a main call does the actual report running.
            /// </summary> 
            public void FixFromToolsMenu(RunWorkerCompletedEventHandler workerCompleted)
            {

                // A new worker is created per call; workerCompleted runs after Fix finishes, and
                // an exception thrown by Fix arrives there through the event's Error property
                // instead of propagating.
                _BackgroundWorker = new BackgroundWorker();
                _BackgroundWorker.DoWork += new DoWorkEventHandler(AutoFixDoWork);
                _BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerCompleted);
                _BackgroundWorker.WorkerReportsProgress = false;
                _BackgroundWorker.WorkerSupportsCancellation = false;
                _BackgroundWorker.RunWorkerAsync();
            }

            /// <summary>
            /// Autofix using background worker process <see cref="BackgroundWorker"/>
            /// </summary>
            /// <param name="sender">background worker</param>
            /// <param name="e">event args</param>
            private void AutoFixDoWork(object sender, DoWorkEventArgs e)
            {
                this.Fix();
            }

            #endregion
        }

        #endregion #GitHubInstall 
    }
}
