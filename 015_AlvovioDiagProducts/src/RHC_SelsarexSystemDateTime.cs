/*
 * Adapts the inherited system date and time report to the product in ForProduct. The name and
 * source are derived from that value, and the report gets fixed thresholds and a single KB entry.
 */
using Alvovio.Diag.Framework;
using System.Collections.Generic;
namespace Alvovio.Diag.Products
{
    public class RHC_SelsarexSystemDateTime : RHC_SystemDateTime
    {
        public override string ShortName { get { return ForProduct; } }

        public override ObjectName Source { get { return new ObjectName(ForProduct + ".RHC_SelsarexSystemDateTime"); } }

        public RHC_SelsarexSystemDateTime()
        {
            Name = ForProduct + ".RHC_SelsarexSystemDateTime";
            // Error threshold 8 is larger than warning threshold 2.
            ErrorThreshold = 8;
            WarningThreshold = 2;
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                return new List<RptKb> { NewKb("", 0, "Check System date time", 
                                               @"https://support.example/kb/v80973375") };
            }
        }
    }
}
