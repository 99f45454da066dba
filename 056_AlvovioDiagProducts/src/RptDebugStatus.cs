/*
 * Abstract base for a report that checks how a monitored component's debug logging is set up and
 * adds one row per finding to a single-column test list. RegistryConfiguration and DebugLogPresent
 * read values through the reporter's script items and database. DebugLogPresent also caches the
 * log file record that DebugLogModifiedRecently, DebugLogUsingFreeSpace and
 * DebugLogTotalRunningTime read, so it must run first and find its item; otherwise those methods
 * read a null field. UpdateTests then folds the rows into Tests and picks a Result text from
 * Status.
 */
using System;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

using SqlBool = Alvovio.Diag.Framework.SqlWhere.Operator;

namespace Alvovio.Diag.Products {
    /// <summary>Debug module info</summary>
    public abstract class RptDebugStatus : TestResultEx {
        #region constructor/destructor
        /// <summary>Constructor</summary>
        /// <param name="reporter">Reporter (typically script) that uses us</param>
        /// <param name="loggingName">Name of thing we monitor such as Client, or Sep Central</param>
        public RptDebugStatus(Reporter reporter, string loggingName) 
            : base() {
            _Reporter = reporter;
            _LoggingName = loggingName;
        }

        #endregion

        #region public functions

        /// <summary>
        /// Reports Ok when the stored registry value is empty and Warning, quoting the value, when
        /// it is not. A missing item or any exception falls through to one Info row.
        /// </summary>
        public SdRptTbl.StatusType RegistryConfiguration(string regValueItemName, string disabledTrueString) {
            ScriptItem thisItem;
            ScRegValue thisRegValue = new ScRegValue();
            string regValueTxt = string.Empty;

            try {
                if (_Reporter.ScriptItemList.TryGetValue(regValueItemName, out thisItem)) {
                    thisRegValue = thisItem as ScRegValue;
                    StRegValue thisStRegValue = StRegValue.Lookup(_Reporter.Db, thisRegValue.Uid);
                    regValueTxt = thisStRegValue.Value;
                    if (regValueTxt.Equals(string.Empty)) {
                        _Tests.AddTest(SdRptTbl.StatusType.Ok, LtString.Format("RHC_DebugStatus_RegistryConfiguration_Ok_LT", thisRegValue.Value), TextCell.WrapType.NoWrap);
                        return SdRptTbl.StatusType.Ok;
                    } else {
                        _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RHC_DebugStatus_RegistryConfiguration_Warning_LT", regValueTxt, thisRegValue.Value), TextCell.WrapType.NoWrap);
                        return SdRptTbl.StatusType.Warning;
                    }
                }
            } catch (Exception ex) {
            }

            // When the item was not found, thisRegValue is still the new ScRegValue created above,
            // so its Value is what fills the message.
            _Tests.AddTest(SdRptTbl.StatusType.Info, LtString.Format("RHC_DebugStatus_RegistryConfiguration_NoData_LT", thisRegValue.Value), TextCell.WrapType.NoWrap);
            return SdRptTbl.StatusType.Info;
        }

        /// <summary>Determine if debug log is present.</summary>
        /// <returns>True if debug.log is present; false otherwise</returns>
        public bool DebugLogPresent(string fileInfoItemName) {            
            // Present and absent both add a Highlight row. A missing item or an exception returns
            // false with no row added. debugLogPath only fills the message; presence is judged
            // from the file record.
            try {
                ScriptItem thisItem;
                if (_Reporter.ScriptItemList.TryGetValue(fileInfoItemName, out thisItem)) {
                    ScFile thisScFile = thisItem as ScFile;
                    logFileInfo = FileInfo.Lookup(_Reporter.Db, thisScFile.FileUID);
                    //find dir that debug.log should be in
                    string debugLogPath = FsRegMap.GetPath(_Reporter.Db, "EPClient.Folder.LogDir");
                    if (FsObject.IsPresent(logFileInfo)) {
                        _Tests.AddTest(SdRptTbl.StatusType.Highlight, LtString.Format("RHC_DebugStatus_DebugLogPresent_True_LT", _LoggingName, debugLogPath), TextCell.WrapType.NoWrap);
                        return true;
                    } else {
                        _Tests.AddTest(SdRptTbl.StatusType.Highlight, LtString.Format("RHC_DebugStatus_DebugLogPresent_False_LT", _LoggingName, debugLogPath), TextCell.WrapType.NoWrap);
                        return false;
                    }
                }
            } catch (Exception ex) {
            }

            return false;
        }

        /// <summary>Determine if debug log was modified recently.</summary>
        /// <returns>True if debug.log was modified recently; false otherwise</returns>
        public bool DebugLogModifiedRecently() {
            int minutesSinceModified;

            // The int cast truncates, so 59.9 minutes gives 59 and counts as recent, while 60.2
            // gives 60 and does not. A modification time later than now gives a negative count,
            // which also counts as recent.
            TimeSpan ts = ( DateTime.Now - logFileInfo.TimeModified );
            minutesSinceModified = (int)ts.TotalMinutes;

            if (minutesSinceModified < 60) {
                _Tests.AddTest(SdRptTbl.StatusType.Highlight, LtString.Format("RHC_DebugStatus_DebugLogModifiedRecently_True_LT", _LoggingName, minutesSinceModified.ToString()), TextCell.WrapType.NoWrap);
                return true;
            } else {
                _Tests.AddTest(SdRptTbl.StatusType.Highlight, LtString.Format("RHC_DebugStatus_DebugLogModifiedRecently_False_LT", _LoggingName, logFileInfo.TimeModified.ToString()), TextCell.WrapType.NoWrap);
                return false;
            }
        }

        public bool DebugLogUsingFreeSpace() {

            Memory thisMemory = DbVarClass<Memory>.Lookup(_Reporter.Db, App.Current.ExecutionDir);

            // Ratio of log size to log size plus the available physical memory from the Memory
            // lookup. For example, a 300 MB log with 200 MB available gives 0.6, which is Error;
            // 100 MB with 300 MB gives 0.25, which is Warning. Both return true. If both are zero
            // the result is NaN, which fails both tests and lands on Ok.
            double thisPercent = ( (double)logFileInfo.Size / (double)(logFileInfo.Size + thisMemory.AvailPhys) );

            if (thisPercent > 0.50) {
                _Tests.AddTest(SdRptTbl.StatusType.Error, LtString.Format("RHC_DebugStatus_DebugLogUsingFreeSpace_True_LT", _LoggingName, SdConvert.FormatSize((long)logFileInfo.Size), "50", SdConvert.FormatSize((long)thisMemory.AvailPhys )), TextCell.WrapType.NoWrap);
                return true;
            } else if (thisPercent > 0.20) {
                _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RHC_DebugStatus_DebugLogUsingFreeSpace_True_LT", _LoggingName, SdConvert.FormatSize((long)logFileInfo.Size), "20", SdConvert.FormatSize((long)thisMemory.AvailPhys)), TextCell.WrapType.NoWrap);
                return true;
            } else {
                _Tests.AddTest(SdRptTbl.StatusType.Ok, LtString.Format("RHC_DebugStatus_DebugLogUsingFreeSpace_False_LT", _LoggingName, SdConvert.FormatSize((long)logFileInfo.Size), "20", SdConvert.FormatSize((long)thisMemory.AvailPhys)), TextCell.WrapType.NoWrap);
                return false;
            }
        }

        public void DebugLogTotalRunningTime() {
            int daysSinceModified;

            // Measures the span from creation to last modification, not to now. Days counts whole
            // days, so 7 days 23 hours gives 7, stays Ok, and 31 days is Error.
            TimeSpan ts = ( logFileInfo.TimeModified - logFileInfo.TimeCreated );
            daysSinceModified = ts.Days;

            if (daysSinceModified > 30) {
                _Tests.AddTest(SdRptTbl.StatusType.Error, LtString.Format("RHC_DebugStatus_DebugLogTotalRunningTime_LT", _LoggingName, daysSinceModified.ToString()), TextCell.WrapType.NoWrap);
            } else if (daysSinceModified > 7) {
                _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RHC_DebugStatus_DebugLogTotalRunningTime_LT", _LoggingName, daysSinceModified.ToString()), TextCell.WrapType.NoWrap);
            } else {
                _Tests.AddTest(SdRptTbl.StatusType.Ok, LtString.Format("RHC_DebugStatus_DebugLogTotalRunningTime_LT", _LoggingName, daysSinceModified.ToString()), TextCell.WrapType.NoWrap);
            }
        }

        #endregion  // public functions

        #region protected functions

        #region private variables

        private Reporter _Reporter;
        private string _LoggingName;
        /// <summary>
        /// Set only by DebugLogPresent and read by the three later log checks.
        /// </summary>
        private IFileInfo logFileInfo;

        #endregion  // private variables

        /// <summary>Set debug status test result</summary>
        protected void UpdateTests() {
            // Result is set only for Ok, Warning and Error; any other Status leaves Result
            // unchanged.
            Tests = _Tests.UpdateStatus();
            if (Status == SdRptTbl.StatusType.Ok)
                Result = LtString.Format("RHC_DebugStatus_Ok_LT", _LoggingName);
            else if (Status == SdRptTbl.StatusType.Warning)
                Result = LtString.Format("RHC_DebugStatus_Warning_LT", _LoggingName);
            else if (Status == SdRptTbl.StatusType.Error)
                Result = LtString.Format("RHC_DebugStatus_Error_LT", _LoggingName);
        }

        #endregion

        #region private fields

        /// <summary>Test objects</summary>
        private TestsSingleCol _Tests = new TestsSingleCol(TestsSingleCol.OptionTypes.Performance | TestsSingleCol.OptionTypes.Status);

        #endregion
    }
}
