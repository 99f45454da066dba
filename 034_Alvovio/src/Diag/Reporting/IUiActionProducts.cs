using System.Collections.Generic;

namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// action also has products. maybe
    /// </summary>
    public interface IUiActionProducts : IUiAction
    {
        /// <summary>
        /// A list, because one action may concern several products.
        /// </summary>
        List<ProductShortName> Products { get; set; }
    }
}
