using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Tries a logon of the local Administrator with an empty password and keeps the outcome:
    /// SdVar "UserAuthentication.Administrator" holds its message and
    /// "UserAuthentication.Administrator.ResultCode" its Windows error code (RPI_ChkAdminPassword).
    /// </summary>
    public class ScUserAuthentication : Collector
    {
        public enum LogonStatus
        {
            Success = 0,
            ERROR_LOGON_FAILURE = 1326
        }

        const int LOGON32_LOGON_NETWORK = 3;
        const int LOGON32_PROVIDER_DEFAULT = 0;
        const string UserName = "Administrator";

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);

        public override SdCmdTbl.Status Run()
        {
            IntPtr token;
            int code = (int)LogonStatus.Success;
            if (LogonUser(UserName, ".", string.Empty, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, out token))
                CloseHandle(token);
            else
                code = Marshal.GetLastWin32Error();

            string source = new ObjectName(this).Name;
            Sql.TransactionBegin(Db);
            new SdVar { Source = source, VarType = SdVarTbl.VarType.DbVar, Name = "UserAuthentication." + UserName, Value = new Win32Exception(code).Message }.Write(Db);
            new SdVar { Source = source, VarType = SdVarTbl.VarType.DbVar, Name = "UserAuthentication." + UserName + ".ResultCode", Value = code.ToString() }.Write(Db);
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.RanOk;
        }
    }
}
