/*
 * Builds lists of EPConsoleVDirApp entries, each holding a virtual directory name, a mapping
 * string and a flag. Every getter returns a new list on each call, so callers can change the list
 * without affecting later calls. Each mapping string holds a {0} placeholder followed by a
 * relative path.
 */
using Alvovio.Diag.Framework;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// This class contains the virtual directories that can be used in an SEPM server. 
    /// </summary>
    internal class EPConsoleVDirApps
    {
        /// <summary>
        /// Three entries, whose mappings end with 1 and, for secars and secreg, the GET and POST
        /// verbs.
        /// </summary>
        internal static List<EPConsoleVDirApp> VDirAppsDefault
        {
            get
            {
                return new List<EPConsoleVDirApp>
                {
                    new EPConsoleVDirApp("Reporting",
                        ".php,\"{0}\\Php\\php-cgi.exe\",1",
                        false),

                    new EPConsoleVDirApp("secars",
                        "*,\"{0}\\bin\\secars.dll\",1,GET,POST",
                        false),

                    new EPConsoleVDirApp("secreg",
                        "*,\"{0}\\bin\\secreg.dll\",1,GET,POST",
                        false),
                };
            }
        }

        /// <summary>
        /// Two entries, whose mappings end with 0, list no verbs, and set the flag to true.
        /// </summary>
        internal static List<EPConsoleVDirApp> VDirApps2008
        {
            get
            {
                return new List<EPConsoleVDirApp>
                {
                     new EPConsoleVDirApp("secars",
                        "*,\"{0}\\bin\\secars.dll\",0",
                        true),

                    new EPConsoleVDirApp("secreg",
                        "*,\"{0}\\bin\\secreg.dll\",0",
                        true),
                };
            }
        }
    }
}
