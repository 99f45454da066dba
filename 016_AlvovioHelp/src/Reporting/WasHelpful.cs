/*
 * Plain settable feedback record; IsProductsValid starts false and Products null, and nothing here
 * keeps the flag in step with the list.
 */
using System.Collections.Generic;

namespace Alvovio.Help.Reporting
{
    public class WasHelpful : IWasHelpful
    {
        public string Response { get; set; }
        public string Comment { get; set; }
        public string Component { get; set; }
        public bool IsProductsValid { get; set; }
        public List<IProductReporting> Products { get; set; }   
    }
}
