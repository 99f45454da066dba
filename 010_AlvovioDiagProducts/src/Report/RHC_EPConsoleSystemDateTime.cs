/*
 * Console-specific variant of the system date/time health check. It sets its own name, title,
 * source, thresholds and knowledge-base entry, and everything else it does comes from
 * RHC_SystemDateTime.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products.Report
{
    public class RHC_EPConsoleSystemDateTime : RHC_SystemDateTime
    {
        public override string ShortName
        {
            get { return this.ForProduct; }
        }

        public override string TitleForReporting
        {
            get { return "Is the system clock correct for Endpoint Protection Console?"; }
        }

        public override ObjectName Source
        {
            get { return new ObjectName(this.ForProduct + ".RHC_EPConsoleSystemDateTime"); }
        }

        public RHC_EPConsoleSystemDateTime()
        {
            // Name, Source and ShortName are all derived from ForProduct, so they change together.
            Name = this.ForProduct + ".RHC_EPConsoleSystemDateTime";
            // These thresholds override whatever the base constructor set, because the base
            // constructor runs before this body.
            ErrorThreshold = 8;
            WarningThreshold = 2;
        }

        #region KB List

        public override List<RptKb> RptKbList
        {
            get
            {
                return new List<RptKb>
                {
                    NewKb("", 0,
                          "Check System date time", "https://support.example/solutions/system-date-time")
                };
            }
        }

        #endregion
    }
}
