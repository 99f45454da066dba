/*
 * Checks whether the C$, ADMIN$ and IPC$ shares appear in the network share table of the scan
 * database, and reports them as one multi-column test with a row per share. CheckShare queries the
 * table for one share name, adds a Present or NotPresent row, and returns 1 when the share is
 * missing or the query fails, 0 when it is present. Run sums these results and picks the test
 * status and the _Title key from the total. Title reads _Title, so it shows the generic title
 * until Run has set one of the three result titles.
 */
using System.Collections.Generic;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RPI_ChkNetworkShares : Alvovio.Diag.Framework.Reporter
    {
        /// <summary>
        /// Holds the title key returned by Title; Run overwrites it in each of its three branches.
        /// </summary>
        string _Title = "EPClient_RPI_ChkNetworkShares_Title_LT";

        public override string TitleForReporting
        {
            get { return "Are the C$, ADMIN$, and IPC$ shares available?"; }
        }

        public override string ShortName
        {
            get { return "EPClient"; }
        }

        public override CategoryType Category
        {
            get { return CategoryType.Problem; }
        }

        public override string Overview
        {
            get { return "EPClient_RPI_ChkNetworkShares_Overview_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override string Title
        {
            get { return _Title; }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                List<RptKb> RptKbs = new List<RptKb>();
                RptKbs.Add(NewKb("EPClient_RPI_ChkNetworkSharesKBTitle_LT", RptKb.RptType.Custom, string.Empty, "TECH91905"));
                return RptKbs;
            }
        }

        //return the status from Run() method
        public override SdCmdTbl.Status Run()
        {
            string sName = "ChkNetworkShare";
            string sTitle = "NetworkShareInfo_LT";
            List<TestColHeader> lColHead = new List<TestColHeader> { new TestColHeader("ShareName_LT"), new TestColHeader("ShareStatus_LT") };
            RptTestMultipleCol oNetShareTest = new RptTestMultipleCol(sName, sTitle, lColHead);
            // Placeholder only, since every branch below replaces NoData.
            oNetShareTest.Status = SdRptTbl.StatusType.NoData;

            int iErrors = 0;
            //Check For Share Availability         
            iErrors += CheckShare(oNetShareTest, "C$");
            iErrors += CheckShare(oNetShareTest, "ADMIN$");
            iErrors += CheckShare(oNetShareTest, "IPC$");

            // iErrors ranges from 0 to 3, one per share. For example, if only ADMIN$ is missing
            // the total is 1 and the Warning branch runs; only all three missing reaches
            // BadStatus.
            if (iErrors >= 3)           //The error code may vary depending on how many shares are present  
            {
                oNetShareTest.Status = SdRptTbl.StatusType.BadStatus;
                _Title = "EPClient_RPI_ChkNetworkShares_TitleErr_LT";
            }
            else if (iErrors > 0)
            {
                oNetShareTest.Status = SdRptTbl.StatusType.Warning;
                _Title = "EPClient_RPI_ChkNetworkShares_TitleWrn_LT";
            }
            else
            {
                oNetShareTest.Status = SdRptTbl.StatusType.GoodStatus;
                _Title = "EPClient_RPI_ChkNetworkShares_TitleOk_LT";               
            }
            
            // The test is added after its status is set, and Run returns NoData regardless, so the
            // outcome is carried by this test and by _Title.
            this.AddTest(oNetShareTest);
            return SdCmdTbl.Status.NoData;

        }

        private int CheckShare(RptTestMultipleCol test, string ShareName)
        {
            // Starts at 1 so the exception path below returns a missing share; only the success
            // path sets it to 0.
            int err = 1;

            try
            {
                Sql SqlNetShare = new Sql(Db, NetworkShareTbl.ToString());
                SqlNetShare.AddField(NetworkShareTbl.Name_LTH);
                SqlNetShare.Where.And(NetworkShareTbl.Name_LTH, SqlWhere.Operator.Equal, ShareName);
                // The share counts as present only when the query returns its name; an empty
                // result or an exception marks it missing.
                string oName = SqlNetShare.ExecuteScalar<string>();
                if (string.IsNullOrEmpty(oName))
                {
                    test.AddTestRow(new TestRow(SdRptTbl.StatusType.BadStatus, ShareName, "NotPresent_LT"));
                    return err;
                }

                test.AddTestRow(new TestRow(SdRptTbl.StatusType.GoodStatus, ShareName, "Present_LT"));
                err = 0;
            }
            catch (System.Exception)
            {
                // A failed query is reported the same way as an absent share, with a NotPresent
                // row.
                test.AddTestRow(new TestRow(SdRptTbl.StatusType.BadStatus, ShareName, "NotPresent_LT"));
            }

            return err;
        }
    }
}
