namespace Alvovio.Diag.Framework.WinApi.UrlSecurity
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ZONEATTRIBUTES of urlmon: cbSize holds the size of the structure before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ZoneAttributes
    {
        public uint cbSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
        public string szDescription;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szIconPath;
        public uint dwTemplateMinLevel;
        public uint dwTemplateRecommended;
        public uint dwTemplateCurrentLevel;
        public uint dwFlags;
    }
}
