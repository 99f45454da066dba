/*
 * Feedback record with a response, comment, component and products; IsProductsValid is a separate
 * flag that nothing here ties to the list.
 */
using System.Collections.Generic;

namespace Alvovio.Help.Reporting
{
    public interface IWasHelpful
    {
        string Response { get; set; }
        string Comment { get; set; }
        string Component { get; set; }
        bool IsProductsValid { get; set; }
        List<IProductReporting> Products { get; set; }   
    }
}
