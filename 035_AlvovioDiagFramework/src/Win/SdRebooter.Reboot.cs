using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Alvovio.Diag.Framework.Win
{
    public static partial class SdRebooter
    {
        /// <summary>The Win32 calls a reboot made, each with its outcome.</summary>
        public class RebootResult
        {
            private readonly List<string> _Calls = new List<string>();

            /// <summary>True when Windows accepted the reboot.</summary>
            public bool Success { get; internal set; }

            internal bool Call(string api, bool succeeded)
            {
                _Calls.Add(succeeded ? api + ": succeeded" : api + ": failed, error " + Marshal.GetLastWin32Error());
                return succeeded;
            }

            /// <summary>One line per call, in the order made.</summary>
            public override string ToString()
            {
                return string.Join(Environment.NewLine, _Calls.ToArray());
            }
        }

        private const uint EWX_REBOOT = 0x02;
        // SHTDN_REASON_FLAG_PLANNED | SHTDN_REASON_MAJOR_OPERATINGSYSTEM | SHTDN_REASON_MINOR_SECURITYFIX, as the launcher reboots
        private const uint PlannedOSSecurityFix = 0x80020012;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

        /// <summary>
        /// Reboots the machine now: enables the shutdown privilege of this process, then asks Windows to restart.
        /// The result tells whether Windows accepted it and which calls were made.
        /// </summary>
        public static RebootResult ExitWindowsWithReturnCode()
        {
            var result = new RebootResult();
            result.Success = result.Call("AdjustTokenPrivileges(SeShutdownPrivilege)", WinApi.Process.AddTokenPrivilege(WinApi.Process.TokenPrivilege.SeShutdownPrivilege))
                && result.Call("ExitWindowsEx(EWX_REBOOT)", ExitWindowsEx(EWX_REBOOT, PlannedOSSecurityFix));
            return result;
        }
    }
}
