using Alvovio.Diag.Framework.SReporter;

namespace Alvovio.Diag.Products.Report
{
    /// <summary> Reports on System Date and Time status.
    /// </summary>
    public class  RptEnforceSystemDateTime : RHC_SystemDateTime
    {
        /// <summary>
        /// The short name equals ForProduct, so the name below is ForProduct followed by the class
        /// name.
        /// </summary>
        public override string ShortName { get { return ForProduct; } }

        public RptEnforceSystemDateTime()
        {
            Name = ForProduct + GetType().Name;
            // Both thresholds go to the base date and time check. Errors need 8, warnings need 2.
            ErrorThreshold = 8;
            WarningThreshold = 2;
        }

    }
}
