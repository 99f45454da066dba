namespace Alvovio.Diag.Framework.WinApi.WindowsFirewall
{
    using System;

    /// <summary>
    /// Makes the COM objects below by their class id.
    /// </summary>
    public static class WindowsFirewall
    {
        internal static object Create(string clsid)
        {
            return Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(clsid), true));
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
