using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>
    /// Starting child processes in a chosen file-system view, and the process token calls.
    /// </summary>
    public class Process : IDisposable
    {
        [Flags]
        public enum LaunchFlags
        {
            None = 0,
            UseNewConsole = 1,
            CreateNoWindow = 2,
            WaitUntilInputIdle = 4,
            WaitForProcessExit = 8,
            /// <summary>Kill the child when the background worker given is cancelled.</summary>
            AllowCancel = 16,
        }

        public enum TokenPrivilege
        {
            SE_SYSTEMTIME_NAME,
            SeShutdownPrivilege,
        }

        /// <summary>A process token opened for impersonation; disposing closes it.</summary>
        public class ProcessToken : IDisposable
        {
            internal ProcessToken(IntPtr handle) { Handle = handle; }

            public IntPtr Handle { get; private set; }

            public void Dispose()
            {
                if (Handle != IntPtr.Zero)
                    CloseHandle(Handle);
                Handle = IntPtr.Zero;
            }
        }

        private readonly System.Diagnostics.Process m_process;

        private Process(System.Diagnostics.Process process)
        {
            m_process = process;
        }

        public int Id { get { return m_process.Id; } }
        public int ExitCode { get { return m_process.ExitCode; } }
        public bool HasExited { get { return m_process.HasExited; } }

        public bool WaitForExit(int timeout_ms)
        {
            return m_process.WaitForExit(timeout_ms);
        }

        public void Dispose()
        {
            m_process.Dispose();
        }

        /// <summary>Start a program; for a native view a 32-bit caller sees the native system folders while it starts.</summary>
        public static Process LaunchChildProcess(string file, string args, LaunchFlags flags,
            string working_dir = null, IDictionary<string, string> environment = null, SystemView view = SystemView.Native)
        {
            var info = MakeStartInfo(file, args, flags, working_dir, environment);
            var process = Start(info, view);
            if ((flags & LaunchFlags.WaitUntilInputIdle) != 0)
            {
                try { process.WaitForInputIdle(); }
                catch (InvalidOperationException) { }
            }
            if ((flags & LaunchFlags.WaitForProcessExit) != 0)
                process.WaitForExit();
            return new Process(process);
        }

        /// <summary>Run a program to its end and return what it wrote to its output (and its error output if asked).</summary>
        /// <returns>The output, or null if the worker was cancelled.</returns>
        public static string LaunchAndCaptureOutput(string file, string[] args, LaunchFlags flags, string working_dir,
            SystemView view, IDictionary<string, string> environment = null, BackgroundWorker worker = null, bool include_errors = false)
        {
            var info = MakeStartInfo(file, QuoteArguments(args), flags | LaunchFlags.CreateNoWindow, working_dir, environment);
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;

            var output = new StringBuilder();
            using (var process = new System.Diagnostics.Process { StartInfo = info })
            {
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (s, e) => { if (e.Data != null && include_errors) lock (output) output.AppendLine(e.Data); };
                Start(process, view);
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                while (!process.WaitForExit(200))
                {
                    if ((flags & LaunchFlags.AllowCancel) != 0 && worker != null && worker.CancellationPending)
                    {
                        try { process.Kill(); }
                        catch (InvalidOperationException) { }
                        return null;
                    }
                }
                process.WaitForExit();
            }
            lock (output)
                return output.ToString();
        }

        /// <summary>Open a file or URL with the program the shell associates with it.</summary>
        public static void LaunchFileOrURL(string file_or_url, SystemView view = SystemView.Native)
        {
            var info = new System.Diagnostics.ProcessStartInfo(file_or_url) { UseShellExecute = true };
            Start(info, view).Dispose();
        }

        /// <summary>Open a file or URL from an elevated process without handing on the elevation: the shell (explorer) starts it.</summary>
        public static void LaunchNonElevated(string file_or_url, string args, SystemView view)
        {
            string explorer = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
            var info = new System.Diagnostics.ProcessStartInfo(explorer, QuoteArguments(new[] { file_or_url }) + (args == null ? "" : " " + args)) { UseShellExecute = false };
            Start(info, view).Dispose();
        }

        /// <summary>True if the process (null: this one) is a 32-bit process on a 64-bit Windows.</summary>
        public static bool IsWow64Process(System.Diagnostics.Process process)
        {
            bool wow64;
            IntPtr handle = process == null ? GetCurrentProcess() : process.Handle;
            try
            {
                return _IsWow64Process(handle, out wow64) && wow64;
            }
            catch (EntryPointNotFoundException)
            {
                return false; // Windows before XP SP2 has no WOW64
            }
        }

        /// <summary>Open this process's token for querying and impersonation; throws Win32Exception on failure.</summary>
        public static ProcessToken OpenTokenForImpersonation()
        {
            IntPtr token;
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_QUERY | TOKEN_DUPLICATE | TOKEN_IMPERSONATE, out token))
                throw new Win32Exception();
            return new ProcessToken(token);
        }

        /// <summary>Enable a privilege in this process's token.</summary>
        /// <returns>True if the privilege is now enabled.</returns>
        public static bool AddTokenPrivilege(TokenPrivilege privilege)
        {
            string name = privilege == TokenPrivilege.SE_SYSTEMTIME_NAME ? "SeSystemtimePrivilege" : privilege.ToString();
            IntPtr token;
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
                return false;
            try
            {
                var tp = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Attributes = SE_PRIVILEGE_ENABLED };
                if (!LookupPrivilegeValue(null, name, out tp.Luid))
                    return false;
                // AdjustTokenPrivileges succeeds without assigning a privilege the token lacks; the last error tells.
                return AdjustTokenPrivileges(token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero)
                    && Marshal.GetLastWin32Error() == 0;
            }
            finally
            {
                CloseHandle(token);
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        private static System.Diagnostics.ProcessStartInfo MakeStartInfo(string file, string args, LaunchFlags flags,
            string working_dir, IDictionary<string, string> environment)
        {
            var info = new System.Diagnostics.ProcessStartInfo(file, args ?? "")
            {
                UseShellExecute = false,
                CreateNoWindow = (flags & LaunchFlags.CreateNoWindow) != 0,
            };
            if (!string.IsNullOrEmpty(working_dir))
                info.WorkingDirectory = working_dir;
            if (environment != null)
                foreach (var pair in environment)
                    info.EnvironmentVariables[pair.Key] = pair.Value;
            return info;
        }

        private static string QuoteArguments(string[] args)
        {
            if (args == null)
                return "";
            return string.Join(" ", args.Select(a => a.Contains(" ") && !a.StartsWith("\"") ? "\"" + a + "\"" : a));
        }

        private static System.Diagnostics.Process Start(System.Diagnostics.ProcessStartInfo info, SystemView view)
        {
            return Start(new System.Diagnostics.Process { StartInfo = info }, view);
        }

        private static System.Diagnostics.Process Start(System.Diagnostics.Process process, SystemView view)
        {
            // A 32-bit process on 64-bit Windows sees SysWOW64 for System32; for the native view that is switched off while the child starts.
            IntPtr old = IntPtr.Zero;
            bool redirect_off = view != SystemView.Wow64 && IsWow64Process(null) && Wow64DisableWow64FsRedirection(out old);
            try
            {
                process.Start();
            }
            finally
            {
                if (redirect_off)
                    Wow64RevertWow64FsRedirection(old);
            }
            return process;
        }

        private const int TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const int TOKEN_QUERY = 0x0008;
        private const int TOKEN_DUPLICATE = 0x0002;
        private const int TOKEN_IMPERSONATE = 0x0004;
        private const int SE_PRIVILEGE_ENABLED = 0x0002;

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            public long Luid;
            public int Attributes;
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", EntryPoint = "IsWow64Process", SetLastError = true)]
        private static extern bool _IsWow64Process(IntPtr process, out bool wow64);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(out IntPtr old_value);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr old_value);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, int access, out IntPtr token);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disable_all, ref TOKEN_PRIVILEGES state,
            int buffer_length, IntPtr previous_state, IntPtr return_length);
    }
}
