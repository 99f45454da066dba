/*
 * Reports whether the endpoint client's features are enabled. EpClientFeatureStatus.Run reads the
 * stored feature states and runs every entry of the static EpClientFeatures list whose IsAFeature
 * is true. EpClientFeature.RunTests tests any sub-features first and the feature itself last,
 * collecting each FeatureTestStatus into one test column. A group's status comes from the combined
 * rows and is reworded by SetResultAndFinalStatus, while a leaf keeps its own status and text.
 * Each feature also records a TestStatus, which SetRptTitle reads afterward to pick the report
 * title. The title is therefore only meaningful after every RunTests call.
 */
namespace Alvovio.Diag.Products
{
    using System;
    using System.Collections.Generic;
    using Alvovio.Diag.Database.ProdScan;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Grid;
    using Alvovio.Diag.Framework.Win;
    using Alvovio.Diag.Tables;
    using Alvovio.Help;
    using Alvovio.Diag.Os;
    using SdOs = Alvovio.Diag.Framework.SdOs;

    /// <summary>
    /// One feature node. Name serves as the result id and as the key matched against stored feature
    /// states. An optional feature that is off reports OptionalStatus instead of Fail, and a node
    /// with SubFeatures is a group whose status combines its children's rows with its own.
    /// </summary>
    class EpClientFeature : TestResult
    {
        /// <summary>
        /// Pairs a status with its text. Add appends both as one row and returns this instance, so
        /// RunTests can add the row and keep the result in one expression.
        /// </summary>
        internal class FeatureTestStatus
        {
            public SdRptTbl.StatusType Status { get; set; }
            public string Text { get; set; }
            public FeatureTestStatus(SdRptTbl.StatusType status, string text)
            {
                Status = status;
                Text = text;
            }
            public FeatureTestStatus Add(TestsSingleCol tests)
            {
                tests.AddTest(Status, Text);
                return this;
            }
        }

        /// <summary>
        /// The default for a new instance is Disabled, the first member. Test only sets it when a
        /// matching stored state is found, so a feature with no data keeps whatever value it had.
        /// </summary>
        internal enum TestStatusType { Disabled, DisabledButOptional, Enabled, Unknown }
        internal TestStatusType TestStatus { get; private set; }
        internal bool IsOptional { get; set; }
        /// <summary>
        /// Entries returning false are skipped by Run and ignored by AreAllFeatures.
        /// </summary>
        internal virtual bool IsAFeature { get { return true; } }
        internal SdRptTbl.StatusType OptionalStatus { get; set; }
        internal string DependantComponent { get; set; }
        internal bool IsDependantComponentInstalled { get; set; }
        internal string Name { get; set; }
        protected virtual string UiName { get { return Name; } }
        internal List<EpClientFeature> SubFeatures { get; set; }
        private bool HasSubFeatures { get { return SubFeatures != null && SubFeatures.Count > 0; } }
        /// <summary>
        /// Set only by RunTests; sub-features are tested through Test directly, so their copy stays
        /// false and, when optional, they get the workstation wording.
        /// </summary>
        private bool _IsServer;

        /// <summary>
        /// Sub-features are tested first so their rows precede the parent's. A group takes the
        /// combined column as its Tests and status, then SetResultAndFinalStatus rewrites both
        /// status and text. A leaf gets an empty column and uses its own status and text directly.
        /// Returns this so the caller can call Create on it.
        /// </summary>
        internal TestResult RunTests(EPClientFeatures featureStates, bool isServer)
        {
            _IsServer = isServer;
            Id = Name;
            var tests = new TestsSingleCol(TestsSingleCol.OptionTypes.ShowWrappedAndExpandTips);

            if (HasSubFeatures)
                foreach (var subFeature in SubFeatures)
                    subFeature.Test(featureStates).Add(tests);

            // The group's own stored state is tested too, and its row comes last.
            var result = Test(featureStates).Add(tests);

            if (HasSubFeatures)
            {
                Tests = tests;
                Status = Tests.Status;
                SetResultAndFinalStatus();
            }
            else
            {
                Tests = new TestsSingleCol(TestsSingleCol.OptionTypes.ShowWrappedAndExpandTips);
                Status = result.Status;
                Result = result.Text;
            }

            return this;
        }

        protected virtual FeatureTestStatus Test(EPClientFeatures featureStates)
        {
            var status = SdRptTbl.StatusType.Unknown;
            var testData = LtString.Format("EpClientFeatureStatus_NoDataForFeature_LT", UiName);
            // Matches on Name, not UiName, so a feature with a custom display key is still found
            // by its Name.
            var featureState = featureStates.FeatureList.Find((Feature p) => { return p.Name == Name; });

            // With no matching state the result stays Unknown with the no-data text.
            if (featureState != null)
                status = Test(featureState, out testData);

            return new FeatureTestStatus(status, testData);
        }

        /// <summary>
        /// Maps install and configuration state to a status. Any install state other than the two
        /// installed values counts as off: the two not-installed values use not-installed wording
        /// and every other value uses not-enabled wording. An installed feature passes when enabled
        /// or not configurable, is Unknown when its configuration is unknown, and otherwise counts
        /// as disabled.
        /// </summary>
        private SdRptTbl.StatusType Test(Feature featureState, out string str)
        {
            SdRptTbl.StatusType status;
            
            if (featureState.IState != Feature.InstallState.Installed && featureState.IState != Feature.InstallState.Installed_LT)
            {
                switch (featureState.IState)
                {
                    case Feature.InstallState.NotInstalled_LT:
                    case Feature.InstallState.NotInstalled:
                        return SetDisableStateForNotInstalled(out str);
                    default:
                        return SetDisableStateForNotEnabled(out str);
                }
            }
            else
            {
                switch (featureState.CState)
                {
                    case Feature.ConfigurationState.Enabled_LT:
                    case Feature.ConfigurationState.NotConfigurable_LT:
                    case Feature.ConfigurationState.Enabled:
                    case Feature.ConfigurationState.NotConfigurable: //We need to include not configurable because of Redline

                        status = SdRptTbl.StatusType.Pass;

                        // Without a dependant component the plain enabled text is used. With one,
                        // the text names the component as well.
                        if (String.IsNullOrEmpty(DependantComponent))
                        {
                            str = LtString.Format("EpClientFeatureStatus_Enabled_LT", UiName);
                        }
                        else
                        {
                            var statusCode = IsDependantComponentInstalled ? "EpClientFeatureStatusDependantInstalled_Enabled_LT" : "EpClientFeatureStatusDependantNotInstalled_Enabled_LT";
                            str = LtString.Format(statusCode, DependantComponent, UiName);

                            // Example: an enabled feature whose dependant component was not found
                            // drops from Pass to Info.
                            if (!IsDependantComponentInstalled)
                                status = SdRptTbl.StatusType.Info;
                        }

                        TestStatus = TestStatusType.Enabled;
                        return status;
                    // Unknown configuration always returns Unknown, whether or not a dependant
                    // component is named; only the wording changes.
                    case Feature.ConfigurationState.Unknown_LT:
                    case Feature.ConfigurationState.Unknown:

                        if (String.IsNullOrEmpty(DependantComponent))
                        {
                            str = LtString.Format("EpClientFeatureStatus_NoDataForFeature_LT", UiName);
                        }
                        else
                        {
                            var statusCode = IsDependantComponentInstalled ? "EpClientFeatureStatus_DependantInstalledNoDataForFeature_LT" : "EpClientFeatureStatus_DependantNotInstalledNoDataForFeature_LT";
                            str = LtString.Format(statusCode, DependantComponent, UiName);
                        }

                        TestStatus = TestStatusType.Unknown;
                        return SdRptTbl.StatusType.Unknown;
                    default:
                        return SetDisableStateForNotEnabled(out str);
                }
            }
        }

        private SdRptTbl.StatusType SetDisableStateForNotEnabled(out string str)
        {
            return SetDisableState("EpClientFeatureStatus_NotEnabledServer_LT",
                                    "EpClientFeatureStatus_DisabledWorkstation_LT",
                                    "EpClientFeatureStatus_Disabled_LT",
                                    out str);
        }

        private SdRptTbl.StatusType SetDisableStateForNotInstalled(out string str)
        {
            return SetDisableState("EpClientFeatureStatus_NotInstalledServer_LT",
                                    "EpClientFeatureStatus_NotInstalledWorkstation_LT",
                                    "EpClientFeatureStatus_NotInstalled_LT",
                                    out str);
        }

        /// <summary>
        /// Chooses wording and status for a feature that is off. An exact EpClientFeatureNAC
        /// instance always gets Info with the plain key, even though it is also optional. An
        /// optional feature on a server uses the server key, and an optional one elsewhere uses the
        /// workstation key; both return OptionalStatus and record DisabledButOptional. Anything
        /// else is Fail with Disabled. Example: an optional sub-feature with OptionalStatus Info
        /// that is not installed yields Info with the not-installed workstation key.
        /// </summary>
        private SdRptTbl.StatusType SetDisableState(string notEnabledServer, string notEnabledWorkstation, string notEnabled, out string str)
        {
            if (this.GetType() == typeof(EpClientFeatureNAC))
            {
                str = LtString.Format(notEnabled, UiName);
                TestStatus = TestStatusType.DisabledButOptional;
                return SdRptTbl.StatusType.Info;
            }
            else if (_IsServer && IsOptional)
            {
                str = LtString.Format(notEnabledServer, UiName);
                TestStatus = TestStatusType.DisabledButOptional;
                return OptionalStatus;
            }
            else if (IsOptional)
            {
                str = LtString.Format(notEnabledWorkstation, UiName);
                TestStatus = TestStatusType.DisabledButOptional;
                return OptionalStatus;
            }

            str = LtString.Format(notEnabled, UiName);
            TestStatus = TestStatusType.Disabled;
            return SdRptTbl.StatusType.Fail;
        }

        /// <summary>
        /// Turns a group's combined status into its final status and text. Pass and Info both mean
        /// enabled and become Pass, or Info when a named dependant component is missing. Fail and
        /// Warning keep their status, and the group reads as partially disabled if it or any child
        /// recorded Enabled. Unknown gets the no-data text. Example: children Enabled and Disabled
        /// with combined Fail give the partially-disabled text.
        /// </summary>
        private void SetResultAndFinalStatus()
        {
            switch (Status)
            {
                case SdRptTbl.StatusType.Pass:
                case SdRptTbl.StatusType.Info:

                    Status = SdRptTbl.StatusType.Pass;

                    if (String.IsNullOrEmpty(DependantComponent))
                    {
                        Result = LtString.Format("EpClientFeatureStatus_Enabled_LT", UiName);
                    }
                    else
                    {
                        var statusCode = IsDependantComponentInstalled ? "EpClientFeatureStatusDependantInstalled_Enabled_LT" : "EpClientFeatureStatusDependantNotInstalled_Enabled_LT";
                        Result = LtString.Format(statusCode, DependantComponent, UiName);

                        if (!IsDependantComponentInstalled)
                            Status = SdRptTbl.StatusType.Info;
                    }
                    break;

                case SdRptTbl.StatusType.Fail:
                case SdRptTbl.StatusType.Warning:

                    if (HasSubFeatures)
                        Result = AreSomeFeaturesEnabled() ? LtString.Format("EpClientFeatureStatus_PartiallyDisabled_LT", UiName) : LtString.Format("EpClientFeatureStatus_Disabled_LT", UiName);
                    else if (String.IsNullOrEmpty(DependantComponent))
                        Result = LtString.Format("EpClientFeatureStatus_Disabled_LT", UiName);
                    else
                    {
                        var statusCode = IsDependantComponentInstalled ? "EpClientFeatureStatusDependantInstalled_Disabled_LT" : "EpClientFeatureStatusDependantNotInstalled_Disabled_LT";
                        Result = LtString.Format(statusCode, DependantComponent, UiName);

                        if (!IsDependantComponentInstalled)
                            Status = SdRptTbl.StatusType.Info;
                    }

                    break;

                case SdRptTbl.StatusType.Unknown:
                    Result = LtString.Format("EpClientFeatureStatus_NoDataForFeature_LT", UiName);
                    break;
            }
        }

        /// <summary>
        /// Only reached for groups, so SubFeatures is non-null here; the group's own recorded state
        /// is checked before its children.
        /// </summary>
        private bool AreSomeFeaturesEnabled()
        {
            if (TestStatus == TestStatusType.Enabled)
                return true;

            foreach (var feature in SubFeatures)
                if (feature.TestStatus == TestStatusType.Enabled)
                    return true;

            return false;
        }
    }

    /// <summary>
    /// A feature whose dependant component is detected through the registry key in RegKey, read on
    /// the host view.
    /// </summary>
    class EpClientFeatureWithCheck : EpClientFeature
    {
        internal string RegKey { get; set; }

        /// <summary>
        /// A found key marks the component installed and switches OptionalStatus to Warning before
        /// the normal test. With the key present, an optional feature that is off reports Warning
        /// instead of its configured OptionalStatus.
        /// </summary>
        protected override FeatureTestStatus Test(EPClientFeatures featureStates)
        {
            try
            {
                using (Alvovio.Diag.Framework.Win.RegKey key = Alvovio.Diag.Framework.Win.RegKey.Open(RegKey, SystemView.Host))
                    if (key != null)
                    {
                        IsDependantComponentInstalled = true;
                        OptionalStatus = SdRptTbl.StatusType.Warning;
                    }
            }
            catch { }

            return base.Test(featureStates);
        }
    }

    class EpClientFeatureNAC : EpClientFeature
    {
        /// <summary>
        /// Shows a fixed display key in place of Name; Name is still what finds its stored state.
        /// </summary>
        protected override string UiName{ get { return "EpClientNACS_LT"; }}
        /// <summary>
        /// For the local client's SEP_14 major release value, this entry is left out of the run and
        /// the title checks.
        /// </summary>
        internal override bool IsAFeature { get { if (EPClient.Local.MajorRelease == EPClient.MajorRelease.SEP_14) return false; return true; } }
    }

    /// <summary>
    /// List of available features in EPClient product.
    /// </summary>
    static class EpClientFeatures
    {
        /// <summary>
        /// Built once by the static constructor and shared by every run; list order is the order
        /// results are added.
        /// </summary>
        internal static List<EpClientFeature> Features;

        /// <summary>
        /// Four top-level entries: three groups with sub-features, and one optional leaf handled as
        /// EpClientFeatureNAC. Optional sub-features default to Info when off, and two of them look
        /// for a dependant component in the registry.
        /// </summary>
        static EpClientFeatures()
        {
            Features = new List<EpClientFeature>()
            {
                new EpClientFeature() {Name = "GF_VirusAndSpyProt_LT", SubFeatures = new List<EpClientFeature>()
                                                                    {
                                                                        new EpClientFeature() {Name = "GF_DownloadInsight_LT"},

                                                                        new EpClientFeatureWithCheck() {Name = "GF_NotesScanner_LT", IsOptional = true, OptionalStatus = SdRptTbl.StatusType.Info, 
                                                                            RegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Lotus\Notes", DependantComponent = "Lotus Notes"},

                                                                        new EpClientFeatureWithCheck() {Name = "GF_OutlookScan_LT", IsOptional = true, OptionalStatus = SdRptTbl.StatusType.Info, 
                                                                            RegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\Outlook", DependantComponent = "Microsoft Outlook"},
                                                                        
                                                                        new EpClientFeature() {Name = "GF_Pop3SmtpScan_LT", IsOptional = true, OptionalStatus = SdRptTbl.StatusType.Info}
                                                                    }},
                new EpClientFeature() {Name = "GF_ProactiveThreatProt_LT", SubFeatures = new List<EpClientFeature>()
                                                                        {
                                                                            new EpClientFeature() {Name = "GF_SonarProt_LT"},
                                                                            new EpClientFeature() {Name = "GF_AppAndDevControl_LT"},                                                                        
                                                                        }},
                new EpClientFeature() {Name = "GF_NWThreatProt_LT", SubFeatures = new List<EpClientFeature>()
                                                                {
                                                                    new EpClientFeature() {Name = "GF_FirewallProt_LT"},
                                                                    new EpClientFeature() {Name = "GF_IntrusionProt_LT"},
                                                                }},

                new EpClientFeatureNAC() {Name = "GF_HostIntegrity_LT", IsOptional = true, OptionalStatus = SdRptTbl.StatusType.Info}
            };
        }
    }

    /// <summary>
    /// Analyze whether any key feature in an EpClient is disabled.
    /// </summary>
    public class EpClientFeatureStatus : Reporter
    {
        /// <summary>
        /// Holds the no-data key until a successful Run sets it through SetRptTitle.
        /// </summary>
        public override string Title
        {
            get
            {
                return _Title;
            }
        }

        private string _Title = "EpClientFeatureStatus_NoData_LT";
        public override string TitleForReporting { get { return "Are the Endpoint Protection Client features enabled?"; } }
        public override String ShortName { get { return @"EPClient"; } }
        public override CategoryType Category { get { return CategoryType.EndpointProtection; } }        
        public override string Overview { get { return "EpClientFeatureStatus_Overview_LT"; } }
        public override String Problem { get { return String.Empty; } }

        /// <summary>
        /// Builds two knowledge-base entries, with indices 0 and 1, on every read.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName rptName = new ObjectName(this, ShortName);

                List<RptKb> rptKbList = new List<RptKb>();

                rptKbList.Add(new RptKb("EpClientFeatureStatus_SecurityBestPracticesKb_LT", rptName, 0, String.Empty, "http://www.vendor.example/page.jsp?id=stopping_malware"));
                rptKbList.Add(new RptKb("EpClientFeatureStatus_SecurityRecommendationsKb_LT", rptName, 1, String.Empty, "https://support.vendor.example/en_US/article.TECH173752.html"));

                return rptKbList;
            }
        }

        /// <summary>
        /// Returns NotAvailable when no stored feature states exist; GetFeatures has already set
        /// Status to Unknown. Otherwise each counted top-level feature adds its result and the
        /// title is set. An exception is reported to the test result log and gives Failure, leaving
        /// the title unchanged.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            try
            {
                var featureStates = GetFeatures();

                if (featureStates == null)
                    return SdCmdTbl.Status.NotAvailable;

                // Server wording is chosen only when the stored system platform type is Server.
                bool isServer = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir).PlatformType == SdOs.OsPlatformType.Server;

                foreach (var feature in EpClientFeatures.Features)
                    if (feature.IsAFeature)
                        AddTest(feature.RunTests(featureStates, isServer).Create());

                SetRptTitle();
                return SdCmdTbl.Status.Success;
            }
            catch (Exception e)
            {
                e.ReportTo(ReportException.To.RptTestResultLog);
            }

            return (SdCmdTbl.Status.Failure);
        }

        /// <summary>
        /// Checks in order: all enabled, all disabled, overall Unknown, else some disabled.
        /// Example: all features Enabled but one with Unknown gives neither all-title; Status
        /// Unknown then yields no-data, any other status yields some-disabled.
        /// </summary>
        private void SetRptTitle()
        {
            if (AreAllFeatures(EpClientFeature.TestStatusType.Enabled))
                _Title = "EpClientFeatureStatus_AllEnabled_LT";
            else if (AreAllFeatures(EpClientFeature.TestStatusType.Disabled))
                _Title = "EpClientFeatureStatus_AllDisabled_LT";
            else if (Status.Equals(SdRptTbl.StatusType.Unknown))
                _Title = "EpClientFeatureStatus_NoData_LT";
            else
                _Title = "EpClientFeatureStatus_SomeDisabled_LT";
        }

        /// <summary>
        /// Looks up the stored object by its full type name for the execution directory. A missing
        /// value, or one of another type, gives null and marks the report Unknown.
        /// </summary>
        private EPClientFeatures GetFeatures()
        {
            EPClientFeatures featureStates = SdVarClass.Lookup(Db, new ObjectName("Alvovio.Diag.Products.EPClientFeatures"), App.Current.ExecutionDir) as EPClientFeatures;

            if (featureStates != null)
                return featureStates;

            Status = SdRptTbl.StatusType.Unknown;
            return null;
        }

        /// <summary>
        /// Compares only top-level entries with IsAFeature true, each by its own recorded state
        /// rather than its children's. With no counted entries it returns true.
        /// </summary>
        private bool AreAllFeatures(EpClientFeature.TestStatusType testStatus)
        {
            foreach (var featureType in EpClientFeatures.Features)
                if (featureType.TestStatus != testStatus && featureType.IsAFeature)
                   return false;

            return true;
        }
    }
}
