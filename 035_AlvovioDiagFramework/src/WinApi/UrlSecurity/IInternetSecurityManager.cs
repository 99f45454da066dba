/*
 * Declares the COM URL security manager interface by its IID with an IUnknown layout. Calls go
 * through the vtable in declaration order, so the methods must keep the native order. Every method
 * uses PreserveSig, so failures come back as HRESULT values instead of exceptions, and each result
 * has to be checked.
 */
namespace Alvovio.Diag.Framework.WinApi.UrlSecurity
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [Guid("79EAC9EE-BAF9-11CE-8C82-00AA004BA90B"), ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInternetSecurityManager
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int SetSecuritySite([In] IntPtr pSite);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetSecuritySite([Out] IntPtr pSite);

        /// <summary>
        /// pdwZone is passed by ref, so the caller supplies a starting value; on success it holds
        /// the zone number, which can be compared with UrlZone values.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int MapUrlToZone([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, ref UInt32 pdwZone, UInt32 dwFlags);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetSecurityId([MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, [MarshalAs(UnmanagedType.LPArray)] byte[] pbSecurityId, ref UInt32 pcbSecurityId, UInt32 dwReserved);

        /// <summary>
        /// The policy value is written into the single out byte pPolicy, and cbPolicy tells the
        /// callee that buffer's size in bytes.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int ProcessUrlAction([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, UInt32 dwAction, out byte pPolicy, UInt32 cbPolicy, byte pContext, UInt32 cbContext, UInt32 dwFlags, UInt32 dwReserved);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int QueryCustomPolicy([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, ref Guid guidKey, ref byte ppPolicy, ref UInt32 pcbPolicy, ref byte pContext, UInt32 cbContext, UInt32 dwReserved);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int SetZoneMapping(UInt32 dwZone, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszPattern, UInt32 dwFlags);

        /// <summary>
        /// The patterns mapped to the zone come back as an IEnumString, which is read through its
        /// Next method.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetZoneMappings(UrlZone Zone, out IEnumString ppenumString, UInt32 dwFlags);
    }
}
