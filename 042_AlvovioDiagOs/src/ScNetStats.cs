using System;
using System.Net.NetworkInformation;
using System.Reflection;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Class to collect statistics about the networking adapters
    /// </summary>
    public class ScNetStats : Collector
    {
        /// <summary>
        /// All statistics and the view are written inside one transaction; any exception outside
        /// the two guarded blocks skips TransactionEnd.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            // start a transaction
            Sql.TransactionBegin(Db);

            // get the system properites object
            IPGlobalProperties ip = IPGlobalProperties.GetIPGlobalProperties();

            // IPv4 (Wrapped so the firewall won't kill us if it doesn't exist)
            try
            {
                new SdTcpV4Statistics(ip.GetTcpIPv4Statistics()).Write(Db);
                new SdUdpV4Statistics(ip.GetUdpIPv4Statistics()).Write(Db);
                new SdIpV4GlobalStatistics(ip.GetIPv4GlobalStatistics()).Write(Db);
                new SdIcmpV4Statistics(ip.GetIcmpV4Statistics()).Write(Db);
            }
            catch (Exception)
            {
                // Hardware based teaming has certain network adapter drivers installed that 
                // do not bind to the following protocols. Therefore it is OK to exception.
    
            }

            // IPv6 (Wrapped so the firewall won't kill us if it doesn't exist)
            try
            {
                new SdTcpV6Statistics(ip.GetTcpIPv6Statistics()).Write(Db);
                new SdUdpV6Statistics(ip.GetUdpIPv6Statistics()).Write(Db);
                new SdIpV6GlobalStatistics(ip.GetIPv6GlobalStatistics()).Write(Db);
                new SdIcmpV6Statistics(ip.GetIcmpV6Statistics()).Write(Db);
            }
            catch (Exception)
            {
                // Hardware based teaming has certain network adapter drivers installed that 
                // do not bind to the following protocols. Therefore it is OK to exception.             
            }
            // Write out the view
            WriteView();

            // end the transaction
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.Done;
        }

        #region Private_Methods

        private void WriteView()
        {
            ObjectName source = new ObjectName(this);
            // The report layout is a XAML document embedded in this assembly; the id that Write
            // returns links the view to that document.
            long p = new FlowDoc("NetworkStats",
                    SdResource.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Os.Reports.NicStats.xaml"), new ObjectName()).Write(Db);
            new FlowDocView(source, @"Network_LT\NicStats_LT", p).Write(Db);
        }

        #endregion
    }
}
