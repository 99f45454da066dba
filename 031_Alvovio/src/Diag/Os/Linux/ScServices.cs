using System;
using System.Linq;
using System.Text.RegularExpressions;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os.Linux
{
    /// <summary>
    /// Lists the services that "service --status-all" reports, with their status and process id, in
    /// NixServiceTbl. (The Windows collector of the same name is Alvovio.Diag.Os.ScServices.)
    /// </summary>
    public class ScServices : MultiThreadCollector
    {
        // The first text a line contains decides its status, so the negative texts come first.
        private static readonly LinuxServiceText[] _Texts =
        {
            new LinuxServiceText(" is not operational", NixServiceTbl.ServiceStatus.NotOperational),
            new LinuxServiceText(" not loaded", NixServiceTbl.ServiceStatus.NotLoaded),
            new LinuxServiceText(" is not running", NixServiceTbl.ServiceStatus.Stopped),
            new LinuxServiceText(" is stopped", NixServiceTbl.ServiceStatus.Stopped),
            new LinuxServiceTextRunning(" is running", NixServiceTbl.ServiceStatus.Running),
        };

        // Debian-style lines: " [ + ]  ssh", " [ - ]  cron", " [ ? ]  hwclock.sh"
        private static readonly Regex _Bracketed = new Regex(@"^\s*\[\s*([-+?])\s*\]\s+(\S+)");

        public override void OnPreCollect()
        {
        }

        public override SdCmdTbl.Status Run()
        {
            string[] output = NixCmd.StringsOut("service", "--status-all", StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in output)
            {
                NixService service = Parse(line);
                if (service != null && service.ServiceName.Length > 0)
                    service.Write(Db);
            }
            return SdCmdTbl.Status.OK;
        }

        internal static NixService Parse(string line)
        {
            Match bracketed = _Bracketed.Match(line);
            if (bracketed.Success)
            {
                string sign = bracketed.Groups[1].Value;
                return new NixService
                {
                    ServiceName = bracketed.Groups[2].Value,
                    ServiceStatus = sign == "+" ? NixServiceTbl.ServiceStatus.Running
                                  : sign == "-" ? NixServiceTbl.ServiceStatus.Stopped
                                  : NixServiceTbl.ServiceStatus.Unknown,
                };
            }

            LinuxServiceText text = _Texts.FirstOrDefault(t => line.IndexOf(t.Text, StringComparison.OrdinalIgnoreCase) >= 0);
            return text == null ? null : text.CreateService(line);
        }
    }
}
