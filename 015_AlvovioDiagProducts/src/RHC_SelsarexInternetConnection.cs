/*
 * Adapts the inherited internet connection report to the product in ForProduct. Both the source
 * and the short name are derived from that value, and a single KB entry with an empty title key is
 * added.
 */
using Alvovio.Diag.Framework;
using System.Collections.Generic;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RHC_SelsarexInternetConnection : RHC_InternetConnection
    {
        public override ObjectName Source { get { return new ObjectName(ForProduct + ".RHC_SelsarexInternetConnection"); } }

        public override string ShortName { get { return ForProduct; } }

        public override List<RptKb> RptKbList
        {
            get
            {
                return new List<RptKb> { NewKb("", 0, "Check Internet Connectivity", 
                                               @"https://support.example/kb/v65845544") };
            }
        }
    }
}
