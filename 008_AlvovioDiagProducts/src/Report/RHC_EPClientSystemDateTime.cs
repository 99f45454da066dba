using System.Collections.Generic;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;

namespace Alvovio.Diag.Products.Report
{
    /// <summary>
    /// Class used to validate the system date and time
    /// </summary>
    public class RHC_EPClientSystemDateTime : RHC_SystemDateTime
    {
        
        /// <summary>
        /// Gets cmdline report name portion.
        /// </summary>
        public override string ShortName
        {
            get { return ForProduct; }
        }
        /// <summary>
        /// Gets the title to display in the Manage Report section.
        /// </summary>
        public override string TitleForReporting
        {
            get { return "Is the system clock correct for Endpoint Protection Client?"; }
        }
        /// <summary>
        /// Gets Source,Report
        /// </summary>
        public override ObjectName Source
        {
            // Must match the name set in the constructor, since both are built from ForProduct
            // plus the same suffix.
            get { return new ObjectName(ForProduct + ".RHC_EPClientSystemDateTime"); }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public RHC_EPClientSystemDateTime()
        {
            Name = ForProduct + ".RHC_EPClientSystemDateTime";
            // Thresholds for how far off the clock may be before warning or error; units and how
            // they are compared are set by the base class.
            ErrorThreshold = 8;
            WarningThreshold = 2;
        }
        /// <summary>
        /// Implemented abstract property from base, return KB information.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                List<RptKb> kblist = new List<RptKb>();
                kblist.Add(NewKb("", 0, "Check System date time", "https://support.vendor.example/sp/en/us/home/current/solutions/v80973375_EndUserProfile_en_us"));
                return kblist;
            }
        }
    }
}
