using System;

using sd = Alvovio.Diag;

namespace Alvovio.Diag.Products
{
    public static class ExtensionMethods
    {
        public static bool Supports (
            this SupportedOsType.OsArchitecture supported,
            sd.Framework.SdOs.OsArchitecture system )
        {
            // Bitwise test: AnyIntel (96) matches both x86 (32) and x64 (64); a zero value matches
            // nothing.
            return ((int)supported & (int)system) != 0;
        }
    }

    // Represents a pair of titles depending whether computer meets or does not meet system requirements
    class TitleName
    {
        internal String Meets { get; set; }
        internal String DoesNotMeet { get; set; }

        /// <summary>
        /// Both values are resource keys, chosen by whether the check passes or fails.
        /// </summary>
        internal TitleName ( String meets, string doesNotMeet ) { Meets = meets; DoesNotMeet = doesNotMeet; }
    }
}
