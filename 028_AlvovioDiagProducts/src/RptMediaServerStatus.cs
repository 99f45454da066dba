/*
 * Reports whether the media server's required Windows services are running. Run calls
 * CheckRequiredServicesStatus, which builds one two-column test (service name, state) with a row
 * per service, then picks the Title key from the resulting Status. Six services are looked up by
 * the names in criticalSrvs and one more by VRTSpbx. Each row is Ok only when the looked-up state
 * is Running and Error for any other state. Run returns Passed regardless of the service states.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using static Alvovio.Diag.Os.StRegValue;
using static Alvovio.Diag.Tables.SdRptTbl;

namespace Alvovio.Diag.Products
{
    public class RptMediaServerStatus : Alvovio.Diag.Framework.Reporter
    {
        public override Alvovio.Diag.Database.ProdScan.CategoryType Category
        {
            get { return Alvovio.Diag.Database.ProdScan.CategoryType.Installation; }
        }

        public override string Overview
        {
            get
            {
                return String.Empty;
            }
        }

        public override string Problem
        {
            get
            {
                return string.Empty;
            }
        }

        public override List<Alvovio.Diag.Framework.RptKb> RptKbList
        {
            get
            {
                new Alvovio.Diag.Framework.ObjectName(this, "EMM");
                // Each read returns a new, empty knowledge-base list.
                return new List<Alvovio.Diag.Framework.RptKb>();
            }
        }

        public override string ShortName
        {
            get { return MediaServer.ProductShortName; }
        }

        private string _Title = "EMMServerStatusSuccess_LT";

        public override string Title
        {
            get { return _Title; }
        }

        public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
        {
            this.CheckRequiredServicesStatus();

            // Any Status other than Ok, including Warning or Unknown, selects the error title.
            if (this.Status == Alvovio.Diag.Tables.SdRptTbl.StatusType.Ok)
            {
                _Title = "EMMServerStatusSuccess_LT";
            }
            else
            {
                _Title = "EMMServerStatusErr_LT";
            }
            return Alvovio.Diag.Tables.SdCmdTbl.Status.Passed;
        }


        //========================================================================================================================
        //========================================================================================================================
        //Check EMM Server Status 
        private void CheckRequiredServicesStatus()
        {
            string testHeader = "EMM Services Status";
            string testCategory = "EMMServiceStatus_LT";

            List<TestColHeader> headerList = new List<TestColHeader>();

            headerList.Add(new TestColHeader("EMMServiceName_LT"));
            headerList.Add(new TestColHeader("EMMSrvStaus_LT"));

            RptTestMultipleCol test;
            test = new RptTestMultipleCol(testHeader, testCategory, headerList);

            string[] criticalSrvs = new string[] { "NetBackup Client Service", "NetBackup Compatibility Service", "NetBackup Service Layer", "NetBackup Service Monitor", "NetBackup Volume Manager", "NetBackup Legacy Client Service" };

            foreach (string serviceName in criticalSrvs)
            {
                // Each name is looked up as given, and the same string becomes the row's label.
                Alvovio.Diag.Tables.ServiceTbl.ServiceStatus serviceStatus = Alvovio.Diag.Os.ServiceInfo.LookupServiceStatus(Db, serviceName);
                Alvovio.Diag.Tables.SdRptTbl.StatusType serviceTestStatus = StatusType.Unknown;

                if (serviceStatus == Alvovio.Diag.Tables.ServiceTbl.ServiceStatus.Running)
                {
                    serviceTestStatus = StatusType.Ok;
                }
                else
                {
                    serviceTestStatus = StatusType.Error;
                }
                test.AddTestRow(new TestRow(serviceTestStatus, serviceName, serviceStatus.ToString()));
            }

            {
                // This service is looked up by its key name but its row shows a display label.
                // AddTest runs only once, here, after all seven rows are in the test.
                Alvovio.Diag.Tables.ServiceTbl.ServiceStatus serviceStatus = Alvovio.Diag.Os.ServiceInfo.LookupServiceStatus(Db, "VRTSpbx");
                Alvovio.Diag.Tables.SdRptTbl.StatusType serviceTestStatus = StatusType.Unknown;

                if (serviceStatus == Alvovio.Diag.Tables.ServiceTbl.ServiceStatus.Running)
                {
                    serviceTestStatus = StatusType.Ok;
                }
                else
                {
                    serviceTestStatus = StatusType.Error;
                }

                test.AddTestRow(new TestRow(serviceTestStatus, "Alvovio Private Branch Exchange Service", serviceStatus.ToString()));
                AddTest(test);
            }
        }
    }
}
