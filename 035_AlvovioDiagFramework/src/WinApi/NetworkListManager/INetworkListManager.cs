namespace Alvovio.Diag.Framework.WinApi.NetworkListManager
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    //
    // COM References:
    //   See: Network List Manager API (netlistmgr.h). The interfaces are dual: members stand in
    //   vtable order; the Get methods that return one value are declared as properties in their
    //   slots, and members after the last one called are left out.
    //

    public enum NlmNetworkCategory
    {
        NlmNetworkCategoryPublic = 0,
        NlmNetworkCategoryPrivate = 1,
        NlmNetworkCategoryDomainAuthenticated = 2
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    public interface INetworkListManager
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        object GetNetworks(int flags);

        INetwork GetNetwork(Guid networkId);

        IEnumNetworkConnections GetNetworkConnections();
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("DCB00006-570F-4A9B-8D69-199FDBA5723B")]
    public interface IEnumNetworkConnections : IEnumerable
    {
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("DCB00005-570F-4A9B-8D69-199FDBA5723B")]
    public interface INetworkConnection
    {
        INetwork GetNetwork();

        bool IsConnectedToInternet { get; }

        bool IsConnected { get; }

        int Connectivity { get; }

        Guid ConnectionId { get; }

        Guid AdapterId { get; }
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("DCB00002-570F-4A9B-8D69-199FDBA5723B")]
    public interface INetwork
    {
        string GetName();

        void SetName(string name);

        string GetDescription();

        void SetDescription(string description);

        Guid GetNetworkId();

        int GetDomainType();

        IEnumNetworkConnections GetNetworkConnections();

        void GetTimeCreatedAndConnected(out uint created_low, out uint created_high, out uint connected_low, out uint connected_high);

        bool IsConnectedToInternet { get; }

        bool IsConnected { get; }

        int GetConnectivity();

        NlmNetworkCategory Category { get; }
    }

    public static class NetworkListManager
    {
        /// <summary>A new Network List Manager object (CLSID_NetworkListManager).</summary>
        public static INetworkListManager GetInstance()
        {
            return (INetworkListManager)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
        }
    }
}
