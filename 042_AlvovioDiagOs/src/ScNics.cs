/*
 * Gathers the state of each network interface the runtime reports and stores it as database rows
 * inside one transaction, then registers a summary report view over those rows. Run opens the
 * transaction, calls WriteNicInfo and WriteNicView in turn, and then either ends it or resets it
 * and returns Error. For each interface, WriteNicInfo inserts one NicTbl row, then one NicIpTbl
 * row and one NicIpAddressTbl row per unicast address, then NicIpTbl rows for gateway, WINS, DHCP
 * and DNS server addresses, all tied to the interface by its Id. Firewall profile bits come from
 * the network list manager through GetNicProfiles, and IPv4/IPv6 availability flags gathered
 * across all interfaces end up in a single NicGlobal row.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Reflection;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using WinApi = Alvovio.Diag.Framework.WinApi.WindowsFirewall;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Os
    {
    /// <summary>
    /// Nics collector
    /// </summary>
    public class ScNics : Collector
        {
        /// <summary>
        /// Enum Ip Date Types
        /// </summary>
        enum IpDateType
            {
            /// <summary>
            /// Selects which lifetime of a unicast address WriteIpDateValue reads: preferred, valid
            /// or DHCP lease.
            /// </summary>
            Preferred,
            Valid,
            Lease
            }

        /// <summary>
        /// Enum Ip Origin Types
        /// </summary>
        enum IpOriginType
            {
            /// <summary>
            /// Selects whether WriteIpOriginValue records the prefix origin or the suffix origin of
            /// a unicast address.
            /// </summary>
            Prefix,
            Suffix
            }

        /// <summary>
        /// Run the collector logic
        /// </summary>
        public override SdCmdTbl.Status Run ()
            {
            try
                {
                // Exceptions caught inside WriteNicInfo's own handlers never reach this catch, but
                // those from enumerating interfaces, from the NicGlobal write or from WriteNicView
                // do, and they make Run call TransactionReset instead of TransactionEnd.
                Sql.TransactionBegin (Db);

                WriteNicInfo ();
                // The summary view is written after the data rows and within the same transaction.
                WriteNicView ();

                Sql.TransactionEnd (Db);

                return SdCmdTbl.Status.Completed;
                }

            catch (Exception e)
                {
                Sql.TransactionReset (Db);
                e.ReportToAlvovio ();

                return SdCmdTbl.Status.Error;
                }
            }

        /// <summary>
        /// Given the network category create the corresponding profiles.
        /// </summary>
        /// <param name="category">The NLM network category.</param>
        /// <returns>
        /// Corresponding NET_FW_PROFILE_TYPE2 value.
        /// </returns>
        private WinApi.NetFwProfileType2 ProfileFromCategory (Alvovio.Diag.Framework.WinApi.NetworkListManager.NlmNetworkCategory category) 
            {        
            // Maps one network category to a single firewall profile bit, which GetNicProfiles
            // then ORs per adapter. Any category other than domain-authenticated, private or
            // public yields 0, which adds no bit.
            switch (category)
                {
                case Alvovio.Diag.Framework.WinApi.NetworkListManager.NlmNetworkCategory.NlmNetworkCategoryDomainAuthenticated:
                    return WinApi.NetFwProfileType2.NET_FW_PROFILE2_DOMAIN;
                case Alvovio.Diag.Framework.WinApi.NetworkListManager.NlmNetworkCategory.NlmNetworkCategoryPrivate:
                    return WinApi.NetFwProfileType2.NET_FW_PROFILE2_PRIVATE;
                case Alvovio.Diag.Framework.WinApi.NetworkListManager.NlmNetworkCategory.NlmNetworkCategoryPublic:
                    return WinApi.NetFwProfileType2.NET_FW_PROFILE2_PUBLIC;
                default:
                    return 0;
                }
            }

        /// <summary>
        /// Get Interface Profile Types.
        /// </summary>
        /// <returns>
        /// A Dictionary list.
        /// </returns>
        private Dictionary<string, WinApi.NetFwProfileType2> GetNicProfiles ()
            {
            Dictionary<string, WinApi.NetFwProfileType2> nicProfiles = new Dictionary<string, WinApi.NetFwProfileType2>();

            // Any failure while querying the network list manager ends the loop, and the entries
            // gathered before it are returned. An empty dictionary makes every interface record
            // profile 0.
            try
                {
                Alvovio.Diag.Framework.WinApi.NetworkListManager.INetworkListManager networkListManager = Alvovio.Diag.Framework.WinApi.NetworkListManager.NetworkListManager.GetInstance();

                // Each connection reports the adapter it runs over, so one adapter can appear
                // several times, and the loop merges its categories into one flag value.
                foreach (Alvovio.Diag.Framework.WinApi.NetworkListManager.INetworkConnection networkConnection in networkListManager.GetNetworkConnections())
                    {
                    // The adapter GUID is wrapped in braces and upper-cased because WriteNicInfo
                    // looks entries up by NetworkInterface.Id, so the key must match that form
                    // exactly.
                    string nicId = "{" + networkConnection.AdapterId.ToString().ToUpperInvariant() + "}";

                    WinApi.NetFwProfileType2 profiles = 0;
                    // TryGetValue leaves profiles at 0 for a new adapter and returns the bits
                    // gathered so far for a repeat one. The old entry is removed so that Add below
                    // does not throw on a duplicate key. Example: two connections on one adapter,
                    // to a private and to a public network, give PRIVATE | PUBLIC.
                    if (nicProfiles.TryGetValue (nicId, out profiles))
                        {
                        nicProfiles.Remove (nicId);
                        }

                    Alvovio.Diag.Framework.WinApi.NetworkListManager.INetwork currentNetwork = networkConnection.GetNetwork();

                    nicProfiles.Add (nicId, profiles | this.ProfileFromCategory (currentNetwork.Category));
                    }
                }
            catch
                {
                }

            return nicProfiles;
            }

        /// <summary>
        /// Write Nic Info
        /// </summary>
        private void WriteNicInfo ()
            {
            //load the current firewall state for all interfaces
            var currentNicProfiles = GetNicProfiles();

            // The list is read outside the try, so a failure to enumerate interfaces propagates to
            // Run and fails the whole collector.
            NetworkInterface[] nicList = NetworkInterface.GetAllNetworkInterfaces();
 
            //ipv4 and ipv6 any ip property
            bool isAnyIp4 = false;
            bool isAnyIp6 = false;

            try
                {
                // The two flags start false and the per-interface writer sets each one true as
                // soon as any interface exposes IPv4 or IPv6 properties, so they end up meaning at
                // least one interface. An exception from any writer ends the loop and skips the
                // remaining interfaces, but the global row below is still written.
                foreach (NetworkInterface nic in nicList)
                    {
                    WinApi.NetFwProfileType2 nicProfile;
                    if (!currentNicProfiles.TryGetValue (nic.Id, out nicProfile))
                        {
                        //missing from NLM, so just use 0.
                        nicProfile = 0;
                        }

                    // Order per interface: the NicTbl row first, then its unicast addresses, then
                    // its server addresses.
                    WriteNicInfo (nic, nicProfile, ref isAnyIp4, ref isAnyIp6);

                    WriteNicIps (nic);
                    WriteNicIpServers (nic);
                    }
                }
 
            catch
                {
                }

            //insert the global.ip4/ip6 true/false for any ip supported on 1 or more network interfaces. 
            new NicGlobal (IPGlobalProperties.GetIPGlobalProperties (), isAnyIp4, isAnyIp6).Write(Db);
            }

        /// <summary>
        /// Write nic info to your db table
        /// </summary>
        /// <param name="nic">The network interface</param>
        /// <param name="profile">The firewall profile</param>
        /// <param name="isAnyIp4"></param>
        /// <param name="isAnyIp6"></param>
        private void WriteNicInfo (NetworkInterface nic, WinApi.NetFwProfileType2 profile, ref bool isAnyIp4, ref bool isAnyIp6)
            {
            // Builds a single NicTbl insert. Fields that cannot be read for this interface are
            // left out of the insert rather than stopping it.
            Sql<NicTbl> nicRow = new Sql<NicTbl>(Db);
            nicRow.AddField (NicTbl.Id_LTH, nic.Id);
            nicRow.AddField (NicTbl.Name_LTH, nic.Name);
            nicRow.AddField (NicTbl.Description_LTH, nic.Description);
            // Type and status are each stored twice, as enum text and as the enum's numeric value.
            nicRow.AddField (NicTbl.Type_LTH, nic.NetworkInterfaceType.ToString());
            nicRow.AddField (NicTbl.TypeI_LTH, (int)nic.NetworkInterfaceType);

            nicRow.AddField (NicTbl.Status_LTHD, Language.Append(nic.OperationalStatus.ToString()));   //Append used to create .lth for this native string.
            nicRow.AddField (NicTbl.StatusI, (int)nic.OperationalStatus);

            // NicSpeed gives a label only for 10, 100 and 1000 Mbit/s. Other speeds get an empty
            // label, while SpeedI keeps the raw bits-per-second value.
            nicRow.AddField (NicTbl.Speed_LTH, NicSpeed (nic.Speed));
            nicRow.AddField (NicTbl.SpeedI, nic.Speed);
            

            // The MAC column is filled only for interfaces that are Up.
            if (nic.OperationalStatus == OperationalStatus.Up)
                {
                nicRow.AddField (NicTbl.Mac_LTH, MACString (nic.GetPhysicalAddress().ToString()));   //MAC address up.
                }

            IPInterfaceProperties ipProperties = nic.GetIPProperties();

            if (ipProperties != null)
                {
                //If family is ipv4, is it supported...only on the Microsoft runtime
                if (Alvovio.Diag.Framework.App.Current.Clr == BrileRoProperties.ClrType.MicrosoftNet)
                    {
                    // IPv4 properties are read only under the Microsoft runtime. The IPv4 and IPv6
                    // indexes stored here are what ScNicsDriver matches against the WMI
                    // InterfaceIndex when it later updates this row with driver files.
                    if (nic.Supports(NetworkInterfaceComponent.IPv4))
                        {
                        // A failure getting IPv4 properties drops only the index and DHCP fields
                        // and leaves isAnyIp4 unchanged. The rest of the row is still inserted.
                        try
                            {
                            IPv4InterfaceProperties ipv4Properties = ipProperties.GetIPv4Properties();
                            if (ipv4Properties != null)
                                {
                                nicRow.AddField (NicTbl.IndexIp4_LTH,  ipv4Properties.Index);

                                isAnyIp4 = true;

                                nicRow.AddField (NicTbl.ipV4DHCPOn_LTH, ipv4Properties.IsDhcpEnabled);
                                }
                            }

                        catch
                            {
                            }
                        }
                    }

                //if family is ipv6 is it supported.
                if (nic.Supports (NetworkInterfaceComponent.IPv6))
                    {
                    // IPv6 is checked on every runtime. A failure here drops only the IPv6 index
                    // and leaves isAnyIp6 unchanged.
                    try
                        {
                        IPv6InterfaceProperties ipv6Properties = ipProperties.GetIPv6Properties();
                        if (ipv6Properties != null)
                            {
                            nicRow.AddField (NicTbl.IndexIp6_LTH,  ipv6Properties.Index);

                            isAnyIp6 = true;
                            }
                        }

                    catch
                        {
                        }
                    }

                // These DNS settings are added whenever the general IP properties exist, whatever
                // address families the interface supports.
                nicRow.AddField (NicTbl.DnsSuffix_LTH, ipProperties.DnsSuffix);
                nicRow.AddField (NicTbl.IsDnsEnabled_LTH, ipProperties.IsDnsEnabled);
                nicRow.AddField (NicTbl.IsDynamicDnsEnabled_LTH, ipProperties.IsDynamicDnsEnabled);
                }

            // profile is 0 when the interface was not found in the network list manager data.
            nicRow.AddField (NicTbl.FwProfile_LTH, (int)profile);

            nicRow.Insert();
            }

        /// <summary>
        /// Construct mac address string convenient form
        /// </summary>
        /// <param name="macAddress">The mac address</param>
        /// <returns>Returns a mac address string</returns>
        private String MACString (String macAddress)
            {
            // Inserts a dash after every second character but not after the last one. Example:
            // "001A2B3C4D5E" gives "00-1A-2B-3C-4D-5E", an odd-length "ABC" gives "AB-C", and an
            // empty string stays empty.
            StringBuilder result = new StringBuilder();
            char[] sourceString = macAddress.ToCharArray();            
            int i = 0;

            while (i < sourceString.Length)
                {
                result.Append (sourceString[i++]);
                // i has already been incremented, so i % 2 == 0 means a pair was just completed.
                // The i < Length check prevents a trailing dash.
                if ((i % 2) == 0 && i < sourceString.Length)
                    result.Append ("-");
                }  

            return result.ToString();
            }

        /// <summary>
        /// Get Nic Speed
        /// </summary>
        /// <param name="speed">The nic speed</param>
        /// <returns>Returns a nic speed</returns>
        private String NicSpeed (long speed)
            {
            String speedString = "";
            // speed is compared exactly in bits per second. For example, 100000000 yields "100MB",
            // while 2500000000 or -1 matches no case and the empty initial string is returned.
            switch (speed)
                {
                case 10000000:
                    speedString = "10MB";
                    break;
                case 100000000:
                    speedString = "100MB";
                    break;
                case 1000000000:
                    speedString = "1GB";
                    break;
                }

            return speedString;
            }

        /// <summary>
        /// Write Nic Ips
        /// </summary>
        /// <param name="nic">The network interface</param>
        private void WriteNicIps (NetworkInterface nic)
            {
            IPInterfaceProperties ipProperties = nic.GetIPProperties();
            UnicastIPAddressInformationCollection uniAddresses = ipProperties.UnicastAddresses;            

            int count = 0;
            foreach (UnicastIPAddressInformation uniIp in uniAddresses)
                {
                // Each unicast address gets an id made of nic.Id followed by its position, as in
                // ".0", ".1" and so on. This id links the NicIpTbl row to the NicIpAddressTbl row
                // written next.
                string id = nic.Id + "." + count.ToString();

                WriteIpAddress (id, NicIpTbl.Type.Ip, uniIp.Address);

                // The first argument is the bare interface Id, so all NicIpAddressTbl rows of one
                // interface share it. The second is the per-address id.
                WriteNicIpAddress (nic.Id, id, uniIp);

                count++;
                }
            }

        /// <summary>
        /// Write Ip Address
        /// </summary>
        /// <param name="id">The id</param>
        /// <param name="type">The type</param>
        /// <param name="address">The ip address</param>
        private void WriteIpAddress (string id, NicIpTbl.Type type,  IPAddress address)
            {
            switch (type)
                {
                case NicIpTbl.Type.Dhcp:
                    if (address.ToString().Equals("255.255.255.255"))
                        return;

                    break;

                case NicIpTbl.Type.WinServer:
                    if (address.ToString().Equals("0.0.0.0"))
                        return;

                    break;
                }

            // IdFK holds the per-address id for unicast rows and the bare interface Id for gateway
            // and server rows.
            Sql<NicIpTbl> sql = new Sql<NicIpTbl> (Db);
                
            sql.AddField(NicIpTbl.IdFK_LTH, id);
            sql.AddField(NicIpTbl.Type_LTH, Language.Append(type.ToString()));   //Append used to create .lth for this native string.
            sql.AddField(NicIpTbl.TypeI, (int)type);
                
            sql.AddField(NicIpTbl.Address_LTH, address.ToString());
            sql.AddField(NicIpTbl.AddressFamily_LTH, address.AddressFamily.ToString());
            sql.AddField(NicIpTbl.IsIPv6LinkLocal_LTH, address.IsIPv6LinkLocal);
            sql.AddField(NicIpTbl.IsIPv6Multicast_LTH, address.IsIPv6Multicast);
            sql.AddField(NicIpTbl.IsIPv6SiteLocal_LTH, address.IsIPv6SiteLocal);

            // ScopeId is read only for IPv6 addresses, because on IPv4 addresses it throws.
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
                {
                try
                    {
                    sql.AddField(NicIpTbl.ScopeId_LTH, address.ScopeId);
                    }
    
                catch
                    {
                    //ScopId is not supported on mono runtime
                    }
                }
                
            sql.Insert();
            }

        /// <summary>
        /// Write Nic Ip Address
        /// </summary>
        /// <param name="id">The nic id</param>
        /// <param name="nicIpId">The nic ip id</param>        
        /// <param name="uniIp">The Unicast IP address information</param>
        private void WriteNicIpAddress (string id, string nicIpId, UnicastIPAddressInformation uniIp)
            {
            // One row per unicast address. Each lifetime and origin helper adds its own fields and
            // leaves them out if reading them throws, so the insert still happens.
            Sql<NicIpAddressTbl> nicIpSql = new Sql<NicIpAddressTbl>(Db);

            nicIpSql.AddField (NicIpAddressTbl.Id_LTH, id);
            nicIpSql.AddField (NicIpAddressTbl.NicIpIdFK_LTH, nicIpId);
                
            nicIpSql.AddField (NicIpAddressTbl.DuplicateAddressDetectionState_LTHD, uniIp.DuplicateAddressDetectionState.ToString());
            nicIpSql.AddField (NicIpAddressTbl.DuplicateAddressDetectionStateI, (int)uniIp.DuplicateAddressDetectionState);

            WriteIpDateValue (uniIp, nicIpSql, NicIpAddressTbl.AddressPreferredLifetime_LTH, NicIpAddressTbl.AddressPreferredDate_LTH, IpDateType.Preferred);
            WriteIpDateValue (uniIp, nicIpSql, NicIpAddressTbl.AddressValidLifetime_LTH, NicIpAddressTbl.AddressValidDate_LTH, IpDateType.Valid);
            WriteIpDateValue (uniIp, nicIpSql, NicIpAddressTbl.DhcpLeaseLifetime_LTH, NicIpAddressTbl.DhcpLeaseDate_LTH, IpDateType.Lease);                
                
            // A null mask is stored as an empty string.
            nicIpSql.AddField (NicIpAddressTbl.IPv4Mask_LTH,  uniIp.IPv4Mask == null ? "" : uniIp.IPv4Mask.ToString());
                
            nicIpSql.AddField (NicIpAddressTbl.IsDnsEligible_LTH, uniIp.IsDnsEligible);
            nicIpSql.AddField (NicIpAddressTbl.IsTransient_LTH, uniIp.IsTransient);

            WriteIpOriginValue (uniIp, nicIpSql, NicIpAddressTbl.PrefixOrigin_LTH, NicIpAddressTbl.PrefixOriginI, IpOriginType.Prefix);
            WriteIpOriginValue (uniIp, nicIpSql, NicIpAddressTbl.SuffixOrigin_LTH, NicIpAddressTbl.SuffixOriginI, IpOriginType.Suffix);
            
            nicIpSql.Insert();
            }

        /// <summary>
        /// Write Nic Ip Nic Ip Date Value
        /// </summary>
        /// <param name="uniIp">The Unicast Ip</param>
        /// <param name="sql">The db schema object</param>
        /// <param name="secField">The secondary field</param>
        /// <param name="dateField">The date field</param>
        /// <param name="ipDateType">The ip date type</param>        
        private void WriteIpDateValue (UnicastIPAddressInformation uniIp, Sql<NicIpAddressTbl> sql, Field secField, Field dateField, IpDateType ipDateType)
            {
            // Turns a lifetime in seconds into both the raw value and an absolute date. Example: a
            // lease lifetime of 86400 stores 86400 and a date one day after the local time of
            // collection.
            long ipSeconds = 0;
            // If reading the lifetime throws, neither field is added. If only the date arithmetic
            // throws, the seconds field stays.
            try
                {
                switch (ipDateType)
                    {
                    case IpDateType.Preferred:
                        ipSeconds = uniIp.AddressPreferredLifetime;
                        break;
                    case IpDateType.Valid:
                        ipSeconds = uniIp.AddressValidLifetime;
                        break;
                    case IpDateType.Lease:
                        ipSeconds = uniIp.DhcpLeaseLifetime;
                        break;
                    }

                sql.AddField (secField,  ipSeconds);

                DateTime ipDate = DateTime.Now + TimeSpan.FromSeconds(ipSeconds);

                sql.AddField (dateField, ipDate);
                }
            catch (Exception)
                {
                }
            }

        /// <summary>
        /// Write Nic Ip Date Origin Value
        /// </summary>
        /// <param name="uniIp">The Unicast IP Address Information</param>
        /// <param name="sql">The SQL string</param>
        /// <param name="strField">The String field</param>
        /// <param name="intField">The integer field</param>
        /// <param name="ipOriginType">The IP Address origin type</param>   
        private void WriteIpOriginValue (UnicastIPAddressInformation uniIp, Sql<NicIpAddressTbl> sql, Field strField, Field intField, IpOriginType ipOriginType)
            {
            // The text name is added inside the switch and the numeric value after it, so a throw
            // while reading the origin adds neither field.
            int intValue = 0;
            try
                {
                switch (ipOriginType)
                    {
                    case IpOriginType.Prefix:
                        intValue = (int)uniIp.PrefixOrigin;
                        sql.AddField (strField,  uniIp.PrefixOrigin.ToString());
                        break;
                    case IpOriginType.Suffix:
                        intValue = (int)uniIp.SuffixOrigin;
                        sql.AddField (strField,  uniIp.SuffixOrigin.ToString());
                        break;
                    }

                sql.AddField (intField, intValue);
                }
            catch
                {
                }
            }

        /// <summary>
        /// Write Nics Ip Servers
        /// </summary>
        /// <param name="nic">The network interface</param>
        private void WriteNicIpServers (NetworkInterface nic)
            {
            IPInterfaceProperties ipProperties = nic.GetIPProperties();

            // Gateways are written first, then WINS, DHCP and DNS server addresses. Unlike unicast
            // rows, each of these rows uses the bare interface Id as its key.
            GatewayIPAddressInformationCollection gateAddresses = ipProperties.GatewayAddresses;
            foreach (GatewayIPAddressInformation gateWayIp in gateAddresses)                 
                {
                WriteIpAddress (nic.Id, NicIpTbl.Type.Gateway,  gateWayIp.Address);
                }

            WriteNicServerAddresses (nic.Id, NicIpTbl.Type.WinServer, ipProperties.WinsServersAddresses); 
            WriteNicServerAddresses (nic.Id, NicIpTbl.Type.Dhcp, ipProperties.DhcpServerAddresses);            
            WriteNicServerAddresses (nic.Id, NicIpTbl.Type.Dns, ipProperties.DnsAddresses);
            }

        /// <summary>
        /// Write Nic Server Addresses
        /// </summary>
        /// <param name="id">The nic id</param>
        /// <param name="addressList">The address list</param>   
        /// <param name="type">The type</param>   
        private void WriteNicServerAddresses (string id, NicIpTbl.Type type, IPAddressCollection addressList)
            {
            // An empty collection writes nothing. Each address goes through WriteIpAddress, which
            // may skip the DHCP and WINS placeholder values.
            foreach (IPAddress address in addressList)
                {
                WriteIpAddress (id, type, address);
                }
            }

        /// <summary>
        /// Output Nic Summary view
        /// </summary>
        private void WriteNicView ()
            {
            // FlowDoc.Write returns the key of the document row, and the view row below references
            // that key, so the document must be written first.
            ObjectName obj = new ObjectName (this);

            // The report layout is read from a resource in this assembly, named after the
            // collector's namespace plus ".Reports.NicSummary.xaml".
            long docId = new FlowDoc("NicSummary", obj, "NicDoc", 
                SdResource.GetString (Assembly.GetExecutingAssembly(), 
                new ObjectName(this).NameSpace + ".Reports.NicSummary.xaml")).Write (Db);
            
            new FlowDocView ( 
                obj,                    //collector name        
                "Network_LT\\Nic_LT",    //label path in language table
                docId).Write(Db);       //document row primary key
            }
        }

    }
