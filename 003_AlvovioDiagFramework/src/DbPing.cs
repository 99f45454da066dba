using System;
using System.Reflection;
using System.Threading;


namespace Alvovio.Diag.Framework {
    /// <summary>
    /// A Server Ping Parameter structure to use the overloaded DbPing.Send() method without
    /// requiring method calls at the caller site.
    /// </summary>
    class DbPingParameter {
        #region Properties

        internal string Name { get; set; }
        internal string Value { get; set; }
        internal bool ReplaceFirstOccurrence { get; set; }

        #endregion

        /// <summary>
        /// Value defaults to null and ReplaceFirstOccurrence to true, so a caller may pass only a
        /// name; both are forwarded unchanged to addExtendedParameter.
        /// </summary>
        internal DbPingParameter(string name, string value = null, bool replaceFirstOccurrence = true) {
            Name = name;
            Value = value;
            ReplaceFirstOccurrence = replaceFirstOccurrence;
        }
    }

    class DbPing {
        readonly EnttTelemetry _Ping;

        private string Version {
            get {
                Assembly assembly = Assembly.GetEntryAssembly();
                AssemblyName assemblyName = assembly.GetName();
                return assemblyName.Version.ToString();
            }
        }
        private string Language { get { return Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName; } }

        /// <summary>
        /// A Server Ping structure that reports an event for the specified module, using the
        /// entry assembly version and the current two letter language.
        /// </summary>
        /// <param name="module">module name</param>
        /// <param name="error">error description</param>

        internal DbPing(string module, string error) {
           // The first argument is fixed, so every event raised through this class carries the
           // same "StDb" tag; only module and error vary by caller.
           _Ping = new EnttTelemetry("StDb", Version, error, module, null, Language);
        }

        /// <summary>
        /// Send this instance of the Server Ping. Packaged event data may include:
        /// ReasonCode, Module, Object, Method, WindowsVersion, Duration, Value
        /// </summary>

        internal void Send() {
            // The false flag is passed through unchanged; its meaning is decided by EnttTelemetry.
            _Ping.postTelemetry(false);
        }

        /// <summary>
        /// Send this instance of the Server Ping with composite data, Packaged event data may include:
        /// ReasonCode, Module, Object, Method, WindowsVersion, Value, Duration
        /// </summary>
        /// <param name="list">parameter list</param>

        internal void Send(params DbPingParameter[] list) {
            // All parameters are attached before the single post below; an empty list posts the
            // event with no extended parameters.
            foreach (DbPingParameter item in list) {
                _Ping.addExtendedParameter(item.Name, item.Value, item.ReplaceFirstOccurrence);
            }
            Send();
        }
    } // End class
} // End namespace
