/*
 * Builds a sorted list of client protection features, each with an install state and a
 * configuration state, and writes it to the database. Run calls SetInstall and then SetConfig.
 * SetInstall picks a feature set by the product version string and reads each feature's install
 * state from its MSI feature record. SetConfig then walks the same list and sets each
 * configuration state from a registry value or from policy XML read through EPClientDataFormatter.
 * The list lives in the epClientFeatures field, so SetConfig only sees features that SetInstall
 * has already added.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// 
    /// Data Formatter that determines the Feature Configuration States
    /// 
    public class GetFeatures : DataFormatter
    {
        /// 
        /// created the EPClientFeatures object
        /// 
        private EPClientFeatures epClientFeatures = new EPClientFeatures();

        /// 
        /// main method used when running getfeatures script command
        /// 
        /// status
        public override SdCmdTbl.Status Run()
        {
            // Status stays Unknown only until the try block either completes, giving Success, or
            // throws, giving Exception.
            SdCmdTbl.Status status = SdCmdTbl.Status.Unknown;
            try
            {
                // SetInstall fills FeatureList and SetConfig iterates that same list, so swapping
                // these two calls would leave SetConfig with nothing to configure.
                SetInstall();
                SetConfig();

                // Sorting by Name makes the written order independent of the order the version
                // branches add features; string.Compare with two arguments compares
                // culture-sensitively.
                epClientFeatures.FeatureList.Sort(
                    delegate (Feature x, Feature y)
                    {
                        return string.Compare(x.Name, y.Name);
                    }
                );

                // Write is reached only when every earlier step succeeded, so any exception before
                // it means nothing is written.
                epClientFeatures.Write(this.Db);

                status = SdCmdTbl.Status.Success;
            }
            catch (Exception)
            {
                // Every exception type collapses to the same Exception status, and the partly
                // built list is discarded.
                status = SdCmdTbl.Status.Exception;
            }
            return status;
        }

        /// 
        /// determines the installed state for each feature
        /// db.Product table does not exist for 12.0 so
        /// this additional check is to support for possibly both 11 and 12
        /// 
        private void SetInstall()
        {
            SdProd sdProdInfo = SdProd.Lookup(this.Db, "EPClient");
            // This is a prefix test, so "12.0.1" takes this branch while "12.1.0" does not and
            // falls to the else branch.
            if (sdProdInfo.Version.StartsWith("11.0") ||
                sdProdInfo.Version.StartsWith("12.0"))
            {
                // Each Feature takes a display key, an MSI feature name used for the install
                // lookup and the special cases in SetConfig, and a FindFeatureType that picks the
                // SetConfig case. The paths that follow depend on that type; RegistryWow64 means
                // the value is read from the 32-bit registry view.
                epClientFeatures.FeatureList.Add(new Feature("GF_AntiVirusAndAntiSpy_LT", "SAVMain",
                        Feature.FindFeatureType.RegistryWow64,
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\AV\Storages\Filesystem\RealTimeScan",
                        @"OnOff"));
                // DatFileElement features only get a configuration state when the MSI name is
                // "DCMain", because SetConfig handles no other name in that case.
                epClientFeatures.FeatureList.Add(new Feature("GF_AppAndDevControl_LT",
                        "DCMain", Feature.FindFeatureType.DatFileElement,
                        @"/TridentConfig/Profile/Locations/Location",
                        @"/TridentConfig/Profile/Locations/Location/OSProtectionSettingGroupLink"));
                // FindFeatureType.None always yields NotConfigurable_LT, so this entry carries no
                // path to read.
                epClientFeatures.FeatureList.Add(new Feature("GF_Firewall_LT",
                        "GF_Firewall_LT", Feature.FindFeatureType.None,
                        string.Empty));
                // This entry reuses "GF_Firewall_LT" as its MSI name, so its install state comes
                // from the same MSI lookup as the entry above. Its registry value is read from the
                // native 64-bit view.
                epClientFeatures.FeatureList.Add(new Feature("GF_IntrusionPrev_LT",
                        "GF_Firewall_LT", Feature.FindFeatureType.RegistryNative,
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SMC",
                        @"smc_engine_status"));
                epClientFeatures.FeatureList.Add(new Feature("GF_NotesScanner_LT",
                        "NotesSnapin", Feature.FindFeatureType.RegistryWow64,
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\AV\Storages\LotusNotes\RealTimeScan",
                        @"OnOff"));
                epClientFeatures.FeatureList.Add(new Feature("GF_OutlookScan_LT",
                        "OutlookSnapin", Feature.FindFeatureType.RegistryWow64,
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\AV\Storages\MicrosoftExchangeClient\RealTimeScan",
                        @"OnOff"));
                epClientFeatures.FeatureList.Add(new Feature("GF_Pop3SmtpScan_LT",
                        "Pop3Smtp", Feature.FindFeatureType.RegistryWow64,
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\AV\Storages\InternetMail\RealTimeScan",
                        @"OnOff"));
                // The Unknown type is left untouched by SetConfig, so this feature keeps whatever
                // configuration state Feature starts with.
                epClientFeatures.FeatureList.Add(new Feature("GF_ProactiveThreatProt_LT",
                        "COHMain", Feature.FindFeatureType.Unknown, string.Empty));
            }
            else
            {
                // A policy-link feature uses Path1 and Path2 to read an element whose value
                // becomes the policy link, then Path3 and Path4 to find the attribute named last
                // under that link.
                epClientFeatures.FeatureList.Add(new Feature("GF_AppAndDevControl_LT", "DCMain",
                        Feature.FindFeatureType.DatFileAttributePolicyLink,
                        @"/TridentConfig/Profile/Locations/Location",
                        @"/TridentConfig/Profile/Locations/Location/OSProtectionSettingGroupLink",
                        @"/TridentConfig/Profile/GlobalGroups/OSProtectionSettingGroupZone/OSProtectionSettingGroup",
                        @"/TridentConfig/Profile/GlobalGroups/OSProtectionSettingGroupZone/OSProtectionSettingGroup",
                        @"EnableOSProtection"));
                epClientFeatures.FeatureList.Add(new Feature("GF_FirewallProt_LT",
                        "Firewall", Feature.FindFeatureType.RegistryNative,
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SMC",
                        @"smc_engine_status"));
                // Path1 and Path2 are the same here, so the second selection resolves to the
                // matched node itself and EnableIds is read from it.
                epClientFeatures.FeatureList.Add(new Feature("GF_IntrusionProt_LT",
                        "ITPMain", Feature.FindFeatureType.DatFileAttribute,
                        @"/TridentConfig/Profile/GlobalGroups/SecuritySettingZone/SecuritySetting",
                        @"/TridentConfig/Profile/GlobalGroups/SecuritySettingZone/SecuritySetting",
                        @"EnableIds"));
                epClientFeatures.FeatureList.Add(new Feature("GF_NWThreatProt_LT",
                        "NTPMain", Feature.FindFeatureType.None, string.Empty));
                epClientFeatures.FeatureList.Add(new Feature("GF_NotesScanner_LT",
                        "NotesSnapin", Feature.FindFeatureType.RegistryWow64,
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\AV\Storages\LotusNotes\RealTimeScan",
                        @"OnOff"));
                epClientFeatures.FeatureList.Add(new Feature("GF_OutlookScan_LT",
                        "OutlookSnapin", Feature.FindFeatureType.RegistryWow64,
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\AV\Storages\MicrosoftExchangeClient\RealTimeScan",
                        @"OnOff"));
                epClientFeatures.FeatureList.Add(new Feature("GF_Pop3SmtpScan_LT",
                        "Pop3Smtp", Feature.FindFeatureType.RegistryWow64,
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\AV\Storages\InternetMail\RealTimeScan",
                        @"OnOff"));
                epClientFeatures.FeatureList.Add(new Feature("GF_ProactiveThreatProt_LT",
                    "PTPMain", Feature.FindFeatureType.None, string.Empty));
                // When the client is not managed, SetConfig forces this "TruScan" feature to
                // Unknown_LT before any policy lookup.
                epClientFeatures.FeatureList.Add(new Feature("GF_SonarProt_LT",
                    "TruScan", Feature.FindFeatureType.DatFileAttributePolicyLink,
                    @"/TridentConfig/Profile/Locations/Location",
                    @"/TridentConfig/Profile/Locations/Location/HPPPolicyLink",
                    @"/TridentConfig/Profile/GlobalGroups/HPPPolicyZone/HPPPolicy",
                    @"/TridentConfig/Profile/GlobalGroups/HPPPolicyZone/HPPPolicy/BASHPolicy",
                    @"Enabled"));
                epClientFeatures.FeatureList.Add(new Feature("GF_VirusAndSpyProt_LT",
                    "SAVMain", Feature.FindFeatureType.RegistryWow64,
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\AV\Storages\Filesystem\RealTimeScan",
                    @"OnOff"));

                // Host integrity is listed only when the local major release compares below the
                // named release. It shares the "SAVMain" MSI name, so its install state matches
                // the virus protection entry.
                if (EPClient.Local.MajorRelease < EPClient.MajorRelease.SEP_12_1_6)
                {
                    epClientFeatures.FeatureList.Add(new Feature("GF_HostIntegrity_LT",
                        "SAVMain", Feature.FindFeatureType.RegistryNative,
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\NAC\SNAC",
                        @"EnableSNACNP"));
                }
                // Download reads DAOn from the same key as the virus protection entry. SetConfig
                // also treats an empty DAOn value as enabled, but only on an unmanaged client.
                epClientFeatures.FeatureList.Add(new Feature("GF_DownloadInsight_LT",
                    "Download", Feature.FindFeatureType.RegistryWow64,
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\AV\Storages\Filesystem\RealTimeScan",
                    @"DAOn"));
            }

            // The initial instance is replaced on the first pass through the loop; only the
            // variable is reused.
            MsiFeature sdfeature = new MsiFeature();
            foreach (Feature feature in epClientFeatures.FeatureList)
            {
                try
                {
                    // The MSI name is lowercased before lookup, so "SAVMain" is looked up as
                    // "savmain".
                    sdfeature = MsiFeature.Lookup(this.Db, feature.MSIName.ToLower());
                    feature.IState = TranslateIState((MsiFeatureInstallState)sdfeature.InstallStateI);
                }
                catch (NullReferenceException)
                {
                    // A NullReferenceException while fetching or reading the record marks the
                    // feature NotInstalled_LT. Any other exception leaves IState as it was, and
                    // the loop moves on to the next feature.
                    feature.IState = Feature.InstallState.NotInstalled_LT;
                }
                catch
                {
                }
            }
        }

        /// 
        ///  determines the install state for a given MSIFeature
        ///  Missing/Nonexistent is counted as not installed regardless.
        /// 
        private Feature.InstallState TranslateIState(MsiFeatureInstallState state)
        {
            // Installed (Advertise), not installed (Missing) and partially installed
            // (UnknownInstallState) are mapped; every other MSI state becomes Unknown_LT.
            switch (state)
            {
                case MsiFeatureInstallState.Advertise:
                    return Feature.InstallState.Installed_LT;
                case MsiFeatureInstallState.Missing:
                    return Feature.InstallState.NotInstalled_LT;
                case MsiFeatureInstallState.UnknownInstallState:
                    return Feature.InstallState.PartiallyFunctional_LT;
                default:
                    return Feature.InstallState.Unknown_LT;
            }
        }


        /// 
        /// Determines the configuration state for each feature
        /// within the script
        /// 
        private void SetConfig()
        {
            // One formatter instance serves every feature, and its properties are overwritten per
            // feature. Each case must set every property it relies on, or values from the previous
            // feature carry over.
            EPClientDataFormatter formatter = new EPClientDataFormatter(Db,
                ScriptItemList);
            // Management mode is read once and applies to every feature in the loop.
            bool IsManaged = new ManagementMode(this).IsManaged;

            foreach (Feature feature in epClientFeatures.FeatureList)
            {
                // These unmanaged overrides run before the switch and skip it through continue, so
                // TruScan and DCMain never reach their normal lookups on an unmanaged client.
                if (!IsManaged)
                {
                    if (feature.MSIName.Equals("TruScan"))
                    {
                        feature.CState = Feature.ConfigurationState.Unknown_LT;
                        continue;
                    }
                    // the disabling of app control is a client activity and the
                    // current client will not have it - the files will show a disabled
                    // feature, which is not truly the case
                    if (feature.MSIName.Equals("DCMain"))
                    {
                        feature.CState = Feature.ConfigurationState.NotConfigurable_LT;
                        continue;
                    }
                }
                // The FindFeatureType chosen in SetInstall decides which source is read. A case
                // that sets no state leaves the feature's earlier CState in place.
                switch (feature.FFType)
                {
                    case Feature.FindFeatureType.Unknown:
                        break;

                    case Feature.FindFeatureType.None:
                        feature.CState = Feature.ConfigurationState.NotConfigurable_LT;
                        break;

                    case Feature.FindFeatureType.DatFileAttribute:
                        formatter.AttributeValueVarName = feature.MSIName;
                        formatter.AttributeValueNode1 = feature.Path1;
                        formatter.AttributeValueNode2 = feature.Path2;
                        formatter.AttributeName = feature.AttributeName;
                        // PolicyLink is cleared because a preceding policy-link feature may have
                        // set it on the shared formatter.
                        formatter.PolicyLink = string.Empty;
                        // Reading AttributeValue performs the lookup. "1" maps to Enabled, "0" to
                        // Disabled, and any other text or null maps to Unknown.
                        string DFAfeature = formatter.AttributeValue;

                        if (DFAfeature != null)
                        {
                            if (DFAfeature.Equals("1"))
                            {
                                feature.CState = Feature.ConfigurationState.Enabled_LT;
                            }
                            else if (DFAfeature.Equals("0"))
                            {
                                feature.CState = Feature.ConfigurationState.Disabled_LT;
                            }
                            else
                            {
                                feature.CState = Feature.ConfigurationState.Unknown_LT;
                            }
                        }
                        else
                        {
                            feature.CState = Feature.ConfigurationState.Unknown_LT;
                        }
                        break;

                    case Feature.FindFeatureType.DatFileAttributePolicyLink:
                        formatter.ElementValueVarName = feature.MSIName;
                        formatter.ElementValueNode1 = feature.Path1;
                        formatter.ElementValueNode2 = feature.Path2;

                        // The "2" suffix keeps the attribute lookup under a different name from
                        // the element lookup, for example "DCMain" and "DCMain2".
                        formatter.AttributeValueVarName = feature.MSIName + "2";
                        formatter.AttributeValueNode1 = feature.Path3;
                        formatter.AttributeValueNode2 = feature.Path4;
                        formatter.AttributeName = feature.AttributeName;

                        // The element must be read first, because its value becomes the PolicyLink
                        // that the following AttributeValue read uses.
                        string policyLocation = formatter.ElementValue;
                        formatter.PolicyLink = policyLocation;
                        string DFAPLfeature = formatter.AttributeValue;

                        // check the policy based version of the attribute value

                        if (DFAPLfeature != null)
                        {
                            if (DFAPLfeature.Equals("1"))
                            {
                                feature.CState = Feature.ConfigurationState.Enabled_LT;
                            }
                            else if (DFAPLfeature.Equals("0"))
                            {
                                feature.CState = Feature.ConfigurationState.Disabled_LT;
                            }
                            else
                            {
                                feature.CState = Feature.ConfigurationState.Unknown_LT;
                            }
                        }
                        else
                        {
                            feature.CState = Feature.ConfigurationState.Unknown_LT;
                        }
                        break;

                    case Feature.FindFeatureType.DatFileElement:
                        formatter.ElementValueVarName = feature.MSIName;
                        formatter.ElementValueNode1 = feature.Path1;
                        formatter.ElementValueNode2 = feature.Path2;
                        string DFEfeature = formatter.ElementValue;

                        // Only DCMain gets a state here. An empty element means Disabled, and any
                        // other result, null included, means Enabled.
                        if (feature.MSIName.Equals("DCMain"))
                        {
                            if (DFEfeature == string.Empty)
                            {
                                feature.CState = Feature.ConfigurationState.Disabled_LT;
                            }
                            else
                            {
                                feature.CState = Feature.ConfigurationState.Enabled_LT;
                            }
                        }
                        break;

                    // The native case reads the 64-bit view. "0" means Disabled and every other
                    // value, such as "1" or "2", means Enabled. Any exception leaves CState
                    // unchanged.
                    case Feature.FindFeatureType.RegistryNative:
                        try
                        {
                            StRegValue regfeaturenative = StRegValue.LookupByPath(
                                this.Db, feature.Path1, feature.Path2,
                                SystemView.Forced64BitView);
                            if (regfeaturenative.Value.Equals("0"))
                            {
                                feature.CState = Feature.ConfigurationState.Disabled_LT;
                            }
                            else
                            {
                                feature.CState = Feature.ConfigurationState.Enabled_LT;
                            }
                        }
                        catch
                        {
                        }
                        break;

                    // The Wow64 case reads the 32-bit view. Values other than "1" or "0" leave
                    // CState unchanged, except an empty Download value on an unmanaged client,
                    // which counts as Enabled. Exceptions are ignored.
                    case Feature.FindFeatureType.RegistryWow64:
                        try
                        {
                            StRegValue regfeaturewow64 = StRegValue.LookupByPath(this.Db,
                                feature.Path1, feature.Path2, SystemView.Forced32BitView);
                            if (regfeaturewow64.Value.Equals("1"))
                            {
                                feature.CState = Feature.ConfigurationState.Enabled_LT;
                            }
                            else if (regfeaturewow64.Value.Equals("0"))
                            {
                                feature.CState = Feature.ConfigurationState.Disabled_LT;
                            }
                            else if (regfeaturewow64.Value.Equals("") &&
                                     !IsManaged && feature.MSIName.Equals("Download"))
                            {
                                feature.CState = Feature.ConfigurationState.Enabled_LT;
                            }
                        }
                        catch
                        {
                        }
                        break;
                }
            }
        }
    }
}
