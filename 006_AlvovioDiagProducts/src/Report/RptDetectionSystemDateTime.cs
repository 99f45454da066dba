/*
 * Checks the system date and time for this product, named after ForProduct, with error threshold 8
 * and warning threshold 2.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products.Report {
    public class RptDetectionSystemDateTime : RHC_SystemDateTime {
        public override string ShortName { get { return ForProduct; } }

        public RptDetectionSystemDateTime() {
            Name = ForProduct + GetType().Name;
            ErrorThreshold = 8;
            WarningThreshold = 2;
        }
    }
}
