using Alvovio.Diag.Framework;
using MV=Alvovio.Diag.Framework.Win.RegValueKind;
using SV=Alvovio.Diag.Framework.SystemView;

namespace Alvovio.Diag.Products
{
	//Macros defined in ECID pkg.xml must match ids here, and to Md's below.
	public enum APState { Started=2 }

    /// <summary>
    /// Variable names and registry paths used by the add-on's diagnostics.
    /// </summary>
    public static class PELVEZOVar
    {
        public static class Folder
        {
            /// <summary>
            /// These names serve as expansion variables, so they must match the ids used in the
            /// package XML.
            /// </summary>
            public const string Install = "PELVEZO.Folder.Install"; // % varname%  is used to make this name can be used for xml         
            public const string License = "PELVEZO.Folder.License";
            public const string Cmaf = "PELVEZO.Folder.Cmaf";
            public const string SH_DebugLog = "PELVEZO.Folder.SH_DebugLog";
        }
        public static class RegData
        {
			public const string PELVEZO_Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\PELVEZO\";
            public const string UI_KEY = @"\UI";
            public const string InstDir_Val = "InstallDir";
			/// <summary>
			/// The {0} placeholder is filled with a subkey name; the result keeps a trailing
			/// backslash.
			/// </summary>
			public const string PELVEZO_Fmt_Key = PELVEZO_Key + "{0}\\";
			/// <summary>
			/// UI_KEY starts with a backslash, so this produces a doubled separator after the
			/// formatted subkey.
			/// </summary>
			public const string PELVEZO_UI_Fmt_Key = PELVEZO_Fmt_Key + UI_KEY;

			public const string Cmaf_Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Cmaf\";
			public const string Cmaf_Fmt_Key = Cmaf_Key + "{0}";
        }
    }
}
