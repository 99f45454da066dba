using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    /// <summary>Parameters for enabling WPP logging.</summary>
    public interface IWppParameters
    {
        /// <summary>Short name of the product requesting trace logging.</summary>
        string ProductName { get; }

        /// <summary>List of GUIDs for the trace providerSI modules</summary>
        System.Collections.Generic.ICollection<Guid> ProviderGuids { get; }

        /// <summary>Base name of the trace logfile, excluding path and file extension</summary>
        string BaseFilename { get; }

        /// <summary>Specifies the target output folder for the trace logfile</summary>
        string OutputDirectory { get; }

        /// <summary>Maximum size of the trace logfile, in megabytes</summary>
        uint MaxFilesizeMB { get; }
    }
    /// <remarks>
    /// This is a simple base class for commands which use WPP logging.
    /// It should not be instantiated directly.
    /// </remarks>
    public abstract class WppDataCollector : Collector
    {
        /// <summary>
        /// Derived script items set these fields. Validate checks them on every Run.
        /// </summary>
        protected string session_id;
        protected string output_dir;
        protected string base_filename;
        protected int max_size_mb;
        protected System.Collections.Generic.List<ProviderSI> providers;
        protected EventTracing.TraceLevel traceLevel;
        protected WppDataCollector()
        {
            traceLevel = EventTracing.TraceLevel.INFORMATION;
        }

        private void Validate()
        {
            if (string.IsNullOrEmpty(session_id))
                throw new ArgumentException("Session ID is unspecified.");

            if (string.IsNullOrEmpty(output_dir))
                throw new ArgumentException("Output directory is unspecified.");

            if (string.IsNullOrEmpty(base_filename))
                base_filename = "trace";

            // -1 becomes 4294967295 when MaxFilesizeMB casts it to uint.
            if (max_size_mb < 1)
                max_size_mb = -1;

            if ((providers == null) || (providers.Count == 0))
                throw new ArgumentException("No providerSI GUIDs specified.");
        }

        /// <summary>
        /// Validation errors throw. StartTrace reports Win32 failures itself, so SUCCESS is
        /// returned in that case too.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            Validate();

            SessionInfo settings = new SessionInfo(this);
            WppLogController.StartTrace(session_id, settings, traceLevel);

            return SdCmdTbl.Status.SUCCESS;
        }

        /// <summary>
        /// Reads the collector's fields live, except the provider GUIDs, which are copied at
        /// construction.
        /// </summary>
        private class SessionInfo : IWppParameters
        {
            private WppDataCollector enabler;
            public string ProductName
            {
                // The product name is ShortName, so the session is ShortName|session_id.
                // ScDisableWppTrace matches on the same pair.
                get { return enabler.ShortName; }
            }

            public ICollection<Guid> ProviderGuids { get; private set; }

            public string BaseFilename
            {
                get { return enabler.base_filename; }
            }

            public string OutputDirectory
            {
                get { return enabler.output_dir; }
            }

            public uint MaxFilesizeMB
            {
                get { return (uint)enabler.max_size_mb; }
            }

            public SessionInfo(WppDataCollector e)
            {
                enabler = e;
                ProviderGuids = new List<Guid>();
                foreach (ProviderSI provider in e.providers)
                {
                    ProviderGuids.Add(provider);
                }
            }
        }
    }
}
