/*
 * Checks whether the endpoint client is managed and whether it can reach its management servers,
 * and reports the findings as test rows and tables. Run first records the management mode, then
 * checks the manager list against that mode. When a manager list exists it constructs
 * GetManagerList with this reporter. Only for managed clients does it go on to add the DNS
 * resolution table, the connectivity table and the GlobalUserOffline registry check. The DNS step
 * fills AddrToHostname, mapping resolved IPs to configured hostnames, and the connectivity step
 * reads it to label its rows. That is why the DNS tests must run first. _ErrorMap turns known raw
 * error and response texts into localization keys for both tables.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    [ProdScanClassPublic]
    public class RHC_ClientManagerComm : Reporter
    {
        public override string ShortName
        {
            get { return "EPClient"; }
        }

        public override CategoryType Category
        {
            get { return CategoryType.EpClientCheckup; }
        }

        public override string Overview
        {
            get
            {
                return "EPClient_RHC_ClientManagerComm_Overview_LT";
            }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Keys are lowercased resolved IPs and values are configured hostnames. Only managers of
        /// Hostname type are added. When two hostnames resolve to the same IP, the first one seen
        /// is kept.
        /// </summary>
        public Dictionary<string, string> AddrToHostname = new Dictionary<string, string>();

        public RHC_ClientManagerComm()
            : base()
        {
            RptTitleList.AddRange(new List<RptTitle>
            {
                new RptTitle(SdRptTbl.StatusType.Ok, "EPClient_RHC_ClientManagerComm_TitleOk_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning, "EPClient_RHC_ClientManagerComm_TitleWarning_LT"),
                new RptTitle(SdRptTbl.StatusType.Error, "EPClient_RHC_ClientManagerComm_TitleError_LT"),
                new RptTitle(SdRptTbl.StatusType.Columnsonly, "EPClient_RHC_ClientManagerComm_Title_LT"),
            });
        }

        public override string TitleForReporting
        {
            get { return "Is the Endpoint Protection client communicating with a manager?"; }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                var list = new List<RptKb>();
                list.Add(NewKb("EPClient_RHC_ClientManagerComm_KBTitle_LT", 0, "EPClient_RHC_ClientManagerComm_KBPurpose_LT", "TECH105894"));
                list.Add(NewKb("EPClient_RHC_ClientManagerComm_KBTitle2_LT", 1, "", "HOWTO80740"));
                return list;
            }
        }
		
		/// <summary>
		/// Raw texts from the DNS results and from the connectivity responses, each mapped to a
		/// report key. They are used when the error column of the DNS rows and the response column
		/// of the connectivity rows are filled in.
		/// </summary>
		static ReplacementDictionary<string> _ErrorMap = new ReplacementDictionary<string>
		{
			{ "The requested name is valid, but no data of the requested type was found", "DNSErrorMessage_LT" },
			{ "Error: Unable to connect to the remote server", "SecarsTestResponse_LT" },
			{ "<body><h1>OK.</h1>", "Ok_LT" },
		};

		public override SdCmdTbl.Status Run()
        {

            try {
                // The management mode decides how the manager-list result is judged, so it must be
                // computed first.
                bool isManaged = AddIsManagedTest();
                bool isManagerList = AddManagerListTest(isManaged);
                // The GetManagerList instance is not kept; only its constructor, which receives
                // this reporter, is run.
                if(isManagerList)
                    new GetManagerList(this);
                // AddDNSTests populates AddrToHostname before AddSecarsTests reads it through
                // GetStoredHostnameForAddress.
                if (isManaged)
                {
                    AddDNSTests();
                    AddSecarsTests();
                    AddGlobalUserOfflineTest();
                }
                
            } catch (Exception e) {
                // The exception is shown in a message box and then rethrown wrapped, so Completed
                // is returned only when every step finished without throwing.
                SdMessageBox.Show("Exception in RHC_ClientManagerComm:\n" + e.Message + "\n" + e.StackTrace);
                throw new Exception("Exception in RHC_ClientManagerComm", e);
            }

            return SdCmdTbl.Status.Completed;
        }

        private bool AddIsManagedTest()
        {
            var mm = new ManagementMode(this);
            // Both mode rows use Unknown status because they record a fact rather than a pass or
            // fail.
            if (mm.IsManaged)
            {
                AddTest(new RptTestSingleCol("ManagementMode", SdRptTbl.StatusType.Unknown, "EPClient_RHC_ClientManagerComm_ManagementMode_Managed_LT"));
            }
            else
            {
                AddTest(new RptTestSingleCol("ManagementMode", SdRptTbl.StatusType.Unknown, "EPClient_RHC_ClientManagerComm_ManagementMode_SelfManaged_LT"));
            }
            
            return mm.IsManaged;
        }

        private bool AddManagerListTest(bool isManaged)
        {
            var ml = new ManagerList(this);
            bool isManagerList = ml.IsManagerList;
            // A managed client with a list adds no row, and a managed client without one adds an
            // Error row. A self-managed client with a list gets a Warning, and one without a list
            // gets Ok.
            if (isManaged)
            {
                if (!isManagerList) {
                    AddTest(new RptTestSingleCol("ManagerList", SdRptTbl.StatusType.Error, "EPClient_RHC_ClientManagerComm_ManagerList_NotPresent_LT"));
                }
            } else
            {
                if (isManagerList) {
                    AddTest(new RptTestSingleCol("ManagerList", SdRptTbl.StatusType.Warning, "EPClient_RHC_ClientManagerComm_ManagerList_Present_LT"));
                } else {
                    AddTest(new RptTestSingleCol("ManagerList", SdRptTbl.StatusType.Ok, "EPClient_RHC_ClientManagerComm_ManagerList_NotPresent_LT"));
                }
            }
            return isManagerList;
        }

        void AddDNSTests()
        {
            var dnsIp = new DNSIPAddress(Db);
            // With no managers on record, no DNS table is added at all.
            if (dnsIp.Managers.Count == 0)
                return;

            var name = "DNSTest";
            var title = "HostnameResolution_LT";
            var rpt = new RptTestMultipleCol(name, title, new List<TestColHeader>
            {
                new TestColHeader("Hostname_LT", 0),
                new TestColHeader("DnsIpAddress_LT", 0),
                new TestColHeader("DnsErrorMessage_LT", 0),
                new TestColHeader("DnsErrorCode_LT", 0),
            });
           
            EPClientManager lastManager = null;
            var results = dnsIp.GetAllResults();
            foreach (var manager in results)
            {
                // Only consecutive entries with the same address and DNS IP, compared
                // case-insensitively, are skipped. Duplicates that are not adjacent in the result
                // order still produce rows.
                if (lastManager != null && string.Equals(manager.Address, lastManager.Address, StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(manager.DNSIPAddress, lastManager.DNSIPAddress, StringComparison.InvariantCultureIgnoreCase))
                    continue;

                lastManager = manager;

                var rptRow = TestDNSFor(manager);
                if (rptRow != null)
                    rpt.AddTestRow(rptRow);
            }

            // Table status works as follows. Some Ok rows with all others Unknown give Ok, for
            // example Ok and Unknown. Some Ok rows with any Warning give Warning. No Ok row at
            // all, including a table with only Unknown rows, goes to the error title.
            if (rpt.Rows.TrueForAny(row => row.Status == SdRptTbl.StatusType.Ok))
            {
                if (rpt.Rows.TrueForAll(row => row.Status == SdRptTbl.StatusType.Ok || row.Status == SdRptTbl.StatusType.Unknown))
                {
					// IPv6 Hostname is not resolving but it is not blocking management
					rpt.Status = SdRptTbl.StatusType.Ok;
                    rpt.Title = "HostnameResolution_OK_LT";
                }
                else
                {
                    // Mixed results
                    rpt.Status = SdRptTbl.StatusType.Warning;
                    rpt.Title= "HostnameResolution_Warn_LT";
                }
            } 
            else
            {
                rpt.Title = "HostnameResolution_Error_LT";
                // With no Ok row, the status drops to Warning instead of Error only when IPv4
                // manager addresses exist as alternatives.
                if (AreAnyIPv4AddressesConfigured())
                { 
                    // Hostname is not resolving but there are IPv4 addresses configured as alternates, so management is possible
                    rpt.Status = SdRptTbl.StatusType.Warning;
                } else { 
                    // No IPv4, and no IPv6 would have worked, so IPv4 management is probably not possible
                    rpt.Status = SdRptTbl.StatusType.Error;
                }
            }

            AddTest(rpt);
        }

        private bool AreAnyIPv4AddressesConfigured()
        {
            try
            {
                // Any failure in the lookup counts as no IPv4 addresses, which makes an unresolved
                // DNS table an Error.
                var ipv4Addresses = EPClientManager.LookupByAddressType(Db, EPClientManagerTbl.AddressType.IPv4);
                return ipv4Addresses.Count > 0;
            }
            catch
            {
                // Unable to determine - assume Hostname is the only place to connect
                return false;
            }
        }

        TestRow TestDNSFor(EPClientManager manager)
        {
            var status = SdRptTbl.StatusType.Warning;
            if (manager.DNSErrorValue == 0 && manager.DNSIPAddress != "")
            {
                if (manager.DNSIPAddress.Contains(":")) {
                    // Unsupported IPv6 Address
                    status = SdRptTbl.StatusType.Unknown;
                } else {
                    status = SdRptTbl.StatusType.Ok;
                }
            }
			
			// The key is lowercased so that IPv6 hex digits in different cases map to one entry.
			var resolved = manager.ResolvedIP.ToLowerInvariant();
			if (manager.AddressType == EPClientManagerTbl.AddressType.Hostname && !AddrToHostname.ContainsKey(resolved))
			{
				AddrToHostname.Add(resolved, manager.Address);
			}
			
			// The error-code column is left empty for Ok and Unknown rows and shows the DNS error
			// value only for Warning rows.
			object error = "";
			switch (status) {
				case SdRptTbl.StatusType.Ok: break;
				case SdRptTbl.StatusType.Unknown: break;
				default: error = manager.DNSErrorValue; break;
			}
			
            return new TestRow(status, new[] {
                manager.Address, 
                manager.DNSIPAddress, 
                _ErrorMap[manager.DNSErrorMessage ?? ""], 
                error
            });
        }
		
		/// <summary>
		/// Falls back to the address itself when no hostname was recorded for it, so the server
		/// column is never left empty.
		/// </summary>
		string GetStoredHostnameForAddress(string addr)
		{
			string hostname;
			if (AddrToHostname.TryGetValue(addr, out hostname))
				return hostname;
			return addr;
		}

        void AddSecarsTests()
        {
            var securs = new SecarsTest(Db, EPClientManagerTbl.Derivation.Client);
            // With no connectivity tests on record, no table is added.
            if (securs.ManagerTests.Count == 0)
                return;

            var name = "SecarsTest";
            var title = "ClientToMgrComm_LT";
            var rpt = new RptTestMultipleCol(name, title, new List<TestColHeader>
            {
                new TestColHeader("Server_LT", 0),
                new TestColHeader("IPAddress_LT", 0),
                new TestColHeader("Port_LT", 0),
                new TestColHeader("Protocol_LT", 0),
                new TestColHeader("Response_LT", 0),
            });

            foreach (var test in securs.ManagerTests)
            {
                var rptRow = TestSecarsFor(test);
                if (rptRow != null)
                    rpt.AddTestRow(rptRow);
            }

            // Same Ok and Warning rules as the DNS table, but when no row is Ok the table is
            // always Error, with no IPv4 fallback.
            if (rpt.Rows.TrueForAny(row => row.Status == SdRptTbl.StatusType.Ok))
            {
                if (rpt.Rows.TrueForAll(row => row.Status == SdRptTbl.StatusType.Ok || row.Status == SdRptTbl.StatusType.Unknown))
                {
					// IPv6 Hostname is not resolving but it is not blocking management
                    rpt.Status = SdRptTbl.StatusType.Ok;
                    rpt.Title = "ClientToMgrComm_OK_LT";
                }
                else
                {
                    // Mixed results
                    rpt.Status = SdRptTbl.StatusType.Warning;
                    rpt.Title = "ClientToMgrComm_Warn_LT";
                }
            }
            else
            {
                rpt.Title = "ClientToMgrComm_Error_LT";
                rpt.Status = SdRptTbl.StatusType.Error;
            }

            AddTest(rpt);
        }

        TestRow TestSecarsFor(SecarsTest.ManagerTest test)
        {
            // With no result, a manager that did resolve to an IP gives no row (null). One that
            // did not resolve gives a Warning row with an empty IP and the unresolvable message.
            if (test.result == null)
            {
                if (!String.IsNullOrEmpty(test.manager.ResolvedIP))
                    return null;
                return new TestRow(SdRptTbl.StatusType.Warning, new object[] {
                    test.manager.Address,
                    "",
                    test.port,
                    test.protocol.ToString(),
                    "SecarsUnresolveable_LT"
                });
            }

            var status = SdRptTbl.StatusType.Warning;
            // A Successful result is Ok and any other result is Warning, unless the IPv6 check
            // below overrides it.
            if (test.result.Result == EPClientSecarsTestTbl.ResultType.Successful)
                status = SdRptTbl.StatusType.Ok;

            // Mark IPv6 Addresses as un-supported
            if (test.result.Address.Contains(":"))
            {
                status = SdRptTbl.StatusType.Unknown;
                // This changes the stored Response on the result object itself, so the prefix also
                // shows in any later use of it.
                test.result.Response = "UnsupportedIPv6TEST_LT " + test.result.Response;
            }


            return new TestRow(status, new object[] {
                GetStoredHostnameForAddress(test.result.Address),
                test.result.Address,
                test.result.Port,
                test.protocol.ToString(),
                _ErrorMap[(test.result.Response ?? "").Trim()]
            });
        }

        void AddGlobalUserOfflineTest()
        {
            try
            {
                var key = @"HKEY_USERS\.DEFAULT\Software\Microsoft\Windows\CurrentVersion\Internet Settings";
                var vname = "GlobalUserOffline";
                // Reads the value from the default user hive through the 64-bit registry view.
                var reg = Alvovio.Diag.Os.StRegValue.LookupByPath(
                    Db, key, vname,SystemView.View64Bit);
                SdRptTbl.StatusType status;
                string title;
                // A missing or non-DWORD value counts as Ok, as does a DWORD of 0. Any other
                // DWORD, for example 1, is an Error. The expected value 0 is passed into both
                // value messages.
                if (reg.Data == null || reg.Type != Alvovio.Diag.Framework.Win.RegValueKind.Dword)
                {
                    status = SdRptTbl.StatusType.Ok;
                    title = LtString.Format("EPClient_RHC_ClientManagerComm_RegValueNotFound_LT", vname, key);
                }
                else if (reg.DwordValue == 0)
                {
                    status = SdRptTbl.StatusType.Ok;
                    title = LtString.Format("EPClient_RHC_ClientManagerComm_RegValueIs_LT", vname, key, 0);
                }
                else
                {
                    status = SdRptTbl.StatusType.Error;
                    title = LtString.Format("EPClient_RHC_ClientManagerComm_RegValueIsNot_LT", vname, key, 0);
                }

                // Any exception before this point skips the row entirely, so a failed read adds no
                // GlobalUserOffline test.
                AddTest(new RptTestSingleCol("GlobalUserOffline", status, title));
            }
            catch (Exception) { /* ignore this test if it fails */ }
        }
		
		
    }
}
