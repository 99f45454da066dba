/*
 * Checks whether the endpoint protection client install is consistent by comparing three sources:
 * a product version registry value, the MSI product list, and each client service with its service
 * registry key. Run calls RegValueExists and SingleMSIProductExists first, because they set
 * regExists, msiExists, PVReg, PVMSI and _SEPsInMSI, which the later checks read.
 * RegMSIEntriesBothExist and RegMSIVersionsMatch run only when at most one client MSI product was
 * found, while ServiceKeyProductInstall runs on every call. Each check adds report test rows and
 * stores a status or list in static fields. The nested IC_SurveyPing reads those statics before
 * Show is called.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

//Report checks for corruption in the Alvovio Endpoints Protection Client
namespace Alvovio.Diag.Products {
    /// <summary>
    /// The check results are kept in static fields so that the nested IC_SurveyPing can read them
    /// without a reference to this instance.
    /// </summary>
    public class RHC_InstallCorruption : Reporter {
        /// <summary>
        /// PVReg holds the text of the last registry value looked up, and PVMSI holds the version
        /// of the single client MSI product. Both stay empty until set, and
        /// ServiceKeyProductInstall treats a non-empty PVMSI as meaning exactly one client MSI
        /// package exists.
        /// </summary>
        static string PVReg;
        static string PVMSI;
        /// <summary>
        /// These statuses go into the ping, and a check that Run skips leaves its value at None.
        /// </summary>
        static SdRptTbl.StatusType TR_BothExist;
        static SdRptTbl.StatusType TR_VersionsMatch;
        static SdRptTbl.StatusType TR_ProductInstall;
        /// <summary>
        /// Comma-joined service or key names, written at the end of ServiceKeyProductInstall and
        /// read only by the ping.
        /// </summary>
        static string ServicesWithoutKeys;
        static string KeysWithoutServices;
        static string ServicesWithoutMSI;
        static string KeysWithoutMSI;
        private bool regExists = false;
        private bool msiExists = false;
        /// <summary>
        /// Display name of the single client MSI product; it stays null when there are zero or
        /// several, and the existence message receives it either way.
        /// </summary>
        private string _MSIProductName = null;
        private string _SEPMSIProductNamesandVersions=null;
        /// <summary>
        /// These summary strings are assigned only when the MSI lookup returns at least one
        /// product.
        /// </summary>
        private static string _AlvovioMSIProductNamesandVersions = null;
        private static string _SelsarexMSIProductNamesandVersions = null;
        /// <summary>
        /// Count of MSI products named "Alvovio Endpoint Protection…" other than the Manager. Run
        /// uses it to decide which checks to run, and ServiceKeyProductInstall uses it to decide
        /// whether leftovers are reported.
        /// </summary>
        private static int _SEPsInMSI = 0;

        public override string TitleForReporting {
            get { return "Is the installation of Alvovio Endpoint Protection client corrupt?"; }
        }

        public override string ShortName { get { return "EPClient"; } }

        public override Alvovio.Diag.Database.ProdScan.CategoryType Category { get { return Alvovio.Diag.Database.ProdScan.CategoryType.Reporter; } }

        public override string Overview { get { return "EPClient_RHC_InstallCorruption_Overview_LT"; } }

        public override string Problem { get { return String.Empty; } }

        public override List<RptKb> RptKbList {
            get {
                // A new list is built on every read, so callers never share one instance.
                List<RptKb> result = new List<RptKb>();
                result.Add(NewKb("EPClient_RHC_InstallCorruption_KBTitle_LT", 0, "EPClient_RHC_InstallCorruption_KBPurpose_LT","http://support.example/business/support/index?page=content&id=TECH<ID>"));
                return result;
            }
        }
        ///<summary>
        ///Initializes a new instance of the RHC_InstallCorruption class
        ///</summary>
        public RHC_InstallCorruption() {
            // Maps each status to the title string the framework shows for it.
            RptTitleList.AddRange(new RptTitle[] {
                new RptTitle( SdRptTbl.StatusType.Ok,           "EPClient_RHC_InstallCorruption_Title_Ok_LT"),
                new RptTitle( SdRptTbl.StatusType.Warning,      "EPClient_RHC_InstallCorruption_Title_Warning_LT"),
                new RptTitle( SdRptTbl.StatusType.Error,        "EPClient_RHC_InstallCorruption_Title_Error_LT"),
                new RptTitle( SdRptTbl.StatusType.Default,      "EPClient_RHC_InstallCorruption_Title_LT"),
            });
            // Static fields outlive an instance, so the constructor resets these values; otherwise
            // a second report in the same process would start with the previous run's results.
            PVReg = string.Empty;
            PVMSI = string.Empty;

            TR_BothExist = SdRptTbl.StatusType.None;
            TR_ProductInstall = SdRptTbl.StatusType.None;
            TR_VersionsMatch = SdRptTbl.StatusType.None;
            regExists = false;
            msiExists = false;
            _SEPsInMSI = 0;
        }

        ///<summary>
        ///Runs the report. Invoked by the framework. Required abstract override. 
        ///</summary>
        public override SdCmdTbl.Status Run() {
            // These two calls must come first, because the checks below read the flags, versions
            // and _SEPsInMSI that they set.
            regExists=RegValueExists();
            msiExists=SingleMSIProductExists();
            // With two or more client MSI products, SingleMSIProductExists has already added an
            // Error row, and the pairing and version checks are skipped, leaving their statuses at
            // None.
            if (_SEPsInMSI <= 1) {
                TR_BothExist = RegMSIEntriesBothExist();
                // Versions are compared only when both sources were found; otherwise PVReg or
                // PVMSI could be empty.
                if (regExists && msiExists) TR_VersionsMatch = RegMSIVersionsMatch();
            }
            TR_ProductInstall = ServiceKeyProductInstall();

            // The ping is built after all the checks because SendPing reads the static results
            // they set.
            IC_SurveyPing outPing = new IC_SurveyPing("RHC_InstallCorruption", this);
            outPing.SendPing();

            Show(true, "RHC_InstallCorruption");
            return SdCmdTbl.Status.Ok;
        }//end Run

        /// <summary>
        /// Tries the script items ProductVersionRegValue1, 2 and 3 in order and stops at the first
        /// value that reports present. Any exception, whether from a failed lookup or from an item
        /// that is not an ScRegValue (the `as` cast gives null and .Uid throws), is swallowed, and
        /// the next candidate is tried.
        /// </summary>
        private bool RegValueExists() {
            ScriptItem thisScriptItem;

            bool result = false;
            ScRegValue thisScRV = new ScRegValue();
            StRegValue thisStRV;
            // attempt to lookup value.
            try {
                // When the script item is not defined, this candidate is skipped without error.
                if (ScriptItemList.TryGetValue("ProductVersionRegValue1", out thisScriptItem)) {
                    thisScRV = thisScriptItem as ScRegValue;
                    thisStRV = StRegValue.Lookup(Db, thisScRV.Uid);
                    result = thisStRV.IsPresent();
                    // PVReg is overwritten even when the value is not present, so after a full
                    // miss it holds whatever the last successful lookup returned.
                    PVReg = thisStRV.Value;
                }
            } catch (Exception) {
                // unable to do this lookup or registry key does not exist.
            }
            // The fallback runs only when the previous candidate did not report a present value.
            if(!result) {
                try {
                    if (ScriptItemList.TryGetValue("ProductVersionRegValue2", out thisScriptItem)) {
                        thisScRV = thisScriptItem as ScRegValue;
                        thisStRV = StRegValue.Lookup(Db, thisScRV.Uid);
                        result = thisStRV.IsPresent();
                        PVReg = thisStRV.Value;
                    }
                } catch (Exception) {
                    // unable to do this lookup or registry key does not exist.
                }
            }
            if(!result) {
                try {
                    if (ScriptItemList.TryGetValue("ProductVersionRegValue3", out thisScriptItem)) {
                        thisScRV = thisScriptItem as ScRegValue;
                        thisStRV = StRegValue.Lookup(Db, thisScRV.Uid);
                        result = thisStRV.IsPresent();
                        PVReg = thisStRV.Value;
                    }
                } catch (Exception) {
                    // unable to do this lookup or registry key does not exist.
                }
            }
            return result;
        }//end RegValueExists

        /// <summary>
        /// Reads all installed MSI products, sorts them by display-name prefix, and records
        /// summaries and the client count. It adds one test row whenever the product list is
        /// non-empty and returns true only when exactly one client product exists.
        /// </summary>
        private bool SingleMSIProductExists() {
            bool result = false;

            // Get a list of MSI products.
            List<MsiProductInfo> LocalMsiProductInfo = new List<MsiProductInfo>();
            List<MsiProductInfo> LocalAlvovioMsiProductInfo = new List<MsiProductInfo>();
            List<MsiProductInfo> realMsiProductInfo = new List<MsiProductInfo>();
            List<MsiProductInfo> SelsarexMsiProductInfo = new List<MsiProductInfo>();
            try {
                // If the lookup throws, the list stays empty, so no row is added and false is
                // returned.
                LocalMsiProductInfo = MsiProductInfo.LookupAllProducts(this.Db);
            }
            catch { }
            // With an empty product list, no row is added and the summary strings keep their
            // previous values.
            if (LocalMsiProductInfo.Count != 0) {
                StringBuilder sAlvovioMSIProducts = new StringBuilder();
                StringBuilder sSEPMSIProducts = new StringBuilder();
                StringBuilder sSelsarexMSIProducts = new StringBuilder();
                foreach (MsiProductInfo msiInfo in LocalMsiProductInfo) {
                    if (msiInfo.m_display_name.StartsWith("Alvovio")) {
                        LocalAlvovioMsiProductInfo.Add(msiInfo);
                        // Each entry is formatted as name(version) and appended with ", " as the
                        // delimiter argument.
                        sAlvovioMSIProducts.AppendDelimited(msiInfo.m_display_name + "(" + msiInfo.m_display_version + ")", ", ");
                        // Both prefix tests are needed: "Alvovio Endpoint Protection" counts as a
                        // client, but "Alvovio Endpoint Protection Manager" matches the first
                        // prefix and is excluded by the second.
                        if (msiInfo.m_display_name.StartsWith("Alvovio Endpoint Protection") && !msiInfo.m_display_name.StartsWith("Alvovio Endpoint Protection Manager")) {
                            realMsiProductInfo.Add(msiInfo);
                            sSEPMSIProducts.AppendDelimited(msiInfo.m_display_name + "(" + msiInfo.m_display_version + ")", ", ");
                        }
                    }
                    // Selsarex products are only collected for the survey ping and do not affect any
                    // status.
                    if (msiInfo.m_display_name.StartsWith("Selsarex")) {
                        SelsarexMsiProductInfo.Add(msiInfo);
                        sSelsarexMSIProducts.AppendDelimited(msiInfo.m_display_name + "(" + msiInfo.m_display_version + ")", ", ");
                    }
                }
                _AlvovioMSIProductNamesandVersions = sAlvovioMSIProducts.ToString();
                _SEPMSIProductNamesandVersions = sSEPMSIProducts.ToString();
                _SelsarexMSIProductNamesandVersions = sSelsarexMSIProducts.ToString();
                // Set before the branches so Run can skip the pairing checks when the count is
                // above one.
                _SEPsInMSI = realMsiProductInfo.Count;
                if (realMsiProductInfo.Count > 0) {
                    // Two or more client products give an Error row, and result stays false with
                    // PVMSI left empty.
                    if (realMsiProductInfo.Count > 1) {
                        AddTest(new RptTestSingleCol("SingleMSIProductExists", SdRptTbl.StatusType.Error,
                            LtString.Format("EPClient_RHC_InstallCorruption_SingleMSIProductExists_Error_LT", new object[] { _SEPMSIProductNamesandVersions })));
                    }
                    else {
                        // Exactly one client product: its version and name become the values the
                        // later checks compare and report.
                        result = true;
                        PVMSI = realMsiProductInfo[0].m_display_version;
                        _MSIProductName = realMsiProductInfo[0].m_display_name;
                        AddTest(new RptTestSingleCol("SingleMSIProductExists", SdRptTbl.StatusType.Ok,
                            LtString.Format("EPClient_RHC_InstallCorruption_SingleMSIProductExists_Ok_LT", new object[] { _SEPMSIProductNamesandVersions })));
                    }
                } else {
                    // Zero client products gives an Information row and false.
                    AddTest(new RptTestSingleCol("SingleMSIProductExists", SdRptTbl.StatusType.Information,
                        "EPClient_RHC_InstallCorruption_SingleMSIProductExists_Information_LT"));
                }
            }
            return result;
        }//end SingleMSIProductExists

        /// <summary>
        /// Maps the two flags to a status. Both present gives Ok, registry only or MSI only gives
        /// Error, and neither present gives Ok. Each case adds one row with a registry path and
        /// product name as message arguments.
        /// </summary>
        private SdRptTbl.StatusType RegMSIEntriesBothExist() {
            if (regExists) {
                if (msiExists) {
                    AddTest(new RptTestSingleCol("RegMSIEntriesBothExist", SdRptTbl.StatusType.Ok,
                    LtString.Format("EPClient_RHC_InstallCorruption_RegMSIEntriesBothExist_Ok_LT", new object[] { "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\ProductVersion", _MSIProductName })));
                    return SdRptTbl.StatusType.Ok;
                } else {
                    // In this case msiExists is false, so _MSIProductName is usually null when
                    // passed to the message.
                    AddTest(new RptTestSingleCol("RegMSIEntriesBothExist", SdRptTbl.StatusType.Error,
                    LtString.Format("EPClient_RHC_InstallCorruption_RegMSIEntriesBothExist_NoMSI_LT", new object[] { "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\ProductVersion", _MSIProductName })));
                    return SdRptTbl.StatusType.Error;
                }
            }
            if (msiExists) {
                AddTest(new RptTestSingleCol("RegMSIEntriesBothExist", SdRptTbl.StatusType.Error,
                LtString.Format("EPClient_RHC_InstallCorruption_RegMSIEntriesBothExist_NoReg_LT", new object[] { "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC\\ProductVersion", "Alvovio Endpoint Protection" })));
                return SdRptTbl.StatusType.Error;
            }
            // With neither source found, nothing of the client is installed, which counts as
            // consistent.
            AddTest(new RptTestSingleCol("RegMSIEntriesBothExist", SdRptTbl.StatusType.Ok,
            LtString.Format("EPClient_RHC_InstallCorruption_RegMSIEntriesBothExist_Neither_LT", new object[] { "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC\\ProductVersion", "Alvovio Endpoint Protection" })));
            return SdRptTbl.StatusType.Ok;
        }//end RegMSIEntriesBothExist

        //RegMSIVersionsMatch tests agreement between Product Version in registry and MSI Database 
        private SdRptTbl.StatusType RegMSIVersionsMatch() {
            //if they're the same, we're consistent and all is well
            if (PVReg.Equals(PVMSI)) {
                AddTest(new RptTestSingleCol("RegMSIVersionsMatch", SdRptTbl.StatusType.Ok,
                   LtString.Format("EPClient_RHC_InstallCorruption_RegMSIVersionsMatch_Match_LT", new object[] { PVReg, PVMSI })));
                return SdRptTbl.StatusType.Ok;
            }

            //they're not the same, we need to see if the MSI is just a little more advanced than the registry
            // so, we create 2 versions and try to see if Reg is <= MSI.
            SdVersion TestReg = new SdVersion(SdVersion.Type.eXYYZZ, PVReg);
            SdVersion TestMSI = new SdVersion(SdVersion.Type.eXYYZZ, PVMSI);

            // Registry lower than MSI gives Warning. Registry higher, or equal after parsing
            // despite different text, falls through to Error.
            if (TestReg < TestMSI) {
                //its working but one or both need to be upgraded to clean it up
                AddTest(new RptTestSingleCol("RegMSIVersionsMatch", SdRptTbl.StatusType.Warning,
                    LtString.Format("EPClient_RHC_InstallCorruption_RegMSIVersionsMatch_Upgrade_LT", new object[] { PVReg, PVMSI })));
                return SdRptTbl.StatusType.Warning; ;

            }
            //they're inconsistent and potentially incompatible
            AddTest(new RptTestSingleCol("RegMSIVersionsMatch", SdRptTbl.StatusType.Error,
                LtString.Format("EPClient_RHC_InstallCorruption_RegMSIVersionsMatch_Mismatch_LT", new object[] { PVReg, PVMSI })));
            return SdRptTbl.StatusType.Error;

        }//end RegMSIVersionsMatch

        /// <summary>
        /// For each service in SepServices.AllSep, checks whether the service exists and whether
        /// HKLM\SYSTEM\CurrentControlSet\Services\&lt;name&gt; exists. With one client MSI package,
        /// a service without a key or a key without a service is flagged. With no client MSI
        /// product at all, any service or key left behind is flagged. With several client products,
        /// nothing is collected and only the Ok row is added.
        /// </summary>
        private SdRptTbl.StatusType ServiceKeyProductInstall() {
            SdRptTbl.StatusType result = SdRptTbl.StatusType.Ok;
            bool msiSEP = PVMSI != string.Empty;//if a SEP MSI package exists
            StRegKey stRegKey;

            // These locals share names with the static fields, so the statics are assigned below
            // through the class name.
            StringBuilder ServicesWithoutKeys = new StringBuilder();
            StringBuilder KeysWithoutServices = new StringBuilder();
            StringBuilder ServicesWithoutMSI = new StringBuilder();
            StringBuilder KeysWithoutMSI = new StringBuilder();
            bool dataServicesWithoutKeys = false;
            bool dataKeysWithoutServices = false;
            bool dataServicesWithoutMSI = false;
            bool dataKeysWithoutMSI = false;
            foreach (ScService process in SepServices.AllSep) {
                bool serviceExists = false, keyExists = false;
                string serviceName = string.Empty;
                string keyPath = string.Empty, keyName = string.Empty;
                try {
                    // A service counts as existing only when the lookup returns a non-empty name;
                    // a throw leaves it false.
                    Service service = Service.Lookup(Db, process.ServiceName);
                    serviceName = service.ServiceName;
                    serviceExists = !string.IsNullOrEmpty(serviceName);
                }
                catch (Exception) {
                    //ignoring it in case it doesn't exist
                }
                try {
                    stRegKey = StRegKey.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + process.ServiceName, SystemView.Default);
                    keyExists = stRegKey.Exists;
                    if (keyExists) {
                        // keyName, not the full path, goes into the lists and messages.
                        keyPath = stRegKey.Path.FullPath;
                        keyName = stRegKey.Name;
                    }
                }
                catch (Exception) {
                    //ignoring it in case it doesn't exist
                }

                if (msiSEP) {//MSI Package Exists
                    // XOR flags only half-present entries. For example, a service found with no
                    // key goes to ServicesWithoutKeys, while both present or both absent is not
                    // reported.
                    if (serviceExists ^ keyExists) {//add to service list if it doesn't have a matching service or key
                        if (serviceExists) {
                            ServicesWithoutKeys.AppendDelimited(serviceName, ",");
                            dataServicesWithoutKeys = true;
                        } else {
                            KeysWithoutServices.AppendDelimited(keyName, ",");
                            dataKeysWithoutServices = true;
                        }
                    }
                }
                else {//No MSI Package
                    // Leftovers are gathered only when no client MSI product exists; a service and
                    // its key may both be listed.
                    if (_SEPsInMSI == 0) {
                        if (serviceExists || keyExists) {//add to service list if it doesn't have a matching service or key
                            if (serviceExists) {
                                ServicesWithoutMSI.AppendDelimited(serviceName, ",");
                                dataServicesWithoutMSI = true;
                            }
                            if (keyExists) {
                                KeysWithoutMSI.AppendDelimited(keyName, ",");
                                dataKeysWithoutMSI = true;
                            }
                        }
                    }
                }
            }
            // Publishes the joined lists for the ping; empty strings mean nothing was found.
            RHC_InstallCorruption.ServicesWithoutKeys = ServicesWithoutKeys.ToString();
            RHC_InstallCorruption.KeysWithoutServices = KeysWithoutServices.ToString();
            RHC_InstallCorruption.ServicesWithoutMSI = ServicesWithoutMSI.ToString();
            RHC_InstallCorruption.KeysWithoutMSI = KeysWithoutMSI.ToString();
            if (msiSEP) {
                if (dataServicesWithoutKeys) {
                    AddTest(new RptTestSingleCol("ServiceKeyProductInstall", SdRptTbl.StatusType.Warning,
                        LtString.Format("EPClient_RHC_InstallCorruption_ServiceKeyProductInstall_NoReg_LT", new object[] { ServicesWithoutKeys.ToString() }))); result = SdRptTbl.StatusType.Warning;
                }
                // This row is added with Information status, but the method's returned status
                // still becomes Warning.
                if (dataKeysWithoutServices) {
                    AddTest(new RptTestSingleCol("ServiceKeyProductInstall", SdRptTbl.StatusType.Information,
                        LtString.Format("EPClient_RHC_InstallCorruption_ServiceKeyProductInstall_NoService_LT", new object[] { KeysWithoutServices.ToString() }))); result = SdRptTbl.StatusType.Warning;
                }
            } else {
                if (_SEPsInMSI == 0) {
                    // The whole joined list is compared, so the warning is suppressed only when
                    // LiveUpdate is the sole entry; "LiveUpdate,X" still warns. The key check
                    // below does the same with the case-sensitive "liveupdate".
                    if (dataServicesWithoutMSI && !RHC_InstallCorruption.ServicesWithoutMSI.Equals("LiveUpdate")) {
                    AddTest(new RptTestSingleCol("ServiceKeyProductInstall", SdRptTbl.StatusType.Warning,
                        LtString.Format("EPClient_RHC_InstallCorruption_ServiceKeyProductInstall_Service_LT", new object[] { ServicesWithoutMSI.ToString() }))); result = SdRptTbl.StatusType.Warning;
                }
                if (dataKeysWithoutMSI && !RHC_InstallCorruption.KeysWithoutMSI.Equals("liveupdate")) {
                    AddTest(new RptTestSingleCol("ServiceKeyProductInstall", SdRptTbl.StatusType.Warning,
                        LtString.Format("EPClient_RHC_InstallCorruption_ServiceKeyProductInstall_RegKey_LT", new object[] { KeysWithoutMSI.ToString() }))); result = SdRptTbl.StatusType.Warning;
                }
                }
            }
            // The Ok row is added only when no branch above set Warning.
            if (result == SdRptTbl.StatusType.Ok) {
                AddTest(new RptTestSingleCol("ServiceKeyProductInstall", SdRptTbl.StatusType.Ok,
                    LtString.Format("EPClient_RHC_InstallCorruption_ServiceKeyProductInstall_Ok_LT")));
            }
            return result;
        }

        ///<summary>
        ///Supports sending ping to Survey, if enabled.
        ///</summary>
        public class IC_SurveyPing : Ping {
            private bool pingOn;
            private Reporter _TheReport;
            ///<summary>
            ///Constructs a new PingSurvey with this reportName as the error string and theReport as part of the command
            ///</summary>
            public IC_SurveyPing(string reportName, Reporter theReport) {
                Module = "IC_SurveyPing";
                Error = reportName;
                _TheReport = theReport;
                pingOn = false;
                try {
                    String tag = _TheReport.ShortName + "." + Module + "." + Error;
                    // A missing or failing DbVar lookup leaves pingOn false, so the ping is
                    // silently skipped.
                    if (!String.IsNullOrEmpty(DbVar.Get<String>(_TheReport.Db, tag))) { pingOn = true; }
                }
                catch (Exception) {
                    // some logic error. DbVar missing.
                }
            }
            ///<summary>
            ///Initiates a tracking ping to the survey
            ///</summary>
            public void SendPing() {
                // Does nothing unless enabled; otherwise it adds every static result as a
                // parameter and then calls Send.
                if (pingOn) {
                    ParameterList.Add(new Parameter("BothExist", TR_BothExist.ToString()));
                    ParameterList.Add(new Parameter("VersionsMatch", TR_VersionsMatch.ToString()));
                    ParameterList.Add(new Parameter("ProductInstall", TR_ProductInstall.ToString()));
                    ParameterList.Add(new Parameter("PVReg", PVReg));
                    ParameterList.Add(new Parameter("PVMSI", PVMSI));
                    ParameterList.Add(new Parameter("ServicesWithoutKeys", ServicesWithoutKeys));
                    ParameterList.Add(new Parameter("KeysWithoutServices", KeysWithoutServices));
                    ParameterList.Add(new Parameter("ServicesWithoutMSI", ServicesWithoutMSI));
                    ParameterList.Add(new Parameter("KeysWithoutMSI", KeysWithoutMSI));
                    ParameterList.Add(new Parameter("AlvovioMSIProducts", _AlvovioMSIProductNamesandVersions));
                    ParameterList.Add(new Parameter("SelsarexMSIProducts", _SelsarexMSIProductNamesandVersions));
                    ParameterList.Add(new Parameter("CountofSEPinMSI", _SEPsInMSI.ToString()));
                    Send();
                }
            }
        }

    }//class RHC_InstallCorruption


} //namespace Alvovio.Diag.Products
