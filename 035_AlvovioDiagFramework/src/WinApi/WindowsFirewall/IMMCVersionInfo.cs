/*
 * Declares a dispatch COM interface that returns a major and a minor version as two 64-bit out
 * values.
 */
namespace Alvovio.Diag.Framework.WinApi.WindowsFirewall
{
    using System;
    using System.Runtime.InteropServices;

    [GuidAttribute("A8D2C5FE-CDCB-4b9d-BDE5-A27343FF54BC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMMCVersionInfo
    {
        void GetMMCVersion(out Int64 Major, out Int64 Minor);
    }
}
