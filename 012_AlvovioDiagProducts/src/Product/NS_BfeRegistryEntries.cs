using static Alvovio.Diag.Framework.SdOs;
using System.Collections.Generic;

namespace Alvovio.Diag.Products.Product {

    /// <summary>
    /// NIS specific BFE Registry Entries
    /// </summary>
    class NS_BfeRegistryEntries : BaseBfeRegistryEntries {

        /// <summary>
        /// The cache is static, so every instance of this class shares one dictionary regardless of
        /// the OS type and architecture passed to its constructor.
        /// </summary>
        static SortedDictionary<string, List<RegEntry>> dictBFE = null;

        /// <summary>
        /// Constructor for the dictionary model
        /// </summary>
        public NS_BfeRegistryEntries(OsType inOsType, OsArchitecture inOsArchitecture) : base(inOsType, inOsArchitecture) {

        }

        /// <summary>
        /// Get the BFE dictionary based on the OS types
        /// </summary>
        public SortedDictionary<string, List<RegEntry>> BFERegistryEntries {
            get {
                // An empty dictionary counts as not yet built, so an empty result from
                // GetOsSpecificBfeKeys is retried on every read rather than cached.
                if (dictBFE == null || dictBFE.Count == 0) {
                    dictBFE = GetOsSpecificBfeKeys();
                }
                return dictBFE;
            }
        }
    }
}
