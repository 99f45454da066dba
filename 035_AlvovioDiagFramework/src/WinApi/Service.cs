using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>
    /// The service manager's configuration and process status of a service (QueryServiceConfig,
    /// QueryServiceStatusEx), through the handle of its ServiceController.
    /// </summary>
    public static class Service
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class QUERY_SERVICE_CONFIG
        {
            public int dwServiceType;
            public ServiceTbl.ServiceStartMode dwStartType;
            public int dwErrorControl;
            public string lpBinaryPathName;
            public string lpLoadOrderGroup;
            public int dwTagId;
            public IntPtr lpDependencies;
            public string lpServiceStartName;
            public string lpDisplayName;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SERVICE_STATUS_PROCESS
        {
            public uint dwServiceType;
            public uint dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            public uint dwCheckPoint;
            public uint dwWaitHint;
            public uint dwProcessId;
            public uint dwServiceFlags;
        }

        const int SC_STATUS_PROCESS_INFO = 0;
        const int ERROR_INSUFFICIENT_BUFFER = 122;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool QueryServiceConfig(SafeHandle hService, IntPtr lpServiceConfig, int cbBufSize, out int pcbBytesNeeded);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool QueryServiceStatusEx(SafeHandle hService, int infoLevel, IntPtr lpBuffer, int cbBufSize, out int pcbBytesNeeded);

        public static QUERY_SERVICE_CONFIG GetConfig(ServiceController serviceController)
        {
            SafeHandle handle = serviceController.ServiceHandle;
            int needed;
            QueryServiceConfig(handle, IntPtr.Zero, 0, out needed);
            if (Marshal.GetLastWin32Error() != ERROR_INSUFFICIENT_BUFFER)
                throw new Win32Exception();
            IntPtr buffer = Marshal.AllocHGlobal(needed);
            try
            {
                if (!QueryServiceConfig(handle, buffer, needed, out needed))
                    throw new Win32Exception();
                var config = new QUERY_SERVICE_CONFIG();
                Marshal.PtrToStructure(buffer, config);
                return config;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static SERVICE_STATUS_PROCESS GetProcessStatus(ServiceController serviceController)
        {
            int size = Marshal.SizeOf(typeof(SERVICE_STATUS_PROCESS));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                int needed;
                if (!QueryServiceStatusEx(serviceController.ServiceHandle, SC_STATUS_PROCESS_INFO, buffer, size, out needed))
                    throw new Win32Exception();
                return (SERVICE_STATUS_PROCESS)Marshal.PtrToStructure(buffer, typeof(SERVICE_STATUS_PROCESS));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The first service whose program file is named processName (as its binary path names it,
        /// after the quotes and arguments), with its name and that file as the binary path names it; false when none is.
        /// </summary>
        public static bool GetServiceInfoFromProcessName(string processName, ref string serviceName, ref string imagePath)
        {
            foreach (ServiceController serviceController in ServiceController.GetServices())
            {
                using (serviceController)
                {
                    string binary, file, args;
                    try
                    {
                        binary = GetConfig(serviceController).lpBinaryPathName;
                    }
                    catch (Win32Exception)
                    {
                        continue;
                    }
                    if (!Path.SplitFileCmdLine(binary, out file, out args)
                        || !string.Equals(System.IO.Path.GetFileName(Path.UnquoteSpaces(file)), processName, StringComparison.OrdinalIgnoreCase))
                        continue;
                    serviceName = serviceController.ServiceName;
                    imagePath = file;
                    return true;
                }
            }
            return false;
        }
    }
}
