/*
 * Builds a firewall report from data already collected in the Db. Run checks whether the Windows
 * firewall is on, which profile is active, and whether the feature named "firewall" is installed.
 * It then checks every configured exclusion against the firewall's authorized applications or
 * rules. The first checks set _FirewallEnabled and _SEPFirewallInstalled, and the exclusion checks
 * read both flags to choose the severity of a missing or wrong exclusion, so Run's call order
 * matters. The same ExclusionType and OS test picks the Windows Firewall 1.0 data
 * (WindowsFirewall1) or the 2.0 data (WindowsFirewall2) in both FirewallProfile and
 * ServiceException. Each finding becomes one RptTestSingleCol entry whose text is a resource key.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework.WinApi.WindowsFirewall;
using Alvovio.Diag.Tables;
using Alvovio.Help;


namespace Alvovio.Diag.Products {

    /// <summary>
    /// Through the ContentProperty attribute, XAML child elements of this reporter are added to the
    /// Exclusions list.
    /// </summary>
    [ContentProperty("Exclusions")]
    public class RptFirewallExclusions : ParameterizedReporter {

        public enum ExclusionInstallType
        {
            SEP,
            BE
        }

        /// <summary>
        /// Defaults to SEP, which always takes the Windows Firewall 1.0 path; only BE on an OS
        /// other than WinVista64 and Win764 takes the 2.0 path.
        /// </summary>
        public ExclusionInstallType ExclusionType {get; set;}
        /// <summary>
        /// Each entry's Name is compared with firewall entry names, and its Process is compared
        /// with the end of their application path.
        /// </summary>
        public List<SyvenorFirewallExclusion> Exclusions { get; private set; }
        /// <summary>
        /// Set only by FirewallStatus; together with _SEPFirewallInstalled it decides the severity
        /// that the exclusion checks use.
        /// </summary>
        private bool _FirewallEnabled = false;
        /// <summary>
        /// Set true only when the "firewall" feature reports install state 1.
        /// </summary>
        private bool _SEPFirewallInstalled = false;

        /// <summary>
        /// Replaced in Run by the Db record for the execution directory; FirewallProfile and
        /// ServiceException read its OsType, so they depend on Run doing that first.
        /// </summary>
        private SdSystem sys = new SdSystem();

        public RptFirewallExclusions() {
            Exclusions = new List<SyvenorFirewallExclusion>();
            ExclusionType = ExclusionInstallType.SEP;
        }

        protected sealed override string ReportName
        {
            get { return "RptFirewallExclusions"; }
        }

        // Matches a lang resource item and used for the report list in Report Manager.
        public override string TitleForReporting 
        {
            get { return "Check firewall exclusions"; }
        }

        // Matches a lang resource item and used if the report status hasn't been set via rptcmdtbl
        public override string Title {
            get
            {
                // Returns the title of the first RptTitleList entry whose Status equals the
                // current status; with no match the base title is used.
                foreach (RptTitle titleinfo in RptTitleList)
                {
                    if (Status == titleinfo.Status)
                    {
                        return titleinfo.Title;
                    }
                }
                return base.Title;
            }
        }


        // Function:    Run
        // Purpose:     Entry point into report run
        // Returns:     report status
        public override Tables.SdCmdTbl.Status Run()
        {
            // Must come before the checks below, which read sys.OsType.
            sys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
            // The two flag-setting checks run before ServiceException, which reads both flags.
            FirewallStatus();
            FirewallProfile();
            SEPFirewallInstalled();
            ServiceException(); // try/catch in function itself
            // Returns Complete whenever the calls above return; problems inside them show up as
            // RunStatus changes or added entries.
            return Tables.SdCmdTbl.Status.Complete;
        }

        // Function:    FirewallStatus()
        // Purpose:     Report on firewall for all profiles.  (Full on, full off, pieces at levels)
        private void FirewallStatus()
        {
            WindowsFirewall1 firewall1 = WindowsFirewall1.Lookup(Db);
            string testCaption = "FirewallStatus";
            // A null lookup result or any failure reading the profile throws inside this try and
            // falls through to the Disabled entry, leaving _FirewallEnabled false.
            try
            {
                if (firewall1.GetCurrentProfile().FirewallEnabled)
                {
                    // The Windows firewall is turned on
                    AddTest(new RptTestSingleCol(testCaption, Tables.SdRptTbl.StatusType.Info, "PelnoFen_RptFirewallExclusions_FirewallStatus_Enabled_LT"));
                    // The early return keeps the Disabled entry below from also being added.
                    _FirewallEnabled = true;
                    return;
                }
            }
            catch (Exception )
            {
                // there was an error; lets assume that the firewall is off which is not diagnostic
            }
            // The Windows firewall is turned off
            AddTest(new RptTestSingleCol(testCaption, Tables.SdRptTbl.StatusType.Info, "PelnoFen_RptFirewallExclusions_FirewallStatus_Disabled_LT"));
        }

        // Function:    FirewallProfile
        // Purpose:     Report on type of firewall profile found (Domain, Standard, or Current, or the current Firewall 2.0 profiles)
        private void FirewallProfile()
        {
            // Stays Unknown when the 1.0 profile type is none of Domain, Standard or Current.
            string rptLT = "PelnoFen_RptFirewallExclusions_FirewallProfile_Unknown_LT";
            // && binds tighter than ||, so this is true only for BE on an OS that is neither
            // WinVista64 nor Win764. That case lists the 2.0 current profiles; every other case
            // reports the single 1.0 profile.
            if (!(ExclusionType == ExclusionInstallType.SEP || ExclusionType == ExclusionInstallType.BE && (sys.OsType == SdOs.OsType.WinVista64 || sys.OsType == SdOs.OsType.Win764)))
            
            {
                WindowsFirewall2 firewall = WindowsFirewall2.Lookup(Db);
                List<Fw2Profile> profiles = null;
                if (firewall != null)
                {
                    profiles = firewall.GetCurrentProfiles();
                } 
                // Covers both a missing firewall record and a null profile list.
                if (profiles == null) 
                {
                    AddTest(new RptTestSingleCol("CurrentProfiles", Tables.SdRptTbl.StatusType.NA, "PelnoFen_RptFirewallExclusions_FirewallStatus_NotCollected_LT"));
                    return;
                }
                string multipleProfiles = string.Empty;
                // Joins the profile types with a localizable separator, for example "Domain
                // PelnoFen_RptFirewallExclusions_And_LT Private". An empty list gives an empty
                // string.
                for (int i=0; i<profiles.Count; i++) 
                {
                    multipleProfiles += profiles[i].ProfileType.ToString();
                    if (i!=profiles.Count-1)
                    {
                        multipleProfiles += " PelnoFen_RptFirewallExclusions_And_LT "; // more than one
                    }
                }
                
                // The joined list is passed as the argument of the ProfilesFound resource string.
                AddTest(new RptTestSingleCol("CurrentProfiles", Tables.SdRptTbl.StatusType.Info, LtString.Format("PelnoFen_RptFirewallExclusions_Fw2ServiceException_ProfilesFound_LT", multipleProfiles)));
                
            }
            else
            {
                // A null 1.0 record adds a NotCollected entry, while a failure reading the profile
                // adds no entry and lowers RunStatus to Warn instead.
                WindowsFirewall1 firewall = WindowsFirewall1.Lookup(Db);
                if (firewall == null)
                {
                    AddTest(new RptTestSingleCol("FirewallProfile", Tables.SdRptTbl.StatusType.NA, "PelnoFen_RptFirewallExclusions_FirewallStatus_NotCollected_LT"));
                    return;
                }
                try
                {
                    Fw1Profile profile = firewall.GetCurrentProfile();
                    switch (profile.Type)
                    {
                        case NetFwProfileType.Domain:
                            rptLT = "PelnoFen_RptFirewallExclusions_FirewallProfile_Domain_LT";
                            break;
                        case NetFwProfileType.Standard:
                            rptLT = "PelnoFen_RptFirewallExclusions_FirewallProfile_Standard_LT";
                            break;
                        case NetFwProfileType.Current:
                            rptLT = "PelnoFen_RptFirewallExclusions_FirewallProfile_Current_LT";
                            break;
                    }
                    AddTest(new RptTestSingleCol("FirewallProfile", Tables.SdRptTbl.StatusType.Info, rptLT));
                }
                catch (Exception)
                {
                    RunStatus = Tables.SdCmdTbl.Status.Warn;
                }
            }
        }

        // Function:    SEPFirewallInstalled
        // Purpose:     Check to see if SEP Client Firewall is installed.
        private void SEPFirewallInstalled()
        {
            // Install state 1 adds a Pass entry; any other state adds nothing and leaves the flag
            // false, and a failed lookup adds the Info "False" entry.
            MsiFeature feature = new MsiFeature();
            try
            {
                feature = MsiFeature.Lookup(Db, "firewall");
                if (feature.InstallStateI == 1)
                {
                    _SEPFirewallInstalled = true;
                    AddTest(new RptTestSingleCol("SEPFirewallInstalled", Tables.SdRptTbl.StatusType.Pass, 
                        "PelnoFen_RptFirewallExclusions_SEPFirewallInstalled_True_LT"));
                }
            }
            catch
            {
                _SEPFirewallInstalled = false;
                AddTest(new RptTestSingleCol("SEPFirewallInstalled", Tables.SdRptTbl.StatusType.Info, 
                 "PelnoFen_RptFirewallExclusions_SEPFirewallInstalled_False_LT"));
                return;
            }
        }

        // Function:    serviceException
        // Purpose:     check that all required products are exceptions
        // Reports:     reports if service exception exists to Fw1ServiceException() or Fw2ServiceException() depending on operating system
        private void ServiceException()
        {
            // Uses the same condition as FirewallProfile, so both report from the same firewall
            // version.
            if (!(ExclusionType == ExclusionInstallType.SEP || ExclusionType == ExclusionInstallType.BE && (sys.OsType == SdOs.OsType.WinVista64 || sys.OsType == SdOs.OsType.Win764)))
            {
                // Report using Windows Firewall 2.0
                Fw2ServiceException();
            }
            else
            {
                // Report using Windows Firewall 1.0
                Fw1ServiceException();
            }
        }

        // Function:    Fw1ServiceException
        // Purpose:     check that all required products are exceptions
        public void Fw1ServiceException()
        {
            Tables.SdRptTbl.StatusType testStatus = Tables.SdRptTbl.StatusType.Pass;
            string testText = string.Empty;
            string exceptionsList = string.Empty;
            // Names the loop stage reached, so the log entry written after a caught exception
            // shows where the failure happened.
            string lastSection = string.Empty;
            WindowsFirewall1 firewall = null;
            try
            {
                // A thrown lookup and a null result both end with the same NotCollected entry.
                firewall = WindowsFirewall1.Lookup(Db);
            }
            catch (Exception)
            {
                AddTest(new RptTestSingleCol("WindowsFirewall1NotFound", Tables.SdRptTbl.StatusType.NA, "PelnoFen_RptFirewallExclusions_FirewallStatus_NotCollected_LT"));
                return; // No Win firewall info found
            }
            if (firewall == null) {
                AddTest(new RptTestSingleCol("WindowsFirewall1NotFound", Tables.SdRptTbl.StatusType.NA, "PelnoFen_RptFirewallExclusions_FirewallStatus_NotCollected_LT"));
                return; // No Win firewall info found
            }
            Fw1Profile profile = firewall.GetCurrentProfile();
            // A missing current profile ends the check without adding any entry.
            if (profile == null)
            {
                return;
            }
            // A null list gets NotCollected; an empty list lets every exclusion fall through to
            // the NotFound entry.
            List<Fw1AuthorizedApp> authorizedApps = profile.GetAuthorizedApplications();
            if (authorizedApps == null)
            {
                AddTest(new RptTestSingleCol("WindowsFirewall1AuthAppsNotFound", Tables.SdRptTbl.StatusType.NA, "PelnoFen_RptFirewallExclusions_FirewallStatus_NotCollected_LT"));
                return;
            }

            // if the firewall is enabled and the SEP Firewall is not installed, we want to warn the user; otherwise everything is fine
            Tables.SdRptTbl.StatusType ExceptionMissingSev = Tables.SdRptTbl.StatusType.Fail;
            // Severity for a missing or wrong exclusion: Warn when the firewall is on, the SEP
            // firewall flag is false and the OS major version is 5. The same flags on any other
            // version give Fail, and Info applies whenever the firewall is off or the flag is set.
            // Example: firewall on, flag false, Major 6 gives Fail.
            if (_FirewallEnabled == true && _SEPFirewallInstalled == false)
            {
                // Looks the system record up again from the Db rather than using sys.
                SdSystem ClientSystem = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
                if (ClientSystem.Version.Major == 5)
                {   // REPORT warn
                    ExceptionMissingSev = Tables.SdRptTbl.StatusType.Warn;
                }
                else if (ClientSystem.Version.Major >= 6)
                {   // REPORT fail
                    ExceptionMissingSev = Tables.SdRptTbl.StatusType.Fail;
                }
                else
                {   // shouldn't get here unless version numbers are wrong
                    ExceptionMissingSev = Tables.SdRptTbl.StatusType.Fail;
                }
            }
            else 
            {   // REPORT info
                ExceptionMissingSev = Tables.SdRptTbl.StatusType.Info;
            }

            try
            {
                lastSection = "do loop: servicesToCheck";
                // Each exclusion is compared with every authorized application by a case-sensitive
                // Name match. Each matching application adds three entries: enabled state, path
                // and scope.
                foreach (SyvenorFirewallExclusion exclude in Exclusions)
                {
                    bool processFound = false;
                    lastSection = "do loop: authorizedApps";
                    foreach (Fw1AuthorizedApp authApp in authorizedApps)
                    {
                        if (exclude.Name.Equals(authApp.Name))
                        {
                            processFound = true;
                            
                            lastSection = "Fw1AuthorizedApp: Check by serviceName";
                            // Check the service Name        
                            if(authApp.Enabled == false)
                            {
                                // REPORT SERVICE name
                                testText = LtString.Format("PelnoFen_RptFirewallExclusions_ServiceException_Disabled_LT", exclude.Name);
                                testStatus = ExceptionMissingSev;
                            }
                            else
                            {
                                // Report the Service name if it is enabled
                                testText = LtString.Format("PelnoFen_RptFirewallExclusions_ServiceException_Enabled_LT", exclude.Name);
                                testStatus = Tables.SdRptTbl.StatusType.Pass;
                            }
                            // When the SEP firewall flag is set, each of these entries is lowered
                            // to Info whatever the check found.
                            if (_SEPFirewallInstalled == true) 
                            { // ignore this exception if SEP Firewall is installed
                                testStatus = Tables.SdRptTbl.StatusType.Info;
                            }
                            AddTest(new RptTestSingleCol("ServiceException", testStatus, testText));

                            // The path check passes when the application's image path ends with
                            // the exclusion's Process, ignoring case; for example "dir\Svc.exe"
                            // matches "svc.exe".
                            lastSection = "Fw1AuthorizedApp: Check by service path";
                            // Check the application path        
                            if (!authApp.ProcessImageFileName.EndsWith(exclude.Process, StringComparison.OrdinalIgnoreCase))
                            {
                                // REPORT PATH MISMATCH
                                testText = LtString.Format("PelnoFen_RptFirewallExclusions_ServiceException_Mismatch_LT",
                                    authApp.ProcessImageFileName,exclude.Process);
                                testStatus = ExceptionMissingSev;
                            }
                            else
                            {
                                // Report the Service path if it is correct
                                testText = LtString.Format("PelnoFen_RptFirewallExclusions_ServiceException_Match_LT",
                                    authApp.ProcessImageFileName, exclude.Process);
                                testStatus = Tables.SdRptTbl.StatusType.Pass;
                            }
                            if (_SEPFirewallInstalled == true) 
                            { // ignore this exception if SEP Firewall is installed
                                testStatus = Tables.SdRptTbl.StatusType.Info;
                            }
                            AddTest(new RptTestSingleCol("ServiceException", testStatus, testText));

                            // Only the All scope passes; LocalSubnet and Custom get the
                            // missing-exclusion severity.
                            lastSection = "Fw1AuthorizedApp: Check by service scope";
                            // Check the scope
                            switch (authApp.Scope)
                            {
                                case NetFwScope.LocalSubnet:
                                case NetFwScope.Custom:
                                    // REPORT WRONG SCOPE
                                    testText = "PelnoFen_RptFirewallExclusions_ServiceException_IncorrectScope_LT: " + exclude.Name;
                                    testStatus = ExceptionMissingSev;
                                    break;
                                case NetFwScope.All:
                                    // Report that the scope is ok
                                    testText = "PelnoFen_RptFirewallExclusions_ServiceException_CorrectScope_LT: " + exclude.Name;
                                    testStatus = Tables.SdRptTbl.StatusType.Pass;
                                    break;
                            }
                            if (_SEPFirewallInstalled == true) 
                            { // ignore this exception if SEP Firewall is installed
                                testStatus = Tables.SdRptTbl.StatusType.Info;
                            }
                            AddTest(new RptTestSingleCol("ServiceException", testStatus, testText));
                        }
                        lastSection = "do loop: authorizedApps1";
                    }
                    //authorized apps added and info reported; if not found, report that
                    lastSection = "do loop: Exception not present";
                    // An exclusion matching no application gets one NotFound entry, under the same
                    // severity and SEP rule.
                    if (!processFound)
                    {
                        // We did not find the service exception
                        testText = LtString.Format("PelnoFen_RptFirewallExclusions_ServiceException_ExceptionNotFound_LT", exclude.Name);
                        testStatus = ExceptionMissingSev;
                        if (_SEPFirewallInstalled == true) 
                        { // ignore this exception if SEP Firewall is installed
                            testStatus = Tables.SdRptTbl.StatusType.Info;
                        }
                        AddTest(new RptTestSingleCol("ServiceException", testStatus, testText));
                    }
                    lastSection = "do loop: authorizedApps1";
                }
            }
            catch(Exception exception)
            {
                // Entries added before the failure stay in the report, and the remaining
                // exclusions are not checked.
                exception.ReportToAlvovio();
                string excMessageSource = exception.Message + "\n" + exception.Source + "\n" + exception.StackTrace;
                exceptionsList = "Error: ServiceException handled an exception: " + excMessageSource + Environment.NewLine + "lastSection: " + lastSection + Environment.NewLine + "testText: " + testText;
                // A failure here lowers RunStatus to Warn, while the 2.0 check uses Indeterminate.
                RunStatus = Tables.SdCmdTbl.Status.Warn;
            }
            // exceptionsList is filled only in the catch, so the error log entry is written only
            // after a caught exception.
            if (exceptionsList != string.Empty)
            {
                Log(new CmdLogEntry(new ObjectName(this), Tables.SdCmdLogTbl.EntryType.Error,
                    "ServiceException: " + exceptionsList));
            }
        }  // end Fw1ServiceException

        //Function:     Fw2ServiceException
        //Purpose:      check that all required products are exceptions
        public void Fw2ServiceException()
        {
            Tables.SdRptTbl.StatusType testStatus = Tables.SdRptTbl.StatusType.Pass;
            string testText = string.Empty;
            string exceptionsList = string.Empty;
            string lastSection = string.Empty;
            WindowsFirewall2 firewall = null;
            try
            {
                firewall = WindowsFirewall2.Lookup(Db);
            }
            catch (Exception)
            {
                AddTest(new RptTestSingleCol("WindowsFirewall2NotFound", Tables.SdRptTbl.StatusType.NA, "PelnoFen_RptFirewallExclusions_FirewallStatus_NotCollected_LT"));
                return; // No Win firewall info found
            }
            if (firewall == null) {
                AddTest(new RptTestSingleCol("WindowsFirewall2NotFound", Tables.SdRptTbl.StatusType.NA, "PelnoFen_RptFirewallExclusions_FirewallStatus_NotCollected_LT"));
                return; // No Win firewall info found
            }
            // Read once and reused for every rule's profile check.
            List<Fw2Profile> profiles = firewall.GetCurrentProfiles();
            if (profiles == null)
            {
                AddTest(new RptTestSingleCol("CurrentProfiles", Tables.SdRptTbl.StatusType.NA, "PelnoFen_RptFirewallExclusions_FirewallStatus_NotCollected_LT"));
                return;
            }

            // if the firewall is enabled and the SEP Firewall is not installed, we want to warn the user; otherwise everything is fine
            Tables.SdRptTbl.StatusType ExceptionMissingSev = Tables.SdRptTbl.StatusType.Fail; 
            // Chooses the severity exactly as Fw1ServiceException does.
            if (_FirewallEnabled == true && _SEPFirewallInstalled == false)
            {
                SdSystem ClientSystem = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
                if (ClientSystem.Version.Major == 5)
                {   // REPORT warn
                    ExceptionMissingSev = Tables.SdRptTbl.StatusType.Warn;
                }
                else if (ClientSystem.Version.Major >= 6)
                {   // REPORT fail
                    ExceptionMissingSev = Tables.SdRptTbl.StatusType.Fail;
                }
                else
                {   // shouldn't get here unless version numbers are wrong
                    ExceptionMissingSev = Tables.SdRptTbl.StatusType.Fail;
                }
            }
            else 
            {   // REPORT info
                ExceptionMissingSev = Tables.SdRptTbl.StatusType.Info;
            }

            try
            {
                lastSection = "do loop: servicesToCheck (Fw2)";
                foreach (SyvenorFirewallExclusion exclude in Exclusions)
                {
                    bool processFound = false;
                    lastSection = "do loop: rules (Fw2)";
                    // The rule list is fetched again for each exclusion. Every rule whose Name
                    // equals the exclusion name, case-sensitive, adds four entries.
                    List<Fw2Rule> rules = firewall.GetRules();
                    foreach (Fw2Rule rule in rules)
                    {
                        if (exclude.Name.Equals(rule.Name))
                        {
                            // Example: a rule mask holding the Domain and Private bits, with
                            // current profiles Domain and Public, shares no bit with Public, so
                            // the rule is not active. With an empty profile list the loop never
                            // runs and any rule counts as active.
                            bool CurProfile = false;
                            // If a rule is not for all profiles, it counts as active only if its
                            // profile mask includes every current profile type.
                            if (rule.Profiles == NET_FW_PROFILE2.NET_FW_PROFILE2_ALL)
                            {
                                CurProfile = true;
                            }
                            else
                            {
                                CurProfile = true;
                                foreach (Fw2Profile profile in profiles)
                                {
                                    if ((rule.Profiles & profile.ProfileType) == 0)
                                    {
                                        CurProfile = false;
                                    }
                                }
                            }
                            if (CurProfile)
                            {

                                testText = LtString.Format("PelnoFen_RptFirewallExclusions_ServiceException_Active_LT", exclude.Name);
                                testStatus = Tables.SdRptTbl.StatusType.Pass;
                            }
                            else
                            {
                                testText = LtString.Format("PelnoFen_RptFirewallExclusions_ServiceException_NotActive_LT", exclude.Name);
                                testStatus = ExceptionMissingSev;
                            }
                            // Unlike the entries below, this active or not-active entry is not
                            // lowered to Info when the SEP firewall flag is set.
                            AddTest(new RptTestSingleCol("ServiceException", testStatus, testText));
                            processFound = true;

                            // Same enabled and path checks as the 1.0 path, using the rule's
                            // Enabled and ApplicationName.
                            lastSection = "Fw2: Check by service name";
                            // Check the service name        
                            if (!rule.Enabled)
                            {
                                // REPORT DISABLED
                                testText = LtString.Format("PelnoFen_RptFirewallExclusions_ServiceException_Disabled_LT", exclude.Name);
                                testStatus = ExceptionMissingSev;
                            }
                            else
                            {
                                // Report the Service Name if it is enabled
                                testText = LtString.Format("PelnoFen_RptFirewallExclusions_ServiceException_Enabled_LT", exclude.Name);
                                testStatus = Tables.SdRptTbl.StatusType.Pass;
                            }
                            if (_SEPFirewallInstalled == true) 
                            { // ignore this exception if SEP Firewall is installed
                                testStatus = Tables.SdRptTbl.StatusType.Info; 
                            }
                            AddTest(new RptTestSingleCol("ServiceException", testStatus, testText));

                            lastSection = "Fw2: Check by service path";
                            // Check the application path        
                            if (!rule.ApplicationName.EndsWith(exclude.Process, StringComparison.OrdinalIgnoreCase))
                            {
                                // REPORT PATH MISMATCH
                                testText = LtString.Format("PelnoFen_RptFirewallExclusions_ServiceException_Mismatch_LT",
                                    rule.ApplicationName, exclude.Process);
                                testStatus = ExceptionMissingSev;
                            }
                            else
                            {
                                // Report the Service path if it is correct
                                testText = LtString.Format("PelnoFen_RptFirewallExclusions_ServiceException_Match_LT",
                                    rule.ApplicationName, exclude.Process);
                                testStatus = Tables.SdRptTbl.StatusType.Pass;
                            }
                            if (_SEPFirewallInstalled == true) 
                            { // ignore this exception if SEP Firewall is installed
                                testStatus = Tables.SdRptTbl.StatusType.Info;
                            }
                            AddTest(new RptTestSingleCol("ServiceException", testStatus, testText));

                            // Scope passes only when RemoteAddresses holds exactly one entry, "*";
                            // any other list, including several entries, gets the
                            // missing-exclusion severity.
                            lastSection = "Fw1AuthorizedApp: Check by service scope";
                            // Check the scope
                            if (rule.RemoteAddresses.Length == 1 && rule.RemoteAddresses[0].Equals("*"))
                            {
                                // Report that the scope is ok
                                testText = "PelnoFen_RptFirewallExclusions_ServiceException_CorrectScope_LT: " + exclude.Name;
                                testStatus = Tables.SdRptTbl.StatusType.Pass;
                            }
                            else
                            {
                                // REPORT WRONG SCOPE
                                testText = "PelnoFen_RptFirewallExclusions_ServiceException_IncorrectScope_LT: " + exclude.Name;
                                testStatus = ExceptionMissingSev;
                            }
                            if (_SEPFirewallInstalled == true) 
                            { // ignore this exception if SEP Firewall is installed
                                testStatus = Tables.SdRptTbl.StatusType.Info;
                            }
                            AddTest(new RptTestSingleCol("ServiceException", testStatus, testText));
                        }
                        lastSection = "do loop: authorizedApps1";
                    }
                    lastSection = "do loop: Exception not present";
                    // A rule list with no rule of the exclusion's name leads to one NotFound
                    // entry.
                    if (!processFound)
                    {
                        // We did not find the service exception; report not found
                        testText = LtString.Format("PelnoFen_RptFirewallExclusions_ServiceException_ExceptionNotFound_LT", exclude.Name);
                        testStatus = ExceptionMissingSev;
                        if (_SEPFirewallInstalled == true) 
                        { // ignore this exception if SEP Firewall is installed
                            testStatus = Tables.SdRptTbl.StatusType.Info;
                        }
                        AddTest(new RptTestSingleCol("ServiceException", testStatus, testText));
                    }
                    lastSection = "do loop: authorizedApps1";
                }
            }
            catch (Exception exception)
            {
                exception.ReportToAlvovio();
                string excMessageSource = exception.Message + "\n" + exception.Source + "\n" + exception.StackTrace;
                exceptionsList = "Error: ServiceException handled an exception: " + excMessageSource +
                    Environment.NewLine + "lastSection: " + lastSection + Environment.NewLine + "testText: " + testText;
                RunStatus = Tables.SdCmdTbl.Status.Indeterminate;
            }
            if (exceptionsList != string.Empty)
            {
                Log(new CmdLogEntry(new ObjectName(this), Tables.SdCmdLogTbl.EntryType.Error,
                    "ServiceException: " + exceptionsList));
            }
        } // end Fw2ServiceException
    }
}
