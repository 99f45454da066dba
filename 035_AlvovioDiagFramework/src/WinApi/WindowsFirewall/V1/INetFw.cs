/*
 * Declares the first Windows Firewall COM API as IDispatch interfaces. Calls are late-bound by
 * member name, so the names must match the COM ones. Access starts at INetFwMgr, whose LocalPolicy
 * gives an INetFwPolicy. That policy yields an INetFwProfile, which exposes ICMP and remote-admin
 * settings plus collections of open ports, services and authorized applications. Each collection
 * pairs Count and an enumerator with a lookup keyed by program path, by port and protocol, or by
 * service type.
 */
namespace Alvovio.Diag.Framework.WinApi.WindowsFirewall.V1
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    //
    // COM References:
    //   See: Microsoft Windows Firewall API.
    //

    #region Interfaces

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050")]
    public interface INetFwAuthorizedApplication
    {
        string Name { get; set; }

        string ProcessImageFileName { get; set; }

        NetFwIpVersion IpVersion { get; set; }

        NetFwScope Scope { get; set; }

        string RemoteAddresses { get; set; }

        bool Enabled { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("644EFD52-CCF9-486C-97A2-39F352570B30")]
    public interface INetFwAuthorizedApplications : IEnumerable
    {
        int Count { get; }

        void Add(INetFwAuthorizedApplication app);

        void Remove(string ImageFileName);

        /// <summary>
        /// The new GetEnumerator hides the inherited one. Items come back from IEnumerator as
        /// object and must be cast to INetFwAuthorizedApplication.
        /// </summary>
        new IEnumerator GetEnumerator();

        /// <summary>
        /// Entries are keyed by program path, the same string Remove takes, not by display name.
        /// </summary>
        INetFwAuthorizedApplication this[string ImageFileName] { get; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }

        /// <summary>
        /// Returns the three-value NetFwProfileType (Domain, Standard or Current), not the
        /// NetFwProfileType2 bit flags.
        /// </summary>
        NetFwProfileType CurrentProfileType { get; }

        void RestoreDefaults();

        /// <summary>
        /// Results arrive in the two out flags rather than a return value, and restricted is
        /// reported separately from allowed.
        /// </summary>
        void IsPortAllowed(
            string imageFileName,
            NetFwIpVersion ipVersion,
            int portNumber,
            string localAddress, NetFwIpProtocol ipProtocol,
            out bool allowed,
            out bool restricted
        );

        void IsIcmpTypeAllowed(
            NetFwIpVersion ipVersion,
            string localAddress,
            byte type,
            out bool allowed,
            out bool restricted
        );
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("E0483BA0-47FF-4D9C-A6D6-7741D0B195F7")]
    public interface INetFwOpenPort
    {
        string Name { get; set; }

        NetFwIpVersion IpVersion { get; set; }

        NetFwIpProtocol Protocol { get; set; }

        int Port { get; set; }

        NetFwScope Scope { get; set; }

        string RemoteAddresses { get; set; }

        bool Enabled { get; set; }

        bool BuiltIn { get; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("C0E9D7FA-E07E-430A-B19A-090CE82D92E2")]
    public interface INetFwOpenPorts : IEnumerable
    {
        int Count { get; }

        void Add(INetFwOpenPort port);

        /// <summary>
        /// Open ports are identified by number and protocol together, so port 80 over TCP and port
        /// 80 over UDP are separate entries.
        /// </summary>
        void Remove(int portNumber, NetFwIpProtocol protocol);

        /// <summary>
        /// Lookup here is a method named Item, not an indexer, and it uses the same
        /// port-and-protocol key as Remove.
        /// </summary>
        INetFwOpenPort Item(int portNumber, NetFwIpProtocol protocol);

        new IEnumerator GetEnumerator();
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }

        /// <summary>
        /// Selects a profile by a NetFwProfileType argument, whereas CurrentProfile takes none.
        /// </summary>
        INetFwProfile GetProfileByType(NetFwProfileType profileType);
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("A6207B2E-7CDD-426A-951E-5E1CBC5AFEAD")]
    public interface INetFwIcmpSettings
    {
        bool AllowOutboundDestinationUnreachable { get; set; }

        bool AllowRedirect { get; set; }

        bool AllowInboundEchoRequest { get; set; }

        bool AllowOutboundTimeExceeded { get; set; }

        bool AllowOutboundParameterProblem { get; set; }

        bool AllowOutboundSourceQuench { get; set; }

        bool AllowInboundRouterRequest { get; set; }

        bool AllowInboundTimestampRequest { get; set; }

        bool AllowInboundMaskRequest { get; set; }

        bool AllowOutboundPacketTooBig { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("174A0DDA-E9F9-449D-993B-21AB667CA456")]
    public interface INetFwProfile
    {
        NetFwProfileType Type { get; }

        bool FirewallEnabled { get; set; }

        bool ExceptionsNotAllowed { get; set; }

        bool NotificationsDisabled { get; set; }

        bool UnicastResponsesToMulticastBroadcastDisabled { get; set; }

        INetFwRemoteAdminSettings RemoteAdminSettings { get; }

        INetFwIcmpSettings IcmpSettings { get; }

        /// <summary>
        /// GloballyOpenPorts, Services and AuthorizedApplications are get-only. Entries are changed
        /// through the returned collection objects, not by assigning new ones.
        /// </summary>
        INetFwOpenPorts GloballyOpenPorts { get; }

        INetFwServices Services { get; }

        INetFwAuthorizedApplications AuthorizedApplications { get; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("D4BECDDF-6F73-4A83-B832-9C66874CD20E")]
    public interface INetFwRemoteAdminSettings
    {
        NetFwIpVersion IpVersion { get; set; }

        NetFwScope Scope { get; set; }

        string RemoteAddresses { get; set; }

        bool Enabled { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("79FD57C8-908E-4A36-9888-D5B3F0A444CF")]
    public interface INetFwService
    {
        /// <summary>
        /// Name, Type and Customized are read-only. Only the IP version, scope, remote addresses
        /// and enabled state of a service can be set.
        /// </summary>
        string Name { get; }

        NetFwServiceType Type { get; }

        bool Customized { get; }

        NetFwIpVersion IpVersion { get; set; }

        NetFwScope Scope { get; set; }

        string RemoteAddresses { get; set; }

        bool Enabled { get; set; }

        INetFwOpenPorts GloballyOpenPorts { get; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("79649BB4-903E-421B-94C9-79848E79F6EE")]
    public interface INetFwServices : IEnumerable
    {
        int Count { get; }

        new IEnumerator GetEnumerator();

        /// <summary>
        /// Services are looked up by NetFwServiceType, not by name, and this collection declares no
        /// Add or Remove.
        /// </summary>
        INetFwService this[NetFwServiceType type] { get; }
    }

    #endregion
}
