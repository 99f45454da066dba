using System.Runtime.InteropServices;

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>
    /// Windows version, metrics and user calls the OS collectors make (GetVersionEx,
    /// GetSystemMetrics, IsUserAnAdmin, SetSystemTime).
    /// </summary>
    public static class OsApi
    {
        public enum PlatformId
        {
            VER_PLATFORM_WIN32s = 0,
            VER_PLATFORM_WIN32_WINDOWS = 1,
            VER_PLATFORM_WIN32_NT = 2,
        }

        public const ushort VER_SUITE_TERMINAL = 0x0010;
        public const ushort VER_SUITE_SINGLEUSERTS = 0x0100;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public PlatformId dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;

            /// <summary>Sets the size GetVersionEx reads to know the structure's layout.</summary>
            public OSVERSIONINFOEX(bool setSize) : this()
            {
                if (setSize)
                    dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nIndex);

        [DllImport("shell32.dll")]
        public static extern bool IsUserAnAdmin();

        [StructLayout(LayoutKind.Sequential)]
        struct SYSTEMTIME
        {
            public ushort wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
        }

        [DllImport("kernel32.dll", EntryPoint = "SetSystemTime", SetLastError = true)]
        static extern bool SetSystemTimeNative(ref SYSTEMTIME time);

        /// <summary>
        /// Sets the system clock to utcTime (a UTC time); needs the system-time privilege.
        /// </summary>
        public static bool SetSystemTime(System.DateTime utcTime)
        {
            var time = new SYSTEMTIME
            {
                wYear = (ushort)utcTime.Year, wMonth = (ushort)utcTime.Month, wDayOfWeek = (ushort)utcTime.DayOfWeek,
                wDay = (ushort)utcTime.Day, wHour = (ushort)utcTime.Hour, wMinute = (ushort)utcTime.Minute,
                wSecond = (ushort)utcTime.Second, wMilliseconds = (ushort)utcTime.Millisecond
            };
            return SetSystemTimeNative(ref time);
        }
    }
}
