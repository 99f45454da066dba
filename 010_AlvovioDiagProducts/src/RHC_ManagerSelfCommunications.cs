/*
 * Checks whether the manager's web service answers on the machine's own addresses. It reads the
 * computer name and the NIC addresses from the scan database, then gets the HTTP port from the
 * collected config file, where the property key depends on the product version. It writes one
 * EPClientManager entry per address, plus one for the computer name, and then builds a SecarsTest
 * over the same Db. Each of that test's results becomes one report row. A missing config item or
 * an undetermined port yields a single Unknown row instead.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using SdProd = Alvovio.Diag.Tables.SdProd;

namespace Alvovio.Diag.Products
{
    public class RHC_ManagerSelfCommunications : Reporter
    {
        public override String TitleForReporting
        {
            get { return "Can the Alvovio Endpoint Protection Manager communicate locally to itself?"; }
        }
        public override String ShortName  { get { return "EPConsole"; } }
        public override CategoryType Category { get { return CategoryType.HealthCheck; } }
        public override String Overview
        {
            get { return "EPConsole_RHC_ManagerSelfCommunications_Overview_LT"; }
        }
        public override String Problem { get { return String.Empty; } }
        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName reporter = new ObjectName(this, this.ShortName);
                return new List<RptKb>
                {
                    new RptKb("EPConsole_RHC_ManagerSelfCommunications_KBTitle_LT", reporter, 0, "EPConsole_RHC_ManagerSelfCommunications_KBPurpose_LT", "http://kb.example/business/support/index?page=content&id=TECH105894"),
                };
            }
        }
        public RHC_ManagerSelfCommunications()
        {
            // Registers one title key per report status, including an All entry, for the base
            // Reporter to choose from.
            this.RptTitleList.AddRange(new RptTitle[] {
                new RptTitle(SdRptTbl.StatusType.Ok,            "EPConsole_RHC_ManagerSelfCommunications_TitleOk_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning,       "EPConsole_RHC_ManagerSelfCommunications_TitleWarning_LT"),
                new RptTitle(SdRptTbl.StatusType.Error,         "EPConsole_RHC_ManagerSelfCommunications_TitleError_LT"),
                new RptTitle(SdRptTbl.StatusType.All,           "EPConsole_RHC_ManagerSelfCommunications_Title_LT"),
            });
        }

        public override SdCmdTbl.Status Run()
        {
            this.ManagerSecarsTest();
            return SdCmdTbl.Status.Done;
        }

        private void ManagerSecarsTest()
        {
             // Stays empty when the lookup below fails, which later skips the by-name entry so
             // that only IP addresses are tested.
             String computerName = "";
            try
            {
                // If the lookup yields nothing usable and reading Value throws
                // NullReferenceException, an Unknown row is added but the method carries on with
                // the addresses.
                OsVar computerNameVar = OsVar.Lookup(this.Db, new SqlWhere("Name_LTH='COMPUTERNAME'"));
                computerName = computerNameVar.Value;
            }
            catch (System.NullReferenceException)
            { 
              this.AddTest(new RptTestSingleCol("ComputerName", SdRptTbl.StatusType.Unknown, "EPConsole_RHC_ManagerSelfCommunications_ComputerName_NoData_LT"));
            }

            // Only rows whose type is NicIP_LT are taken, and each one becomes a test target.
            ICollection<NicIp> addressList = NicIp.LookupList(this.Db, new SqlWhere("Type_LTH='NicIP_LT'"));
            ScriptItem secarsConfigFile = new ScriptItem();
            // The "ConfigFile" script item supplies the collected config file. Without it the
            // method reports Unknown and returns before any entries are written.
            bool secarsResult = base.ScriptItemList.TryGetValue("ConfigFile", out secarsConfigFile);
            String port = string.Empty;

            try
            {
                if (secarsResult)
                {
                    ScTextFile secarsConfig = secarsConfigFile as ScTextFile;
                    long secarsConfigUID = secarsConfig.FileUID;
                    String version = SdProd.GetVersion(this.Db, "EPConsole");
                    // The version prefix picks the property key. For example, "12.0.x" reads
                    // scm.iis.http.port, while "12.1.x" or "14.x" read scm.webserver.http.port.
                    if (version.StartsWith("11.0") || version.StartsWith("12.0"))
                    {
                        port = ConfigFileInfo.LookupProperty(this.Db, secarsConfigUID, "scm.iis.http.port");
                    }
                    else
                    {
                        port = ConfigFileInfo.LookupProperty(this.Db, secarsConfigUID, "scm.webserver.http.port");
                    }
                }
                else
                {
                    this.AddTest(new RptTestSingleCol("SecarsTest", SdRptTbl.StatusType.Unknown, "EPConsole_RHC_ManagerSelfCommunications_SecarsTest_NoData_LT"));
                    return;
                }
            }
            catch (Exception)
            { }

            // Any exception in the config lookup (the cast, the version or the property) is
            // swallowed above. That leaves port empty, so control lands in the final else with the
            // "Unable to determine Manager port" row.
            if (!string.IsNullOrEmpty(port))
            {
                foreach (NicIp ip in addressList)
                {
                    // Every address gets an entry with the same port. The port must be a decimal
                    // integer string for Convert.ToInt32.
                    EPClientManager addr = new EPClientManager(ip.Address, Convert.ToInt32(port), 0);
                    addr.Write(this.Db);
                }

                if (!string.IsNullOrEmpty(computerName))
                {
                    EPClientManager addr = new EPClientManager(computerName, System.Convert.ToInt32(port), 0);
                    addr.Write(this.Db);
                }

                // Built only after the entries are written. Each item in its Tests becomes one
                // Address/Port/Response row in the multi-column test.
                SecarsTest test = new SecarsTest(this.Db, EPClientManagerTbl.Derivation.UserIp);
                RptTestMultipleCol testColl = new RptTestMultipleCol("SecarsTest",
                    "EPConsole_RHC_ManagerSelfCommunications_DetailTitle_LT",
                    new System.Collections.Generic.List<TestColHeader>(){
                        new TestColHeader("Address_LT", 0),
                        new TestColHeader("Port_LT", 0),
                        new TestColHeader("Response_LT", 0)});
                foreach (EPClientSecarsTest secarsTest in test.Tests)
                {
                    // Defaults to Error; only a Succeed result gives Ok.
                    SdRptTbl.StatusType status = SdRptTbl.StatusType.Error;
                    if (secarsTest.Result == EPClientSecarsTestTbl.ResultType.Succeed)
                    {
                        status = SdRptTbl.StatusType.Ok;
                    }

                    // The response text is chosen apart from the status. A trimmed body exactly
                    // equal to the literal shows the localized Ok text, and anything else shows
                    // raw. So a Succeed result with another body pairs an Ok status with raw text.
                    if (secarsTest.Response.Trim().Equals("<body><h1>OK.</h1>"))
                    {
                        testColl.AddTestRow(new TestRow(status, new object[] { secarsTest.Address, secarsTest.Port, LtString.Format("Ok_LT") }));
                    }
                    else
                    {
                        testColl.AddTestRow(new TestRow(status, new object[] { secarsTest.Address, secarsTest.Port, secarsTest.Response }));
                    }
                }
                // The table is added as one test even when Tests yields no rows.
                this.AddTest(testColl);
            }
            else
            {
                this.AddTest(new RptTestSingleCol("SecarsTest", SdRptTbl.StatusType.Unknown, "Unable to determine Manager port"));
            }
        }
    }
}
