using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Alvovio.Diag.Framework
{
	internal class NetVersion
	{
        // http://msdn.microsoft.com/en-us/library/ms648029.aspx
        private const string _BaseNetFramework = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";
        /// <summary>
        /// Any one of these keys with Install set to 1 counts as WPF support. Their order does not
        /// matter, because the first match ends the search.
        /// </summary>
        private static List<string> _WpfVersList = new List<string>()
        {
            @"v4\Client",
            @"v4\Full",
            @"v3.5",
            @"v3.0",
            @"v3.0\Servicing\Windows Workflow Foundation"
        };


        /// <summary>
        /// Chooses the interface build. A -net2 switch or no WPF gives the 2.0 build. Otherwise
        /// -net3 wins over -net4 when both are given. With neither switch, only a full 4.0 install
        /// selects the 4.0 build, so a client-only 4.0 install gets the 3.x build.
        /// </summary>
        internal static string RunExe()
        {
            // .Net 2.0
            if (!IsWpf())
                return "SymDiagUi2.exe";

            // .Net 3.0/3.5 WPF
            if (!string.IsNullOrEmpty(Program.CmdLine.Find(p => p.Equals("-net3", StringComparison.OrdinalIgnoreCase))))
                return "SymDiagUi3.exe";

            // .Net 4.0 WPF
            if (!string.IsNullOrEmpty(Program.CmdLine.Find(p => p.Equals("-net4", StringComparison.OrdinalIgnoreCase))))
                return "SymDiagUi4.exe";

            // Auto-detect the latest
            if (!IsInstalled(@"v4\Full"))
                return "SymDiagUi3.exe";

            return "SymDiagUi4.exe";
        }

        private static bool IsWpf()
        {
            // Arguments match whole and case-insensitively, so -net2 forces the non-WPF build even
            // when WPF is present.
            if (!string.IsNullOrEmpty(Program.CmdLine.Find(p => p.Equals("-net2", StringComparison.OrdinalIgnoreCase))))
                return false;

            if (Is2008R2Core())
                return false;

            foreach (var version in _WpfVersList)
            {
                if (IsInstalled(version))
                    return true;
            }
            return false;
        }

        private static bool IsInstalled(string netVersionKey)
        {
            RegistryKey subKey = null;
            try
            {
                subKey = Registry.LocalMachine.OpenSubKey(_BaseNetFramework + netVersionKey);

                // A missing key leaves subKey null, and a missing or non-integer value fails the
                // cast. Both land in the catch and report not installed.
                var installValue = (int)subKey.GetValue("Install");
                if (installValue == 1)
                    return true;
            }
            catch (Exception)
            {
                /*
                 * If any part of the detection fails (return value is used in this case), then that's OK.
                 * We don't need to do any action. Just continue and ignore this exception
                 */
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                }
                subKey = null;  
            }
            return false;
        }

        // 2008 R2 core has no wpf support
        private static bool Is2008R2Core()
        {
            RegistryKey subKey = null;
            try
            {
                subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                if (subKey == null)
                    return false;

                var installType = (string)subKey.GetValue("InstallationType");
                if (installType == "Server Core")
                {
                    // We can further verify its 2008 R2 by checking ProductName
                    var prod_name = (string)subKey.GetValue("ProductName");
                    // A Server Core install with no product name is treated as 2008 R2. Any other
                    // Server Core release falls through to false.
                    return string.IsNullOrEmpty(prod_name) || prod_name.StartsWith("Windows Server 2008 R2");
                }
            }
            catch (Exception)
            {
                /*
                 * If any part of the detection fails (return value is used in this case), then that's OK.
                 * We don't need to do any action. Just continue and ignore this exception
                 */

            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                }
                subKey = null;
            }
            return false;
        }
    }
}
