using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Alvovio.Diag.Framework.NativeApi.Cmd
{
    /// <summary>
    /// Runs a PowerShell pipeline in the NativeApi host, which has the system's own bitness: the Exchange
    /// management snap-ins load only into a 64-bit Windows PowerShell. The pipeline writes its own output file
    /// (ScExchangeCmd appends Export-csv, Out-File or ConvertTo-XML); the result tells how the run went.
    /// </summary>
    public class ExchangeShellCmd : NativeApiCmd
    {
        /// <summary>CmdType "ExchangeCmd" loads the Exchange snap-ins before the pipeline runs.</summary>
        private const string ExchangeCmd = "ExchangeCmd";

        private const string AddExchangeSnapIns = "Get-PSSnapin -Registered Microsoft.Exchange.Management.PowerShell.* | Add-PSSnapin; ";

        public enum CmdStatus
        {
            Success,
            Failure,
            Exceptions
        }

        [Serializable]
        public class ExchangeShellCmdInfo
        {
            public string CmdType { get; set; }
            public string Parameters { get; set; }
        }

        /// <summary>The status (the shell's exit code: 1 when the last pipeline failed), and the error text of the run.</summary>
        [Serializable]
        public struct CmdData
        {
            public CmdStatus Status;
            public string Filename;
        }

        protected override object Execute(object parameter)
        {
            var info = (ExchangeShellCmdInfo)parameter;
            var data = new CmdData();
            try
            {
                string script = (info.CmdType == ExchangeCmd ? AddExchangeSnapIns : "") + info.Parameters;
                // the host's standard input and output carry the commands: the shell gets pipes of its own
                var start = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, @"WindowsPowerShell\v1.0\powershell.exe"),
                                                 "-NoProfile -NonInteractive -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(script)))
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                using (Process process = Process.Start(start))
                {
                    process.StandardInput.Close();
                    process.BeginOutputReadLine();
                    string errors = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    data.Status = process.ExitCode == 0 ? CmdStatus.Success : CmdStatus.Failure;
                    data.Filename = errors;
                }
            }
            catch (Exception ex)
            {
                data.Status = CmdStatus.Exceptions;
                data.Filename = ex.ToString();
            }
            return data;
        }
    }
}
