/*
 * Describes one license for display, turning its start and expiry dates into short date strings
 * and status flags, and its quantity list into one multi-line string.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    class SlfLicenseInfo
    {
        public string LicenseName { get; set; }
        public string SerialNumber { get; set; }
        public string QuantityStr {
            get { 
                // A null list is treated as empty, so the result is whatever ToDelimitedList
                // returns for no items.
                return (Quantities ?? new System.Collections.Generic.List<LtString>()).ConvertAll<string>(
                    (ltstr) => ltstr.Text).ToDelimitedList("\r\n"); }
        }
        [Localize] public List<LtString> Quantities { get; set; }

        public DateTime? StartDate { get; set; }
        public string StartDateStr { get { return FormatDate(StartDate); } }
        public SdRptTbl.StatusType StartDateStatus {
            // Compared with the current time, not the date, so a start later today already counts
            // as Error.
            get { return StartDate != null && StartDate.Value > DateTime.Now ? SdRptTbl.StatusType.Error : SdRptTbl.StatusType.Na; }
        }

        public DateTime? ExpDate { get; set; }
        public string ExpDateStr { get { return FormatDate(ExpDate); } }
        public SdRptTbl.StatusType ExpDateStatus {
            get { 
                if (ExpDate != null && ExpDate != DateTime.MinValue)
                {
                    // The cast truncates toward zero: 5.5 days left gives 5 and Error, and 45 days
                    // gives Na. A date half a day in the past gives 0, so it shows Error rather
                    // than Warn until a full day has passed.
                    int days = (int)(ExpDate.Value-DateTime.Today).TotalDays;
                    if (days < 0)
                        return SdRptTbl.StatusType.Warn;
                    if (days < 30)
                        return SdRptTbl.StatusType.Error;
                }
                return SdRptTbl.StatusType.Na; }
        }

        string FormatDate(DateTime? d) 
        { 
            // Null and MinValue both format as an empty string, and any time of day is dropped.
            return d.HasValue && d.Value != DateTime.MinValue ? d.Value.Date.ToShortDateString() : "";
        }
    }
}
