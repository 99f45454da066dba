using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// SCS Pup report
    /// Report PUPs if there are any PUPs found information stored in database
    /// Report No Data if database does not have PUP information
    /// </summary>
    public class RHC_Pup : Reporter
    {
       
        public RHC_Pup()
        {
            this.RptTitleList.AddRange(new RptTitle[] {
               new RptTitle(Tables.SdRptTbl.StatusType.Ok, "RHC_Pup_Title_OK_LT"),
                new RptTitle(Tables.SdRptTbl.StatusType.Warning, "RHC_Pup_Title_Warning_LT"),
                new RptTitle(Tables.SdRptTbl.StatusType.NotInstalled, "RHC_Pup_Title_NoData_LT")
            });
        }
        /// <summary>
        /// The short name follows the product the report runs for, so each product gets its own
        /// entry.
        /// </summary>
        public override string ShortName => base.ForProduct;

        public override Database.ProdScan.CategoryType Category => Database.ProdScan.CategoryType.SYSTEM;

        public override string Overview => "RHC_Pup_Overview_LT";

        public override string Problem => string.Empty;

        public override List<RptKb> RptKbList => new List<RptKb>();

        public override SdCmdTbl.Status Run()
        {
            // first check if PUP data is available in database
            if (PupData.RetrievePupEntrycount(this.Db) == 0)
            {
                this.AddTest(new RptTestSingleCol("Pups", SdRptTbl.StatusType.NotInstalled, "RHC_Pup_NoData_LT"));
            }
            else
            {
                // retrieve pups found by FX and report it to customer
                var pups = PupData.RetrieveAllPupsFoundFromDb(this.Db);
                // If there are stored entries but none are returned as found, no test is added at
                // all, so the report falls through to whatever status the base reporter gives with
                // no tests.
                if (pups!=null && pups.Count >0)
                {
                    var ColumnList = new List<TestColHeader>()
                    {
                        new TestColHeader("RHC_PUP_Name_Header_LTH"),
                        new TestColHeader("RHC_PUP_Publisher_Header_LTH"),
                        new TestColHeader("RHC_PUP_InstallDate_Header_LTH")
                    };

                    var dataWarning = new RptTestMultipleCol("Pups", "RHC_Pup_Title_Warning_LT", ColumnList);

                    // Add the app information here below
                    foreach (var pup in pups)
                    {
                        // Every found PUP is one Warning row, so any single entry turns the report
                        // into a warning.
                        dataWarning.AddTestRow(new TestRow(SdRptTbl.StatusType.Warning,
                            new string[] { pup.m_sProductName, pup.m_sPublisher, pup.m_sInstallDate
                            }));
                    }

                    this.AddTest(dataWarning);
                }
                
            }

            return SdCmdTbl.Status.Succeeded; ;
        }
    }
}
