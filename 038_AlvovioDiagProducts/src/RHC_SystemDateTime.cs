/*
 * Rates how far the system clock is off by reading the stored offset "TimeOffBySeconds" and
 * comparing it, in minutes, with ErrorThreshold and WarningThreshold. Run calls CheckSystemDate,
 * which picks a status and has AddTests emit a status line plus current time, corrected time and
 * time zone lines. GetTestLtid and Kind turn the offset into a text key and a rounded count. The
 * nested Autofix reads the same offset, obtains the system-time privilege, optionally asks the
 * user, and shifts the clock. It then records completion in a static flag and in the database
 * variable "Autofix_RHC_SystemDateTime", which IsCompleted reads. CanFixNow allows the fix only in
 * Warning or Error state.
 */
using System;
using System.Windows.Forms;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using WinApi = Alvovio.Diag.Framework.WinApi;
using AutofixResult = Alvovio.Diag.Reporting.AutofixResult;

namespace Alvovio.Diag.Products
{
    public class RHC_SystemDateTime : ParameterizedReporterWithAutofix
    {
        public class Autofix : IAutofixHandlerImmediate, IAutofixHandler
        {
            /// <summary>
            /// Static, so one successful fix marks every Autofix instance in the process completed.
            /// IsCompleted still returns false if opening the database throws, because the flag is
            /// read inside the using.
            /// </summary>
            public static bool _Completed = false;
            /// <summary>
            /// Both this initializer and the constructor default are true, so the confirmation
            /// dialog appears only when false is passed explicitly.
            /// </summary>
            public bool             _suppressConfirmation = true;

            public           Autofix(bool suppressConfirmation = true)
            {
                _suppressConfirmation = suppressConfirmation;
            }

            public bool IsCompleted
            {
                get
                {
                    try
                    {
                        using (Db db = App.Current.Sdb.OpenDb())
                        {
                            // If the variable is absent, false is used, so a fix recorded in an
                            // earlier run still counts as completed after the static flag resets.
                            return _Completed || DbVar.Get(db, "Autofix_RHC_SystemDateTime", false);
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            /// <summary>
            /// Every path except a successful SetTime returns Error. A zero offset does so without
            /// any message. A user who declines leaves error_msg null.
            /// </summary>
            public AutofixResult Fix(out string error_msg)
            {
                error_msg = null;
                double sectoffby = 0;

                using (Db db = App.Current.Sdb.OpenDb())
                {
                    sectoffby = DbVar.Get(db, "TimeOffBySeconds", 0d);
                }

                bool confirmed = true;

                // Zero means nothing to correct; control falls through to the Error result with no
                // dialog shown.
                if (sectoffby != 0)
                {
                    if (AddTokenPrivilege())
                    {
                        if (_suppressConfirmation == false)
                        {
                            DialogResult res = LtMessageBox.Show("RHC_SystemDateTime_TimeFixConfirmation_LT", "RHC_SystemDateTime_TimeFixConfirmationCaption_LT", MessageBoxButtons.YesNo);
                            if(res == DialogResult.No)
                                confirmed = false;
                        }

                        if (confirmed)
                        {
                            // The new clock value is the current UTC time plus the stored offset;
                            // for example, an offset of 120 moves the clock two minutes forward.
                            if (SetTime(DateTime.UtcNow.AddSeconds(sectoffby)))
                            {
                                _Completed = true;
                                // Persisting the flag lets IsCompleted report completion to later
                                // Autofix instances that open the database.
                                using (Db db = App.Current.Sdb.OpenDb())
                                {
                                    DbVar.Set(db, "Autofix_RHC_SystemDateTime", true, new ObjectName());
                                }
                                LtMessageBox.Show("RHC_SystemDateTime_TimeSet_LT");
                                return new AutofixResult().Succeeded();
                            }
                            error_msg = "Can't set system time";
                            LtMessageBox.Show("RHC_SystemDateTime_TimeSetError_LT");
                        }               
                    }
                    else
                    {
                        error_msg = "Can't set token privilege";

                        string message = LtString.Format("RHC_SystemDateTime_TokenPrivilegeError_LT", "Alvovio Diagnostic Tool");
                        LtMessageBox.Show(message);
                    }
                }

                return new AutofixResult().Error();
            }

            /// <summary>
            /// Any exception from the privilege call is turned into false, so Fix shows its
            /// privilege error instead of throwing.
            /// </summary>
            private bool AddTokenPrivilege()
            {
                try
                {
                    return WinApi.Process.AddTokenPrivilege(WinApi.Process.TokenPrivilege.SE_SYSTEMTIME_NAME);
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// Same pattern: a throwing SetSystemTime counts as a failed set.
            /// </summary>
            private bool SetTime(DateTime utctime)
            {
                try
                {
                    return WinApi.OsApi.SetSystemTime(utctime);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Both thresholds are in minutes, because CheckSystemDate divides the offset in seconds by
        /// 60 before comparing.
        /// </summary>
        public int ErrorThreshold { get; set; }
        public int WarningThreshold { get; set; }
        public override CategoryType Category
        {
            get
            {
                return CategoryType.OsConfiguration;
            }
        }

        protected sealed override string ReportName
        {
            get { return "RHC_SystemDateTime"; }
        }

        public override string Overview
        {
            get
            {
                return "RHC_SystemDateTime_Overview_LT";
            }
        }

        public override string Problem
        {
            get { return String.Empty; }
        }

        public override string AutofixId
        {
            get
            {
                return ForProduct + "|RHC_SystemDateTime";
            }
        }

        public override ObjectName Source
        {
            get
            {
                // A non-empty Name is appended after a dot, for example ForProduct "P" with Name
                // "N" gives "P.N"; an empty Name gives ForProduct alone.
                string prefix = String.IsNullOrEmpty(Name) ? "" : "." + Name; return new ObjectName(this, ForProduct + prefix);
            }
        }

        public override string TitleForReporting
        {
            get { return "Check the system's time"; }
        }

        public RHC_SystemDateTime()
        {
            // Registers a title key for each status this check can produce, plus one for
            // AnyStatus.
            this.RptTitleList.AddRange(new RptTitle[]{
                new RptTitle( SdRptTbl.StatusType.Ok, "RHC_SystemDateTime_TitleOk_LT"),
                new RptTitle( SdRptTbl.StatusType.Warning, "RHC_SystemDateTime_TitleWarning_LT"),
                new RptTitle( SdRptTbl.StatusType.Error, "RHC_SystemDateTime_TitleError_LT"),
                new RptTitle( SdRptTbl.StatusType.NoData, "RHC_SystemDateTime_TitleNoData_LT"),
                new RptTitle( AnyStatus, "RHC_SystemDateTime_Title_LT")
            }
            );
        }

        public override SdCmdTbl.Status Run()
        {
            CheckSystemDate();
            // Returns Success even when the offset could not be read; the NoData outcome is
            // carried only in Status and the tests.
            return SdCmdTbl.Status.Success;
        }

        protected override bool CanFixNow
        {
            get { return Status == SdRptTbl.StatusType.Warning || Status == SdRptTbl.StatusType.Error; }
        }

        public override string Title
        {
            get
            {
                return TitleForStatus;
            }
        }

        private enum TimeKind
        {
            Seconds,
            Minutes,
            Hours,
            Days
        }

        /// <summary>
        /// A missing offset and any exception both end in NoData tests with Status set to NoData.
        /// </summary>
        private void CheckSystemDate()
        {
            try
            {
                double? seconds_off;

                try
                {
                    // A NullReferenceException from the lookup is treated as "no offset stored";
                    // any other exception goes to the outer catch.
                    seconds_off = DbVar.Get<double>(Db, "TimeOffBySeconds");
                }
                catch(NullReferenceException)
                {
                    seconds_off = null;
                }

                // AddTests reads Status, so it has to be set before the calls below.
                Status = SdRptTbl.StatusType.Ok;

                if (seconds_off.HasValue)
                {
                    // Math.Abs makes ahead and behind count alike. For example, -900 seconds is 15
                    // minutes; with ErrorThreshold 10 and WarningThreshold 5 that is Error,
                    // because the error test runs first.
                    if (Math.Abs(seconds_off.Value / 60) >= ErrorThreshold)
                    {
                        AddTests(SdRptTbl.StatusType.Error, seconds_off.Value, seconds_off.Value);
                    }
                    else if (Math.Abs(seconds_off.Value / 60) >= WarningThreshold)
                    {
                        AddTests(SdRptTbl.StatusType.Warning, seconds_off.Value, seconds_off.Value);
                    }
                    else
                    {
                        // For Ok, the wording uses the smaller threshold rather than the real
                        // offset, so thresholds 10 and 5 give 300 seconds, shown as 5 minutes. The
                        // real offset is still passed for the corrected-time line.
                        AddTests(SdRptTbl.StatusType.Ok, Math.Min(ErrorThreshold, WarningThreshold) * 60, seconds_off.Value);
                    }
                }
                else
                {
                    AddTests(SdRptTbl.StatusType.NoData, 0, 0);
                    Status = SdRptTbl.StatusType.NoData;
                }
            }
            catch (Exception)
            {
                AddTests(SdRptTbl.StatusType.NoData, 0, 0);
                Status = SdRptTbl.StatusType.NoData;
            }
        }

        private void AddTests(SdRptTbl.StatusType status, double seconds_off, double actual_seconds_off)
        {
            var dt = DateTime.Now;
            var timezone = DbVar.Get(Db, "Sd.TimeZone", "Unknown_LT");
            var secondsOffset = DbVar.Get(Db, "LocalTimeSecondsOffsetFromUtc", 0L);
            // Formats the UTC offset in hours with an explicit sign. For example, -18000 gives
            // "-5", 19800 gives "+5.5", and 0 gives "+0".
            double hrsOffset = (double)secondsOffset/3600;
            string timeOffset = hrsOffset < 0 ? "" + hrsOffset : "+" + hrsOffset;

            AddTest(new RptTestSingleCol("TimeStatus", status, GetTestLtid(status, seconds_off)));
            AddTest(new RptTestSingleCol("CurrentTime", SdRptTbl.StatusType.Info, LtString.Format("MsftOs_CurrentSystemDateTime_LT", dt.ToString())));

            if (Status != SdRptTbl.StatusType.NoData)
            {
                // The corrected time is local now plus the offset, so a positive offset means the
                // real time is later than the clock.
                AddTest(new RptTestSingleCol("ActualTime", SdRptTbl.StatusType.Info, LtString.Format("MsftOs_ActualDateTime_LT", dt.AddSeconds(actual_seconds_off).ToString())));
            }
            AddTest(new RptTestSingleCol("TimeZone", SdRptTbl.StatusType.Info, LtString.Format("MsftOs_CurrentTimeZone_LT", timezone, timeOffset)));
        }

        /// <summary>
        /// Rounds the offset away from zero to whole seconds, picks a unit with Kind, and rounds
        /// the count to the nearest unit. Plural gets "s" and non-Ok statuses also get a direction.
        /// For example, 90.2 becomes 91, which is Minutes, n = (91 + 30) / 60 = 2, giving
        /// "TimeOffMinsBehind" with 2.
        /// </summary>
        private string GetTestLtid(SdRptTbl.StatusType status, double seconds_off)
        {
            if(seconds_off >= 0)
            {
                seconds_off = Math.Ceiling(seconds_off);
            }
            else
            {
                seconds_off = Math.Floor(seconds_off);
            }

            string  ltid;
            long    n = (long)Math.Round(Math.Abs(seconds_off));

            if (status == SdRptTbl.StatusType.Ok)
            {
                // Kind uses the rounded seconds, not n, so rounding can reach the next unit's
                // size: -3599 stays Minutes with n = 60.
                TimeKind  kind = Kind(seconds_off);
                switch (kind)
                {
                    case TimeKind.Seconds:
                        ltid = "TimeWithinThresholdSec";
                        break;

                    case TimeKind.Minutes:
                        ltid = "TimeWithinThresholdMin";
                        n = (n + 30) / 60;
                        break;

                    case TimeKind.Hours:
                        ltid = "TimeWithinThresholdHour";
                        n = (n + 30 * 60) / 3600;
                        break;

                    default:
                        ltid = "TimeWithinThresholdDay";
                        n = (n + 12 * 3600) / 86400;
                        break;
                }

                // Zero also takes the plural, so an offset of 0 gives "TimeWithinThresholdSecs".
                if (n != 1)
                {
                    ltid += "s";
                }
            }
            else if (status == SdRptTbl.StatusType.NoData)
            {
                // n is 0 here, since the NoData callers pass an offset of 0.
                ltid = "CannotDetermineTime";
            }
            else
            {
                switch (Kind(seconds_off))
                {
                    case TimeKind.Seconds:
                        ltid = "TimeOffSec";
                        break;

                    case TimeKind.Minutes:
                        n = (n + 30) / 60;
                        ltid = "TimeOffMin";
                        break;

                    case TimeKind.Hours:
                        n = (n + 30 * 60) / 3600;
                        ltid = "TimeOffHour";
                        break;

                    default:
                        n = (n + 12 * 3600) / 86400;
                        ltid = "TimeOffDay";
                        break;
                }

                if (n != 1)
                {
                    ltid += "s";
                }

                // A negative offset means the real time is earlier than the clock, so the clock is
                // ahead.
                if (seconds_off < 0)
                {
                    ltid += "Ahead";
                }
                else
                {
                    ltid += "Behind";
                }
            }

            return BuildLT(ltid, n);
        }

        /// <summary>
        /// Boundaries are exclusive upward: 59.9 is Seconds, 60 is Minutes, 3600 is Hours, 86400 is
        /// Days.
        /// </summary>
        private RHC_SystemDateTime.TimeKind Kind(double seconds)
        {
            seconds = Math.Abs(seconds);
            if (seconds < 60)
            {
                return TimeKind.Seconds;
            }

            if (seconds < 3600)
            {
                return TimeKind.Minutes;
            }

            if (seconds < 24 * 3600)
            {
                return TimeKind.Hours;
            }

            return TimeKind.Days;
        }
    }
}
