/*
 * Turns endpoint debug logs on and off by writing registry values. ScEnableSepDebug enables each
 * log whose flag is set, with only VPDebug on by default. ScDisableSepDebug resets every one of
 * those values whichever were enabled, using Try calls. ScEnableSepWpp prepares a WPP trace
 * collector from the providers listed by EPWppLogger. The Sylink key path comes from the SdVar
 * entry EPClient.Sylink.PrimaryRegPath, and log file names are stamped by Timestamp.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using static Alvovio.Diag.Tables.TextFileTransform;
using Alvovio.Help;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    public class ScEnableSepDebug : Collector
    {
        /// <summary>
        /// Flags read by Run; each one selects one log family to enable.
        /// </summary>
        public bool VPDebug { get; set; }
        public bool Sylink { get; set; }
        public bool SMC { get; set; }
        public bool SymDelta { get; set; }
        public bool SNAC { get; set; }

        public ScEnableSepDebug()
            : base()
        {
            this.VPDebug = true;
            this.Sylink = false;
            this.SMC = false;
            this.SymDelta = false;
            this.SNAC = false;
        }

        /// <summary>
        /// Returns Ok in every case; the result of the individual registry writes is not checked
        /// here.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            if (this.VPDebug)
            {
                EnableVPDebugLogs();
            }

            if (this.Sylink)
            {
                // Enabling Sylink also enables SMC logging inside EnableSylinkLogs, even when the
                // SMC flag is false.
                EnableSylinkLogs();
            }

            if (this.SMC)
            {
                EnableSMCLogs();
            }

            if (this.SymDelta)
            {
                EnableSymDeltaLogs();
            }

            if (this.SNAC)
            {
                EnableSNACLogs();
            }

            return SdCmdTbl.Status.Ok;
        }

        /// <summary>
        /// ScDisableSepDebug later sets this Debug value back to an empty string.
        /// </summary>
        private void EnableVPDebugLogs()
        {
            WritableRegKey.SetValue(
                    "HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\AV\\ProductControl",
                    new RegString("Debug", "L X ALL"), SystemView.Override_32bitand64bit);
        }

        private void EnableSylinkLogs()
        {
            // Produces a file name such as sylink-yyyyMMdd_HHmmss.log inside the client log
            // directory.
            string path = System.IO.Path.Combine(EPClient.Local.LogDir, "sylink-" + Timestamp() + ".log");

            // turn on sylink debug logs (dumps to a private file that gets appended to CCSvcHst's log at CCSvcHst's shutdown time)
            EnableSMCLogs();

            // 0=none, 1=info, 2=error, 3=information+error, 4=debug, 5=debug+information, 6=debug+error, 7=debug+information+error
            WritableRegKey.SetValue(SdVar.Get<string>(Db, "EPClient.Sylink.PrimaryRegPath", SdVarTbl.VarType.File),
                new RegString("DumpSylink", path), SystemView.Override_32bitand64bit);
            // Both Sylink values go to the key path read from SdVar, which is looked up separately
            // for each write.
            WritableRegKey.SetValue(SdVar.Get<string>(Db, "EPClient.Sylink.PrimaryRegPath", SdVarTbl.VarType.File),
                new RegDword("DumpSylinkLevel", 4), SystemView.Override_32bitand64bit);
        }

        private void EnableSMCLogs()
        {
            WritableRegKey.SetValue(
                    "HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC",
                    new RegDword("smc_debuglog_on", 1), SystemView.Override_32bitand64bit);
        }

        /// <summary>
        /// The SymDelta path and level are written to the same SMC key that holds smc_debuglog_on.
        /// </summary>
        private void EnableSymDeltaLogs()
        {
            string path = System.IO.Path.Combine(EPClient.Local.LogDir, "symdelta-" + Timestamp() + ".log");

            WritableRegKey.SetValue(
                    "HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC",
                    new RegString("SymDeltaLogPath", path), SystemView.Override_32bitand64bit);
            WritableRegKey.SetValue(
                    "HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC",
                    new RegDword("SymDeltaDebugLevel", 2), SystemView.Override_32bitand64bit);
        }

        /// <summary>
        /// Debug is switched on under both the NAC key and its SNAC subkey.
        /// </summary>
        private void EnableSNACLogs()
        {
            WritableRegKey.SetValue(
                    "HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\NAC",
                    new RegDword("EnableDebug", 1), SystemView.Override_32bitand64bit);
            WritableRegKey.SetValue(
                    "HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\NAC\\SNAC",
                    new RegDword("EnableDebug", 1), SystemView.Override_32bitand64bit);
        }

        /// <summary>
        /// Uses local time to the second, so two calls within the same second give the same name.
        /// </summary>
        internal static string Timestamp()
        {
            return DateTime.Now.ToString("yyyyMMdd_HHmmss");
        }
    }

    public class ScDisableSepDebug : Collector
    {
        /// <summary>
        /// Try calls let the remaining resets run if one key or value is missing; Run returns Ok
        /// regardless.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            // The Debug value is cleared to an empty string rather than deleted.
            WritableRegKey.TrySetValue(
                    "HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\AV\\ProductControl",
                    new RegString("Debug", ""), SystemView.Override_32bitand64bit);

            // The Sylink values are deleted, not zeroed, which undoes both writes made by
            // EnableSylinkLogs.
            WritableRegKey.TryDeleteValue(SdVar.Get<string>(Db, "EPClient.Sylink.PrimaryRegPath", SdVarTbl.VarType.File),
                "DumpSylink", SystemView.Override_32bitand64bit);
            WritableRegKey.TryDeleteValue(SdVar.Get<string>(Db, "EPClient.Sylink.PrimaryRegPath", SdVarTbl.VarType.File),
                "DumpSylinkLevel", SystemView.Override_32bitand64bit);

            // The SMC flag is reset to 0 here even if only Sylink had enabled it.
            WritableRegKey.TrySetValue(
                    "HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC",
                    new RegDword("smc_debuglog_on", 0), SystemView.Override_32bitand64bit);
            WritableRegKey.TryDeleteValue(
                    "HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC",
                    "SymDeltaLogPath", SystemView.Override_32bitand64bit);
            WritableRegKey.TryDeleteValue(
                    "HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC",
                    "SymDeltaDebugLevel", SystemView.Override_32bitand64bit);

            // Both NAC keys are reset, matching the two writes made by EnableSNACLogs.
            WritableRegKey.TrySetValue(
                    "HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\NAC",
                    new RegDword("EnableDebug", 0), SystemView.Override_32bitand64bit);
            WritableRegKey.TrySetValue(
                    "HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\NAC\\SNAC",
                    new RegDword("EnableDebug", 0), SystemView.Override_32bitand64bit);

            return SdCmdTbl.Status.Ok;
        }
    }

    /// <summary>
    /// SessionID reads and writes the inherited session_id field.
    /// </summary>
    public class ScEnableSepWpp : WppDataCollector 
    {
        public string SessionID 
        {
            get 
            {
                return this.session_id;
            }

            set 
            {
                this.session_id = value;
            }
        }

        /// <summary>
        /// The collector starts with a file prefix, a 55 MB size limit and a fresh provider list,
        /// which AddSepProviders then fills.
        /// </summary>
        public ScEnableSepWpp() : base()
        {
            this.base_filename = "SEPAutoTraceSession_";
            this.max_size_mb = 55;                    
            this.providers = new List<ProviderSI>();
            AddSepProviders();
        }

        private void AddSepProviders()
        {
            // Adds one ProviderSI for each provider GUID listed by EPWppLogger.
            EPWppLogger l = new EPWppLogger();

            foreach (Provider p in l.ProviderList)
            {
                this.providers.Add(new ProviderSI(p.guid));
            }
        }

        /// <summary>
        /// Replaces the constructor's file prefix with the client log directory, and returns Error
        /// when no directory is found.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            this.base_filename = EPClient.Local.LogDir;
            if (string.IsNullOrEmpty(this.base_filename))
            {
                return SdCmdTbl.Status.Error;
            }

            return SdCmdTbl.Status.Ok;
        }
    }
}
