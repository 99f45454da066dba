/*
 * Reports the state of one named license of the PELVEZO product as a one-row table. Run registers
 * a title for each outcome, looks up the product's summary licenses, and lets CheckLicense turn
 * the entries that match PELVEZOLicenseName into a single status row. When several entries share
 * the name, ChooseDominant prefers a Licensed or Warning entry over an Expired or GracePeriod one
 * and, within the same group, keeps the entry with the fewest days left. A failed lookup is
 * reported and shown as an Error row.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RptLicenseState : ParameterizedReporter
    {
        public string PELVEZOLicenseName { get; set; }
        public string PELVEZOLicenseType { get; set; }
        /// <summary>
        /// The title includes the license type, so PELVEZOLicenseType must be set before the title
        /// is read.
        /// </summary>
        protected sealed override string ReportName
        {
			get { return LtString.Format("RptLicValid_LT", PELVEZOLicenseType); }
		}

        public override string ShortName
        {
            get { return "PELVEZO"; }
        }

        public override CategoryType Category
        {
            get { return CategoryType.Configuration; }
        }

        public override string Overview
        {
            get { return string.Empty; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override string TitleForReporting
        {
            get { return "SMSMSERPTLIcenseState_"; }
        }

        public override List<RptKb> RptKbList
        {
			get
			{
				ObjectName ownerName = new ObjectName(this, ShortName);
				return new List<RptKb>
				{
					new RptKb("PELVEZOKbNotLic_LT", ownerName, 0, "SMSMSLICKBPurpose_LT", "http://kb.example/business/support/index?page=content&id=TECH90515")
				};
			}
        }

        public RptLicenseState()
		{
			PELVEZOLicenseName = string.Empty;
		}

        public override SdCmdTbl.Status Run()
        {
            // Each title is tied to a report status and names the license type.
            RptTitleList.AddRange(new List<RptTitle>
                                  {
                                      new RptTitle(SdRptTbl.StatusType.Pass, LtString.Format("RptLicValid_LT", PELVEZOLicenseType)),
                                      new RptTitle(SdRptTbl.StatusType.Warning, LtString.Format("RptLicenseAboutToExpire_LT", PELVEZOLicenseType)),
                                      new RptTitle(SdRptTbl.StatusType.Fail, LtString.Format("RptLicenseExpired_LT", PELVEZOLicenseType)),
                                      new RptTitle(SdRptTbl.StatusType.NotLicensed, LtString.Format("RptLicenseNotValid_LT", PELVEZOLicenseType))
                                  });

            RptTestMultipleCol lic = new RptTestMultipleCol(
                    "License",
                    "LicenseInformation_LT",
                    new List<TestColHeader>
                    {
                        new TestColHeader("Feature_LT", 0),
                        new TestColHeader("Status_LT", 0),
                        new TestColHeader("Expiration_LT", 0),
                        new TestColHeader("DaysLeft_LT", 0)
                    });

            try
            {
                List<License> SumKeys = License.LookupSummaryLicenseByProduct(Db, "PELVEZO");
                lic.AddTestRow(CheckLicense(SumKeys, PELVEZOLicenseName));
            }
            catch (Exception ex)
            {
                // An exception from the lookup is sent to both ping and log, and the row then
                // shows Error with N/A in the date columns.
                ex.ReportTo(Alvovio.Help.ReportException.To.BothPingAndLog);
                lic.AddTestRow(new TestRow(SdRptTbl.StatusType.Error, PELVEZOLicenseName, "InternalERR_LT", "N/A", "N/A"));
            }

            AddTest(lic);

            // Completed is returned even when the row shows a failure or an error, because the row
            // status carries the outcome.
            return SdCmdTbl.Status.Completed;
        }

        TestRow CheckLicense(List<License> Keys, String LicenseName)
        {
			TestRow row = new TestRow();
			try
			{
				// The string == compares names exactly and case-sensitively. When nothing matches,
				// the row is Fail with the not-found label.
				List<License> KeyList = Keys.FindAll(p => p.Name == LicenseName);

				if (KeyList.Count > 0)
				{
					// if more than one license, keep the dominant one
					License key = null;
					// key starts as null, so the first pass returns that license. Each later
					// license is weighed against the current choice.
					foreach (License license in KeyList)
					{
						key = ChooseDominant(license, key);
					}
					License entry = key;

					if (entry.Status == LicStatus.Licensed)
						row = new TestRow(SdRptTbl.StatusType.Pass, entry.Name, "Licensed_LT", entry.Expiry.ToString(), entry.DaysLeft.ToString());
					else if (entry.Status == LicStatus.Warning)
						row = new TestRow(SdRptTbl.StatusType.Warning, entry.Name, "LicWarning_LT", entry.Expiry.ToString(), entry.DaysLeft.ToString());
					else if (entry.Status == LicStatus.Expired || entry.Status == LicStatus.GracePeriod)
					{
						 row = new TestRow(SdRptTbl.StatusType.Fail, entry.Name, "Expired_LT", entry.Expiry.ToString(),entry.DaysLeft.ToString());
					}
					else
					{
						row = new TestRow(SdRptTbl.StatusType.Fail, entry.Name, "NotLicensed_LT", "", "");
					}
				}
				else
				{
					row = new TestRow(SdRptTbl.StatusType.Fail, LicenseName, "RptLicenseNotFound_LT", LicenseName,"");
				}
			}
			catch (Exception ex)
			{
				// On an exception, the returned row is the empty default TestRow.
				ex.ReportTo(Alvovio.Help.ReportException.To.BothPingAndLog);
			}
			return row;
        }

        /// <summary>
        /// Example: a Licensed entry with 30 days left and an Expired entry give the Licensed one,
        /// and two Licensed entries with 30 and 10 days give the 10-day one. An Expired or
        /// GracePeriod a gives way to a b of any other status. When a has a status outside the four
        /// handled, b is kept.
        /// </summary>
        License ChooseDominant(License a, License b)
        {
            if (a == null)
                return b;
            if (b == null)
                return a;

            switch (a.Status)
            {
                case LicStatus.Expired:
                case LicStatus.GracePeriod:
                    switch (b.Status)
                    {
                        case LicStatus.Expired:
                        case LicStatus.GracePeriod:
                            return Earliest(a, b);
                        default:
                            return b;
                    }

                case LicStatus.Licensed:
                case LicStatus.Warning:
                    switch (b.Status)
                    {
                        case LicStatus.Expired:
                        case LicStatus.GracePeriod:
                            return a;
                        default:
                            return Earliest(a, b);
                    }
            }
			return b;
        }

        License Earliest(License a, License b)
        {
            // A tie keeps a, which is the newer candidate in CheckLicense's loop.
            if (b.DaysLeft < a.DaysLeft)
                return b;
            return a;
        }
    }
}
