/*
 * Base for tests that compare endpoint client registry DWORDs under one fixed HKLM root with
 * expected values. The constructor walks the subclass's EpSettingsList, and CheckSetting looks up
 * each key and value and adds one report row per setting. Any mismatch marks the whole test
 * Incorrect with ResultError; the test is Correct with ResultOk only if no setting failed.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    // Common functionality for comparing results to EP settings.
    abstract class EpSettings : TestResultEx
    {
        /// <summary>
        /// Ends with a backslash, so each setting's Path is appended without a leading one.
        /// </summary>
        private const string _SepRegStart = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\AV\";
        private MalwareBestPractice _Report;
        private TestsSingleCol _Tests = new TestsSingleCol(TestsSingleCol.OptionTypes.AddMergeRow);
        protected abstract List<EpSetting> EpSettingsList { get; }
        protected abstract string ResultOk { get; }
        protected abstract string ResultError { get; }

        public override string ShortName { get { return "EPClient"; } }
        public override String Id { get { return this.GetType().Name; } }


        public EpSettings(MalwareBestPractice report)
        {
            _Report = report;
            Tests = _Tests;

            // EpSettingsList is an abstract member read from this base constructor, so overrides
            // run before the subclass's constructor body and cannot use state it sets. _Report
            // must be assigned above because CheckSetting reads its Db.
            foreach (EpSetting setting in EpSettingsList)
            {
                CheckSetting(setting, SystemView.Current);
            }

            if (Status != SdRptTbl.StatusType.Incorrect_LT)
            {
                Status = SdRptTbl.StatusType.Correct_LT;
                Result = ResultOk;
            }
        }

        #region Helper Functions
        void CheckSetting(EpSetting setting, SystemView view)
        {
            string testText;
            StRegValue regValue = null;
            // Defaults to Incorrect, so a missing key, a missing value, a read error or a
            // different DWORD all count as failures; only an exact DWORD match sets Correct.
            SdRptTbl.StatusType regValueState = SdRptTbl.StatusType.Incorrect_LT;
            String fullPath = _SepRegStart + setting.Path;

            StRegKey regKey = StRegKey.LookupByPath(_Report.Db, fullPath, view);
            if (StRegKey.IsPresent(regKey))
            {
                regValue = StRegValue.LookupByPath(_Report.Db, fullPath, setting.ValueName, view);
                if (regValue.IsPresent())
                {
                    if (regValue.DwordValue == setting.Dword)
                    {
                        regValueState = SdRptTbl.StatusType.Correct_LT;
                    }
                    testText = LtString.Format("RegValueIs_LT", regValue.Name, regValue.Value);
                }
                else if (regValue != null && regValue.IsErrorNotPresent())
                {
                    testText = LtString.Format("RegValueNotPresent_LT", regValue.Name);
                }
                else if (regValue != null && regValue.Error != WinError.NoError)
                {
                    testText = LtString.Format("RegValueWinError_LT", regValue.Error.ToString(), regValue.Name);
                }
                else
                {
                    testText = LtString.Format("RegValueNotPresent_LT", setting.ValueName);
                }

            }
            else
            {
                testText = LtString.Format("RegValueNotPresent_LT", setting.ValueName);
            }

            if (regValueState != SdRptTbl.StatusType.Correct_LT)
            {
                Status = SdRptTbl.StatusType.Incorrect_LT;
                Result = ResultError;
            }

            var fixText = (regValueState == SdRptTbl.StatusType.Correct_LT) ? setting.OkStr : setting.ErrorStr;
            // The row carries the OK or error suggestion text, the observed value text and the
            // full path of the value.
            _Tests.AddTest(regValueState, fixText, testText, _SepRegStart + setting.Path + "\\" + setting.ValueName);
        }
        #endregion
    }
}
