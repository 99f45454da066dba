namespace Alvovio.Diag.Framework {
	using System;
	using Alvovio.Diag.Os;
	using Microsoft.Win32;
	using Framework.Sfdc;
	using Tables;

	/// <summary> Convertes platform and version from File Database (.sdb) to SFDC format.</summary>
	public class SfdcPlatform {

        public enum Result {
		    /// <summary> Conversion completed - record should be stored in database. </summary>
		    Ok = 0,
		    /// <summary> This is an unknown platform. </summary>
		    UnknownPlatform = 1,
		    /// <summary> This plaform is supported but no SFDC mapping found</summary>
		    UnknownVersion = 2,
		    // the create-case page's name for Ok
		    Success = Ok
	    }

        internal const string Platform = "Windows 7";
        internal const string Version = "Professional";

	    public static Result TryToConvert(Db db, out string platform, out string version) {
            // Looks up the system record stored in the given database for the current execution
            // directory.
            return TryToConvert(DbVarClass<SdSystem>.Lookup(db, App.Current.ExecutionDir), out platform, out version);
        }
   
        public static Result TryToConvert(out string platform, out string version) {
            using (var db = App.Current.Sdb.OpenDb()) {
                return TryToConvert(db, out platform, out version);
            }
        }
	
		/// <summary>
		/// Only Win32NT platforms are converted; any other platform gets the fixed fallback labels.
		/// </summary>
		public static Result TryToConvert(SdSystem sdSystem, out string platform, out string version) {
			// The database opened here stays open only for the conversion call and is disposed
			// afterwards.
			using (var db = App.Current.Sdb.OpenDb()) {
				switch (sdSystem.Platform) {
				case PlatformID.Win32NT: 
					return new ConvertWin32Nt(sdSystem, db).TryToConvert(out platform, out version);
				default:
					platform = Platform;
                    version = Version;
                    const string msg = "Unknown Platform: TryToConvert";
                    // Reports the unknown platform with a converter built without a database,
                    // carrying the fallback labels.
                    new ConvertWin32Nt(sdSystem, (Db) null) { Platform = platform, Version = version }.Ping(msg);
					return Result.UnknownPlatform;
				}
			}
		}
	}
}
