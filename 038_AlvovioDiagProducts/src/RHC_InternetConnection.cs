/*
 * Diagnoses a machine's Internet connectivity in stages, using adapter, address, address-detail
 * and route rows read from the diagnostic database. It checks adapters that are up, their IPv4 and
 * IPv6 unicast addresses, default gateways and whether those gateways answer, then DNS resolution
 * of three public hosts, the configured web proxy and finally plain HTTP fetches. Each stage
 * passes a filtered list of NicMap entries to the next, so an address dropped early (reserved
 * range, APIPA, no gateway) is never probed later. Findings are recorded as report rows through
 * AddTest, while Run itself returns Passed unless an exception escapes. The HTTP stage reuses the
 * host entries and the IPv6 flag left by the DNS stage, so DNS must run before it.
 */
using System;
using System.Collections.Generic;

using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;

using Alvovio.Diag;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using static Alvovio.Diag.Framework.ScriptEngine;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

using Alvovio.Help;

using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Report check driven through Run. Every finding becomes a single-column row added with
    /// AddTest, and the three titles registered in the constructor are keyed by the Passed, Warning
    /// and Failed statuses.
    /// </summary>
    public class RHC_InternetConnection : GenericReporter
    {
        /// <summary>
        /// Initialize fills this with the link-local, loopback and other local IPv6 prefixes.
        /// IsRoutableIPv6 drops addresses inside any of them, and TestIpv6DnsResolution treats a
        /// DNS answer inside them as a hosts-file problem.
        /// </summary>
        private List<IPSubnet> localIpv6Ranges = new List<IPSubnet>();
        /// <summary>
        /// Kept apart from the list because TestDefaultGatewayIPv6 accepts only next hops inside
        /// this link-local prefix.
        /// </summary>
        IPSubnet Ipv6LinkLocal;

        /// <summary>
        /// Each entry pairs a prefix with a message key and a status. Entries marked Failed make an
        /// address non-routable in IsRoutableIPv4/IsRoutableIPv6. Entries marked Warning only
        /// produce a report row in TestProblemIPv4/TestProblemIPv6 and leave the address in play
        /// for later stages.
        /// </summary>
        private List<IpSubnetValidation> unauthorisedIpv4Ranges = new List<IpSubnetValidation>();
        private List<IpSubnetValidation> unauthorisedIpv6Ranges = new List<IpSubnetValidation>();

        IpSubnetValidation tunnelTeredo = new IpSubnetValidation("2001::/32", "", SdRptTbl.StatusType.Unknown);
        IpSubnetValidation tunnel6to4 = new IpSubnetValidation("2002::/16", "", SdRptTbl.StatusType.Unknown);

        private bool canReachSomeIpv4DefaultGateways;
        private bool canReachSomeIpv6DefaultGateways;
        private bool performIpv6Test;
        private bool foundIpv4inSameSubnetAsDefGateway;        
        private bool foundValidIpv4;

        /// <summary>
        /// Host entries saved by TestDNSResolution and read again by TestHttpConnection to build
        /// IP-based urls. Each one stays null if its lookup threw.
        /// </summary>
        IPHostEntry hostInfoGoogle;
        IPHostEntry hostInfoMicrosoft;
        IPHostEntry hostInfoAlvovio;
        List<RptTest> lstFailedTests = new List<RptTest>();

        /// <summary>
        /// The collected tables are loaded once at the start of Run and then only read and filtered
        /// by the test methods. Nothing refreshes them during a run.
        /// </summary>
        private SdSystem system;
        private List<Nic> LstNicTbl = new List<Nic>();
        private List<NicIp> LstNicIpTbl = new List<NicIp>();
        private List<NicIpAddress> LstNicIpAddressTbl = new List<NicIpAddress>();
        private List<IPRoute> LstIpRoute = new List<IPRoute>();

        // for reference in output message
        private String hostfile = @"C:\Windows\System32\drivers\etc\hosts";

        protected override string ReportName
        {
            get
            {
                return "Rpt_InternetConnection";
            }
        }

        public override CategoryType Category
        {
            get
            {
                return CategoryType.NetworkInternet;
            }
        }

        public override string Overview
        {
            get
            {
                return "Rpt_InternetConnection_Overview_LT";
            }
        }

        public override string Title
        {
            get
            {
                return TitleForStatus;
            }
        }

        public override string Problem
        {
            get
            {
                // Stuff that needs to be put here doesn't seem to be output
                // if there is a problem, it's included in the title instead
                return String.Empty;
            }
        }

        public override string TitleForReporting
        {
            get
            {
                return "Checks Internet connection";
            }
        }

        /// <summary>
        /// Fills the range tables first so every later stage can rely on them, then registers one
        /// title key per overall status.
        /// </summary>
        public RHC_InternetConnection()
        {
            Initialize();

            RptTitleList.AddRange(new RptTitle[]{
                new RptTitle(SdRptTbl.StatusType.Passed, "RHC_InternetConnection_TitleOk_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning, "RHC_InternetConnection_TitleWarning_LT"),
                new RptTitle(SdRptTbl.StatusType.Failed, "RHC_InternetConnection_TitleError_LT"),
            });
        }

        private void Initialize()
        {
            unauthorisedIpv4Ranges.Add(new IpSubnetValidation("0.0.0.0/8", "INVALID_NETWORK_LT", SdRptTbl.StatusType.Failed));
            unauthorisedIpv4Ranges.Add(new IpSubnetValidation("127.0.0.0/8", "INVALID_NETWORK_LT", SdRptTbl.StatusType.Failed));
            unauthorisedIpv4Ranges.Add(new IpSubnetValidation("192.0.0.0/29", "RESERVED_NETWORK_LT", SdRptTbl.StatusType.Failed));
            unauthorisedIpv4Ranges.Add(new IpSubnetValidation("192.88.99.0/24", "RESERVED_NETWORK_LT", SdRptTbl.StatusType.Failed));
            unauthorisedIpv4Ranges.Add(new IpSubnetValidation("224.0.0.0/3", "INVALID_NETWORK_LT", SdRptTbl.StatusType.Failed));
            unauthorisedIpv4Ranges.Add(new IpSubnetValidation("192.0.2.0/24", "RESERVED_EXAMPLE_LT", SdRptTbl.StatusType.Warning));
            unauthorisedIpv4Ranges.Add(new IpSubnetValidation("192.18.0.0/15", "RESERVED_TESTING_LT", SdRptTbl.StatusType.Warning));
            unauthorisedIpv4Ranges.Add(new IpSubnetValidation("198.51.100.0/24", "RESERVED_EXAMPLE_LT", SdRptTbl.StatusType.Warning));
            unauthorisedIpv4Ranges.Add(new IpSubnetValidation("203.0.113.0/24", "RESERVED_EXAMPLE_LT", SdRptTbl.StatusType.Warning));

            unauthorisedIpv6Ranges.Add(new IpSubnetValidation("100::/64", "INVALID_NETWORK_LT", SdRptTbl.StatusType.Warning));
            unauthorisedIpv6Ranges.Add(new IpSubnetValidation("2001:db8::/32", "RESERVED_EXAMPLE_LT", SdRptTbl.StatusType.Warning));
            unauthorisedIpv6Ranges.Add(new IpSubnetValidation("100::/64", "INVALID_NETWORK_LT", SdRptTbl.StatusType.Warning));


            Ipv6LinkLocal = new IPSubnet("fe80::/10");
            localIpv6Ranges.Add(Ipv6LinkLocal);
            localIpv6Ranges.Add(new IPSubnet("::1/128"));
            localIpv6Ranges.Add(new IPSubnet("fec0::/10"));
            localIpv6Ranges.Add(new IPSubnet("fc00::/7"));
        }

        /// <summary>
        /// Runs the stages in a fixed order, each receiving only the survivors of the one before.
        /// Because the method returns Passed whatever rows were added, the diagnosis lives in the
        /// report rows, not in the return value.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            try
            {
                // Every table is read here once. If a lookup does not return a List, the as cast
                // yields null and the first FindAll on it throws, which ends the check in the
                // catch below as Failed.
                system = Tables.DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
                LstIpRoute = TableRow<IPRoute, IPRouteTbl>.LookupList(Db) as List<IPRoute>;
                LstNicTbl = TableRow<Nic, NicTbl>.LookupList(Db) as List<Nic>;
                LstNicIpTbl = TableRow<NicIp, NicIpTbl>.LookupList(Db) as List<NicIp>;
                LstNicIpAddressTbl = TableRow<NicIpAddress, NicIpAddressTbl>.LookupList(Db) as List<NicIpAddress>;

                bool validIpv4GW = false;
                bool validIpv6GW = false;

                // With no adapter up, TestNicState has already added a Failed row. The method
                // stops early and still returns Passed, so no address, gateway or network test
                // runs.
                var nics = TestNicState();
                if (nics.Count == 0)
                {
                    return SdCmdTbl.Status.Passed;
                }

                // The problem scans add rows for addresses in listed ranges, but they return every
                // unicast address of an up adapter, whether reported or not. Filtering happens
                // afterwards in GetValidIPv4/GetValidIPv6.
                var nicIpv4 = TestProblemIPv4(nics);
                var nicIpv6 = TestProblemIPv6(nics);

                // TestValidIPv4 also strips 169.254.x.x addresses from validIpv4 in place. The
                // gateway test below therefore never sees them, even though GetValidIPv4 kept
                // them.
                var validIpv4 = GetValidIPv4(nicIpv4);
                TestValidIPv4(validIpv4);

                // With no usable address the gateway tests are skipped, validIpv4GW stays false,
                // and so the DNS, proxy and HTTP tests below are skipped as well.
                if (validIpv4.Count > 0)
                {
                    var validatedGW4 = TestDefaultGatewayIPv4(validIpv4);
                    if (validatedGW4.Count > 0)
                    {
                        validIpv4GW = TestDefaultGatewayMACIPv4(validatedGW4);
                    }
                }

                // The IPv6 path mirrors IPv4 but reports most shortfalls as Info, so a machine
                // without IPv6 gets no warning or failure from the missing address or gateway.
                var validIpv6 = GetValidIPv6(nicIpv6);
                TestValidIPv6(validIpv6);

                if (validIpv6.Count > 0)
                {
                    var validatedGW6 = TestDefaultGatewayIPv6(validIpv6);
                    if (validatedGW6.Count > 0)
                    {
                        validIpv6GW = TestDefaultGatewayMACIPv6(validatedGW6);
                    }
                }

                // DNS, proxy and HTTP probes need a reachable IPv4 gateway. IPv6 reachability only
                // decides whether the IPv6 parts of those probes run.
                if (validIpv4GW)
                {
                    // TestDNSResolution returns the combined IPv4 result for the three hosts.
                    // Through the ref argument it also clears validIpv6GW unless the IPv6 lookup
                    // succeeded, and the HTTP stage depends on both values.
                    bool ipv6dns = TestDNSResolution(ref validIpv6GW);

                    // These urls are used only to ask the system proxy settings about each one;
                    // the proxy test itself sends no request to these sites.
                    var formatMessages = new List<String>() { "http://www.google.com", "http://www.microsoft.com", "http://www.alvovio.com" };
                    bool continueExecution = TestTCPConToProxyServer(formatMessages);
                    if (continueExecution)
                    {
                        // This flag holds the IPv4 DNS result, so HTTP fetches run only when all
                        // three names resolved cleanly, which also guarantees the three host entry
                        // fields are set.
                        if (ipv6dns)
                        {
                            TestHttpConnection(validIpv6GW);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from any stage ends the check here as Failed after it is reported.
                // Rows added before the throw stay in the report.
                e.ReportTo(ReportException.To.Alvovio, Db);
                return SdCmdTbl.Status.Failed;
            }

            // Finally. regardless of what fails, as long as data collection doesn't produce an error
            // this check always passes.
            return SdCmdTbl.Status.Passed;
        }

        /// <summary>
        /// Working record for one unicast address as it moves through the stages. It starts with
        /// the adapter and address rows, then gains the address-detail row and, for each gateway
        /// found, the gateway address and the interface index used for the neighbour lookup.
        /// </summary>
        private class NicMap
        {
            public Nic Nic { get; set; }
            public NicIp NicIp { get; set; }
            public NicIpAddress NicIpAddress { get; set; }
            public IPAddress DefaultGateway { get; set; }
            public int DefaultGatewayInterface { get; set; }

            public NicMap() { }

            /// <summary>
            /// Used when one address has several gateways, so each gateway gets its own entry
            /// carrying the same adapter, address and detail rows without changing the source
            /// entry.
            /// </summary>
            public NicMap(NicMap that)
            {
                this.Nic = that.Nic;
                this.NicIp = that.NicIp;
                this.NicIpAddress = that.NicIpAddress;
                this.DefaultGateway = that.DefaultGateway;
                this.DefaultGatewayInterface = that.DefaultGatewayInterface;
            }
        }

        /// <summary>
        /// Keeps adapters whose operational status is Up and writes one NicUp row: Failed when
        /// there are none, a message formatted with the count when there are several, and a
        /// singular message for exactly one. For example, two up adapters give a Passed row
        /// formatted with 2.
        /// </summary>
        List<Nic> TestNicState()
        {
            var resultNics = LstNicTbl.FindAll(nic => nic.Status == OperationalStatus.Up);
            if (resultNics.Count == 0)
            {
                AddTest(new RptTestSingleCol("NicUp", SdRptTbl.StatusType.Failed,
                    "RHC_InternetConnection_NoNicsUp_LT"));
            }
            else if (resultNics.Count > 1)
            {
                AddTest(new RptTestSingleCol("NicUp", SdRptTbl.StatusType.Passed,
                    LtString.Format("RHC_InternetConnection_NicsUp_LT", resultNics.Count)));
            }
            else
            {
                AddTest(new RptTestSingleCol("NicUp", SdRptTbl.StatusType.Passed,
                    LtString.Format("RHC_InternetConnection_NicUp_LT")));
            }
            return resultNics;
        }

        /// <summary>
        /// Selects unicast IPv4 rows that belong to an up adapter, where an address belongs to an
        /// adapter if the address row's Id begins with the adapter's Id. Each selected address is
        /// scanned for reserved ranges, then paired with the first adapter whose Id is such a
        /// prefix.
        /// </summary>
        List<NicMap> TestProblemIPv4(List<Nic> nics)
        {
            // Families are compared as enum names in string form, since the address rows hold the
            // family as text.
            var inet = AddressFamily.InterNetwork.ToString();
            var nicipaddrs = LstNicIpTbl.FindAll(nicip => nicip.IpType == NicIpTbl.Type.UnicastIp &&
                nicip.AddressFamily == inet && nics.TrueForAny(nic => nicip.Id.StartsWith(nic.Id)));
            var nicipmap = new List<NicMap>();

            foreach (NicIp ip in nicipaddrs)
            {
                TestProblemIPv4(ip);

                // The filter above already guaranteed a matching adapter exists, so the null check
                // only guards the pairing.
                var nic = nics.Find(n => ip.Id.StartsWith(n.Id));
                if (nic != null) nicipmap.Add(new NicMap() { Nic = nic, NicIp = ip });
            }
            return nicipmap;
        }

        void TestProblemIPv4(NicIp ip)
        {
            if (ip.Address != "127.0.0.1")
            {
                var subnet = unauthorisedIpv4Ranges.Find(range => range.Contains(ip.Address));
                if (subnet != null)
                {
                    // There is a subnet violation
                    AddTest(new RptTestSingleCol("TestIpv4Ips", subnet.ValidationStatus, LtString.Format(subnet.ValidationFailMessage, ip.Address, subnet.AddressRange)));
                }
            }
        }

        /// <summary>
        /// IPv6 counterpart of the IPv4 selection, with the same Id-prefix matching between address
        /// rows and up adapters.
        /// </summary>
        List<NicMap> TestProblemIPv6(List<Nic> nics)
        {
            var inet = AddressFamily.InterNetworkV6.ToString();
            var nicipaddrs = LstNicIpTbl.FindAll(nicip => nicip.IpType == NicIpTbl.Type.UnicastIp &&
                nicip.AddressFamily == inet && nics.TrueForAny(nic => nicip.Id.StartsWith(nic.Id)));
            var nicipmap = new List<NicMap>();

            foreach (NicIp ip in nicipaddrs)
            {
                TestProblemIPv6(ip);

                var nic = nics.Find(n => ip.Id.StartsWith(n.Id));
                if (nic != null) nicipmap.Add(new NicMap() { Nic = nic, NicIp = ip });
            }
            return nicipmap;
        }

        /// <summary>
        /// Works like the IPv4 scan with ::1 as the one skipped address. The row's status comes
        /// from the range entry, and every IPv6 entry set in Initialize carries Warning.
        /// </summary>
        void TestProblemIPv6(NicIp ip)
        {
            if (ip.Address != "::1")
            {
                var subnet = unauthorisedIpv6Ranges.Find(range => range.Contains(ip.Address));
                if (subnet != null)
                {
                    // There is a subnet violation
                    AddTest(new RptTestSingleCol("TestIpv6Ips", subnet.ValidationStatus, LtString.Format(subnet.ValidationFailMessage, ip.Address, subnet.AddressRange)));
                }
            }
        }

        List<NicMap> GetValidIPv4(List<NicMap> ips)
        {
            return ips.FindAll(IsRoutableIPv4);
        }

        bool IsRoutableIPv4(NicMap addr)
        {
            if (null != unauthorisedIpv4Ranges.Find(subnet => subnet.ValidationStatus == SdRptTbl.StatusType.Failed && subnet.Contains(addr.NicIp.Address))) 
                return false;
            return true;
        }

        List<NicMap> GetValidIPv6(List<NicMap> ips)
        {
            return ips.FindAll(IsRoutableIPv6);
        }

        /// <summary>
        /// An address is dropped if a Failed IPv6 range or any local prefix holds it. With the
        /// tables from Initialize no IPv6 range is marked Failed, so in practice only the local
        /// prefixes, such as fe80::/10, remove addresses.
        /// </summary>
        bool IsRoutableIPv6(NicMap addr)
        {
            if (null != unauthorisedIpv6Ranges.Find(subnet => subnet.ValidationStatus == SdRptTbl.StatusType.Failed && subnet.Contains(addr.NicIp.Address))) 
                return false;
            if (localIpv6Ranges.TrueForAny(net => net.Contains(addr.NicIp.Address))) 
                return false;
            return true;
        }

        void TestValidIPv4(List<NicMap> ips)
        {
            // Routable addresses
            if (ips.Count == 0)
            {
                // No routable IPv4 (more likely no DHCP server)
                AddTest(new RptTestSingleCol("ValidIPv4", SdRptTbl.StatusType.Failed,
                    "RHC_InternetConnection_NoRoutableIPv4_LT"));
                return;
            }

            ips.RemoveAll(ip => ip.NicIp.Address.StartsWith("169.254.")); // APIPA

            // If that removed everything, generally no DHCP server
            if (ips.Count == 0)
            {
                // No routable IPv4 (more likely no DHCP server)
                AddTest(new RptTestSingleCol("ValidIPv4", SdRptTbl.StatusType.Failed,
                    "RHC_InternetConnection_DhcpNotResponding_LT"));
                return;
            }

            // A routable one was found
            AddTest(new RptTestSingleCol("ValidIPv4", SdRptTbl.StatusType.Passed,
                "RHC_InternetConnection_HasRoutableIPv4_LT"));
        }

        /// <summary>
        /// Unlike the IPv4 version, this removes nothing from the list, and having no IPv6 address
        /// is only Info.
        /// </summary>
        void TestValidIPv6(List<NicMap> ips)
        {
            // Routable addresses
            if (ips.Count == 0)
            {
                // No routable IPv6 (more likely no RA/DHCP server)
                AddTest(new RptTestSingleCol("ValidIPv6", SdRptTbl.StatusType.Info,
                    "RHC_InternetConnection_NoRoutableIPv6_LT"));
                return;
            }

            // A routable one was found
            AddTest(new RptTestSingleCol("ValidIPv6", SdRptTbl.StatusType.Passed,
                "RHC_InternetConnection_HasRoutableIPv6_LT"));
        }

        /// <summary>
        /// For each address, attaches its address-detail row and collects the gateways that fit its
        /// subnet. A missing detail row, a missing or unparsable mask, or an unparsable address
        /// throws inside the try and silently drops that address. Writes one ValidIPv4gw row and
        /// returns one entry per accepted gateway, so an address with two valid gateways appears
        /// twice.
        /// </summary>
        List<NicMap> TestDefaultGatewayIPv4(List<NicMap> ips)
        {
            var ipaddrsWithGateway = new List<NicMap>();
            foreach (var ip in ips)
            {
                // The detail row is stored on the caller's NicMap itself, and the copies made
                // below carry it along.
                ip.NicIpAddress = LstNicIpAddressTbl.Find(nicipaddr => nicipaddr.NicIpId == (ip.NicIp.Id));
                try
                {
                    var addr = IPAddress.Parse(ip.NicIp.Address);
                    var mask = IPAddress.Parse(ip.NicIpAddress.IPv4Mask);
                    var found_forward = false;

                    // We can get addresses from settings, but they may not be what we're using
                    foreach (var gw in LstNicIpTbl.FindAll(nicip => nicip.IpType == NicIpTbl.Type.GatewayAddress && nicip.Id == ip.Nic.Id && nicip.Address != "0.0.0.0"))
                    {
                        IPAddress gwaddr;
                        if (gw.AddressFamily == AddressFamily.InterNetwork.ToString() && 
                            IPAddress.TryParse(gw.Address, out gwaddr) && 
                            gwaddr.IsInSameSubnet(addr, mask) && 
                            !gwaddr.Equals(addr.GetBroadcastAddress(mask)) && 
                            !gwaddr.Equals(addr.GetNetworkAddress(mask)) &&
                            !gwaddr.Equals(addr))
                        {
                            // The adapter's IPv4 interface index is stored so that TestGateway
                            // looks the gateway up on the right interface.
                            ipaddrsWithGateway.Add(new NicMap(ip){DefaultGateway = gwaddr, DefaultGatewayInterface = ip.Nic.Ip4Index});
                            found_forward = true;
                        }
                    }

                    // Some interfaces don't know their gateway and report it only in the route table
                    if (!found_forward && ip.NicIpAddress.IPv4Mask == "255.255.255.255")
                    {
                        foreach (var rt in LstIpRoute.FindAll(route => route.InterfaceIndex == ip.Nic.Ip4Index))
                        {
                            if (rt.Destination == "0.0.0.0" && rt.Netmask == "0.0.0.0")
                            {
                                if (rt.NextHop == "0.0.0.0" || rt.NextHop == ip.NicIp.Address)
                                {
                                    // Connected
                                    ipaddrsWithGateway.Add(new NicMap(ip){DefaultGateway = IPAddress.Parse("0.0.0.0"), DefaultGatewayInterface = ip.Nic.Ip4Index});
                                }
                            }
                        }
                    }
                }
                catch {}
            }

            if (ipaddrsWithGateway.Count == 0)
            {
                // No IPv4 gateway therefore no forwarding is possible
                AddTest(new RptTestSingleCol("ValidIPv4gw", SdRptTbl.StatusType.Failed,
                    "RHC_InternetConnection_NoIPv4Gateway_LT"));
            }
            else
            {
                // IPv4 gateway exist, we can forward
                AddTest(new RptTestSingleCol("ValidIPv4gw", SdRptTbl.StatusType.Passed,
                    "RHC_InternetConnection_HasIPv4Gateway_LT"));
            }
            return ipaddrsWithGateway;
        }

        /// <summary>
        /// Finds IPv6 default routes, with destination :: and prefix /0, and keeps those on the
        /// address's IPv6 interface whose next hop is link-local. Gateway rows on the adapter are
        /// not consulted; only the route table is. Writes one ValidIPv6gw row, Info when nothing
        /// qualifies.
        /// </summary>
        List<NicMap> TestDefaultGatewayIPv6(List<NicMap> ips)
        {
            var ipaddrsWithGateway = new List<NicMap>();
            // The route filter is computed once, outside the loop, and shared by all addresses.
            var gateways = LstIpRoute.FindAll(route => route.Destination == "::" && route.Netmask == "/0");
            foreach (var ip in ips)
            {
                try
                {
                    var matchingGws = gateways.FindAll(route => route.InterfaceIndex == ip.Nic.Ip6Index);
                    // The parsed value is discarded. The call only makes an unparsable address
                    // throw, so the catch drops that address.
                    IPAddress.Parse(ip.NicIp.Address);

                    foreach (var route in matchingGws)
                    {
                        IPAddress gwaddr;
                        // A link-local next hop is only meaningful together with its zone, so the
                        // interface index is put into ScopeId before the address is pinged and
                        // looked up in the neighbour table.
                        if (IPAddress.TryParse(route.NextHop, out gwaddr) && Ipv6LinkLocal.Contains(gwaddr.ToString()))
                        {
                            gwaddr.ScopeId = route.InterfaceIndex;

                            ipaddrsWithGateway.Add(new NicMap(ip) { DefaultGateway = gwaddr, DefaultGatewayInterface = ip.Nic.Ip4Index });
                        }
                    }
                }
                catch { }
            }

            if (ipaddrsWithGateway.Count == 0)
            {
                // No IPv6 gateway therefore no forwarding is possible
                AddTest(new RptTestSingleCol("ValidIPv6gw", SdRptTbl.StatusType.Info,
                    "RHC_InternetConnection_NoIPv6Gateway_LT"));
            }
            else
            {
                // IPv6 gateway exist, we can forward
                AddTest(new RptTestSingleCol("ValidIPv6gw", SdRptTbl.StatusType.Passed,
                    "RHC_InternetConnection_HasIPv6Gateway_LT"));
            }
            return ipaddrsWithGateway;
        }

        /// <summary>
        /// Combines the per-gateway results into any (interface_found) and all (gw_found). For
        /// example, results true and false give any true and all false, hence the Warning about
        /// some gateways, while all false gives Failed. Returns whether at least one gateway
        /// answered, which Run uses to gate the DNS, proxy and HTTP tests.
        /// </summary>
        bool TestDefaultGatewayMACIPv4(List<NicMap> addrs_with_gw)
        {
            var gw_found = true;
            var interface_found = false;

            foreach(var ip in addrs_with_gw)
            {
                var result = TestGateway(ip);
                interface_found |= result;
                gw_found &= result;
            }

            if (interface_found)
            {
                if (gw_found)
                {
                    AddTest(new RptTestSingleCol("ReachIPv4gw", SdRptTbl.StatusType.Passed,
                        "RHC_InternetConnection_IPv4GatewayResponding_LT"));
                }
                else
                {
                    AddTest(new RptTestSingleCol("ReachIPv4gw", SdRptTbl.StatusType.Warning,
                        "RHC_InternetConnection_SomeIPv4GatewaysNotResponding_LT"));
                }
            }
            else
            {
                AddTest(new RptTestSingleCol("ReachIPv4gw", SdRptTbl.StatusType.Failed,
                    "RHC_InternetConnection_IPv4GatewayNotResponding_LT"));
            }
            return interface_found;
        }

        /// <summary>
        /// Uses the same any/all combination as the IPv4 version, but every shortfall is Info. The
        /// returned flag decides whether the IPv6 DNS and HTTP checks are attempted.
        /// </summary>
        bool TestDefaultGatewayMACIPv6(List<NicMap> addrs_with_gw)
        {
            var gw_found = true;
            var interface_found = false;

            foreach (var ip in addrs_with_gw)
            {
                var result = TestGateway(ip);
                interface_found |= result;
                gw_found &= result;
            }

            if (interface_found)
            {
                if (gw_found)
                {
                    AddTest(new RptTestSingleCol("ReachIPv6gw", SdRptTbl.StatusType.Passed,
                        "RHC_InternetConnection_IPv6GatewayResponding_LT"));
                }
                else
                {
                    AddTest(new RptTestSingleCol("ReachIPv6gw", SdRptTbl.StatusType.Info,
                        "RHC_InternetConnection_SomeIPv6GatewaysNotResponding_LT"));
                }
            }
            else
            {
                AddTest(new RptTestSingleCol("ReachIPv6gw", SdRptTbl.StatusType.Info,
                    "RHC_InternetConnection_IPv6GatewayNotResponding_LT"));
            }
            return interface_found;
        }

        /// <summary>
        /// Judges a gateway by the neighbour table rather than by the ping reply. An entry must
        /// exist in the Permanent or Reachable state, and for IPv6 it must also be flagged as a
        /// router; any other state fails.
        /// </summary>
        private bool TestGateway(NicMap ip)
        {
            // Connected routes won't require ping
            if (ip.DefaultGateway.ToString() == "0.0.0.0")
            {
                return true;
            }

            // Ping through v4/v6 APIs doesn't guarantee a MAC address is known
            // so ping first. Always ping, even if we know the address, because the
            // WinAPI v6 GetIPNetEntry2 tells us about addresses that are stale
            PingIPAddress(ip.DefaultGateway.ToString());
            // The lookup uses the interface index stored in the entry, so an entry known only on
            // another interface does not count.
            var match = Network.GetIpNetEntry(ip.DefaultGateway, ip.DefaultGatewayInterface);
            if (match == null)
            {
                // Address doesn't appear in the neighbour table
                return false;
            }

            switch (match.State)
            {
                case Network.IPNeighbor.NeighborState.Permanent:
                case Network.IPNeighbor.NeighborState.Reachable:
                    // IPv6 verifies it is actually a router
                    return (ip.DefaultGateway.AddressFamily != AddressFamily.InterNetworkV6 || match.IsRouter);
                default:
                    return false;
            }
        }

        private void TestValidIps(Nic currentNic)
        {
            var nicIps = LstNicIpTbl.FindAll(a => (a.Id.Contains(currentNic.Id) &&
                a.AddressFamily == AddressFamily.InterNetwork.ToString() && (a.IpType == NicIpTbl.Type.UnicastIp || a.IpType == NicIpTbl.Type.GatewayAddress)));
            var defaultGateWayIps = new List<NicIp>();
            IPAddress addressVal = null, addressMask = null;

            foreach (var nicIp in nicIps)
            {
                DebugLog.Current.Write(DebugLog.EntryType.Info, "IPv4 : " + nicIp.Address);

                var valid_ipaddr = true;

                foreach (var ip in unauthorisedIpv4Ranges)
                {
                    if (ip.Contains(nicIp.Address))
                    {
                        if (ip.ValidationFailMessage.Equals("INVALID_NETWORK_LT") || ip.ValidationFailMessage.Equals("RESERVED_NETWORK_LT"))
                        {
                            lstFailedTests.Add(new RptTestSingleCol("TestIpv4Ips", SdRptTbl.StatusType.Failed,
                            LtString.Format(ip.ValidationFailMessage, nicIp.Address, ip.AddressRange)));
                        }
                        else
                        {
                            lstFailedTests.Add(new RptTestSingleCol("TestIpv4Ips", SdRptTbl.StatusType.Failed,
                            LtString.Format(ip.ValidationFailMessage, nicIp.Address)));
                        }
                    }
                    else
                    {
                        if (nicIp.Address == "127.0.0.1")
                            valid_ipaddr = false;
                    }
                }

                if (valid_ipaddr)
                {
                    DebugLog.Current.Write(DebugLog.EntryType.Info, "Valid IP");
                    if (nicIp.IpType == NicIpTbl.Type.GatewayAddress && !canReachSomeIpv4DefaultGateways)
                    {
                        // Wait until we have ip4 and ip6 addresses before we test pinging gateways
                        defaultGateWayIps.Add(nicIp);
                    }
                    else
                    {
                        var rec = LstNicIpAddressTbl.Find(a => a.NicIpId == nicIp.Id);

                        if (rec != null)
                        {
                            DebugLog.Current.Write(DebugLog.EntryType.Info, "Subnet mask(Ipv4Mask column) mentioned in NicIpAddressTbl : " + rec.IPv4Mask);
                            IPAddress.TryParse(rec.IPv4Mask, out addressMask);
                        }
                        else
                        {
                            DebugLog.Current.Write(DebugLog.EntryType.Info, "No entry found in NicIpAddressTbl for NIC ID" + nicIp.Id);
                        }

                        IPAddress.TryParse(nicIp.Address, out addressVal);

                        if (addressVal != null && addressMask != null)
                        {
                            foundValidIpv4 = true;
                            DebugLog.Current.Write(DebugLog.EntryType.Info, "Valid IPv4");
                        }
                    }
                }
            }

            if (defaultGateWayIps.Count > 0)
            {

                DebugLog.Current.Write(DebugLog.EntryType.Info, "Default Gateway Test for Ipv4:");

                foreach (NicIp nicIpGw in defaultGateWayIps)
                {
                    DebugLog.Current.Write(DebugLog.EntryType.Info, "Default Gateway IPv4 : " + nicIpGw.Address);

                    IPAddress defaultGateWayIp = null;
                    IPAddress.TryParse(nicIpGw.Address, out defaultGateWayIp);

                    if (!foundIpv4inSameSubnetAsDefGateway)
                    {
                        if (foundValidIpv4 && defaultGateWayIp != null)
                        {
                            if (addressVal.IsInSameSubnet(defaultGateWayIp, addressMask))
                            {
                                foundIpv4inSameSubnetAsDefGateway = true;
                                DebugLog.Current.Write(DebugLog.EntryType.Info, "default gateway " + nicIpGw.Address + " is in the same subnet as a routable IPv4 address on the same interface");
                            }
                            else
                            {
                                DebugLog.Current.Write(DebugLog.EntryType.Info, "default gateway " + nicIpGw.Address + " is in the same subnet as a routable IPv4 address on the same interface");
                            }
                        }
                    }

                    if (PingIPAddress(nicIpGw.Address))
                    {
                        DebugLog.Current.Write(DebugLog.EntryType.Info, "default gateway " + nicIpGw.Address + " Ping successful.");
                        if (system != null && defaultGateWayIp != null)
                        {
                            if (system.OsType < SdOs.OsType.WinVista)
                            {
                                var table = Network.GetIpNetTable();
                                if (null != table.Find(a => a.IPAddress.Equals(defaultGateWayIp)))
                                {
                                    canReachSomeIpv4DefaultGateways = true;
                                }
                            }
                            else
                            {
                                var match = Network.GetIpNetEntry(defaultGateWayIp, defaultGateWayIp.ScopeId);
                                if (match != null)
                                {
                                    canReachSomeIpv4DefaultGateways = true;
                                    DebugLog.Current.Write(DebugLog.EntryType.Info, "default gateway " + nicIpGw.Address + " can be reached by IP Address" + defaultGateWayIp.ToString());
                                }
                            }
                        }
                    }
                }
            }

            // Now for IPv6:
            addressVal = null;
            addressMask = null;

            if (performIpv6Test)
            {
                nicIps = LstNicIpTbl.FindAll(a => (a.Id.Contains(currentNic.Id) &&
                a.AddressFamily == AddressFamily.InterNetworkV6.ToString() && (a.IpType == NicIpTbl.Type.UnicastIp || a.IpType == NicIpTbl.Type.GatewayAddress)));
                defaultGateWayIps.Clear();


                foreach (var nicIp in nicIps)
                {
                    DebugLog.Current.Write(DebugLog.EntryType.Info, "IPv6 : " + nicIp.Address);

                    var valid_ipaddr = true;

                    if (currentNic.TypeOfNic == NetworkInterfaceType.Tunnel)
                    {
                        DebugLog.Current.Write(DebugLog.EntryType.Info, "This NIC is Tunnel ");

                        if (tunnelTeredo.Contains(nicIp.Address))
                        {
                            // Tunnel Teredo NIC 
                            AddTest(new RptTestSingleCol("TestIpv6Ips", SdRptTbl.StatusType.Info,
                            LtString.Format("Rpt_InternetConnection_TunnelTeredo_LT", nicIp.Address)));
                        }
                        else if (tunnel6to4.Contains(nicIp.Address) && nicIp.IpType != NicIpTbl.Type.GatewayAddress)
                        {
                            // Tunnel 6to4 NIC 
                            AddTest(new RptTestSingleCol("TestIpv6Ips", SdRptTbl.StatusType.Info,
                            LtString.Format("Rpt_InternetConnection_Tunnel6to4_LT", nicIp.Address)));
                        }
                        else if (tunnel6to4.Contains(nicIp.Address) && nicIp.IpType == NicIpTbl.Type.GatewayAddress)
                        {
                            // Tunnel 6to4 NIC 
                            AddTest(new RptTestSingleCol("TestIpv6Ips", SdRptTbl.StatusType.Info,
                            LtString.Format("Rpt_InternetConnection_Tunnel6to4Local_LT", nicIp.Address)));
                        }
                    }
                    else
                    {
                        foreach (IpSubnetValidation ip in unauthorisedIpv6Ranges)
                        {
                            if (ip.Contains(nicIp.Address))
                            {
                                AddTest(new RptTestSingleCol("TestIpv6Ips", SdRptTbl.StatusType.Failed,
                                LtString.Format(ip.ValidationFailMessage, nicIp.Address)));

                                valid_ipaddr = false;
                            }
                            else
                            {
                                if (nicIp.Address == "::1")
                                    valid_ipaddr = false;
                            }
                        }
                    }

                    if (valid_ipaddr)
                    {
                        DebugLog.Current.Write(DebugLog.EntryType.Info, "Valid IP found");
                        if (nicIp.IpType == NicIpTbl.Type.GatewayAddress && !canReachSomeIpv6DefaultGateways)
                        {
                            defaultGateWayIps.Add(nicIp);
                        }
                        else
                        {
                            IPAddress.TryParse(nicIp.Address, out addressVal);

                            if (addressVal != null)
                            {
                                DebugLog.Current.Write(DebugLog.EntryType.Info, "Valid IPv6");
                            }
                        }
                    }
                }

                if (defaultGateWayIps.Count > 0)
                {
                    foreach (NicIp nicIpGw in defaultGateWayIps)
                    {
                        DebugLog.Current.Write(DebugLog.EntryType.Info, "Default Gateway IPv6 : " + nicIpGw.Address);

                        IPAddress defaultGateWayIp = null;

                        IPAddress.TryParse(nicIpGw.Address, out defaultGateWayIp);

                        if (PingIPAddress(nicIpGw.Address))
                        {
                            if (system != null && defaultGateWayIp != null)
                            {
                                if (system.OsType < SdOs.OsType.WinVista)
                                {
                                    var table = Network.GetIpNetTable();
                                    if (null != table.Find(a => a.IPAddress.Equals(defaultGateWayIp)))
                                    {
                                        canReachSomeIpv6DefaultGateways = true;
                                    }
                                }
                                else
                                {
                                    var match = Network.GetIpNetEntry(defaultGateWayIp, defaultGateWayIp.ScopeId);
                                    if (match != null)
                                    {
                                        canReachSomeIpv6DefaultGateways = true;
                                        DebugLog.Current.Write(DebugLog.EntryType.Info, "Successfully reached Default Gateway IP " + nicIpGw.Address);
                                        break;
                                    }
                                    else
                                    {
                                        DebugLog.Current.Write(DebugLog.EntryType.Info, "Could not reach Default Gateway IP " + nicIpGw.Address);
                                    }
                                }
                            }
                        }
                        else
                        {
                            DebugLog.Current.Write(DebugLog.EntryType.Info, "PingIPAddress function returns false for Default Gateway IPv6 : " + nicIpGw.Address);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends up to three echo requests with a 1000 ms timeout each and the don't-fragment flag,
        /// stopping at the first success, so an unanswered address can cost about three seconds.
        /// Each call writes one PingStat row with the address and either the round-trip time or
        /// Failure, and returns true only for a successful reply.
        /// </summary>
        private bool PingIPAddress(string address)
        {
            bool result = false;
            new PingStat();
            var ping = new System.Net.NetworkInformation.Ping();
            PingOptions options = new PingOptions();
            options.DontFragment = true;
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
            int pingRcvWnd = 1 * 1000; // 1 seconds 

            var stat = new PingStat();
            stat.Name = address;
            PingReply reply = null;

            for (int i = 0; i < 3; i++)
            {
                try
                {
                    // An exception from Send is swallowed and leaves reply holding the previous
                    // attempt's result, so the outcome reflects the last reply actually obtained.
                    reply = ping.Send(address, pingRcvWnd, buffer, options);
                }
                catch (Exception)
                {
                }

                if (reply != null && reply.Status == IPStatus.Success)
                {
                    break;
                }
            }

            // reply is still null only if every attempt threw.
            if (reply == null)
            {
                stat.Status = "Failure";
            }
            else
            {
                if (reply.Address != null)
                {
                    stat.Address = reply.Address.ToString();
                }

                if (reply.Status == IPStatus.Success)
                {
                    stat.TripTime = reply.RoundtripTime.ToString();
                    result = true;
                }
                else
                {
                    stat.Status = "Failure";
                }
            }

            // The stat row is written whether or not the ping succeeded.
            stat.Write(Db);
            return result;
        }

        /// <summary>
        /// Resolves the three hosts in separate try blocks, so one failing lookup does not stop the
        /// others. A lookup that throws adds a Failed row naming its host. A lookup that returns is
        /// judged by TestIpv4DnsResolution, which adds its own rows. Only the first host is also
        /// checked for IPv6 answers.
        /// </summary>
        private bool TestDNSResolution(ref bool proceed_ipv6)
        {
            var google4 = false;
            var google6 = false;
            var microsoft = false;
            var alvovio = false;
            try
            {
                hostInfoGoogle = Dns.GetHostEntry("www.google.com");
                google4 = TestIpv4DnsResolution(hostInfoGoogle);
                google6 = TestIpv6DnsResolution(hostInfoGoogle);
            }
            catch
            {
                AddTest(new RptTestSingleCol("TestIpv4DnsResolution", SdRptTbl.StatusType.Failed,
                    LtString.Format("Rpt_InternetConnection_NoIpv4_LT", "www.google.com")));
            }

            try
            {
                hostInfoMicrosoft = Dns.GetHostEntry("www.microsoft.com");
                microsoft = TestIpv4DnsResolution(hostInfoMicrosoft);
            }
            catch
            {
                AddTest(new RptTestSingleCol("TestIpv4DnsResolution", SdRptTbl.StatusType.Failed,
                    LtString.Format("Rpt_InternetConnection_NoIpv4_LT", "www.microsoft.com")));
            }

            try
            {
                hostInfoAlvovio = Dns.GetHostEntry("www.alvovio.com");
                alvovio = TestIpv4DnsResolution(hostInfoAlvovio);
            }
            catch
            {
                AddTest(new RptTestSingleCol("TestIpv4DnsResolution", SdRptTbl.StatusType.Failed,
                    LtString.Format("Rpt_InternetConnection_NoIpv4_LT", "www.alvovio.com")));
            }

            // The IPv4 DNS pass is written only when all three names resolve well; a host that
            // throws while resolving adds a failed row naming that host.
            if (google4 && microsoft && alvovio)
            {
                AddTest(new RptTestSingleCol("TestIpv4Dns", SdRptTbl.StatusType.Passed,
                    "RHC_InternetConnection_DNSv4_LT"));
            }

            // The IPv6 row is written only when an IPv6 gateway answered, and proceed_ipv6 is then
            // narrowed to the IPv6 lookup result. If the first host's lookup threw, google6 is
            // still false, so the row is Info and IPv6 HTTP is skipped.
            if (proceed_ipv6)
            {
                if (google6)
                {
                    AddTest(new RptTestSingleCol("TestIpv6Dns", SdRptTbl.StatusType.Passed,
                        "RHC_InternetConnection_DNSv6_LT"));
                }
                else 
                {
                    AddTest(new RptTestSingleCol("TestIpv6Dns", SdRptTbl.StatusType.Info,
                        "RHC_InternetConnection_NoDNSv6_LT"));
                }
                proceed_ipv6 = google6;
            }

            // The return value covers IPv4 only; Run uses it to decide whether the HTTP fetches
            // run.
            return ((google4 && microsoft && alvovio));
        }

        /// <summary>
        /// Fails a host when its answer has no IPv4 address, or when any address starts with 127.,
        /// which is reported with the hosts-file message and the hosts file path. Returns true only
        /// when neither case applies.
        /// </summary>
        private bool TestIpv4DnsResolution(IPHostEntry hostInfo)
        {
            var status = false;
            if (SdEnumerable.Count(hostInfo.AddressList, a => (a.AddressFamily == AddressFamily.InterNetwork)) == 0)
            {
                AddTest(new RptTestSingleCol("TestIpv4DnsResolution", SdRptTbl.StatusType.Failed,
                    LtString.Format("Rpt_InternetConnection_NoIpv4_LT", "www.google.com")));
                return status;
            }

            var HasLocalLink = false;
            foreach (var address in hostInfo.AddressList)
            {
                if (address.ToString().StartsWith("127."))
                {
                    HasLocalLink = true;
                    break;
                }
            }

            if (HasLocalLink)
            {
                AddTest(new RptTestSingleCol("TestIpv4DnsResolution", SdRptTbl.StatusType.Failed,
                    LtString.Format("Rpt_InternetConnection_BadHostFile_LT", hostfile)));
            }
            else
            {
                status = true;
            }
            return status;
        }

        /// <summary>
        /// IPv6 counterpart. No IPv6 answer is Info, and an answer inside any local IPv6 prefix
        /// gives a Warning with the hosts-file message. For example, an answer of ::1 lies in
        /// ::1/128, so the host fails here.
        /// </summary>
        private bool TestIpv6DnsResolution(IPHostEntry hostInfo)
        {
            var status = false;
            if (SdEnumerable.Count(hostInfo.AddressList, a => (a.AddressFamily == AddressFamily.InterNetworkV6)) == 0)
            {
                AddTest(new RptTestSingleCol("TestDnsResolution", SdRptTbl.StatusType.Info,
                    LtString.Format("Rpt_InternetConnection_NoIpv6_LT", "www.google.com")));
                return status;
            }

            bool IsLocalLink = false;
            foreach (var address in hostInfo.AddressList)
            {
                if (localIpv6Ranges.TrueForAny(net => net.Contains(address.ToString())))
                {
                    IsLocalLink = true;
                    break;
                }
            }

            if (IsLocalLink)
            {
                AddTest(new RptTestSingleCol("TestDnsResolution", SdRptTbl.StatusType.Warning,
                    LtString.Format("Rpt_InternetConnection_BadHostFile_LT", hostfile)));
            }
            else
            {
                status = true;
            }
            return status;
        }

        /// <summary>
        /// Checks that the system proxy chosen for each url accepts a TCP connection and that the
        /// urls lead to the same proxy host. It returns true at once when there is no default
        /// proxy, or when the url being checked has no proxy or is bypassed, leaving later urls
        /// unchecked. A failed connect reports the exception and adds a Failed row.
        /// </summary>
        bool TestTCPConToProxyServer(List<String> TestAddList)
        {
            DebugLog.Current.Write(DebugLog.EntryType.Info, "TestTCPConToProxyServer(List<string> TestAddList) start");

            var connect_success = false;
            var first_connection = "";
            var first_match = false;

            foreach (string TestAdd in TestAddList)
            {
                // The proxy is consulted per url because GetProxy and IsBypassed answer for a
                // specific url.
                var proxy = System.Net.WebRequest.DefaultWebProxy;
                if (proxy == null)
                {
                    DebugLog.Current.Write(DebugLog.EntryType.Info, "WebRequest.DefaultWebProxy is null");
                    return true;
                }

                // For a url the proxy bypasses, GetProxy hands back the url itself, so no proxy
                // connect is tried and the connection is treated as direct.
                var uri = proxy.GetProxy(new Uri(TestAdd));
                if (uri == null || proxy.IsBypassed(new Uri(TestAdd)))
                {
                    DebugLog.Current.Write(DebugLog.EntryType.Info, "WebProxy.GetDefaultProxy().Address is null");
                    return true;
                }

                var tcpClient = new System.Net.Sockets.TcpClient();
                try
                {
                    // Only the proxy's host and port are contacted; a successful connect shows the
                    // proxy is listening, not that it forwards requests.
                    tcpClient.Connect(uri.DnsSafeHost, uri.Port);
                    Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Status, "Connection open, host active"));
                    connect_success = true;
                }
                catch (Exception e)
                {
                    e.ReportToAlvovio(Db, "Connection could not be established due to:");
                    AddTest(new RptTestSingleCol("TestTCPConection", SdRptTbl.StatusType.Failed,
                        LtString.Format("Rpt_InternetConnection_TCPConnectionFail_LT", uri.DnsSafeHost + "/" + uri.Port)));
                    connect_success = false;
                }
                finally
                {
                    // Closing in finally releases the socket whether or not the connect succeeded.
                    tcpClient.Close();
                }
                
                // The first successful connect records its proxy host. Later successes must find
                // their host inside that name, compared case-insensitively as a substring, or
                // connect_success is cleared; a match sets first_match.
                if (connect_success)
                {
                    if (String.IsNullOrEmpty(first_connection))
                    {
                        first_connection = uri.DnsSafeHost;
                    }
                    else
                    {
                        if (!first_connection.ToLower().Contains(uri.DnsSafeHost.ToLower()))
                        {
                            connect_success = false;
                        }
                        else
                        {
                            first_match = true;
                        }
                    }
                }
            }

            // Any one match makes the result true even after a later failure; without a match the
            // result is whatever the last url left. For example, if the first two connects succeed
            // to one proxy and the third fails, first_match is already true and the method returns
            // true. If only the last url connects, it sets first_connection and connect_success
            // stays true.
            if (first_match)
            {
                connect_success = true;
            }

            DebugLog.Current.Write(DebugLog.EntryType.Info, "TCP Connect Test Successful : " + connect_success);
            return connect_success;
        }

        /// <summary>
        /// Fetches each host by its resolved IP with the Host header set to the name, sharing one
        /// proxy-auth flag across the calls. Relies on the host entry fields set by
        /// TestDNSResolution.
        /// </summary>
        private void TestHttpConnection(bool proceed_ipv6)
        {
            DebugLog.Current.Write(DebugLog.EntryType.Info, "TestHttpConnection start");

            var requires_proxy_auth = false;

            // Call order matters for the shared flag: once a fetch meets a 407, every later call,
            // including the IPv6 one, returns false without making a request.
            var google4 = TestHttpConnection("www.google.com", hostInfoGoogle, AddressFamily.InterNetwork, ref requires_proxy_auth);
            var microsoft = TestHttpConnection("www.microsoft.com", hostInfoMicrosoft, AddressFamily.InterNetwork, ref requires_proxy_auth);
            var alvovio = TestHttpConnection("www.alvovio.com", hostInfoAlvovio, AddressFamily.InterNetwork, ref requires_proxy_auth);
            // The IPv6 fetch runs only when the IPv6 gateway and DNS checks passed. Otherwise it
            // counts as false and no IPv6 row is added below.
            var google6 = (proceed_ipv6) ? TestHttpConnection("www.google.com", hostInfoGoogle, AddressFamily.InterNetworkV6, ref requires_proxy_auth) : false;

            // All three IPv4 fetches must succeed for a pass and all three must fail for a
            // failure; any mix gives a warning that names only the first failing host in the order
            // google, microsoft, alvovio.
            if (google4 && microsoft != false && alvovio != false)
            {
                AddTest(new RptTestSingleCol("TestHttp", SdRptTbl.StatusType.Passed,
                    "Rpt_InternetConnection_Http4ConnectionSucceeded_LT"));
            }
            else if (!google4 && !microsoft && !alvovio)
            {
                AddTest(new RptTestSingleCol("TestHttp", SdRptTbl.StatusType.Failed,
                    LtString.Format("Rpt_InternetConnection_HttpConnectionFail_LT", "www.google.com, www.microsoft.com, www.alvovio.com")));
            }
            else if (!google4)
            {
                AddTest(new RptTestSingleCol("TestHttp", SdRptTbl.StatusType.Warning,
                    LtString.Format("Rpt_InternetConnection_HttpConnectionFail_LT", "www.google.com")));
            }
            else if (!microsoft)
            {
                AddTest(new RptTestSingleCol("TestHttp", SdRptTbl.StatusType.Warning,
                    LtString.Format("Rpt_InternetConnection_HttpConnectionFail_LT", "www.microsoft.com")));
            }
            else if (!alvovio)
            {
                AddTest(new RptTestSingleCol("TestHttp", SdRptTbl.StatusType.Warning,
                    LtString.Format("Rpt_InternetConnection_HttpConnectionFail_LT", "www.alvovio.com")));
            }

            if (proceed_ipv6)
            {
                if (google6)
                {
                    AddTest(new RptTestSingleCol("TestHttp", SdRptTbl.StatusType.Passed,
                        "Rpt_InternetConnection_Http6ConnectionSucceeded_LT"));
                }
                else
                {
                    AddTest(new RptTestSingleCol("TestHttp", SdRptTbl.StatusType.Warning,
                        LtString.Format("Rpt_InternetConnection_Http6ConnectionFail_LT", "www.google.com")));
                }
            }
        }

        /// <summary>
        /// Builds an http url from the first address of the requested family, adding an IPv4
        /// address as it is and an IPv6 address inside brackets. With no address of that family it
        /// throws, and the caller's catch turns that into a failed fetch.
        /// </summary>
        private String MakeUrl(IPHostEntry host, AddressFamily family)
        {
            foreach (var a in host.AddressList)
            {
                if (a.AddressFamily == family)
                {
                    // IPv6 addresses must be enclosed in brackets when
                    // embedded in the http url.
                    switch (family)
                    {
                        case AddressFamily.InterNetwork:
                            return "http://" + a.ToString();
                        case AddressFamily.InterNetworkV6:
                            return "http://[" + a.ToString() + "]";
                    }
                }
            }
            throw new Exception("Address for family " + family.ToString() + " not found in entry " + host.HostName);
        }

        /// <summary>
        /// Header collection that writes the Host header, set to the given domain, each time it is
        /// rendered as text. The request can then target an IP address while the server still sees
        /// the domain name.
        /// </summary>
        private class MyHeaderCollection : WebHeaderCollection
        {
            String Host;
            public MyHeaderCollection(String domain_name) { Host = domain_name; }
            public override String ToString()
            {
                // Assigning through the indexer replaces any earlier Host value instead of adding
                // a second one.
                this["Host"] = Host;
                return base.ToString();
            }
        }

        /// <summary>
        /// Returns false at once if an earlier call met proxy authentication. OK, 301 and 302 count
        /// as success because redirects are not followed. A 407, whether returned as a response or
        /// thrown as a WebException carrying one, sets the shared flag. Any other status or
        /// exception counts as failure.
        /// </summary>
        private bool TestHttpConnection(String domain, IPHostEntry host, AddressFamily family, ref bool require_proxy_auth)
        {
            if (require_proxy_auth)
                return false;

            try
            {
                var url = MakeUrl(host, family);
                using (var response = SdWebRequest.GetHttpResponse(
                    url,
                    request =>
                    {
                        // Replace the request's header collection through private reflection
                        // so that the Host header names the domain while the url uses the IP address.
                        System.Reflection.FieldInfo field = request.GetType().GetField("_HttpRequestHeaders",
                                      System.Reflection.BindingFlags.NonPublic |
                                      System.Reflection.BindingFlags.Instance |
                                      System.Reflection.BindingFlags.GetField);

                        WebHeaderCollection @headers = new MyHeaderCollection(domain);

                        field.SetValue(request, @headers);
                        // With redirects off, a redirect reply is returned as the response, so its
                        // status code is counted below instead of being followed to another host.
                        request.AllowAutoRedirect = false;
                    }))
                {
                    switch (response.StatusCode)
                    {
                        // Redirection is required - very frequently some HTTPS will be
                        // required, and this still implies the network connection is working
                        case System.Net.HttpStatusCode.OK:
                        case System.Net.HttpStatusCode.MovedPermanently:
                        case System.Net.HttpStatusCode.Redirect:
                            return true;
                        // To avoid prompting for credentials which the scanner won't have, bail out
                        case System.Net.HttpStatusCode.ProxyAuthenticationRequired:
                            // Setting the flag makes the remaining fetches in this run fail fast
                            // instead of meeting the same credential demand.
                            require_proxy_auth = true;
                            return false;
                        // OK - a real error
                        default:
                            return false;
                    }
                }
            }
            catch (WebException e)
            {
                var WebRes = e.Response as HttpWebResponse;
                if (WebRes != null && WebRes.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    require_proxy_auth = true;
                }
            }
            catch  { }

            return false;
        }
    }
}
