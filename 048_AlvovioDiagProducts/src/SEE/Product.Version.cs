/*
 * Holds the table of known releases of the Endpoint Encryption product line, newest first, for any
 * SEE product name. Each entry gets its status, product id and external product name from a small
 * class hierarchy. Its version string comes from SeeLib.GetVersion, given the short name and two
 * candidate strings. Find matches a version string against that table, and UnknownVersionPing
 * reports a version the table lacks.
 */
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Help.Pings;

namespace Alvovio.Diag.Products.SEE
{
    internal class Version
    {
        /// <summary>
        /// Sets the fields that every entry shares. The constructor is protected, so entries are
        /// made only through the two status subclasses.
        /// </summary>
        private class SeeVersion : SdProdVersion
        {
            protected SeeVersion(string shortName, string name)
            {
                ShortName = shortName;
                Name = name;
                SfdcProduct = SfdcName;
                RId = ProductId;
                HasSfdcEntry = true;
            }
        }

        /// <summary>
        /// Marks an entry Supported; an object initializer can still change Status afterwards.
        /// </summary>
        private class SeeVersionSupported : SeeVersion
        {
            public SeeVersionSupported(string shortName, string name) : base(shortName, name)
            {
                Status = SdProdVersionTbl.VersionStatus.Supported;
            }
        }
        
        /// <summary>
        /// Marks an entry EndOfLife. No entry in List currently uses it.
        /// </summary>
        private class SeeVersionEof : SeeVersion
        {
            public SeeVersionEof(string shortName, string name) : base(shortName, name)
            {
                Status = SdProdVersionTbl.VersionStatus.EndOfLife;
            }
        }

        /// <summary>
        /// Used as RId for every entry, so all versions share one product id.
        /// </summary>
        internal const int ProductId = 55414;
        internal const string SfdcName = "Endpoint Encryption";

        /// <summary>
        /// Exact string comparison against a freshly built list. If several entries share a
        /// VersionString, the first in list order (the newest) wins; with no match the result is
        /// null.
        /// </summary>
        internal static SdProdVersion Find(string version, string shortName, string name)
        {
            return List(shortName, name).Find(p => p.VersionString == version);
        }

        /// <summary>
        /// Builds the error text from its three arguments. For example, version "1.0" and short
        /// name "SeeServer" give "shortName: 'SeeServer', Version: '1.0', FileDate: " followed by
        /// dateTime.
        /// </summary>
        internal static void UnknownVersionPing(string version, string shortName, string dateTime)
        {
            var ping = new MonitorOnError { Source = ReportOnError.ErrorSource.CollectProduct, Module = shortName, Error = $"shortName: \'{shortName}\', Version: \'{version}\', FileDate: {dateTime}" };

            JsonPing.Send(ping);
        }

        /// <summary>
        /// Builds a new list on every call, so callers may change it freely.
        /// </summary>
        internal static List<SdProdVersion> List(string shortName, string name)
        {
            // The first entry's initializer overrides the constructor's Supported status with
            // Current. One entry sets its VersionString as a literal instead of calling
            // SeeLib.GetVersion. Every entry carries its own SfdcVersion and RVersion.
            return new List<SdProdVersion>
            {
                // latest, 11.1.1 MP2
                new SeeVersionSupported(shortName, name) { Status = SdProdVersionTbl.VersionStatus.Current, VersionString = SeeLib.GetVersion(shortName, "11.1.1.1357", "11101.200.1357"), SfdcVersion = "11.1.1 MP2", RVersion = 2113567 },
                new SeeVersionSupported(shortName, name) { VersionString = SeeLib.GetVersion(shortName, "11.1.1.1282", "11101.100.1282.1"), SfdcVersion = "11.1.1 MP1", RVersion = 2113273 },
                new SeeVersionSupported(shortName, name) { VersionString = SeeLib.GetVersion(shortName, "11.1.1.1200", "11101.0.1200.1"), SfdcVersion = "11.1.1", RVersion = 65112 },
                new SeeVersionSupported(shortName, name) { VersionString = SeeLib.GetVersion(shortName, "11.1.0.9900", "11100.0.9900.1"), SfdcVersion = "11.1.0", RVersion = 65048 },
                new SeeVersionSupported(shortName, name) { VersionString = SeeLib.GetVersion(shortName, "11.0.1.8080", ""), SfdcVersion = "11.0.1 MP1", RVersion = 65044 },
                new SeeVersionSupported(shortName, name) { VersionString = SeeLib.GetVersion(shortName, "11.0.1.7342", ""), SfdcVersion = "11.0.1", RVersion = 64420 },
                new SeeVersionSupported(shortName, name) { VersionString = SeeLib.GetVersion(shortName, "", ""), SfdcVersion = "11.0.0 MP3", RVersion = 64419 },
                new SeeVersionSupported(shortName, name) { VersionString = SeeLib.GetVersion(shortName, "", ""), SfdcVersion = "11.0.0 MP2", RVersion = 64292 },
                new SeeVersionSupported(shortName, name) { VersionString = SeeLib.GetVersion(shortName, "", "11000.100.7726.1"), SfdcVersion = "11.0.0 MP1", RVersion = 64134 },
                new SeeVersionSupported(shortName, name) { VersionString = SeeLib.GetVersion(shortName, "11.0.0.6753", "11000.0.6753.1"), SfdcVersion = "11.0", RVersion = 63612 },

                new SeeVersionSupported(shortName, name) { VersionString = SeeLib.GetVersion(shortName, "", ""), SfdcVersion = "8.2.1 MP16 HF1", RVersion = 64957 },
                new SeeVersionSupported(shortName, name) { VersionString = "8201.1600.763.1", SfdcVersion = "8.2.1 MP16", RVersion = 64637 },
                new SeeVersionSupported(shortName, name) { VersionString = SeeLib.GetVersion(shortName, "", ""), SfdcVersion = "8.2.1 MP15", RVersion = 64396 },
                new SeeVersionSupported(shortName, name) { VersionString = SeeLib.GetVersion(shortName, "", ""), SfdcVersion = "8.2.1 MP14", RVersion = 64196 },
                new SeeVersionSupported(shortName, name) { VersionString = SeeLib.GetVersion(shortName, "", ""), SfdcVersion = "8.2.1 MP13", RVersion = 64015 }

                // earliest
            };
        }
    }
}
