using Microsoft.Win32;
using System;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using System.Collections.Concurrent;

namespace Alvovio.Diag.Os
{
    //--------------------------------------------------------------------------------
    /// <summary>A wrapper for the netsh.exe utility</summary>
    //--------------------------------------------------------------------------------
    public class ScNetshCmd : Collector
    {
        //--------------------------------------------------------------------------------
        /// <summary>The sub-command (save or show)</summary>
        //--------------------------------------------------------------------------------
        public string Command { get; set; }

        //--------------------------------------------------------------------------------
        /// <summary>The netsh function to execute</summary>
        //--------------------------------------------------------------------------------
        public NetshContext Context { get; set; }
        public enum NetshContext
        {
            // Firewall
            Firewall,
            // Advanced Firewall
            Advfirewall,
            Interface,
        }

        /// <summary>
        /// Text shown while this command runs.
        /// </summary>
        public override string ProgressOperation
        {
            get { return "Collecting netsh information"; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>Get a name from the command line</summary>
        //--------------------------------------------------------------------------------
        protected override bool AddNameToSource
        {
            get
            {
                // With no explicit name, one is built from the context and command, e.g.
                // Advfirewall with "show allprofiles" gives "Advfirewallshowallprofiles".
                if (String.IsNullOrEmpty(Name) && !String.IsNullOrEmpty(Command))
                    Name = Enum.GetName(typeof(NetshContext), Context) + Command.Replace(" ", "");

                // Has the side effect of setting Name the first time it is read.
                return true; // Continue
            }
        }

        //--------------------------------------------------------------------------------
        /// <summary>Execute the netsh command in a window</summary>
        //--------------------------------------------------------------------------------
        public override SdCmdTbl.Status Run() 
        {
            ScExternalCmd externalCmdCollector = new ScExternalCmd();
            externalCmdCollector.Name = Name;
            externalCmdCollector.ExeName = "cmd.exe";       // e.g. CMD.EXE
            externalCmdCollector.ExePath = System.Environment.SystemDirectory;        // e.g. system32
            // The trailing ">" relies on ScExternalCmd to append the output target. cmd.exe is
            // needed so the redirection works.
            externalCmdCollector.ExeOptions = " /C netsh.exe " + Enum.GetName(typeof(NetshContext), Context) + " " + Command + " >";
            string outputFilename = Enum.GetName(typeof(NetshContext), Context) + " " + Command;
            // Spaces become underscores so the file name has none, e.g. "Firewall_show_config".
            externalCmdCollector.OutputFilename = outputFilename.Replace(' ', '_');
            externalCmdCollector.FileDestination = ScExternalCmd.CollectionDestType.SDB;
            externalCmdCollector.RunUnrestricted = true;
            externalCmdCollector.ViewPath = GetViewPath();  // Required regardless of whether the results are written to SDB or a file
            externalCmdCollector.Collect(this);
            return SdCmdTbl.Status.Collected;
        }

        private string GetViewPath()
        {
            string topLevel, viewPath;
            switch (Context)
            {
                case NetshContext.Firewall:
                    topLevel = "MSFW_LT";
                    break;
                case NetshContext.Advfirewall:
                    topLevel = "MSFW_LT";
                    break;
                default:
                    topLevel = "Commands_LT";
                    break;
            }

            // Both firewall contexts share one report branch. Every other context goes under
            // Commands_LT.
            viewPath = "Network_LT" + "\\" + topLevel + "\\" + Command.Replace(" ", "") + "_LT";
            return viewPath;
        }
    }
}
