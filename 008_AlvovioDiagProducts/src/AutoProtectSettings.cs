/*
 * Declares five registry values that the real-time scan settings must hold and hands them to the
 * EpSettings base, which checks each one while the object is being constructed. The base reports
 * the ResultOk key only when all five match and the ResultError key otherwise, with one report row
 * per entry in list order.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    class AutoProtectSettings : EpSettings
    {
        #region RequiredOverrides
        protected override String ResultOk { get { return "EpApSettingsOk_LT"; } }

        protected override String ResultError { get { return "EpApSettingsError_LT"; } }

        /// <summary>
        /// Builds a new list on every read; the base class reads it from its own constructor, so it
        /// must depend only on literals and never on fields set in this class's constructor.
        /// </summary>
        protected override List<EpSetting> EpSettingsList
        {
            get
            {
                List<EpSetting> ret = new List<EpSetting>();
                ret.Add(new EpSetting()
                {
                    Path = @"Storages\Filesystem\RealTimeScan",
                    ValueName = "ScanNotifyTerminateProcess",
                    Dword = 1,
                    ErrorStr = "ApTerminateProcessError_LT",
                    OkStr = "ApTerminateProcessOk_LT"
                });
                ret.Add(new EpSetting()
                {
                    Path = @"Storages\Filesystem\RealTimeScan",
                    ValueName = "ScanNotifyStopService",
                    Dword = 1,
                    ErrorStr = "ApStopServiceError_LT",
                    OkStr = "ApStopServiceOk_LT"
                });
                ret.Add(new EpSetting()
                {
                    Path = @"Storages\Filesystem\RealTimeScan\Expanded",
                    ValueName = "FirstAction",
                    Dword = 1,
                    ErrorStr = "ApSecurityRiskFirstError_LT",
                    OkStr = "ApSecurityRiskFirstOk_LT"
                });
                // Unlike the other four entries, this one passes only when the stored DWORD equals
                // 3.
                ret.Add(new EpSetting()
                {
                    Path = @"Storages\Filesystem\RealTimeScan\Expanded",
                    ValueName = "SecondAction",
                    Dword = 3,
                    ErrorStr = "ApSecurityRiskSecondError_LT",
                    OkStr = "ApSecurityRiskSecondOk_LT"
                });
                ret.Add(new EpSetting()
                {
                    Path = @"Storages\Filesystem\RealTimeScan",
                    ValueName = "Networks",
                    Dword = 1,
                    ErrorStr = "ApNetworksScanError_LT",
                    OkStr = "ApNetworksScanOk_LT"
                });

                return ret;
            }
        }
        #endregion

        /// <summary>
        /// The body is empty because every check runs inside the base constructor.
        /// </summary>
        public AutoProtectSettings(MalwareBestPractice report)
            : base(report)
        {
        }
    }
}
