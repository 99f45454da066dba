/*
 * Holds ProductStatus records in List.
 */
using System.Collections.Generic;

namespace Alvovio.Diag.Reporting
{
    public class ProductStatusList : Alvovio.Diag.Reporting.IJsonList<ProductStatus>
    {
        public List<ProductStatus> List { get; set; }
        /// <summary>
        /// Returns the list's enumerator, throwing NullReferenceException if List is null.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator() { return List.GetEnumerator(); }
    }
}
