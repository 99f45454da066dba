/*
 * Base for code that enables WPP tracing from values a subclass supplies. Enable validates those
 * values, wraps them in a WppParams adapter, and starts a session named ProductShortName|SessionId
 * through WppLogController. Disable stops the tracked session and then stops the same name
 * directly. Provider turns its GUID string into a Guid when the adapter copies the list.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Os
{
    public class Provider
    {
        public string guid { get; private set; }
        public static implicit operator Guid(Provider provider)
        {
            // A null or malformed guid string throws here, while WppParams is being built.
            return new Guid(provider.guid);
        }

        public Provider() { }
        public Provider(string guid) { this.guid = guid; }
    }

    public abstract class WppLogger
    {
        public abstract string ProductShortName { get; }
        public abstract string SessionId { get; }
        public abstract string OutputDirectory { get; }
        public abstract List<Provider> ProviderList { get; }

        protected string base_filename;
        protected int max_size_mb;
        protected WppLogger()
        {
            LogTraceLevel = EventTracing.TraceLevel.INFORMATION;
        }

        protected EventTracing.TraceLevel LogTraceLevel { get; set; }

        private void Validate()
        {
            if (string.IsNullOrEmpty(SessionId))
                throw new ArgumentException("Session ID is unspecified.");

            if (string.IsNullOrEmpty(OutputDirectory))
                throw new ArgumentException("Output directory is unspecified.");

            if (string.IsNullOrEmpty(base_filename))
                base_filename = "trace";

            // Any size below 1 becomes -1, which MaxFilesizeMB casts to 4294967295
            // (uint.MaxValue).
            if (max_size_mb < 1)
                max_size_mb = -1;

            if ((ProviderList == null) || (ProviderList.Count == 0))
                throw new ArgumentException("No providerSI GUIDs specified.");
        }

        public void Enable()
        {
            Validate();
            WppParams provider = new WppParams(this);
            WppLogController.StartTrace(SessionId, provider, LogTraceLevel);
        }

        public void Disable()
        {
            if (string.IsNullOrEmpty(SessionId))
                throw new ArgumentException("Session ID is not specified.");

            WppLogController.StopTrace(ProductShortName, SessionId);
            // Runs even after StopTrace has handled the session, so a session with this name that
            // is not in open_sessions is stopped as well.
            WppLogController.StopPriorTrace(ProductShortName, SessionId);
        }

        private class WppParams : IWppParameters
        {
            private WppLogger enabler;
            public string ProductName
            {
                get { return enabler.ProductShortName; }
            }

            public ICollection<Guid> ProviderGuids { get; private set; }

            public string BaseFilename
            {
                get { return enabler.base_filename; }
            }

            public string OutputDirectory
            {
                get { return enabler.OutputDirectory; }
            }

            public uint MaxFilesizeMB
            {
                get { return (uint)enabler.max_size_mb; }
            }

            /// <summary>
            /// The provider GUIDs are copied once here; the other properties read the logger's
            /// current values each time.
            /// </summary>
            public WppParams(WppLogger e)
            {
                enabler = e;
                ProviderGuids = new List<Guid>();
                foreach (Provider provider in e.ProviderList)
                {
                    ProviderGuids.Add(provider);
                }
            }
        }
    }
}
