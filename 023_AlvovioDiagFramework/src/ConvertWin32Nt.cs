namespace Alvovio.Diag.Framework {
    using Alvovio.Diag.Os;
    using Alvovio.Diag.Reporting;
    using Alvovio.Help.Pings;

    /// <summary>
    /// Converts a Windows NT system to the support-case platform and version: the system's product
    /// name without "Microsoft", the edition (its last word) being the version. For example
    /// "Windows 7 Professional" gives "Windows 7" and "Professional".
    /// </summary>
    internal class ConvertWin32Nt {
        private readonly SdSystem _SdSystem;
        private readonly Db _Db;

        public string Platform { get; set; }
        public string Version { get; set; }

        public ConvertWin32Nt(SdSystem sdSystem, Db db) {
            _SdSystem = sdSystem;
            _Db = db;
        }

        public SfdcPlatform.Result TryToConvert(out string platform, out string version) {
            string name = (_SdSystem.ProductName ?? string.Empty).Trim();
            if (name.StartsWith("Microsoft "))
                name = name.Substring("Microsoft ".Length).Trim();
            int edition = name.LastIndexOf(' ');
            SfdcPlatform.Result result;
            if (!name.StartsWith("Windows")) {
                Platform = SfdcPlatform.Platform;
                Version = SfdcPlatform.Version;
                result = SfdcPlatform.Result.UnknownPlatform;
            } else if (edition <= "Windows".Length) {
                // a platform without an edition
                Platform = name;
                Version = SfdcPlatform.Version;
                result = SfdcPlatform.Result.UnknownVersion;
            } else {
                Platform = name.Substring(0, edition);
                Version = name.Substring(edition + 1);
                result = SfdcPlatform.Result.Ok;
            }
            if (result != SfdcPlatform.Result.Ok)
                Ping("TryToConvert: " + result + " " + name);
            platform = Platform;
            version = Version;
            return result;
        }

        /// <summary>
        /// Reports the system and the labels given for it, and logs the message in the session database.
        /// </summary>
        public void Ping(string message) {
            if (_Db != null)
                DbLog.Entry(_Db, DbLog.EntryType.Error, new ObjectName(this), message);
            JsonPing.Send(new ErrorSfdcPlatform {
                Message = message,
                Platform = Platform,
                Version = Version,
                SdSystem = JsonPing.Copy<SdSystemReporting, SdSystem>(_SdSystem)
            });
        }
    }
}
