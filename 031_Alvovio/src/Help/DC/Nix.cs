/*
 * Runs an external program with standard output and error redirected and returns its standard
 * output as one string or as lines, plus helpers that split text on whitespace. NixCmd reads the
 * output synchronously with ReadToEnd, while NixCmdAsync gathers lines through the
 * OutputDataReceived event into an instance buffer and waits for the process to exit before
 * splitting. Both start the process without the shell and discard standard error. On any exception
 * both report it to the error file and return what was gathered, which for NixCmd is an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Alvovio.Help.Globals;

namespace Alvovio.Help.DC
{
    public static class NixCmd
    {
        /// <summary>
        /// Passes through to Out, so the result is the raw output text with newlines included, or
        /// empty on failure.
        /// </summary>
        public static string StringOut(string cmd, string args)
        {
            return Out(cmd, args);
        }

        /// <summary>
        /// Splits on Environment.NewLine, so with the default option blank lines vanish; e.g.
        /// output "a\n\nb\n" on Linux gives ["a","b"].
        /// </summary>
        public static string[] StringsOut(string cmd, string args = "", StringSplitOptions splitOption = StringSplitOptions.RemoveEmptyEntries)
        {
            return Out(cmd, args).Split(new[] { Environment.NewLine }, splitOption);
        }

        /// <summary>
        /// An empty separator array makes String.Split break on every whitespace character,
        /// newlines included; e.g. " a\tb  c" gives ["a","b","c"].
        /// </summary>
        public static string[] SplitOnWhitespace(this string str, StringSplitOptions splitOption = StringSplitOptions.RemoveEmptyEntries)
        {
            // splits on any number of spaces or tabs
            return str.Split(new char[0], splitOption);
        }

        public static List<string[]> SplitsOnWhitespace(string str, StringSplitOptions splitOption = StringSplitOptions.RemoveEmptyEntries)
        {
            List<string[]> ret = new List<string[]>();
            // Each token from the first split is split again; tokens hold no whitespace, so each
            // inner array holds one token, e.g. "a b" gives [["a"],["b"]].
            foreach (string s in SplitOnWhitespace(str, splitOption))
            {
                ret.Add(SplitOnWhitespace(s, splitOption));
            }
            return ret;
        }

        private static string Out(string cmd, string args)
        {
            string sOutput = string.Empty;
            try
            {
                // A null or empty args uses the one-argument constructor, so no argument string is
                // set.
                ProcessStartInfo pcsinfo = string.IsNullOrEmpty(args)
                    ? new ProcessStartInfo(cmd)
                    : new ProcessStartInfo(cmd, args);

                pcsinfo.RedirectStandardOutput = true;
                // Standard error is redirected and read only to be discarded, so its text is left
                // out of the result.
                pcsinfo.RedirectStandardError = true;
                pcsinfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Shell execution must be off for stream redirection to be allowed.
                pcsinfo.UseShellExecute = false;

                // Process.Start can return null, in which case the empty string is returned.
                Process p = Process.Start(pcsinfo);
                if (p != null)
                {
                    // Draining stderr in the background keeps the child from stalling on a full
                    // error pipe while stdout is read to the end.
                    p.BeginErrorReadLine();
                    using (var output = p.StandardOutput)
                    {
                        // ReadToEnd returns once the child closes stdout; nothing here waits for
                        // the process to exit.
                        sOutput = output.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                e.ReportTo(ReportException.To.ReportErrorFile, "NixCmd Out :");
            }
            return sOutput;
        }

    }

    /// <summary>
    /// _Str is never cleared, so a second StringsOut on the same instance returns the earlier lines
    /// followed by the new ones.
    /// </summary>
    public class NixCmdAsync
    {
        private readonly StringBuilder _Str = new StringBuilder();

        public string[] StringsOut(string cmd, string args = "", StringSplitOptions splitOption = StringSplitOptions.RemoveEmptyEntries)
        {
            Out(cmd, args);
            // Runs after Out has returned from WaitForExit, so the buffer already holds every
            // output line.
            return _Str.ToString().Split(new[] { Environment.NewLine }, splitOption);
        }

        private void Out(string cmd, string args)
        {
            try
            {
                ProcessStartInfo pcsinfo = string.IsNullOrEmpty(args)
                    ? new ProcessStartInfo(cmd)
                    : new ProcessStartInfo(cmd, args);

                pcsinfo.RedirectStandardOutput = true;
                pcsinfo.RedirectStandardError = true;
                pcsinfo.WindowStyle = ProcessWindowStyle.Hidden;
                pcsinfo.UseShellExecute = false;

                Process p = new Process { StartInfo = pcsinfo };
                // The handler is attached before Start, so no line is raised before it is
                // listening.
                p.OutputDataReceived += OutputDataReceived;
                p.Start();
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // The parameterless WaitForExit also waits for the asynchronous output reads to
                // finish, so every handler call has run when Out returns.
                p.WaitForExit();
            }
            catch (Exception e)
            {
                e.ReportTo(ReportException.To.ReportErrorFile, "NixCmd Out :");
            }
        }

        private void OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // At end of stream Data is null and AppendLine adds a bare newline, giving an empty
            // entry that the default RemoveEmptyEntries drops.
            _Str.AppendLine(e.Data);
        }
    }

}
