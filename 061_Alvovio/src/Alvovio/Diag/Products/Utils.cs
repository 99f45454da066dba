using System;
using System.Collections.Generic;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The product versions this plug-in recognizes, each tagged with the product's short name and
    /// name. No release of this product is named anywhere in the code, so the list is empty and
    /// every version found is one the tool does not recognize.
    /// </summary>
    class Utils
    {
        public static List<SdProdVersion> GetRecognizedVersions(String ShortName, String Name)
        {
            return new List<SdProdVersion>();
        }
    }
}
