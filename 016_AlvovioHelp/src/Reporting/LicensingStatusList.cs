/*
 * Holds licensing records in List.
 */
using System.Collections.Generic;

namespace Alvovio.Help.Reporting
{
    public class LicensingStatusList : Alvovio.Diag.Reporting.IJsonList<LicensingStatus>
    {
        public List<LicensingStatus> List { get; set; }
        /// <summary>
        /// Hands back the list's own enumerator, so foreach over this object yields items typed as
        /// object; it throws NullReferenceException while List is null.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator() { return List.GetEnumerator(); }
    }
}
