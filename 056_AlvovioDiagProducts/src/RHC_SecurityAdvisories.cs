/*
 * Reports the security advisories for an installed product. Run looks the product up by ShortName.
 * For each advisory that applies to the installed version, Run adds the tests a subclass supplies,
 * or else one default test, and records a KB for that advisory. Version-independent checks run for
 * every advisory, and a KB is recorded only when they produce tests. If no test was added, a "no
 * advisories" or "no alerts" test is added. An installed-version test always follows when the
 * product exists. The collected KBs are then sorted by source name.
 */
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RHC_SecurityAdvisories
        : ParameterizedReporter
    {
        /// <summary>
        /// ProductVer and Client alias ProductAdvisory, so they share its value and Run treats them
        /// the same way.
        /// </summary>
        public enum ReportType { ProductAdvisory, ProductAlert,
            ProductVer = ProductAdvisory, // EPConsole: the advisories of its installed version
            Client = ProductAdvisory }; // the EPClient report's name for its product's advisories

        public ReportType TypeOfReport { get; set; }
        
        private const string DefaultReportName = "RptSecAdv";
        private const string AlertReportName = "RptProdAlert";
        private string _ReportName;
        private string _TitleForReporting;
        /// <summary>
        /// Counts only tests added with NotSet or Error status, while testCount counts every test
        /// passed through AddTest.
        /// </summary>
        private int _AdvisoryCount;
        private int testCount = 0;
        /// <summary>
        /// Keyed by advisory id, so an advisory recorded twice keeps one KB, the one written last.
        /// </summary>
        private Dictionary<string, RptKb> kbs_for_advisories = new Dictionary<string, RptKb>();

        private SdRptTbl.StatusType _StatusIfVulnerable = SdRptTbl.StatusType.Error;

        public RHC_SecurityAdvisories()
        {
            SetCategory = ProdScan.CategoryType.ProductStatus;

            TypeOfReport = ReportType.ProductAdvisory;
        }

        protected override string ReportName
        {
            // Null until Run picks a name from TypeOfReport.
            get { return _ReportName; }
        }

        protected string FullName { get; private set; }

        public override string Overview
        {
            get { return BuildLT("Overview", FullName); }
        }

        public override string Title
        {
            get { return BuildLT("Title", FullName); }
        }
        
        public override string TitleForReporting
        {
            // Null until Run finds the product.
            get { return _TitleForReporting; } 
        }

        public SdRptTbl.StatusType StatusIfVulnerable
        {
            get { return _StatusIfVulnerable; }
            set { _StatusIfVulnerable = value; }
        }


        public override SdCmdTbl.Status Run()
        {
            if (TypeOfReport == ReportType.ProductAdvisory)
            {
                _ReportName = RHC_SecurityAdvisories.DefaultReportName;
            }else if ( TypeOfReport == ReportType.ProductAlert)
            {
                _ReportName = RHC_SecurityAdvisories.AlertReportName;
            }
            else
            {
                _ReportName = RHC_SecurityAdvisories.DefaultReportName;
            }

            SdProd product = SdProd.Lookup(Db, ShortName);
            if (product != null)
            {
                FullName = product.Name;
                _TitleForReporting = string.Format("Known security advisories for {0}", product.Name);
                // Advisories are checked only for installed products. A product that exists but is
                // not installed gets only the no-advisories and installed-version tests.
                if ( product.Status == ProductStatus.Installed)
                {
                    foreach (var advisory in SdSecurityAdvisory.Lookup(Db, ShortName))
                    {
                        if (advisory.AppliesToVersion(product.Version))
                        {
                            ShowKbForAdvisory(advisory);
                            
                            // Tests from a subclass replace the default single vulnerable-version
                            // test for this advisory.
                            List<RptTest> tests = CheckVersionDependentConfig(advisory, product);
                            if (tests.Count > 0)
                            {
                                tests.ForEach(test => AddTest(test));
                            }
                            else
                            {
                                AddTest(new RptTestSingleCol(advisory.AdvisoryId, StatusIfVulnerable,
                                                             BuildLT(advisory, product)));
                            }
                        }

                        // Runs for every advisory, whether or not it applies to the installed
                        // version.
                        List<RptTest> install_tests = CheckVersionIndependentConfig(advisory, product);
                        install_tests.ForEach(test => AddTest(test));
                        if (install_tests.Count > 0)
                        {
                            ShowKbForAdvisory(advisory);
                        }
                    }
                }
                // The installed-version test is added only after this check, so it cannot prevent
                // the no-advisories test.
                if (testCount == 0)
                {
                    string strNoAdvisories = "RptSecAdv_NoAdvisories_LT";

                    if (TypeOfReport == RHC_SecurityAdvisories.ReportType.ProductAlert)
                    {
                        strNoAdvisories = "RptSecAdv_NoAlerts_LT";
                    }

                    AddTest(new RptTestSingleCol("NoAdvisories", SdRptTbl.StatusType.Done,
                        strNoAdvisories));
                }
                AddTest(new RptTestSingleCol("InstalledVersion", SdRptTbl.StatusType.NotApplicable,
                    BuildLT("InstalledVersion", product.Name, product.Version)));
            }

            RptKbList.AddRange(kbs_for_advisories.Values);
            // Orders KBs by a culture-sensitive comparison of their source names.
            RptKbList.Sort(delegate(RptKb a, RptKb b)
                {
                    return a.Source.Name.CompareTo(b.Source.Name);
                });

            return SdCmdTbl.Status.Done;
        }

        public int AdvisoryCount { get { return _AdvisoryCount; } }

        /// <summary>
        /// Adds test quietly, but failures increment _AdvisoryCount
        /// </summary>
        /// <param name="test">
        /// test to add
        /// </param>
        public void AddTest(RptTest test)
        {
            switch (test.Status)
            {
                case SdRptTbl.StatusType.NotSet:
                case SdRptTbl.StatusType.Error:
                    _AdvisoryCount++;
                    break;
            }
            testCount++;
            base.AddTest(test);
        }

        private void ShowKbForAdvisory(SdSecurityAdvisory advisory)
        {
            // The KB's object name is the advisory id plus "." plus ShortName, and its text key is
            // the advisory id plus "_LT".
            kbs_for_advisories[advisory.AdvisoryId] = new RptKb(BuildLT("Advisory", advisory.AdvisoryId, advisory.AdvisoryId + "_LT"),
                new ObjectName(advisory.AdvisoryId + "." + ShortName), advisory.AdvisoryGuid,
                "Security advisory " + advisory.AdvisoryId, advisory.AdvisoryUrl);
        }

        /// <summary>
        /// Returns no tests by default, so the default vulnerable-version test is used unless a
        /// subclass overrides this.
        /// </summary>
        protected virtual List<RptTest> CheckVersionDependentConfig(SdSecurityAdvisory advisory, SdProd product)
        {
            return new List<RptTest>();
        }

        protected virtual List<RptTest> CheckVersionIndependentConfig(SdSecurityAdvisory advisory, SdProd product)
        {
            return new List<RptTest>();
        }

        private string BuildLT(SdSecurityAdvisory advisory, SdProd product)
        {
            return BuildLT("VulnerableVersion", product.Name, product.Version, 
                advisory.AdvisoryId, advisory.AdvisoryId + "_LT");
        }
    }
}
