/*
 * Shared translated labels for report statuses, held in one ReportStatusLt and kept in the current
 * UI language. The static constructor runs on first use of any member. It creates the labels,
 * subscribes to language changes and translates them once from the report language database.
 * Convert maps a report status to one of the labels.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    public static class ReportStatusLtEx
    {
        private static readonly ReportStatusLt statusLt;

        public static LtString Error { get { return statusLt.Error; } }
        public static LtString Warning { get { return statusLt.Warning; } }
        public static LtString Ok { get { return statusLt.Ok; } }
        public static LtString NoData { get { return statusLt.NoData; } }
        public static LtString Unknown { get { return statusLt.Unknown; } }

        static ReportStatusLtEx()
        {
            statusLt = new ReportStatusLt();
            Help.UiProperties.Current.IsoChanged += IsoChanged;
            // This runs on first access, so App.Current and the UI properties must already exist
            // by then.
            using (var sdb = App.Current.OpenDbLang(TranslationContext.Sdb))
            {
                IsoChanged(Help.UiProperties.Current.Iso, null, sdb);
            }
        }

        public static LtString Convert(SdRptTbl.StatusType status)
        {
            switch (status)
            {
                case SdRptTbl.StatusType.BadFile: return Error;
                case SdRptTbl.StatusType.Good: return Ok;
                case SdRptTbl.StatusType.InvestigateFile: return Warning;
                case SdRptTbl.StatusType.NoFile: return NoData;
                // Any status without its own case maps to Unknown.
                default: return Unknown;
            }
        }

        /// <summary>
        /// Opens the report language database for this call, as the static constructor does.
        /// </summary>
        private static void IsoChanged(string iso)
        {
            using (var sdb = App.Current.OpenDbLang(TranslationContext.Sdb))
            {
                IsoChanged(iso, null, sdb);
            }
        }

        private static void IsoChanged(string iso, DbLang local, DbLang sdb)
        {
            // Only the report database is used; a call without one leaves the labels unchanged.
            if (sdb != null)
            {
                statusLt.SetTranslation(iso, sdb);
            }
        }
    }
}
