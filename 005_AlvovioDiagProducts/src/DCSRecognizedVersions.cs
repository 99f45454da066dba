/*
 * Supplies the fixed catalogue of DCS server builds that the product scan recognizes, each tagged
 * with a support status and an Sfdc version label. DCSServer hands this catalogue to its base
 * class through its RecognizedVersions override, which reads DCSServerVersions. Every entry is a
 * private DCSServerProdVersion whose constructor stamps the same product identity, so each list
 * entry only sets its per-build fields. The list is rebuilt on every read, so callers share no
 * state and cannot change what later reads return.
 */
using System.Collections.Generic;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Static and internal, so it holds no state of its own and is reachable only from inside this
    /// assembly, where DCSServer is its reader.
    /// </summary>
    internal static class DCSRecognizedVersions
    {
        public static List<SdProdVersion> DCSServerVersions
        {
            // A new list and 36 new version objects are allocated on each get. Because of this, a
            // caller that adds, removes or edits entries affects only its own copy, at the price
            // of rebuilding the catalogue every time the property is read.
            get { return new List<SdProdVersion>
                {
                    new DCSServerProdVersion
                    {
                        // VersionString is the four-part build string that is matched against the
                        // installed version. DCSServer.SetRosettaIDs compares Version by exact
                        // string equality against the seven 6.x strings here, so if one of these
                        // strings changes without the matching branch there, RVersion is not set
                        // for that build. The 6.x builds each carry their own Sfdc label, while
                        // every 5.2 build carries "6.0". To add a build, add another block that
                        // sets these four fields.
                        VersionString	= "6.7.0.859",
                        Status			= SdProdVersionTbl.VersionStatus.Current,
                        SfdcVersion		="6.7",
                        HasSfdcEntry	= true
                    },
                    new DCSServerProdVersion
                    {
                        VersionString	= "6.6.0.772",
                        Status			= SdProdVersionTbl.VersionStatus.OutOfSupport,
                        SfdcVersion     ="6.6 MP1",
                        HasSfdcEntry    = true
                    },
                    new DCSServerProdVersion
                    {
                        VersionString	= "6.6.0.605",
                        Status			= SdProdVersionTbl.VersionStatus.OutOfSupport,
                        SfdcVersion     ="6.6",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                     {
                         VersionString	= "6.5.0.470",
                         Status			= SdProdVersionTbl.VersionStatus.OutOfSupport,
                         SfdcVersion     ="6.5 MP1",
                         HasSfdcEntry    = true
                    },
                    new DCSServerProdVersion
                    {
                        VersionString   = "6.5.0.386",
						Status          = SdProdVersionTbl.VersionStatus.OutOfSupport,
                        SfdcVersion     ="6.5",
                        HasSfdcEntry    = true
                    },
                    new DCSServerProdVersion
                    {
						VersionString   = "6.0.0.604",
						Status          = SdProdVersionTbl.VersionStatus.OutOfSupport,
                        SfdcVersion     ="6.0 MP1",
                        HasSfdcEntry    = true
                    },
                    new DCSServerProdVersion
                    {
						VersionString   = "6.0.0.380",
						Status          = SdProdVersionTbl.VersionStatus.OutOfSupport,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },

                    new DCSServerProdVersion
                    {
						VersionString   = "5.2.9.905",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.9.841",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.9.739",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.9.670",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.9.568",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.9.376",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.8.337",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.8.264",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.8.186",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.8.172",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.8.164",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.7.189",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.7.175",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.7.184",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.6.173",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.6.141",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.6.137",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.6.121",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.5.159",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.4.294",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.4.311",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.4.266",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                    new DCSServerProdVersion
                    {
						VersionString   = "5.2.3.109",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                    new DCSServerProdVersion
                    {
						VersionString   = "5.2.3.64",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                    new DCSServerProdVersion
                    {
						VersionString   = "5.2.0.563",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.0.537",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.0.519",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.0.510",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    },
                     new DCSServerProdVersion
                    {
						VersionString   = "5.2.0.493",
						Status          = SdProdVersionTbl.VersionStatus.Deprecated,
                        SfdcVersion     ="6.0",
                        HasSfdcEntry    = true
                    }
};
            }
        }
        /// <summary>
        /// Private nested subclass that exists so that the three identity fields are assigned in
        /// one place instead of in every list entry.
        /// </summary>
        private class DCSServerProdVersion : SdProdVersion
        {
            /// <summary>
            /// The constructor runs before the object-initializer assignments in the list. An entry
            /// could therefore override ShortName, Name or SfdcProduct, but none of the entries
            /// does.
            /// </summary>
            public DCSServerProdVersion()
            {
                // Holds the same text as DCSServer.ProductShortName, but it is written out as its
                // own literal instead of referencing that constant.
                ShortName = "DCSServer";
                // Takes DCSServer.ProductName, so the catalogue entries carry the same product
                // name that DCSServer reports through its Name property.
                Name = DCSServer.ProductName;
                // The SfdcProduct value comes from DCSServer.SfdcName, which is the same constant
                // DCSServer uses as its own Sfdc product name.
                SfdcProduct = DCSServer.SfdcName;
            }
        }
    }
}
