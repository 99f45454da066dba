/*
 * Name constants for the BESR product. SSRProduct uses the long name to find the service and the
 * short name to key its product variables.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Products
{
    class BESRProduct
    {
        public const string ProductNameLong = "Backup Exec System Recovery";
        public const string ProductName = "SSR_LT";
        public const string ProductShortName = "BESR";      //BESR=Backup Exec System Recovery.

 
    }
}
