/*
 * Reports the license state of two named features of the product with the short name PELVEZO, as
 * rows of one multi-column test. Run loads the summary licenses for the product. CheckLicense
 * filters them by feature name, folds them through ChooseDominant into one license, and adds a row
 * graded by its status. Each CheckLicense call overwrites _Title, so the title reflects the
 * feature checked last. Any exception in Run is swallowed, the test is then not added, and Run
 * still returns Success.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using ObjectName = Alvovio.Diag.Framework.ObjectName;
using RptKb = Alvovio.Diag.Framework.RptKb;
using LicStatus = Alvovio.Diag.Tables.LicStatus;
using SdRptTbl = Alvovio.Diag.Tables.SdRptTbl;
using SdCmdTbl = Alvovio.Diag.Tables.SdCmdTbl;

namespace Alvovio.Diag.Products
{
    public class ChkLic : Reporter
    {
        public override string ShortName
        {
            get { return "PELVEZO"; }
        }//ShortName

        public override ProdScan.CategoryType Category
        {
            get
            {
                return ProdScan.CategoryType.ManSchedScanner;
            }
        }//Category

        public override string Overview
        {
            get { return string.Empty; }
        }//Overview
        public override string Problem
        {
            get { return string.Empty; }
        }//Problem
        public override string Title
        {
            get { return _Title; }
        }//Title

        public override string TitleForReporting
        {
            get { return "Check the license"; }
        }//TitleForReporting

        /// <summary>
        /// Generates Knowledgebase links within the report
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName owner = new ObjectName(this, ShortName);
                var rptKbs = new List<RptKb>() {
					new RptKb("PELVEZOKbNotLic_LT", owner, 0, "SMSMSLICKBPurpose_LT", "http://support.example/business/support/index?page=content&id=TECH90515")};
                return rptKbs;
            }
        }


        /// <summary>
        /// Title key. It remains the unknown key until CheckLicense runs.
        /// </summary>
        private string _Title = "PELVEZOLicUnknown_LT";

        public override SdCmdTbl.Status Run()
        {
            RptTestMultipleCol licTest = new RptTestMultipleCol("License", "LicenseInformation_LT", new List<TestColHeader> { new TestColHeader("Feature_LT", 0), new TestColHeader("Status_LT", 0), new TestColHeader("Expiration_LT", 0), new TestColHeader("DaysLeft_LT", 0) });
            List<Tables.License> licenses;
            try
            {
                licenses = Tables.License.LookupSummaryLicenseByProduct(Db, ShortName);

                CheckLicense(licTest, licenses, "SAVFMSE Virus Definitions");
                CheckLicense(licTest, licenses, "Brightmail AntiSpam Content");
                // The test is added only after both rows have been built.
                AddTest(licTest);
            }
            catch (Exception) { }

            return SdCmdTbl.Status.Success;
        }

        /// <summary>
        /// Starts from null and folds every license with the wanted name through ChooseDominant,
        /// passing the candidate first and the current choice second.
        /// </summary>
        private void CheckLicense(RptTestMultipleCol licTest,List<Tables.License> Keys, string name)
        {
            List<Tables.License> filteredKeys = Keys.FindAll(delegate(Tables.License p) { return p.Name == name; });
            Tables.License license = null;
            foreach (Tables.License l in filteredKeys)
            {
                license = ChooseDominant(l, license);
            }

            Tables.License newFormatLic = license;

            // Ok and Warning both give the valid title but different row statuses. The two expired
            // states give Failed with expiry and days left. Any other status gives Failed with
            // blank expiry and days-left columns.
            if (newFormatLic.Status == LicStatus.Ok)
            {
                _Title = "PELVEZOLicValid_LT";
                licTest.AddTestRow(new Alvovio.Diag.Framework.TestRow(SdRptTbl.StatusType.Informational, newFormatLic.Name, "Licensed_LT", newFormatLic.Expiry.ToString(), newFormatLic.DaysLeft.ToString()));
            }
            else if (newFormatLic.Status == LicStatus.Warning)
            {
                _Title = "PELVEZOLicValid_LT";
                licTest.AddTestRow(new Alvovio.Diag.Framework.TestRow(SdRptTbl.StatusType.Warning, newFormatLic.Name, "LicWarning_LT", newFormatLic.Expiry.ToString(), newFormatLic.DaysLeft.ToString()));
            }
            else if (
                newFormatLic.Status == LicStatus.RecentlyExpired ||
                newFormatLic.Status == LicStatus.LongExpired)
            {
                _Title = "PELVEZOLicExpired_LT";
                licTest.AddTestRow(new Alvovio.Diag.Framework.TestRow(SdRptTbl.StatusType.Failed, newFormatLic.Name, "Expired_LT", newFormatLic.Expiry.ToString(), newFormatLic.DaysLeft.ToString()));
            }
            else
            {
                _Title = "PELVEZOLicNotValid_LT";
                licTest.AddTestRow(new Alvovio.Diag.Framework.TestRow(SdRptTbl.StatusType.Failed, newFormatLic.Name, "NotLicensed_LT", "", ""));
            }
        }


        /// <summary>
        /// Decides which to keep of a new candidate a and the current choice b. Ok or Warning beats
        /// an expired state, and two licenses of the same group are settled by Earliest. A
        /// candidate of any other status never replaces b. For example, with b Ok and a
        /// RecentlyExpired, b is kept; with b LongExpired and a Warning, a wins.
        /// </summary>
        private Tables.License ChooseDominant(Tables.License a, Tables.License b)
        {
            if (a == null) 
                return b;
            if (b == null)
                return a;

            switch (a.Status)
            {
                case LicStatus.RecentlyExpired:
                case LicStatus.LongExpired:
                    switch (b.Status)
                    {
                        case LicStatus.RecentlyExpired:
                        case LicStatus.LongExpired:
                            return Earliest(a, b);
                        default:
                            return b;
                    }

                case LicStatus.Ok:
                case LicStatus.Warning:
                    switch (b.Status)
                    {
                        case LicStatus.RecentlyExpired:
                        case LicStatus.LongExpired:
                            return a;
                        default:
                            return Earliest(a, b);
                    }
                default:
                    return  b;
            }
        }
        /// <summary>
        /// Returns b only when both days-left values are present and b has fewer; ties or a missing
        /// value keep a. For example, a with 30 days and b with 10 days returns b.
        /// </summary>
        private Tables.License Earliest(Tables.License a, Tables.License b)
        {
            if ((b.DaysLeft < a.DaysLeft) && b.DaysLeft.HasValue && a.DaysLeft.HasValue)
                return b;
            return a;
        }
    }
}
