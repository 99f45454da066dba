/*
 * Row class for EpSchedScanTbl holding one scheduled scan's settings and state. The properties are
 * bound to columns by FieldProperty attributes, and apart from the client OS and scan number, all
 * values are kept as strings. Unlike the other row classes, no RowId property is declared here.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class EpSchedScan : TableRow<EpSchedScan, EpSchedScanTbl>
    {
        [FieldProperty(typeof(EpSchedScanTbl), EpSchedScanTbl.Fields.ScanName_LTH)]
        public String ScanName { get; set; }

        /// <summary>
        /// Enum property bound to a single column, not the two-column pattern used by
        /// EPClientManager.
        /// </summary>
        [FieldProperty(typeof(EpSchedScanTbl), EpSchedScanTbl.Fields.EPClientOSint_LTH)]
        public EpSchedScanTbl.EP_OS EPClientOSint { get; set; }

        /// <summary>
        /// Separate string column; nothing in this class keeps it consistent with EPClientOSint.
        /// </summary>
        [FieldProperty(typeof(EpSchedScanTbl), EpSchedScanTbl.Fields.EPClientOS_LTH)]
        public String EPClientOS { get; set; }

        /// <summary>
        /// The only plain integer column in this row.
        /// </summary>
        [FieldProperty(typeof(EpSchedScanTbl), EpSchedScanTbl.Fields.ScanNumber_LTH)]
        public Int32 ScanNumber { get; set; }

        [FieldProperty(typeof(EpSchedScanTbl), EpSchedScanTbl.Fields.ScanType_LTH)]
        public String ScanType { get; set; }

        [FieldProperty(typeof(EpSchedScanTbl), EpSchedScanTbl.Fields.ScanState_LTH)]
        public String ScanState { get; set; }

        [FieldProperty(typeof(EpSchedScanTbl), EpSchedScanTbl.Fields.ScanFrequency_LTH)]
        public String ScanFrequency { get; set; }

        [FieldProperty(typeof(EpSchedScanTbl), EpSchedScanTbl.Fields.ScanStatus_LTH)]
        public String ScanStatus { get; set; }

        [FieldProperty(typeof(EpSchedScanTbl), EpSchedScanTbl.Fields.ScanningInfo_LTH)]
        public String ScanningInfo { get; set; }

        [FieldProperty(typeof(EpSchedScanTbl), EpSchedScanTbl.Fields.MissedEvents_LTH)]
        public String MissedEvents { get; set; }

        [FieldProperty(typeof(EpSchedScanTbl), EpSchedScanTbl.Fields.ScanFiles_LTH)]
        public String ScanFiles { get; set; }

        [FieldProperty(typeof(EpSchedScanTbl), EpSchedScanTbl.Fields.ScanDirs_LTH)]
        public String ScanDirs { get; set; }

        /// <summary>
        /// Leaves every property at its default: strings null, ScanNumber 0, and EPClientOSint at
        /// the enum's zero value.
        /// </summary>
        public EpSchedScan()
        {
        }
    }
}
