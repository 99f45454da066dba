namespace Alvovio.Diag.Os
{
    using System.Net.NetworkInformation;
    using Alvovio.Diag.Tables;

    /// <summary>
    /// The network settings of the computer rather than of one interface (ScNics): its host and
    /// domain names, DHCP scope, NetBIOS node type, WINS proxy, and whether any interface
    /// supports IPv4 or IPv6.
    /// </summary>
    public class NicGlobal : DbVarClass<NicGlobal>
    {
        protected override string Dll
        {
            get
            {
                return "ValreFen.dll";
            }
        }

        public string HostName { get; set; }
        public string DomainName { get; set; }
        public string DhcpScopeName { get; set; }
        public NetBiosNodeType NodeType { get; set; }
        public string IsWinsProxyEnabledStr { get; set; }
        public bool IsAnyIp4 { get; set; }
        public bool IsAnyIp6 { get; set; }

        public NicGlobal()
        {
        }

        public NicGlobal(IPGlobalProperties properties, bool isAnyIp4, bool isAnyIp6)
        {
            HostName = properties.HostName;
            DomainName = properties.DomainName;
            DhcpScopeName = properties.DhcpScopeName;
            NodeType = properties.NodeType;
            IsWinsProxyEnabledStr = properties.IsWinsProxy.ToString();
            IsAnyIp4 = isAnyIp4;
            IsAnyIp6 = isAnyIp6;
        }
    }
}
