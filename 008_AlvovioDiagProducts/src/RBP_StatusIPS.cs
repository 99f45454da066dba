/*
 * Reports whether the endpoint client's intrusion prevention component is installed and switched
 * on, as rows in a diagnostic report. Run calls IPSStatus, which first checks for the installed
 * product and its MSI feature, picking the product name and the feature name by version prefix.
 * Only if that feature exists does it read the EnableIds attribute from the encrypted client
 * configuration. Each outcome adds one single-column "IPSStatus" test row. Failures that can't be
 * judged change RunStatus and Status instead of, or as well as, adding a row.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    /// <summary>
    ///  Reporter name is RBP_StatusIPS
    /// </summary>
    [ProdScanClassPublic]    
    public class RBP_StatusIPS : Reporter
    {
        //RBP_StatusIPS: <set_ShortName>
        public override string ShortName
        {
           get { return "EPClient"; }
        }
        //</set_ShortName>

        //RBP_StatusIPS: <set_CategoryType>
        public override CategoryType Category
        {
           get { return CategoryType.Diagnostics; }
        }
        //</set_CategoryType>

        //RBP_StatusIPS: <set_Overview>
        public override string Overview
        { 
           get { return "EPClient_RBP_StatusIPS_Overview_LT"; }
        }
        //</set_Overview>

        //RBP_StatusIPS: <set_Problem>
        public override string Problem
        {
           get { return string.Empty; }
        }
        //</set_Problem>

        //RBP_StatusIPS: <override_TitleForReporting>
        public override string TitleForReporting
        {
            get { return "Is Intrusion Prevention System is enabled?"; }
        }
        //</override_TitleForReporting>

        //RBP_StatusIPS: <override_RptKbList>
        public override List<RptKb> RptKbList
        {
            get
            {
                var list = new List<RptKb>();
		// One KB entry at index 0; the last argument is passed through as the article identifier.
		list.Add(NewKb("EPClient_RBP_StatusIPS_KBTitle_LT", 0, "EPClient_RBP_StatusIPS_KBPurpose_LT", "TECH95347"));
                return list;
            }
        }
        //</override_RptKbList>

        //RBP_StatusIPS: <Reporter_ctor>
        public RBP_StatusIPS()
            : base()
        {
            // Report title keys per status type, so the report heading follows the final Ok or
            // Warning status of the tests.
            RptTitleList.AddRange(new[]
                {
                    new RptTitle(SdRptTbl.StatusType.Ok, "EPClient_RBP_StatusIPS_TitleOk_LT"),
                    new RptTitle(SdRptTbl.StatusType.Warning, "EPClient_RBP_StatusIPS_TitleWarning_LT"),
                    new RptTitle(SdRptTbl.StatusType.Columnsonly, "EPClient_RBP_StatusIPS_Title_LT")
                });

        }
        //</Reporter_ctor>

        //RBP_StatusIPS: <override_Run>
        public override SdCmdTbl.Status Run()
        {
            // Run returns Completed whatever the checks find. Problems surface through the test
            // rows and through the RunStatus and Status values the helpers set.
            IPSStatus();
            
            return SdCmdTbl.Status.Completed;
        }
        //</override_Run>

        private void IPSStatus()
        {
            bool installed = IPSInstalled();

            // Enablement is read only once the feature is found. When it isn't, IPSInstalled has
            // already added its Warning row, or no row at all if an exception was caught.
            if (!installed)
                return;
            else 
                IPSEnabled();
        }

        private bool IPSInstalled()
        {
            bool result = false;
            try
            {
                // If this returns null, the StartsWith call below throws into the catch, so the
                // method returns false without adding a row.
                string version = SdProd.GetVersion(Db, SdProd.ProductShortName.EPClient.ToString());

                MsiProductInfo MSI;

                // A version such as "12.0.x" is looked up under the product name ending in
                // "Client". Every other version, 11.0 included, uses the shorter name.
                if (version.StartsWith("12.0"))
                { 
                
                    MSI = MsiProductInfo.LookupProduct(Db, "Alvovio Endpoint Protection Client", false, true);
                }
                else
                {
                    MSI = MsiProductInfo.LookupProduct(Db, "Alvovio Endpoint Protection", false, true);

                }
                
                if (MSI != null)
                {
                    MsiProductFeature feature;
                    string featureName;

                    // Versions 11.0 and 12.0 check the "firewall" feature and all others check
                    // "itpmain". For example, "14.3.1" checks "itpmain", while "11.0.6" uses the
                    // short product name but the "firewall" feature.
                    if (version.StartsWith("11.0") || version.StartsWith("12.0"))
                    {
                        featureName = "firewall";
                        feature = MsiProductFeature.LookupFeature(Db, MSI.m_guid, featureName);
                    }
                    else
                    {
                        featureName = "itpmain";
                        feature = MsiProductFeature.LookupFeature(Db, MSI.m_guid, featureName);
                    }

                    if (feature != null)
                    {
                        result = true;
                        // The Ok row reports the feature name as stored in the found record, not
                        // the name that was searched for.
                        AddTest(new RptTestSingleCol("IPSStatus", SdRptTbl.StatusType.Ok, LtString.Format("EPClient_RBP_StatusIPS_MSIFeature_Installed_LT", feature.m_feature_name)));
                    }
                    else
                    {
                        result = false;
                        // The Warning row names the feature that was searched for, since no record
                        // exists to take a name from.
                        AddTest(new RptTestSingleCol("IPSStatus", SdRptTbl.StatusType.Warning, LtString.Format("EPClient_RBP_StatusIPS_MSIFeature_NotInstalled_LT", featureName)));
                    }
                }
                else
                {
                    result = false;
                    // No product record was found under either name, so nothing is known about the
                    // feature.
                    AddTest(new RptTestSingleCol("IPSStatus", SdRptTbl.StatusType.Warning, LtString.Format("EPClient_RBP_StatusIPS_IPSStatus_NoData_LT")));
                }
            }
            catch (Exception)
            {
            }
            // Returns false for a missing product, a missing feature, or any caught exception.
            return result;
        }

        // when IPS is enabled ClientConfigAttr = 1, when IPS is disabled ClientConfigAttr = 0


        private bool IPSEnabled()
        {
            bool result = false;
            try
            {
                // Path to the element holding the IPS switch inside the client configuration, with
                // the flag read from its EnableIds attribute.
                string elementName = @"/TridentConfig/Profile/GlobalGroups/SecuritySettingZone/SecuritySetting";
                string attributeName = @"EnableIds";

                // The parser takes this reporter, the element path and the attribute name. Callers
                // check DecryptionFailed before reading Attribute.
                ClientConfigParser clientConfigParser = new ClientConfigParser(this, elementName, attributeName);

                // Decryption failure marks the run as Error, the overall status as NoData, and
                // adds a NoData row, then stops before the attribute is read.
                if (clientConfigParser.DecryptionFailed)
                {
                    RunStatus = SdCmdTbl.Status.Error;
                    Status = SdRptTbl.StatusType.NoData;

                    AddTest(new RptTestSingleCol("IPSStatus", SdRptTbl.StatusType.NoData, "DecryptionFailed_LT"));

                    return false;
                }

                string attrvalue = clientConfigParser.Attribute;

                // A null or empty attribute sets Error and NoData but adds no row.
                if (!string.IsNullOrEmpty(attrvalue))
                {
                    if (attrvalue.Equals("0"))
                    {
                        result = false;
                        AddTest(new RptTestSingleCol("IPSStatus", SdRptTbl.StatusType.Warning, "EPClient_RBP_StatusIPS_IPSStatus_Disabled_LT"));
                    }
                    else if (attrvalue.Equals("1"))
                    {
                        result = true;
                        AddTest(new RptTestSingleCol("IPSStatus", SdRptTbl.StatusType.Ok, "EPClient_RBP_StatusIPS_IPSStatus_Enabled_LT"));
                    }
                    else
                    {
                        // A value other than "0" or "1", for example "2", sets RunStatus to Error
                        // but adds no row and leaves Status unchanged.
                        RunStatus = SdCmdTbl.Status.Error;
                    }
                }
                else
                {
                    RunStatus = SdCmdTbl.Status.Error;
                    Status = SdRptTbl.StatusType.NoData;
                }
            }
            catch (System.Exception)
            {
                // Any exception, from the parser or elsewhere, reports NotSupported and returns
                // false.
                RunStatus = SdCmdTbl.Status.NotSupported;
            }
            return result;
        }
    }
}
