/*
 * Turns one line of Linux service-status text into a NixService row. CreateService combines the
 * status the object was built with, a service name cut from the line and a process id. The base
 * class always reports pid 0. LinuxServiceTextRunning overrides GetPid to read the digits inside
 * parentheses.
 */
using System;
using System.Linq;
using NixServiceTbl = Alvovio.Diag.Tables.NixServiceTbl;
using NixService = Alvovio.Diag.Tables.NixService;
using Alvovio.Diag.Framework;
using System.Text.RegularExpressions;

namespace Alvovio.Diag.Os.Linux
{
    #region Helper Classes
    /// <summary>
    /// Pairs a status text with the ServiceStatus given to every service created from a matching
    /// line.
    /// </summary>
    internal class LinuxServiceText
    {
        internal string Text                                        { get; set; }
        internal NixServiceTbl.ServiceStatus ServiceStatus        { get; set; }

        internal LinuxServiceText(string text, NixServiceTbl.ServiceStatus serviceStatus)
        {
            this.Text = text;
            this.ServiceStatus = serviceStatus;
        }

        public NixService CreateService(string s)
        {
            return new NixService()
            {
                ServiceStatus = ServiceStatus,
                ProcessId = GetPid(s),
                ServiceName = GetName(s)
            };
        }

        /// <summary>
        /// Returns 0, meaning no pid; subclasses that can read one override this.
        /// </summary>
        protected virtual int GetPid(string s)
        {
            return 0;
        }

        /// <summary>
        /// Name is the text before a marker, chosen by what the line contains, e.g. "sshd (pid
        /// 1234) is running" uses " [(]pid" and gives "sshd".
        /// </summary>
        private string GetName(string s)
        {
            string matchStr = " is ";
            if (s.Contains("pid", StringComparison.OrdinalIgnoreCase))
            {
                matchStr = " [(]pid";
            }
            else if (s.Contains(" not loaded", StringComparison.OrdinalIgnoreCase))
            {
                matchStr = " not ";
            }
            else if (s.Contains(" is not operational", StringComparison.OrdinalIgnoreCase))
            {
                matchStr = " is not ";
            }

            // The greedy ".*" stops at the last marker on the first line; if the marker is absent
            // the match is empty and so is the name.
            return Regex.Match(s, string.Format(@"^.*(?=({0}))", matchStr)).Value;
        }
    }

    internal class LinuxServiceTextRunning : LinuxServiceText
    {
        internal LinuxServiceTextRunning(string text, NixServiceTbl.ServiceStatus serviceStatus) : base(text, serviceStatus) { }

        //Overide GetPid
        protected override int GetPid(string s)
        {
            // no pid
            if (!s.Contains("("))
            {
                return 0;
            }

            // The greedy group spans from the first "(" to the last ")"; with no ")" the match is
            // empty.
            string res = Regex.Match(s, @"[(](.*)[)]").Value;
            // "(pid 1234)" keeps only its digits, giving "1234".
            res = Regex.Replace(res, @"[^0-9]", string.Empty);
            int pid;
            // Fails on an empty or too-large digit string, which then yields pid 0.
            if (!int.TryParse(res, out pid))
            {
                // found"(" but could not find ")"
                return 0;
            }

            return pid;
        }
    }
    #endregion
}
