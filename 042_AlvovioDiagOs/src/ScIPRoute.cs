/*
 * Builds the IP route table view from two sources. IPv4 routes come from the WMI
 * Win32_IP4RouteTable class. IPv6 routes come from the text output of "netsh interface ipv6 show
 * route verbose". Both sources fill the shared static dictionary with the label/value pairs of one
 * route and then call add_to_DB. add_to_DB copies the pairs into an IPRoute, writes it and clears
 * the dictionary. Run does all this in one transaction, rolls back on any exception and ends by
 * writing a grid view ordered by protocol.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Security.Permissions;

namespace Alvovio.Diag.Os
{
    public class ScIPRoute : Collector
    {
        /// <summary>
        /// The dictionary is static and shared by every instance, so Run clears it first in case
        /// pairs were left by an earlier exception. Add throws on a repeated key, so each route
        /// must be written and cleared before the next route adds its pairs.
        /// </summary>
        static Dictionary<string, string> dictionary = new Dictionary<string, string>();

        public override SdCmdTbl.Status Run()
        {
            dictionary.Clear();
            Sql.TransactionBegin(Db);
            try
            {
                GetIPv4RouteOutput();
                GetIPv6RouteOutput();
                WriteViews(Db);
                Sql.TransactionEnd(Db);
                return SdCmdTbl.Status.CompletedButRepliedSuccess;
            }
            catch (Exception e)
            {
                // A failure in either source or in the view rolls back every row of this run and
                // reports Transient.
                Sql.TransactionRollBack(Db);
                return SdCmdTbl.Status.CompletedButRepliedTransient;
            }
        }
        
        private void WriteViews(Db db)
        {
            Sql sql = new Sql(db, Alvovio.Diag.Tables.IPRouteTbl.ToString());
            sql.AddFields(IPRouteTbl.Protocol_LTH, IPRouteTbl.Destination_LTH, IPRouteTbl.Netmask_LTH, IPRouteTbl.NextHop_LTH, IPRouteTbl.InterfaceIndex_LTH, IPRouteTbl.RoutingProtocol_LTH);
            // Sorting on the Protocol text puts the "IPv4" rows before the "IPv6" rows.
            sql.AddOrderBy(IPRouteTbl.Protocol_LTH, Sql.OrderBy.Ascending);
            new ScGridView(sql, Source, "Network_LT\\IPRoute_LT").Write(db);
        }

        /// <summary>
        /// Maps the three IPv6 labels, colon included, to Ipv6Route setters. ParseRoutes also uses
        /// these keys to decide which labels to keep.
        /// </summary>
        static readonly IDictionary<string, Action<Ipv6Route, string>> _mapper = new Dictionary<string, Action<Ipv6Route, string>>()
        {
            { "Destination Prefix:", (r, s) => r.DestinationPrefix = s },
            { "Interface Index:", (r, s) => r.SetInterfaceIndex(s) },
            { "Gateway/Interface Name:", (r, s) => r.InterfaceName = s }
        };

        private void add_to_DB()
        {
            // The switch keys match the ones both sources fill, and unknown keys are ignored. The
            // IPv6 path never adds "RoutingProtocol:", so RoutingProtocol stays unset on IPv6
            // rows.
            IPRoute iPRoute = new IPRoute();

            foreach (KeyValuePair<string, string> pair in dictionary)
            {
                switch (pair.Key.ToString())
                {
                    case "Protocol":
                        iPRoute.Protocol = pair.Value;
                        break;
                    case "Destination":
                        iPRoute.Destination = pair.Value;
                        break;
                    case "Netmask":
                        iPRoute.Netmask = pair.Value;
                        break;
                    case "Gateway/Interface Name:":
                        iPRoute.NextHop = pair.Value;
                        break;
                    case "Interface Index:":
                        // A non-numeric index makes Convert.ToInt32 throw, which ends the whole
                        // run in Run's rollback.
                        iPRoute.InterfaceIndex = Convert.ToInt32(pair.Value);
                        break;
                    case "RoutingProtocol:":
                        iPRoute.RoutingProtocol = getRoutingProtocol(pair.Value);
                        break;
                    default:
                        break;
                }
            }
            iPRoute.Write(Db);
            dictionary.Clear();
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private void GetIPv6RouteOutput()
        {    
            System.Diagnostics.Process proc = new System.Diagnostics.Process
            {
                StartInfo = {
                        FileName = "netsh.exe",
                        Arguments = "interface ipv6 show route verbose",
                        UseShellExecute = false, 
                        RedirectStandardOutput = true, 
                        CreateNoWindow = true
                    }
            };


            try
            {
                proc.Start();
                // The output is read to its end before WaitForExit, so netsh cannot block on a
                // full output pipe while this process waits.
                ParseRoutes(proc.StandardOutput);
                proc.WaitForExit();
            }
            catch (Exception e)
            {
                new SdCmdLog(new ObjectName(), SdCmdLogTbl.EntryType.Error, "Exception in GetIPv6RouteOutput function in SdIpRoute").Write(Db);
                DebugLog.Current.Write(DebugLog.EntryType.Error, e.Message);
                throw;
            }
        }
        
        /// <summary>
        /// Finds the end of a label: the first place where two characters in a row are each a colon
        /// or a space. For "Destination Prefix: ::/0", the colon at index 18 and the space at 19
        /// give a run of 2 at 19. The key is then "Destination Prefix:" and the value is "::/0".
        /// Returns null when there is no such run.
        /// </summary>
        static KeyValuePair<String, String>? ScanLabel(String line)
        {
            int position = 0;
            int colonOrSpaceRunLength = 0;

            foreach (char c in line)
            {
                // After >=2 consecutive colons or spaces, split the label from its value
                colonOrSpaceRunLength = ((c == ' ') || (c == ':')) ? (colonOrSpaceRunLength + 1) : 0;
                if (colonOrSpaceRunLength >= 2)
                {
                    return new KeyValuePair<string, string>(line.Substring(0, position).Trim(), line.Substring(position + 1).Trim() );
                }
                position++;
            }

            return null; // Didn't find label, move to next line
        }

        private List <Ipv6Route> ParseRoutes(StreamReader netshOutput)
        {
            bool routeFlag = false;
            int spaceLine = 0;
            Ipv6Route route = new Ipv6Route();
            List<Ipv6Route> result = new List<Ipv6Route>();

            try
            {
                // Loop over all lines in output
                string line;
                while ((line = netshOutput.ReadLine()) != null)
                {
                    //Check blank lines
                    if (line.Trim().Equals(""))
                    {
                        spaceLine++;
                        // Two blank lines in a row move the current Ipv6Route into the result
                        // list. A third blank line makes the count 3, so no empty route is added.
                        if (spaceLine == 2)
                        {
                            result.Add(route);
                            route = new Ipv6Route();
                            routeFlag = false;
                        }
                    }
                    else
                    {
                        spaceLine = 0;
                    }

                    // Get key and value
                    KeyValuePair<string,string>? scanned = ScanLabel(line);
                    if (scanned.HasValue)
                    {
                        KeyValuePair<string, string> pair = scanned.Value;
                        string key = pair.Key;
                        string value = pair.Value;
                        
                        //Add key and its value to the dictionary
                        if (_mapper.ContainsKey(key))
                        {
                            // A prefix such as "fe80::/64" is split into Destination "fe80::" and
                            // Netmask "/64". A prefix without '/' makes sepDest[1] throw and ends
                            // the run.
                            if (key.Equals("Destination Prefix:"))
                            {
                                string[] sepDest;
                                sepDest = value.Split('/');
                                dictionary.Add("Destination", sepDest[0]);
                                dictionary.Add("Netmask", "/" + sepDest[1]);
                            }
                            else
                            {
                                dictionary.Add(key, value);
                            }

                            // The gateway label is taken as the last label of a route. It adds the
                            // IPv6 protocol and writes the row, so Destination Prefix and
                            // Interface Index must come before it to be included.
                            if (key == "Gateway/Interface Name:")
                            {
                                dictionary.Add("Protocol", "IPv6");
                                add_to_DB();
                            }

                            var act = _mapper[key];
                            act(route, value);
                            routeFlag = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            // A route still open at the end of the output is added without trailing blank lines,
            // as long as at least one mapped label was seen.
            if (routeFlag)
            {
                result.Add(route);
            }

            return result;
        }

        private static string getRoutingProtocol(string route)
        {
            // Non-numeric text throws. Values 0 to 14 map to names, for example 3 gives "Static
            // (Network management)", and any other number gives an empty string.
            UInt32 routingProtocol = Convert.ToUInt32(route);
            string rp = string.Empty;
            switch (routingProtocol)
            {
                case 0:
                    rp = "Other";
                    break;
                case 1:
                    rp = "Local";
                    break;
                case 2:
                    rp = "Interface";
                    break;
                case 3:
                    rp = "Static (Network management)";
                    break;
                case 4:
                    rp = "ICMP redirect";
                    break;
                case 5:
                    rp = "EGP";
                    break;
                case 6:
                    rp = "GGP";
                    break;
                case 7:
                    rp = "Hellospeak";
                    break;
                case 8:
                    rp = "RIP";
                    break;
                case 9:
                    rp = "IS-IS";
                    break;
                case 10:
                    rp = "ES_IS";
                    break;
                case 11:
                    rp = "IGRP/EIGRP";
                    break;
                case 12:
                    rp = "BBN";
                    break;
                case 13:
                    rp = "OSPF";
                    break;
                case 14:
                    rp = "BGP";
                    break;
            }
            return rp;
        }

        private void GetIPv4RouteOutput()
        {
             try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_IP4RouteTable");
                // Each WMI row fills all six keys and is written at once, so the dictionary never
                // holds two IPv4 routes.
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    dictionary.Add("Destination", queryObj["Destination"].ToString());
                    dictionary.Add("Netmask", queryObj["Mask"].ToString());
                    dictionary.Add("Interface Index:", queryObj["InterfaceIndex"].ToString());
                    dictionary.Add("Gateway/Interface Name:", queryObj["NextHop"].ToString());
                    dictionary.Add("Protocol", "IPv4");
                    dictionary.Add("RoutingProtocol:", queryObj["Protocol"].ToString());
                    add_to_DB();
                }
            }
             catch (Exception ex)
            {
                new SdCmdLog(new ObjectName(), SdCmdLogTbl.EntryType.Error, "Exception in GetIPv4RouteOutput function in SdIpRoute").Write(Db);
                DebugLog.Current.Write(DebugLog.EntryType.Error, ex.Message);
                throw;
            }
        }
    }
}
