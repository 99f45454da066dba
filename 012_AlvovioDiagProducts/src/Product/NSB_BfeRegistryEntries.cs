using static Alvovio.Diag.Framework.SdOs;
using System.Collections.Generic;


namespace Alvovio.Diag.Products.Product {

    /// <summary>
    /// NIS specific BFE Registry Entries
    /// </summary>
    class NSB_BfeRegistryEntries : BaseBfeRegistryEntries {

        /// <summary>
        /// This static cache is separate from the one in NS_BfeRegistryEntries; each class fills
        /// its own on first use and shares it across its instances.
        /// </summary>
        static SortedDictionary<string, List<RegEntry>> dictBFE = null;

        /// <summary>
        /// Constructor for the dictionary model
        /// </summary>
        public NSB_BfeRegistryEntries(OsType inOsType, OsArchitecture inOsArchitecture) : base(inOsType, inOsArchitecture) {

        }

        /// <summary>
        /// Get the BFE dictionary based on the OS types
        /// </summary>
        public SortedDictionary<string, List<RegEntry>> BFERegistryEntries {
            get {
                // Both null and empty trigger a rebuild, so only a non-empty result is kept
                // between calls.
                if (dictBFE == null || dictBFE.Count == 0 ) {
                    dictBFE = GetOsSpecificBfeKeys();                
                }
                return dictBFE;
            }
        }
    }
}
