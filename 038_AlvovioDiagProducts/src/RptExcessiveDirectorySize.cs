/*
 * Declares a class with no members, so nothing here takes part in reporting.
 */
using System.Collections.Concurrent;


namespace Alvovio.Diag.Products
{
   using Alvovio.Diag;
   using Alvovio.Diag.Framework;
   using Alvovio.Diag.Tables;
   using Alvovio.Diag.Database;
   using Alvovio.Diag.Database.ProdScan;
   using Alvovio.Diag.Os;


   class RptExcessiveDirectorySize
    {
    }
}
