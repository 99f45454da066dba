/*
 * Picks which definition-corruption check scripts apply to the local Endpoint Protection client
 * and adds them to the scan script. Add builds the _AddReports list from the client's major
 * release and two install probes: the MSI feature state for the IPS check and a registry value
 * read by HIIsEnabled for the HI check. It then hands each entry to AddToScriptFile with the
 * caller's loader, script, scan guid and source path. Run adds no test of its own; it only calls
 * RunAdditionalReports and returns Excluded. CanFixNow enables the corrupt-definitions autofix
 * only when the autofix feature flag is on and the client passes the version comparison.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Reporter to check all Alvovio Endpoint Protection client Definition Corruption. 
    /// </summary>
    public class RHC_DefinitionCorruptionAll : ReporterWithAutofix2<AutofixCorruptDefs>, IAddReports
    {
        /// <summary>
        /// Gets when autofix is applicable
        /// </summary>
        protected override bool CanFixNow
        {
            get
            {
                // Both conditions must hold. If the feature flag is off, the version comparison is
                // skipped because of short-circuit evaluation.
                return AutofixUtils.IsAutofixFeatureEnabled 
                    && EPClient.Local.ComparewithProductVersion("12.1.6608.6300");
            }
        }
        /// <summary>
        /// Gets title to be displayed in Manage report section and select report list. 
        /// </summary>
        public override string TitleForReporting
        {
            get
            {
                return "Are Endpoint Protection definitions corrupt?";
            }
        }
        /// <summary>
        /// Gets cmdline report name portion.
        /// </summary>
        public override string ShortName
        {
            get
            {
                return "EPClient";
            }
        }

        /// <summary>
        /// Gets report category
        /// </summary>
        public override CategoryType Category
        {
            get
            {
                return CategoryType.ConfigurationValidation;
            }
        }
        /// <summary>
        /// Gets report overview information description.
        /// </summary>
        public override string Overview
        {
            get
            {
                return "EPClient_RHC_DefinitionCorruptionAll_Overview_LT";
            }
        }
        /// <summary>
        /// Gets report problem information description.
        /// </summary>
        public override string Problem
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Gets list of knowledge base information for this report.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                List<RptKb> kbList = new List<RptKb>();

                // The KB entry is attributed to this reporter under its ShortName, so every KB
                // item it returns is tagged "EPClient".
                ObjectName source = new ObjectName(this, ShortName);
                kbList.Add(new RptKb(
                    "EPClient_RHC_DefinitionCorruptionAll_KBTitle_LT",
                    source,
                    (0),
                    "EPClient_RHC_DefinitionCorruptionAll_KBPurpose_LT",
                    "http://support.vendor.example/business/support/index?page=content&id=TECH<ID>"));
                return kbList;
            }
        }

        /// <summary>
        /// Add fills this list and then reads it. Nothing in this class clears it, so entries from
        /// earlier calls stay in it.
        /// </summary>
        private List<AddReport> _AddReports = new List<AddReport>();

        /// <summary>
        /// Collect Corrupt Definition report
        /// </summary>
        /// <param name="scriptFileLoader">ScriptFileLoader Object</param>
        /// <param name="script">Script Object</param>
        /// <param name="scanGuid">Scan guid</param>
        /// <param name="sourceFile">Script path</param>
        public void Add(ScriptFileLoader scriptFileLoader, Script script, string scanGuid, string sourceFile)
        {
            // Releases reported as Unknown or 12.0 get only the avenger and NTP scripts from this
            // block. The range checks below add more scripts only if the release value also
            // satisfies their comparisons.
            if (EPClient.Local.MajorRelease == EPClient.MajorRelease.Unknown || EPClient.Local.MajorRelease == EPClient.MajorRelease.SEP_12_0)
            {
                //avenger defs
                _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_AvengeDefs.xaml"));

                //NTP defs
                _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NTPDefs.xaml"));
            }

            // Each nested check below raises the minimum release, so newer clients collect every
            // script from the older ranges plus their own. For example, a 14.2 client gets BASH,
            // SCD, three iron scripts, EFA, SRTSP and SMR, which is eight scripts. It can also get
            // HI and IPS, but not the virus-definitions script.
            if (EPClient.Local.MajorRelease >= EPClient.MajorRelease.SEP_12_1)
            {
                // The virus-definitions script applies only to releases from 12.1 up to, but not
                // including, 14.0.
                if (EPClient.Local.MajorRelease < EPClient.MajorRelease.SEP_14_0)
                {
                    // check virus definitions
                    _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_VirusDefs.xaml"));
                }

                //BASH defs
                _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_BASHDefs.xaml"));

                //SCD defs
                _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_SCDDefs.xaml"));

                //iron defs
                _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_IronRevocationDefs.xaml"));

                //iron defs
                _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_IronSettingsDefs.xaml"));


                //iron Whitelist defs
                _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_IronWhiteListDefs.xaml"));

                // checks based on version
                if (EPClient.Local.MajorRelease >= EPClient.MajorRelease.SEP_12_2)
                {
                    //efa defs
                    _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_EfaVTDefs.xaml"));

                    //srtsp defs
                    _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_SRTSPSettingsDefs.xaml"));

                    // From 14.2 the SMR script is always added, the HI script is added only if
                    // HIIsEnabled returns true, and from 14.5.0 three more scripts follow.
                    if (EPClient.Local.MajorRelease >= EPClient.MajorRelease.SEP_14_2)
                    {
                        //SXL Malware Reputation defs
                        _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_SMRDefs.xaml"));


                        //HIDS definition corruption
                        if (HIIsEnabled())
                        {
                            _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_HIDefs.xaml"));
                        }

                        // 1405 related corruption checks
                        if (EPClient.Local.MajorRelease >= EPClient.MajorRelease.SEP_14_5_0)
                        {
                            //EDR Filters definition corruption
                            _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_EDRDefs.xaml"));

                            //Force Security Definitions definition corruption
                            _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_SDSDefs.xaml"));

                            //Seeding Targes Index Cache (STIC) file corruption
                            _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_STICDefs.xaml"));
                        }
                    }
                }

                //IPS defs, not reported on client 12.1.6
                try
                {
                    // Lookup replaces this placeholder instance. A null result means no record was
                    // found for the "itpmain" feature, and then the IPS script is skipped.
                    MsiFeature msiFeature = new MsiFeature();
                    // The database is opened only for the lookup. The returned object is checked
                    // after the using block has disposed the connection.
                    using (Db db = App.Current.Sdb.OpenDb())
                    {
                        msiFeature = MsiFeature.Lookup(db, "itpmain");
                    }

                    if (msiFeature != null)
                    {
                        // Only the Enabled and Locked install states queue the IPS script. Any
                        // other state leaves it out.
                        if ((msiFeature.InstallStateI == (int)MsiFeature.InstallState.Enabled || msiFeature.InstallStateI == (int)MsiFeature.InstallState.Locked))
                        {
                            _AddReports.Add(new AddReport("EPClient.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_IPSDefs.xaml"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure here only drops the IPS script. Scripts already queued are still
                    // added, because the loop below runs after this try block.
                    string s = ex.Message; // Nothing , Don't throw Nullrefe nce expception in VU.
                }
            }

            // Runs for every release. If nothing was queued, for example when the release matches
            // none of the checks above, no script is added.
            foreach (AddReport addReport in _AddReports)
            {
                addReport.AddToScriptFile(scriptFileLoader, script, scanGuid, sourceFile);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RHC_DefinitionCorruptionAll()
        {
            // Registers one title key for each report status: Ok, Warning, Error and Unknown. The
            // framework can then pick the title that matches the final status.
            RptTitleList.AddRange(new RptTitle[] {
                new RptTitle(SdRptTbl.StatusType.Ok, "EPClient_RHC_DefinitionCorruptionAll_Title_Ok_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning, "EPClient_RHC_DefinitionCorruptionAll_Title_Warning_LT"),
                new RptTitle(SdRptTbl.StatusType.Error, "EPClient_RHC_DefinitionCorruptionAll_Title_Error_LT"),
                new RptTitle(SdRptTbl.StatusType.Unknown, "EPClient_RHC_DefinitionCorruptionAll_Title_LT")
            });
        }

        /// <summary>
        /// Executes Alvovio Endpoint Protection client corrupt defs report.
        /// </summary>
        /// <returns>Execution completion status</returns>
        public override SdCmdTbl.Status Run()
        {

            //Run Additional champions
            RunAdditionalReports();
            // No test result is recorded here. The checks come from the scripts that Add queued
            // and that RunAdditionalReports executes.
            return SdCmdTbl.Status.Excluded;
        }

        /// <summary>
        /// Determine if HI is enabled.
        /// </summary>
        /// <returns>True/False</returns>
        private bool HIIsEnabled()
        {
            // Stays false unless every step succeeds, so an exception from collection or lookup
            // also yields false.
            bool Retval = false;
            try
            {
                StRegValue REG_CPP_SValue;
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    RegistryCollector collector = new RegistryCollector(db);
                    // The value is collected into the scan database and read back through the
                    // returned uid. It is read from the native 64-bit registry view, not a
                    // redirected one.
                    long uid = collector.CollectValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\NAC\\SNAC", "EnableSNACNP", SystemView.Native64);
                    REG_CPP_SValue = StRegValue.Lookup(db, uid);                     
                }
                // A missing value counts as not enabled.
                if (REG_CPP_SValue.IsPresent())
                {
                    // Only these two exact integer values count as enabled. Any other value,
                    // including other nonzero values, returns false.
                    if (REG_CPP_SValue.IntValue == 256
                        || REG_CPP_SValue.IntValue == 1280)
                    {
                        Retval = true;
                    }
                }
            }
            catch
            {
            }
            return Retval;
        }
    }
}
