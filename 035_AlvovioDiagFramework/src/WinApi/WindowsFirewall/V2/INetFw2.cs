/*
 * Declares the Windows Firewall with Advanced Security COM API. INetFwPolicy2 is the entry point:
 * it reads and sets per-profile switches and default actions, enables rule groups, and hands out
 * the INetFwRules collection and service restrictions. Settings that COM exposes as properties
 * taking a profile argument appear here as get_ and set_ method pairs sharing one DispId. Rules
 * are keyed by name and carry NetFwProfileType2 bits naming the profiles they apply to.
 */
namespace Alvovio.Diag.Framework.WinApi.WindowsFirewall.V2
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    //
    // COM References:
    //   See: Microsoft Windows Firewall with Advanced Security API.
    //

    #region Interfaces

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("71881699-18f4-458b-b892-3ffce5e07f75")]
    public interface INetFwProduct
    {
        object RuleCategories { get; set; }

        string DisplayName { get; set; }

        string PathToSignedProductExe { get; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("39EB36E0-2097-40BD-8AF2-63A13B525362")]
    public interface INetFwProducts : IEnumerable
    {
        int Count { get; }

        /// <summary>
        /// Registration returns a plain IUnknown object rather than a typed interface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object Register(INetFwProduct product);

        new IEnumerator GetEnumerator();

        /// <summary>
        /// Products are indexed by position, unlike rules, which are looked up by name.
        /// </summary>
        INetFwProduct this[int index] { get; }
    }

    /// <summary>
    /// Unlike the other interfaces here, this one has no InterfaceType attribute, so interop treats
    /// it as dual. The explicit DispIds fix each member's dispatch number.
    /// </summary>
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    [TypeLibType((short)4160)]
    public interface INetFwPolicy2
    {
        [DispId(1)]
        NetFwProfileType2 CurrentProfileTypes { get; }

        /// <summary>
        /// The profile argument picks which profile to read, e.g.
        /// get_FirewallEnabled(NetFwProfileType2.Public); the setter with the same DispId writes
        /// that value.
        /// </summary>
        [DispId(2)]
        bool get_FirewallEnabled(NetFwProfileType2 profileType);
        [DispId(2)]
        void set_FirewallEnabled(NetFwProfileType2 profileType, bool enabled);

        [DispId(3)]
        object get_ExcludedInterfaces(NetFwProfileType2 profileType);
        [DispId(3)]
        void set_ExcludedInterfaces(NetFwProfileType2 profileType, object interfaces);

        [DispId(4)]
        bool get_BlockAllInboundTraffic(NetFwProfileType2 profileType);
        [DispId(4)]
        void set_BlockAllInboundTraffic(NetFwProfileType2 profileType, bool block);

        [DispId(5)]
        bool get_NotificationsDisabled(NetFwProfileType2 profileType);
        [DispId(5)]
        void set_NotificationsDisabled(NetFwProfileType2 profileType, bool disabled);

        [DispId(6)]
        bool get_UnicastResponsesToMulticastBroadcastDisabled(NetFwProfileType2 profileType);
        [DispId(6)]
        void set_UnicastResponsesToMulticastBroadcastDisabled(NetFwProfileType2 profileType, bool disabled);

        [DispId(7)]
        INetFwRules Rules { get; }

        [DispId(8)]
        INetFwServiceRestriction ServiceRestriction { get; }

        /// <summary>
        /// Takes a bitmask, so passing Domain | Private (3) changes the group in both profiles in
        /// one call.
        /// </summary>
        [DispId(9)]
        void EnableRuleGroup(NetFwProfileType2 profileTypesBitmask, string group, bool enable);

        [DispId(10)]
        bool IsRuleGroupEnabled(NetFwProfileType2 profileTypesBitmask, string group);

        [DispId(11)]
        void RestoreLocalFirewallDefaults();

        [DispId(12)]
        NetFwAction get_DefaultInboundAction(NetFwProfileType2 profileType);
        [DispId(12)]
        void set_DefaultInboundAction(NetFwProfileType2 profileType, NetFwAction action);

        [DispId(13)]
        NetFwAction get_DefaultOutboundAction(NetFwProfileType2 profileType);
        [DispId(13)]
        void set_DefaultOutboundAction(NetFwProfileType2 profileType, NetFwAction action);

        /// <summary>
        /// Takes only the group name, with no profile argument, unlike IsRuleGroupEnabled, which
        /// needs a bitmask.
        /// </summary>
        [DispId(14)]
        bool get_IsRuleGroupCurrentlyEnabled(string group);

        [DispId(15)]
        NetFwModifyState LocalPolicyModifyState { get; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    public interface INetFwRule
    {
        string Name { get; set; }

        string Description { get; set; }

        string ApplicationName { get; set; }

        string ServiceName { get; set; }

        NetFwIpProtocol Protocol { get; set; }

        string LocalPorts { get; set; }

        string RemotePorts { get; set; }

        string LocalAddresses { get; set; }

        string RemoteAddresses { get; set; }

        string IcmpTypesAndCodes { get; set; }

        NetFwRuleDirection Direction { get; set; }

        /// <summary>
        /// Interfaces is typed object because it is marshalled as a COM VARIANT.
        /// </summary>
        object Interfaces { get; set; }

        string InterfaceTypes { get; set; }

        bool Enabled { get; set; }

        string Grouping { get; set; }

        /// <summary>
        /// Profiles holds combined NetFwProfileType2 bits, e.g. 3 for Domain and Private.
        /// </summary>
        NetFwProfileType2 Profiles { get; set; }

        bool EdgeTraversal { get; set; }

        NetFwAction Action { get; set; }
    }

    /// <summary>
    /// Adds edge traversal options. It is obtained by casting an INetFwRule, and the cast fails
    /// when the underlying COM object does not support this interface.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("9C27C8DA-189B-4DDE-89F7-8B39A316782C")]
    public interface INetFwRule2 : INetFwRule
    {
        NetFwEdgeTraversalType EdgeTraversalOptions { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    public interface INetFwRules : IEnumerable
    {
        int Count { get; }

        void Add(INetFwRule rule);

        void Remove(string name);

        new IEnumerator GetEnumerator();

        /// <summary>
        /// Rules are keyed by Name, the same string that Remove takes.
        /// </summary>
        INetFwRule this[string name] { get; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("8267BBE3-F890-491C-B7B6-2DB1EF0E5D2B")]
    public interface INetFwServiceRestriction
    {
        void RestrictService(string serviceName, string AppName, bool restrictService, bool serviceSidRestricted);

        bool ServiceRestricted(string serviceName, string appName);

        INetFwRules Rules { get; }
    }

    #endregion
}
