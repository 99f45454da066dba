/*
 * XAML-configurable collectors that start and stop WPP trace sessions through WppLogController.
 * ScEnableWppTrace only exposes the protected fields of WppDataCollector as properties, so
 * validation and the start both come from the inherited Run. ScDisableWppTrace stops the session
 * keyed by its own ShortName and SessionID. It therefore finds the session only when it shares
 * ShortName with the collector that enabled it.
 */
using System.Collections.Generic;
using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System;

namespace Alvovio.Diag.Os
{
    // -------------------------------------------------------------------------

    [ContentProperty("Providers")]
    public class ScEnableWppTrace : WppDataCollector
    {
        protected override bool AddNameToSource { get { return true; } }

        public string SessionID
        {
            get { return session_id; }
            set { session_id = value; }
        }

        public string OutputDir
        {
            get { return output_dir; }
            set { output_dir = value; }
        }

        public string BaseFilename
        {
            get { return base_filename; }
            set { base_filename = value; }
        }

        public int MaxLogfileSizeMB
        {
            get { return max_size_mb; }
            set { max_size_mb = value; }
        }

        public List<ProviderSI> Providers
        {
            get { return providers; }
            set { providers = value; }
        }
    }

    // -------------------------------------------------------------------------

    public class ScDisableWppTrace : Collector
    {
        public string SessionID { get; set; }
        protected override bool AddNameToSource { get { return true; } }

        public override SdCmdTbl.Status Run()
        {
            if (string.IsNullOrEmpty(SessionID))
                throw new ArgumentException("Session ID is not specified.");

            // If no open session matches, nothing is stopped and SUCCESS is still returned.
            WppLogController.StopTrace(ShortName, SessionID);
            return SdCmdTbl.Status.SUCCESS;
        }
    }

    // -------------------------------------------------------------------------

    public class ProviderSI : ScriptItem
    {
        public string guid { get; set; }
        public static implicit operator Guid(ProviderSI providerSI)
        {
            // A null guid, or a string not in a GUID format, throws here.
            return new Guid(providerSI.guid);
        }

        public ProviderSI() { }
        public ProviderSI(string guid) { this.guid = guid; }
    }
}
