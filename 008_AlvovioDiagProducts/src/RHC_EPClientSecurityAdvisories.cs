using System.Collections.Generic;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Reporter to check security advisories for Alvovio Endpoint Protection Client.
    /// </summary>
    public class RHC_EPClientSecurityAdvisories : RHC_SecurityAdvisories
    {
        /// <summary>
        /// No data message object
        /// </summary>
        private static List<RptTest> _NoData;
        /// <summary>
        /// Gets title to be displayed in Manage report section and select report list. 
        /// </summary>
        public override string TitleForReporting
        {
            get { return Name; }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public RHC_EPClientSecurityAdvisories()
            : base()
        {
            // set this report's name
            Name = "RHC_EPClientSecurityAdvisories";

            // set report short name
            SetShortName = "EPClient";

            // set report type
            TypeOfReport = ReportType.Client;
        }
        /// <summary>
        /// Checks product version dependent security advisories.
        /// </summary>
        /// <param name="advisory">Current advisory item</param>
        /// <param name="product">Product table instance</param>
        /// <returns>List of rpt test objects</returns>
        protected override List<RptTest> CheckVersionDependentConfig(SdSecurityAdvisory advisory, SdProd product)
        {
            // Starts empty, so an advisory that matches no version-specific rule adds no tests.
            List<RptTest> testList = new List<RptTest>();

            // v1 MP5 only
            // SYM16-015 - Alvovio Endpoint Protection Insecure Library Loading Could Allow Privilege Escalation
            if (advisory.AdvisoryId.Equals("SYM16-015") 
                && EPClient.Local.ProductVersion.Equals("12.1.7004.6500"))
            {
                testList = MP5_SYM16_015_Checks(testList);
            }

            return testList;
        }
        /// <summary>
        /// v1 MP5 specific checks
        /// </summary>
        /// <param name="testList">Current test list</param>
        /// <returns>Updated test list</returns>
        private List<RptTest> MP5_SYM16_015_Checks(List<RptTest> testList)
        {
            // the product installs ccScan.dll which needs to be updated to correct version
            // RTP scanner v12.12.1.15 (RU5)

            // placeholder for options
            TestsSingleCol options = new TestsSingleCol(TestsSingleCol.OptionTypes.ValidateFileVer);

            // need to check ccScan.dll
            ScriptItem sitem;
            // A missing script item, a non-file item, or a file that is absent all give the shared
            // NoData result.
            if (ScriptItemList.TryGetValue("ccScanWdll", out sitem))
            {
                // get sc file object
                ScFile scfile = sitem as ScFile;

                // this will never happen, but just to be sure, check for null
                if (scfile == null)
                {
                    // Returns the shared static list, so callers must not change it or the change
                    // shows up in every later NoData result.
                    return _NoData;
                }

                var fileInfo = FileInfo.Lookup(this.Db, scfile.FileUID);

                // no data
                if (fileInfo == null 
                    || !fileInfo.Exists)
                {
                    return _NoData;
                }

                var fileVersion = new SdVersion(SdVersion.Type.FileVersion, fileInfo.Version.Version);
                var ru5Version = new SdVersion(SdVersion.Type.FileVersion, "12.12.1.15");

                // is current version 12.12.1.15 or newer?
                if (fileVersion.CompareTo(ru5Version) >= 0)
                {
                    // the file is the expected version or newer
                    return new List<RptTest>()
                    {
                        new RptTestSingleCol(
                            "RU5_Update",
                            SdRptTbl.StatusType.Ok,
                            "RU5_Update_Ok_LT")
                    };
                }
                else
                {
                    // the file is older
                    return new List<RptTest>()
                    {
                        new RptTestSingleCol(
                            "RU5_Update",
                            SdRptTbl.StatusType.Warning,
                            "RU5_Update_Warning_LT")
                    };
                }
            }

            return _NoData;
        }
        /// <summary>
        /// Static ctor
        /// </summary>
        static RHC_EPClientSecurityAdvisories()
        {
            // no data messages
            List<RptTest> noData = new List<RptTest>();
            // Built once for the type and shared by every instance and every call that has no
            // data.
            noData.Add(new RptTestSingleCol("RU5_Update", SdRptTbl.StatusType.NoData, "RU5_Update_NoData_LT"));
            _NoData = noData;
        }
    }
}
