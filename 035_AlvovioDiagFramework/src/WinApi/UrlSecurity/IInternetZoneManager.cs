/*
 * Declares the COM zone manager interface by IID with an IUnknown layout, so its methods must keep
 * their native order. Each one returns an HRESULT through PreserveSig. Zone attributes travel by
 * ref in a ZoneAttributes struct, while action policies pass through raw unmanaged buffers.
 */
namespace Alvovio.Diag.Framework.WinApi.UrlSecurity
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("79eac9ef-baf9-11ce-8c82-00aa004ba90b")]
    public interface IInternetZoneManager
    {
        [PreserveSig]
        int GetZoneAttributes(UrlZone dwZone, ref ZoneAttributes pZoneAttributes);

        [PreserveSig]
        int SetZoneAttributes(UrlZone dwZone, ref ZoneAttributes pZoneAttributes);

        [PreserveSig]
        int GetZoneCustomPolicy(UrlZone dwZone, ref Guid guidKey, out IntPtr ppPolicy, ref uint pcbPolicy, UrlZoneReg urlZoneReg);

        [PreserveSig]
        int SetZoneCustomPolicy(UrlZone dwZone, ref Guid guidKey, IntPtr pPolicy, uint cbPolicy, UrlZoneReg urlZoneReg);

        /// <summary>
        /// pPolicy must point to cbPolicy bytes of unmanaged memory that the caller allocates,
        /// reads after the call and then frees.
        /// </summary>
        [PreserveSig]
        int GetZoneActionPolicy(UrlZone dwZone, UrlAction dwAction, IntPtr pPolicy, uint cbPolicy, UrlZoneReg urlZoneReg);

        [PreserveSig]
        int SetZoneActionPolicy(UrlZone dwZone, UrlAction dwAction, IntPtr pPolicy, uint cbPolicy, UrlZoneReg urlZoneReg);

        [PreserveSig]
        int PromptAction(UrlAction dwAction, HandleRef hwndParent, StringBuilder pwszUrl, StringBuilder pwszText, uint dwPromptFlags);

        [PreserveSig]
        int LogAction(UrlAction dwAction, StringBuilder pwszUrl, StringBuilder pwszText, uint dwLogFlags);

        /// <summary>
        /// Enumerating zones needs three calls in this order. This one returns a handle and a
        /// count, GetZoneAt then reads indexes 0 to count - 1, and DestroyZoneEnumerator releases
        /// the handle.
        /// </summary>
        [PreserveSig]
        int CreateZoneEnumerator(ref uint pdwEnum, ref uint pdwCount, uint dwFlags);

        [PreserveSig]
        int GetZoneAt(uint dwEnum, uint dwIndex, ref UrlZone pdwZone);

        [PreserveSig]
        int DestroyZoneEnumerator(uint dwEnum);

        [PreserveSig]
        int CopyTemplatePoliciesToZone(uint dwTemplate, UrlZone dwZone, uint dwReserved);
    }
}
