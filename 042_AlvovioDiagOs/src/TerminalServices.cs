/*
 * Detects whether Terminal Services is active and in which mode, reads its registry settings and
 * the current session name, and stores the result as one TerminalServices record plus a view.
 * TerminalServices is a plain property holder persisted through its DbVarClass base.
 * ScTerminalServices fills it from the OS version suite mask and the Terminal Server registry key.
 * It then writes the record and the view in one transaction, which is rolled back on any error.
 */
using System;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Win = Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    public class TerminalServices : DbVarClass<TerminalServices>
    {
        protected override string Dll { get { return "Os.dll"; } }

        /// <summary>
        /// NotAvailable is 0, the default, so a record left unset reads as no Terminal Services.
        /// </summary>
        public enum ModeType
        {
            NotAvailable,
            RemoteDesktop,
            ApplicationServer,
            /// <summary>
            /// These aliases share the values of RemoteDesktop and ApplicationServer, so either
            /// name compares equal.
            /// </summary>
            Remote = RemoteDesktop, Application = ApplicationServer // RptSystemRequirements' names
        };

        public ModeType Mode { get; set; }
        public string Session { get; set; }
        public bool IsLoginEnabled { get; set; }
        public bool IsDenyTsConnections { get; set; }
        public bool IsDeleteTempDirsOnExit { get; set; }
        public bool IsPerSessionTempDir { get; set; }
    }

    /// <summary>
    /// Collect Terminal Services information
    /// </summary>
    public class ScTerminalServices : Collector
    {
        public override SdCmdTbl.Status Run()
        {
            TerminalServices ts = new TerminalServices();

            try
            {
                OsApi.OSVERSIONINFOEX osvi = new OsApi.OSVERSIONINFOEX(true);
                // Terminal Services counts as present only on an NT platform with the terminal or
                // single-user suite bit set; a failed GetVersionEx falls through to NotAvailable.
                if (OsApi.GetVersionEx(ref osvi) && 
                    osvi.dwPlatformId == OsApi.PlatformId.VER_PLATFORM_WIN32_NT &&
                    ((osvi.wSuiteMask & (OsApi.VER_SUITE_TERMINAL | OsApi.VER_SUITE_SINGLEUSERTS)) != 0))
                {
                    // The single-user bit takes precedence, so a mask with both bits set still
                    // yields RemoteDesktop.
                    if ((osvi.wSuiteMask & OsApi.VER_SUITE_SINGLEUSERTS) == OsApi.VER_SUITE_SINGLEUSERTS)
                    {
                        ts.Mode = TerminalServices.ModeType.RemoteDesktop;
                    }
                    else
                    {
                        ts.Mode = TerminalServices.ModeType.ApplicationServer;
                    }

                    try
                    {
                        // A registry failure only leaves the flags false and Session null; the
                        // mode already set is still written.
                        Win.RegPath path = new Win.RegPath("HKLM\\System\\CurrentControlSet\\Control\\Terminal Server");
                        Win.RegKey key = Win.RegKey.Open(path, SystemView.NATIVE);
                        if (key != null)
                        {
                            ts.IsDenyTsConnections = key.GetBoolValue("fDenyTSConnections", false);
                            // Derived rather than read: logins count as enabled exactly when
                            // fDenyTSConnections is false or absent.
                            ts.IsLoginEnabled = !ts.IsDenyTsConnections;
                            ts.IsDeleteTempDirsOnExit = key.GetBoolValue("DeleteTempDirsOnExit", false);
                            ts.IsPerSessionTempDir = key.GetBoolValue("PerSessionTempDir", false);
                            ts.Session = Environment.GetEnvironmentVariable("SESSIONNAME");

                            // A missing SESSIONNAME variable is recorded as Console.
                            if (ts.Session == null)
                            {
                                ts.Session = "Console";
                            }

                            key.Close();
                        }
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                    }
                }
                else
                {
                    ts.Mode = TerminalServices.ModeType.NotAvailable;
                }

                Sql.TransactionBegin(Db);

                ts.Write(Db);
                new ScVarClassView(Source, "Os_LT\\Info_LT\\TerminalServer_LT", ts.GetType().ToString()).Write(Db);

                Sql.TransactionEnd(Db);

                return SdCmdTbl.Status.EXECUTOR_COMPLETED_SUCCESS;
            }
            catch (Exception)
            {
                Sql.TransactionRollBack(Db);
            }

            // Reached only after a rollback, so a failure leaves no record and reports an error
            // status.
            return SdCmdTbl.Status.TRACE_SCRIPT_ERROR;
        }
    }
}
