/*
 * Holds one VSS provider row and binds its four string properties to VSSProvidersTbl columns whose
 * names differ from the properties, for example Name to VSSProviderName_LTH.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class VSSProviders : TableRow<VSSProviders, VSSProvidersTbl>
    {
        #pragma warning disable 0659
        // No Equals operator is needed
        [FieldProperty(typeof(VSSProvidersTbl), VSSProvidersTbl.Fields.VSSProviderName_LTH)]
        public string Name { get; set; }

        [FieldProperty(typeof(VSSProvidersTbl), VSSProvidersTbl.Fields.VSSProviderId_LTH)]
        public string Id { get; set; }

        /// <summary>
        /// Kept as a string to match the Char type declared for this column.
        /// </summary>
        [FieldProperty(typeof(VSSProvidersTbl), VSSProvidersTbl.Fields.VSSProviderType_LTH)]
        public string ProviderType { get; set; }

        [FieldProperty(typeof(VSSProvidersTbl), VSSProvidersTbl.Fields.VSSProviderVersion_LTH)]
        public string Version { get; set; }
    }
}
