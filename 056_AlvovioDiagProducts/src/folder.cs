    /*
     * Holds string keys for product folders as nested constants, so a caller writes a path such as
     * Folder.ProgramFiles.CommonFiles.AlvovioShared.Licenses and gets the matching dotted key.
     */
    namespace Alvovio.Diag.Products
    {
        public static class Folder 
        {
            public static class AppData {
                /// <summary>
                /// These are const, so their values are compiled into calling assemblies; changing
                /// one requires rebuilding those callers.
                /// </summary>
                public const string Alvovio = "AppData.Alvovio";
				public const string AlvovioShared = "AppData.AlvovioShared";
            }
            public static class ProgramFiles {
                public const string Alvovio = "ProgramFiles.Alvovio";
                public static class CommonFiles   {
                    public static class AlvovioShared {
                        /// <summary>
                        /// Unlike its siblings, this value stops at AlvovioShared and does not add
                        /// its own member name.
                        /// </summary>
                        public const string AlvovioSharedDir = "ProgramFiles.CommonFiles.AlvovioShared";
						public const string Licenses = "ProgramFiles.CommonFiles.AlvovioShared.Licenses";
						public const string Definitions = "ProgramFiles.CommonFiles.AlvovioShared.Definitions";
						public const string SPManifests = "ProgramFiles.CommonFiles.AlvovioShared.SPManifests";
                    }
                }
            }
            public static class ProgramFiles_x86 {
                public const string Alvovio = "ProgramFiles_x86.Alvovio";
            }
        }
    }
