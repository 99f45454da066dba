namespace Alvovio.Diag.Framework.WinApi.WindowsFirewall
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The Windows Firewall (V1) manager object, HNetCfg.FwMgr.
    /// </summary>
    public static class WindowsFirewall
    {
        public static V1.INetFwMgr GetInstance()
        {
            return (V1.INetFwMgr)Create("304CE942-6E39-40D8-943A-B913C40C9CD4");
        }

        internal static object Create(string clsid)
        {
            return Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(clsid), true));
        }
    }

    /// <summary>
    /// The Windows Firewall with Advanced Security (V2) objects: the policy (HNetCfg.FwPolicy2) and
    /// the registered third-party firewall products (HNetCfg.FwProducts).
    /// </summary>
    public static class WindowsFirewallWithAdvancedSecurity
    {
        public static V2.INetFwPolicy2 GetInstance()
        {
            return (V2.INetFwPolicy2)WindowsFirewall.Create("E2B3C97F-6AE1-41AC-817A-F6F92166D7DD");
        }

        public static V2.INetFwProduct[] GetProducts()
        {
            var products = (V2.INetFwProducts)WindowsFirewall.Create("CC19079B-8272-4D73-BB70-CDB533527B61");
            var list = new List<V2.INetFwProduct>();
            foreach (V2.INetFwProduct product in products)
                list.Add(product);
            return list.ToArray();
        }
    }

    /// <summary>
    /// The object that reports the version of the management console (MMC), CLSID_MMCVersionInfo.
    /// </summary>
    public static class MMCVersionInfo
    {
        public static IMMCVersionInfo GetInstance()
        {
            return (IMMCVersionInfo)WindowsFirewall.Create("D6FEDB1D-CF21-4BD9-AF3B-C5468E9C6684");
        }
    }
}
