/*
 * Launches an external executable as a child process in a new console and waits for it. The
 * argument string is exeArgs followed directly by the dump file path. ExecuteApp reports whether
 * the process exited within the timeout. ExecuteApp_S hides the window and reports only whether
 * launching and waiting threw. Both strip double quotes from the executable path and report any
 * exception to ReportException.To.Nowhere with the call's parameters and caller, so no exception
 * escapes.
 */
using System;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;

using Alvovio.Help;
using Alvovio.Help.Globals;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Process = Alvovio.Diag.Framework.WinApi.Process;

namespace Alvovio.Diag.Os
{
    public class RunExternalCmd
    {
        /// <summary>
        /// LinkDemand makes the immediate caller need unmanaged code permission; the timeout
        /// default matches ScExternalCmd.ProcessTimeOut.
        /// </summary>
        [SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static bool ExecuteApp(string fullExeFilePath, string fullFilePathDump, string exeArgs, SystemView view = SystemView.Specific, int timeout = 300000)
        {
            if (string.IsNullOrEmpty(fullExeFilePath))
                return false;

            bool exitedBeforeTimout = false;
            try
            {
                Process.LaunchFlags flags = Process.LaunchFlags.UseNewConsole;
                // Quotes are removed because ScExternalCmd passes a path that SetFilePath wrapped
                // in quotes. The dump path is appended to exeArgs with no separator, so any needed
                // space must already end exeArgs.
                Process process = Process.LaunchChildProcess(fullExeFilePath.Replace("\"", ""), exeArgs + fullFilePathDump, flags, null, null, view);

                // Wait until the application is completely run.
                if (process != null)
                    exitedBeforeTimout = process.WaitForExit(timeout);
            }
            catch (Exception e)
            {
                string paramStr = string.Format(
                    "FullExeFilePath: '{0}', FullFilePathDump: '{1}', ExeArgs: '{2}', View: '{3}', Caller: '{4}'",
                    fullExeFilePath.IfNullOrEmpty(string.Empty),
                    fullFilePathDump.IfNullOrEmpty(string.Empty),
                    exeArgs.IfNullOrEmpty(string.Empty),
                    view,
                    ObjectName.ParentMethodsAsString);

                e.ReportTo(ReportException.To.Nowhere, paramStr);
            }

            // The result stays false after an exception, as it does when LaunchChildProcess
            // returns null.
            return exitedBeforeTimout;
        }
        
        
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode=true)]
        public static bool ExecuteApp_S(string fullExeFilePath, string fullFilePathDump, string exeArgs, SystemView view = SystemView.Specific, int timeout = 300000)
        {
            if (string.IsNullOrEmpty(fullExeFilePath))
                return false;
            
            SecurityPermission permission = new SecurityPermission(PermissionState.None);
            permission.Assert();
            
            string sCmdLine =  exeArgs + fullFilePathDump;
            string exepath = fullExeFilePath.Replace("\"", ""); 
            
            DebugLog.Current.Write(DebugLog.EntryType.Message,  "ExecuteApp_S() - exepath: " + exepath + " | sCmdLine: " + sCmdLine + " | ExeArgs: " + exeArgs);
            
            try
            {
                var flags = Process.LaunchFlags.CreateNoWindow | Process.LaunchFlags.UseNewConsole;
                Process process = Process.LaunchChildProcess(exepath, sCmdLine, flags, null, null, view);

                // Wait until the application is completely run.
                if (process != null)
                    process.WaitForExit(timeout);

                // True is returned even when WaitForExit timed out or the process was null; only
                // an exception gives false.
                return true;
            }
            catch (Exception e)
            {
                string paramStr = string.Format(
                    "FullExeFilePath: '{0}', FullFilePathDump: '{1}', ExeArgs: '{2}', View: '{3}', Caller: '{4}'",
                    fullExeFilePath.IfNullOrEmpty(string.Empty),
                    fullFilePathDump.IfNullOrEmpty(string.Empty),
                    exeArgs.IfNullOrEmpty(string.Empty),
                    view,
                    ObjectName.ParentMethodsAsString);

                e.ReportTo(ReportException.To.Nowhere, paramStr);
                return false;
            }
        }
    }
}
