/*
 * Builds a licensing report with one table row for the license named SYVENORLicenseName. It
 * registers a localized title for each report status and looks up the product's summary licenses.
 * Among the entries with that name it keeps one dominant entry, choosing valid entries over
 * expired ones and then the fewest days left. That entry's status becomes the row's status and
 * text. If the lookup throws, the row is marked NotStarted with an internal-error text.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Database.ProdScan;
using System.Collections.Generic;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
	public class RptLicenseState : ParameterizedReporter
	{
		protected override string ReportName { get { return Name; } }

		#region Properties

		/*
		 * Defines the report category the report gets sorted into in the UI
		 */
		public override CategoryType Category { get { return CategoryType.Licensing; } }

		public override string Overview { get { return String.Empty; } }
		public override string Problem { get { return String.Empty; } }
		public override string Title { get { return LTPrefix + "_Title_LT"; } }
		public override string TitleForReporting { get { return "SYMCRPTLicenseState_"; } }
		// The license name to look for
		public string SYVENORLicenseName { get; set; }
		public string SYVENORLicenseType { get; set; }

		#endregion

		/// <summary>
		/// Default constructor.
		/// </summary>
		public RptLicenseState()
			: base()
		{
			SYVENORLicenseName = String.Empty;
		}

		/// <summary>
		/// This is the function that get called when the command is executed
		/// </summary>
		public override SdCmdTbl.Status Run()
		{
			// Each report status gets a title, and every title is formatted with
			// SYVENORLicenseType.
			RptTitleList.AddRange(new RptTitle[] {
					new RptTitle(SdRptTbl.StatusType.Completed , LtString.Format("RptLicValid_LT", SYVENORLicenseType)),
					new RptTitle(SdRptTbl.StatusType.LowerStatus, LtString.Format("RptLicenseAboutToExpire_LT", SYVENORLicenseType)),
					new RptTitle(SdRptTbl.StatusType.AdminNeg, LtString.Format("RptLicenseExpired_LT", SYVENORLicenseType)),
					new RptTitle(SdRptTbl.StatusType.SummaryWarning, LtString.Format("RptLicenseNotValid_LT", SYVENORLicenseType))
				});

			// Every row array below uses this column order: name, status text, expiration, days
			// left.
			RptTestMultipleCol A = new RptTestMultipleCol("License", "LicenseInformation_LT", new List<TestColHeader>
					{
						new TestColHeader("Feature_LT"),
						new TestColHeader("Status_LT"),
						new TestColHeader("Expiration_LT"),
						new TestColHeader("DaysLeft_LT")
					});

			try
			{
				var licList = License.LookupSummaryLicenseByProduct(Db, ShortName);
				A.AddTestRow(CheckLicense(licList, SYVENORLicenseName));

			}
			catch (Exception ex)
			{
				// The exception is only logged. The report still gets a row and the command still
				// returns Completed.
				ex.ReportTo(ReportException.To.Log);
				A.AddTestRow(new TestRow(SdRptTbl.StatusType.NotStarted, new string[]{
							SYVENORLicenseName,
							"InternalERR_LT",
							"N/A",
							"N/A"}));
			}

			AddTest(A);

			return SdCmdTbl.Status.Completed;
		}

		/// <summary>
		/// Checks whether license with the given nme is valid and returns the result as a TestRow.
		/// </summary>
		/// <param name="Keys">List of stored license info.</param>
		/// <param name="LicenseName">Alvovio License name string to be checked.</param>
		/// <returns>Returns TestRow with fill inserted.</returns>
		private TestRow CheckLicense(List<License> Keys, string LicenseName)
		{
			TestRow returnStatus = new TestRow();

			try
			{
				// Matching uses string equality, so the name must match exactly, including case.
				var keysFound = Keys.FindAll(p => p.Name == LicenseName);

				//Get the key with the best status (soonest expiry)
				if (keysFound.Count > 0)
				{
					// Each key is folded into the running best. The best starts as null, so
					// ChooseDominant returns the first key unchanged.
					License bestKey = null;
					foreach (var key in keysFound)
						bestKey = ChooseDominant(key, bestKey);

					var selectedKey = bestKey;

					if (selectedKey.Status == LicStatus.Licensed)
					{
						returnStatus = new TestRow(SdRptTbl.StatusType.Completed, new string[]{
							selectedKey.Name,
							"Licensed_LT",
							selectedKey.Expiry.ToString(),
							selectedKey.DaysLeft.ToString()});
					}
					else if (selectedKey.Status == LicStatus.AboutToExpire)
					{
						returnStatus = new TestRow(SdRptTbl.StatusType.LowerStatus, new string[]{
							selectedKey.Name,
							"LicWarning_LT",
							selectedKey.Expiry.ToString(),
							selectedKey.DaysLeft.ToString()});
					}
					else if (selectedKey.Status == LicStatus.Expired || selectedKey.Status == LicStatus.InGracePeriod)
					{
						returnStatus = new TestRow(SdRptTbl.StatusType.AdminNeg, new string[]{
							selectedKey.Name,
							"Expired_LT",
							selectedKey.Expiry.ToString(),
							selectedKey.DaysLeft.ToString()});
					}
					else
					{
						// Any other status yields NotLicensed with empty expiration and days
						// columns.
						returnStatus = new TestRow(SdRptTbl.StatusType.AdminNeg, new string[]{
							selectedKey.Name,
							"NotLicensed_LT",
							"",
							""});
					}
				}
				else
				{
					// When no key matches, the third column holds the license name instead of an
					// expiration date.
					returnStatus = new TestRow(SdRptTbl.StatusType.AdminNeg, new string[]{
						LicenseName, 
						LtString.Format("RptLicenseNotFound_LT", SYVENORLicenseName), 
						LicenseName, 
						""});
				}
			}
			catch (Exception ex)
			{
				// After an exception, whatever row was assigned is returned, which is the empty
				// default TestRow if nothing was set yet.
				ex.ReportTo(ReportException.To.Log);
			}

			return returnStatus;
		}

		/// <summary>
		/// Here a is the candidate and b is the current best. Licensed or AboutToExpire beats
		/// Expired or InGracePeriod. Within the same group, Earliest decides. Example: a Licensed
		/// with 10 days and b AboutToExpire with 5 days gives b. A candidate with any other status
		/// never replaces b.
		/// </summary>
		private License ChooseDominant(License a, License b)
		{
			if (a == null) return b;
			if (b == null) return a;

			switch (a.Status)
			{
				case LicStatus.InGracePeriod:
				case LicStatus.Expired:
					switch (b.Status)
					{
						case LicStatus.InGracePeriod:
						case LicStatus.Expired:
							return Earliest(a, b);
						default:
							return b;
					}
				case LicStatus.AboutToExpire:
				case LicStatus.Licensed:
					switch (b.Status)
					{
						case LicStatus.InGracePeriod:
						case LicStatus.Expired:
							return a;
						default:
							return Earliest(a, b);
					}
				default:
					return b;
			}
		}

		/// <summary>
		/// b wins only when both DaysLeft values are present and b's is strictly smaller, for
		/// example a=30 and b=12 gives b. Ties or a missing value keep a.
		/// </summary>
		private License Earliest(License a, License b)
		{
			if ((b.DaysLeft < a.DaysLeft) && (b.DaysLeft != null) && (a.DaysLeft != null))
				return b;
			return a;
		}
	}
}
