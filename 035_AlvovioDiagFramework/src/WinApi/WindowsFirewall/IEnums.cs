/*
 * Enums for the Windows Firewall COM APIs: actions, edge traversal, protocols, IP versions, modify
 * state, policy and profile types, rule categories, directions, scopes and service types.
 */
namespace Alvovio.Diag.Framework.WinApi.WindowsFirewall
{
    using System;

    public enum NetFwAction
    {
        Block,
        Allow,
    }
    public enum NetFwEdgeTraversalType
    {
        Deny,
        Allow,
        DeferToApp,
        DeferToUser
    }
    public enum NetFwIpProtocol
    {
        /// <summary>
        /// TCP and UDP use their IP protocol numbers. Any is 256, outside the 0–255 protocol range,
        /// so it cannot clash with a real protocol.
        /// </summary>
        TCP = 6,
        UDP = 17,
        Any = 256,
    }
    public enum NetFwIpVersion
    {
        IPv4,
        IPv6,
        Any
    }
    public enum NetFwModifyState
    {
        Ok,
        GPOverride,
        InboundBlocked
    }
    public enum NetFwPolicyType
    {
        Group,
        Local,
        Effective
    }
    public enum NetFwProfileType
    {
        Domain,
        Standard,
        Current,
    }
    /// <summary>
    /// Profile bits combine with OR, e.g. Domain | Public = 5. All sets every bit except the sign
    /// bit, and the upper-case members are aliases of the three bits.
    /// </summary>
    [FlagsAttribute]
    public enum NetFwProfileType2
    {
        Domain  = 0x00000001,
        Private = 0x00000002,
        Public  = 0x00000004,
        All     = 0x7FFFFFFF,
        NET_FW_PROFILE2_DOMAIN = Domain, NET_FW_PROFILE2_PRIVATE = Private, NET_FW_PROFILE2_PUBLIC = Public,
    }
    public enum NetFwRuleCategory
    {
        Boot,
        Stealth,
        Firewall,
        ConnSec
    }
    public enum NetFwRuleDirection
    {
        /// <summary>
        /// Directions start at 1, so a default 0 value matches no named direction.
        /// </summary>
        In = 1,
        Out = 2,
    }
    public enum NetFwScope
    {
        All,
        LocalSubnet,
        Custom
    }
    public enum NetFwServiceType
    {
        FileAndPrint,
        UPnP,
        RemoteDesktop,
        None
    }
}
