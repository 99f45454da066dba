/*
 * Runs disk-usage checks on one directory or file taken from the reporter's script items, and
 * turns the results into report rows and an optional survey ping. The constructor resolves the
 * script item to directory or file info, directory statistics and the containing drive. It
 * swallows any lookup failure, so later checks fall into their NoData branches. A subclass calls
 * the check methods it needs, each appending one row to _Tests and most setting a _Using flag,
 * then calls UpdateTests to fold the rows into Status and Result. DU_SurveyPing reads those flags,
 * so it must run after the checks to send matching parameters.
 */
namespace Alvovio.Diag.Products
{
    using System;
    using System.IO;
    using System.Reflection;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Tables;
    using Alvovio.Diag.Os;
    using Alvovio.Help;
    using Alvovio.Help.DC;

    /// <summary>
    /// Abstract class for disk usage tests
    /// </summary>
    public abstract class RptDiskUsage : TestResultEx
    {
        /// <summary>
        /// Chosen in the constructor: Directory fills _DirInfo and dirStats, File fills _FileInfo.
        /// UpdateTests also uses it to pick the localized word in the result text.
        /// </summary>
        public enum DataType { Directory, File };

        /// <summary>
        /// The statistics of the detecting directory in DU_SurveyPing and DU_SurveyPing
        /// </summary>
        public FsDirectoryStats DirStats
        {
            // Returns the statistics looked up in the constructor. It stays null when the script
            // item is missing or the lookup fails, and the ping methods then send the text NULL.
            get { return dirStats; }
            private set { }
        }

        /// <summary>
        /// Each check call appends one row here, either its outcome or NoData; UpdateTests later
        /// collapses these rows into the report's tests and status.
        /// </summary>
        public TestsSingleCol _Tests = new TestsSingleCol(TestsSingleCol.OptionTypes.NullIfEmpty);
        /// <summary>
        /// Supplies the database and script item list read by the constructor and by DU_SurveyPing.
        /// </summary>
        public Reporter _Reporter = null;

        /// <summary>
        /// Checking the existence of the Directory
        /// </summary>
        /// <returns> Directory exists or not </returns>
        protected bool DirectoryPresent()
        {
            // The flag is set before the hidden test, so the ping still learns that this check was
            // requested when the report is hidden.
            _UsingDirectoryPresent = true;
            if (!_Hidden)
            {
                try
                {
                    // Without a matched script item nothing is recorded and control falls through
                    // to return false, so a missing item produces no row at all.
                    if (scriptItemFound)
                    {
                        // Both presence outcomes are recorded with Unknown status rather than OK
                        // or Error, and the text names the target and its native path.
                        if (_DirInfo.Exists)
                        {
                            _Tests.AddTest(SdRptTbl.StatusType.Unknown, LtString.Format("RHC_DiskUsage_DirectoryPresent_True_LT",
                                _TargetName, _DirInfo.NativePath));

                            // _DirectoryIsPresent is set true only here, and SendPing uses it to
                            // decide whether to add the directory size parameters.
                            _DirectoryIsPresent = true;
                            return true;
                        }
                        else
                        {
                            _Tests.AddTest(SdRptTbl.StatusType.Unknown, LtString.Format("RHC_DiskUsage_DirectoryPresent_False_LT",
                                _TargetName, _DirInfo.NativePath));
                            return false;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception becomes a NoData row, for example _DirInfo being null after a
                    // failed constructor lookup.
                    _Tests.AddTest(SdRptTbl.StatusType.NoData, LtString.Format("RHC_DiskUsage_DirectoryPresent_NoData_LT",
                        _TargetName));

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Checking the size of directory
        /// </summary>
        /// <param name="warnThreshold"></param>
        /// <param name="errorThreshold"></param>
        protected void DirectorySize(long warnThreshold, long errorThreshold)
        {
            // Sets the flag that makes PingDirectorySize send DirectorySize.
            _UsingDirectorySize = true;
            if (!_Hidden)
            {
                try
                {
                    // Thresholds are compared against TotalSizeOnDisk in bytes. With warn 100 MB
                    // and error 200 MB, 50 MB is OK, 150 MB is Warning and 250 MB is Error. An
                    // errorThreshold of 0 disables the error level, so every size at or above
                    // warnThreshold is a Warning.
                    if (dirStats.TotalSizeOnDisk < warnThreshold) // OK: Directory is less than warnThreshold.
                    {                        
                        _Tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("RHC_DiskUsage_DirectorySize_Ok_LT",
                            _TargetName, SdConvert.FormatSize(dirStats.TotalSizeOnDisk)));
                    }
                    else if (dirStats.TotalSizeOnDisk < errorThreshold || errorThreshold == 0) // Warning: Directory is less than errorThreshold.
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RHC_DiskUsage_DirectorySize_Warning_LT",
                            _TargetName, SdConvert.FormatSize(dirStats.TotalSizeOnDisk)));
                    }
                    else if (errorThreshold != 0) // Error: Directory is more than errorThreshold.
                    {
                        // Reached only when the size is at least errorThreshold and errorThreshold
                        // is non-zero.
                        _Tests.AddTest(SdRptTbl.StatusType.Error, LtString.Format("RHC_DiskUsage_DirectorySize_Error_LT",
                            _TargetName, SdConvert.FormatSize(dirStats.TotalSizeOnDisk)));
                    }
                }
                catch (Exception)
                {
                    // A null dirStats, left by a missing script item or a failed lookup, throws on
                    // the first comparison and is reported here as NoData.
                    _Tests.AddTest(SdRptTbl.StatusType.NoData, LtString.Format("RHC_DiskUsage_DirectorySize_NoData_LT", _TargetName));
                 }
            }
        }

        /// <summary>
        /// Checking the ratio of the size of the directory to size of free space in its location.
        /// Order=3, The ratio of the size of the directory to the free space remaining on its partition.
        /// </summary>
        protected void DirectoryFreeSpaceRatio()
        {
            // Sets the flag that makes PingDirectorySize send both DirectorySize and
            // AvailableFreeSpace, and that stops PingFreeSpace from sending it again.
            _UsingDirectoryFreeSpaceRatio = true;
            if(!_Hidden)
            {
                try
                {
                    // The rate is the directory's share of directory size plus free space; the
                    // cast keeps the division from truncating to zero. 950 MB used with 50 MB free
                    // gives 0.95, a Warning; 900 MB with 100 MB free gives exactly 0.9, which is
                    // still OK. If both are zero the result is NaN, which fails the comparison and
                    // lands in OK.
                    double rate = (double)dirStats.TotalSizeOnDisk / (dirStats.TotalSizeOnDisk + _Drive.AvailFreeSpaceI);
                    if(rate > 0.9) // Warning: The ratio of the size of the directory to the free space remaining on its partition were greater than 90%.
                    {
                        // The warning text gets the fixed limit "90" rather than the measured
                        // rate.
                        _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RHC_DiskUsage_DirectoryFreeSpaceRatio_Warning_LT",
                            _TargetName, SdConvert.FormatSize(dirStats.TotalSizeOnDisk), "90", _Drive.AvailFreeSpaceStr));
                    }
                    else
                    {
                        // The OK text gets the measured rate, passed through
                        // ZeroPercentageAsLessThanOne for display.
                        _Tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("RHC_DiskUsage_DirectoryFreeSpaceRatio_Ok_LT",
                            _TargetName, SdConvert.FormatSize(dirStats.TotalSizeOnDisk), SdConvert.ZeroPercentageAsLessThanOne(rate), _Drive.AvailFreeSpaceStr));
                    }
                }
                catch(Exception)
                {
                    // A null dirStats or _Drive throws in the rate calculation and ends here.
                    _Tests.AddTest(SdRptTbl.StatusType.NoData, "RHC_DiskUsage_DirectoryFreeSpaceRatio_NoData_LT");
                 }
            }
        }

        /// <summary>
        /// Checking the free space of the location of the directory/file
        /// </summary>
        /// <param name="minimum">The minimum free space required.</param>
        protected void NecessaryFreeSpace(long minimum)
        {
            // minimum is in bytes and is compared only against the drive's available free space,
            // not against the target's size; the flag lets PingFreeSpace send that free space.
            _UsingNecessaryFreeSpace = true;
            if (!_Hidden)
            {
                try
                {
                    long fileSize = _Drive.AvailFreeSpaceI;
                    // There are three bands: below minimum is Error, below 130% of it is Warning,
                    // otherwise OK. With minimum 1000 MB, 900 MB free is Error, 1200 MB is Warning
                    // and 1300 MB is OK. minimum * 1.3 is a double, so this comparison happens in
                    // floating point.
                    if (fileSize < minimum) // Error:less than minimum(required memory)
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.Error, LtString.Format("RHC_DiskUsage_NecessaryFreeSpace_Error_LT",
                            _Drive.AvailFreeSpaceStr, SdConvert.FormatSize(minimum)));
                    }
                    else if(fileSize < minimum * 1.3)// Warning
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RHC_DiskUsage_NecessaryFreeSpace_Warning_LT",
                         _Drive.AvailFreeSpaceStr, SdConvert.FormatSize(minimum)));
                    }
                    else // OK
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("RHC_DiskUsage_NecessaryFreeSpace_Ok_LT",
                         _Drive.AvailFreeSpaceStr, SdConvert.FormatSize(minimum)));
                    }
                }
                catch (Exception)
                {
                    // A null _Drive, left when the drive lookup in the constructor fails, ends
                    // here.
                    _Tests.AddTest(SdRptTbl.StatusType.NoData, "RHC_DiskUsage_NecessaryFreeSpace_NoData_LT");
                }
            }
        }

        /// <summary>
        /// The ratio between the largest log file size multiplied by the file count
        /// </summary>
        /// Order=4, The ratio of the largest log file size multiplied by the file count to the free space remaining on its partition
        protected void BiggestAsAverage()
        {
            // No _Using flag is set here, so this check adds no parameters to DU_SurveyPing.
            if (!_Hidden)
            {
                try
                {
                    // Estimates the space the directory would take if every file were as large as
                    // the largest one; multiplying as double avoids long overflow. A 10 MB largest
                    // file and 50 files give 500 MB; with 100 MB free the rate is 500/600, about
                    // 0.83, which is a Warning.
                    double maxFileTotalSize = (double)dirStats.LargestFileSize * dirStats.FileCount;
                    double rate = maxFileTotalSize / (maxFileTotalSize + _Drive.AvailFreeSpaceI);
                    // Each branch passes a fixed percentage string into its text, "100" or "70",
                    // not the measured rate.
                    if(rate > 1)
                    {
                       _Tests.AddTest(SdRptTbl.StatusType.Error, LtString.Format("RHC_DiskUsage_BiggestAsAverage_Error_LT",
                            _TargetName, SdConvert.FormatSize(dirStats.LargestFileSize),
                            "100",  _Drive.AvailFreeSpaceStr));
                    }
                    else if(rate > 0.7)
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RHC_DiskUsage_BiggestAsAverage_Warning_LT",
                            _TargetName, SdConvert.FormatSize(dirStats.LargestFileSize),
                            "70", _Drive.AvailFreeSpaceStr));
                    }
                    else
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("RHC_DiskUsage_BiggestAsAverage_Ok_LT",
                            _TargetName, SdConvert.FormatSize(dirStats.LargestFileSize),
                            "70", _Drive.AvailFreeSpaceStr));
                    }
                }
                catch (Exception)
                {
                    // A null dirStats or _Drive throws above and is reported as NoData for this
                    // target.
                    _Tests.AddTest(SdRptTbl.StatusType.NoData, LtString.Format("RHC_DiskUsage_BiggestAsAverage_NoData_LT",
                        _TargetName));
                }
            }
        }

        /// <summary>
        /// Compares the size of the largest log file against some threshold.
        /// Order=5, The size of the largest log file
        /// </summary>
        /// <param name="warnThreshold">The threshold to compare the largest log file against</param>
        protected void LargestLog(long warnThreshold)
        {
            // Sets the flag that makes SendPing add LargestFileSize.
            _UsingLargestLog = true;
            if (!_Hidden)
            {
                try
                {
                    // There are only two outcomes: strictly below warnThreshold is OK, equal or
                    // above is Warning. With a 100 MB threshold, 99 MB is OK and 100 MB is
                    // Warning.
                    if (dirStats.LargestFileSize < warnThreshold)
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("RHC_DiskUsage_LargestLog_Ok_LT", 
                            _TargetName, SdConvert.FormatSize(dirStats.LargestFileSize)));
                    }
                    else
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RHC_DiskUsage_LargestLog_Warning_LT",
                            _TargetName, SdConvert.FormatSize(dirStats.LargestFileSize)));
                    }
                }
                catch (Exception)
                {
                    // A null dirStats throws above and is reported here.
                    _Tests.AddTest(SdRptTbl.StatusType.NoData, LtString.Format("RHC_DiskUsage_LargestLog_NoData_LT", _TargetName));
                }
            }
        }

        /// <summary>
        /// Count the number of files based on some particular directory. 
        /// The warning threshold is provided by scripters, so there is no standard check like the results defined in script file, only OK and WARNING allowed.
        /// Order=6, The number of log files
        /// </summary>
        /// <param name="warnThreshold">The floor of the number of files which would constitute a warning state.</param>
        protected void NumberOfFiles(int warnThreshold)
        {
            // Sets the flag that makes SendPing add NumberOfLogs.
            _UsingNumberOfFiles = true;
            if (!_Hidden)
            {
                try
                {
                    // The comparison is inclusive: with warnThreshold 500, 499 files is OK and 500
                    // is Warning. The count comes first in the format arguments, unlike the size
                    // checks, which start with the target name.
                    if (dirStats.FileCount >= warnThreshold)
                    {
                         _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RHC_DiskUsage_NumberOfFiles_Warning_LT",
                         dirStats.FileCount, _TargetName));

                    }
                    else
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("RHC_DiskUsage_NumberOfFiles_Ok_LT",
                       dirStats.FileCount, _TargetName));

                    }
                }
                catch (Exception)
                {
                    // A null dirStats throws above and is reported here.
                    _Tests.AddTest(SdRptTbl.StatusType.NoData, LtString.Format("RHC_DiskUsage_NumberOfFiles_NoData_LT",_TargetName));

                }
            }
        }

        /// <summary>
        /// Checking the existence of the file.
        /// </summary>
        /// <returns>Whether this file exists or not.</returns>
        protected bool FilePresent()
        {
            // Unlike the other checks there is no _Hidden test here, so presence is checked and
            // recorded even for a hidden report.
            _UsingFilePresent = true;
            try 
            { 
                // Without a matched script item the method adds no row and returns false at the
                // end.
                if (scriptItemFound)
                {  
                    if (_FileInfo.Exists)
                     {
                        _Tests.AddTest(SdRptTbl.StatusType.Unknown, LtString.Format("RHC_DiskUsage_FilePresent_True_LT",
                                             _TargetName, _FileInfo.NativePath));
                        // _FileIsPresent is set only here; SendPing uses it to decide whether
                        // PingFileInfo runs.
                        _FileIsPresent = true;
                        return _FileIsPresent;
                    }
                    else
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.Unknown, LtString.Format("RHC_DiskUsage_FilePresent_False_LT",
                            _TargetName, _FileInfo.NativePath));
                        return false;
                    }
                }
          }
           catch(Exception)
           {
              // A null _FileInfo throws and becomes NoData, for example when the script item was
              // not an ScFile.
              _Tests.AddTest(SdRptTbl.StatusType.NoData, LtString.Format("RHC_DiskUsage_FilePresent_NoData_LT", _TargetName));
              return false;
           }
            return false;
        }

        /// <summary>
        /// Checking the file size.
        /// </summary>
        /// <param name="warnThreshold"> warning value </param>
        /// <param name="errorThreshold"> error value</param>
        /// <remarks> If the file size is less than warnThreshold, display the file size is ok;
        ///           if file size is more than warnThreshold and less than errorThreshold, warning;
        ///           if file size is more than errorThreshold, error.    
        /// </remarks>
        protected void FileSize(ulong warnThreshold, ulong errorThreshold)
        {
            // Sets the flag that makes PingFileInfo send FileSize.
            _UsingFileSize = true;
            if (!_Hidden)
            {
                try
                {
                    // Uses the same banding as DirectorySize, but on the file's unsigned size:
                    // below warn is OK, below error is Warning, otherwise Error. An errorThreshold
                    // of 0 makes everything at or above warn a Warning. With 10 MB and 50 MB, a 30
                    // MB file is a Warning.
                    if (_FileInfo.Size < warnThreshold)
                    {
                        // Convert.ToInt64 throws OverflowException for sizes above long.MaxValue,
                        // which the catch turns into NoData.
                        _Tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("RHC_DiskUsage_FileSize_Ok_LT",
                            _TargetName, SdConvert.FormatSize(Convert.ToInt64(_FileInfo.Size))));
                    }
                    else if (_FileInfo.Size < errorThreshold || errorThreshold == 0)
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RHC_DiskUsage_FileSize_Warning_LT",
                            _TargetName, SdConvert.FormatSize(Convert.ToInt64(_FileInfo.Size))));
                    }
                    else if (errorThreshold != 0)
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.Error, LtString.Format("RHC_DiskUsage_FileSize_Error_LT",
                            _TargetName, SdConvert.FormatSize(Convert.ToInt64(_FileInfo.Size))));
                    }
                }
                catch(Exception)
                {
                    _Tests.AddTest(SdRptTbl.StatusType.NoData, LtString.Format("RHC_DiskUsage_FileSize_NoData_LT", _TargetName));
                }
            }
        }

        /// <summary>
        /// Checking the ratio of the file's size and the free space of its drive
        /// </summary>
        protected void FileFreeSpaceRatio()
        {
            // Sets the flag that makes PingFileInfo send FileSize and AvailableFreeSpace.
            _UsingFileFreeSpaceRatio = true;
            if (!_Hidden)
            {
                try
                {
                    // The cast in the denominator makes this a double division. A rate above 0.5
                    // means the file is larger than the remaining free space: a 60 MB file with 40
                    // MB free gives 0.6, a Warning; 40 MB with 60 MB free gives 0.4, which is OK.
                    double rate = _FileInfo.Size / ((double)_FileInfo.Size + _Drive.AvailFreeSpaceI);
                    if (rate > 0.5)          // Warning. 
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RHC_DiskUsage_FileFreeSpaceRatio_Warning_LT",
                        _TargetName, SdConvert.FormatSize(Convert.ToInt64(_FileInfo.Size)), "50", _Drive.AvailFreeSpaceStr));
                    }
                    else            // OK
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("RHC_DiskUsage_FileFreeSpaceRatio_Ok_LT",
                            _TargetName, SdConvert.FormatSize(Convert.ToInt64(_FileInfo.Size)), SdConvert.ZeroPercentageAsLessThanOne(rate), _Drive.AvailFreeSpaceStr));
                    }
                }
                catch(Exception)          // No Data
                {
                    // A null _FileInfo or _Drive throws above and ends here.
                    _Tests.AddTest(SdRptTbl.StatusType.NoData, "RHC_DiskUsage_FileFreeSpaceRatio_NoData_LT");
                }
            }
        }

        /// <summary>
        /// Checking if the log is bigger than it's default configuration.
        /// </summary>
        /// <typeparam name="T">The type of the percentage value to test against</typeparam>
        /// <param name="logName"></param>
        /// <param name="configValue"></param>
        /// <param name="defaultValue"></param>
        /// <param name="units"></param>
        protected void GreaterThanDefaultConfiguration<T>(string logName, T configValue, T defaultValue, 
            string units = "") where T : IComparable<T>
        {           
            // No _Using flag is set, so this check adds nothing to the ping.
            if (!_Hidden)
            {
                try
                {
                    string configText;
                    string defaultText;
                    // A units string containing "bytes" switches both values to formatted sizes
                    // and blanks units, so the raw unit word is not printed after them.
                    // Convert.ToInt64 needs T to convert to long; a value that cannot throws and
                    // is reported as NoData.
                    if (units.Contains("bytes"))
                    {
                        configText = SdConvert.FormatSize(Convert.ToInt64(configValue));
                        defaultText = SdConvert.FormatSize(Convert.ToInt64(defaultValue));
                        units = "";
                    }
                    else
                    {
                        configText = configValue.ToString();
                        defaultText = defaultValue.ToString();
                    }
                    // Uses T's own ordering, and only a configured value strictly greater than the
                    // default warns. 20 MB configured against a 10 MB default is a Warning; equal
                    // values are OK.
                    if (configValue.CompareTo(defaultValue) > 0)
                    {
                        // units is passed twice, once after each value.
                        _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RHC_DiskUsage_GreaterThanDefaultConfiguration_Warning_LT",
                            logName, configText, units, defaultText, units));
                    }
                    else
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("RHC_DiskUsage_GreaterThanDefaultConfiguration_Ok_LT",
                            logName, configText, units, defaultText, units));
                    }
                }
                catch (Exception)
                {
                    _Tests.AddTest(SdRptTbl.StatusType.NoData, LtString.Format("RHC_DiskUsage_GreaterThanDefaultConfiguration_NoData_LT",
                       logName));
                }
            }               
        }

        /// <summary>
        /// Update the general result of director or file test items
        /// </summary>
        protected void UpdateTests()
        {
            // Must run after the check methods, since it folds whatever rows are in _Tests; Status
            // is read only after Tests has been assigned.
            this.Tests = _Tests.UpdateStatus();
            string dataTypeStr = _DataType == DataType.Directory ? LtString.Format("Directory_LT") : LtString.Format("File_LT");
            // A hidden report always gets the OK result text, whatever its status. A status that
            // none of these branches covers, such as Unknown, leaves Result unchanged.
            if(this.Status == SdRptTbl.StatusType.OK
                || _Hidden)
            {
                this.Result = LtString.Format("RHC_DiskUsage_Ok_LT", _TargetName, dataTypeStr);
            }
            else if (this.Status == SdRptTbl.StatusType.Warning)
            {
                this.Result = LtString.Format("RHC_DiskUsage_Warning_LT", _TargetName, dataTypeStr);
            }
            else if (this.Status == SdRptTbl.StatusType.Error)
            {
                this.Result = LtString.Format("RHC_DiskUsage_Error_LT", _TargetName, dataTypeStr);
            }
            else if(this.Status == SdRptTbl.StatusType.NoData)
            {
                // The NoData text takes the data type first and the target name second, the
                // reverse of the other three.
                this.Result = LtString.Format("RHC_DiskUsage_NoData_LT", dataTypeStr, _TargetName);
            }
        }

        // DU: Disk Usage
        // The class is used to generate pings for the disk usage test.
        protected class DU_SurveyPing : Ping
        {
            /// <summary>
            /// The report whose _Using and presence flags decide which parameters are added.
            /// </summary>
            private RptDiskUsage _TheReport;
            /// <summary>
            /// True only when the database variable named _PingName had a non-empty value at
            /// construction.
            /// </summary>
            private bool _PingOn;
            private String _PingName;
            private SendPingMethod additionalPings;

            // A delegate used to inject additional pings
            public delegate void SendPingMethod(Ping ping);
        

            /// <summary>
            /// reportName is stored in Error and becomes the last segment of _PingName. ShortName
            /// "X" with reportName "Logs" gives "X.DU_SurveyPing.Logs", and SendPing matches that
            /// name by prefix.
            /// </summary>
            public DU_SurveyPing(String reportName, RptDiskUsage theReport, SendPingMethod pingMethod = null)
            {
                Module = "DU_SurveyPing";
                Error = reportName;
                _TheReport = theReport;
                additionalPings = pingMethod;
                _PingOn = false;

                // Check the Ping is started or not.
                _PingName = _TheReport.ShortName + "." + this.Module + "." + this.Error;
                try
                {
                    // Any failure while reading the variable is swallowed and leaves the ping off.
                    if (!String.IsNullOrEmpty(DbVar.Get<String>(_TheReport._Reporter.Db, _PingName)))
                    {
                        _PingOn = true;
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Call this only after the report's check methods have run, because the flags they set
            /// decide every parameter added here.
            /// </summary>
            public void SendPing()
            {
                // Send Ping.
                if (IsPingSendable())
                {
                    if (_TheReport._UsingDirectoryPresent)
                    {
                        PingDirectoryPresent();
                    }

                    // Size parameters are sent only when the directory was found, not merely when
                    // DirectoryPresent was requested.
                    if (_TheReport._DirectoryIsPresent)
                    {
                        PingDirectorySize();
                    }

                    if (_TheReport._UsingLargestLog)
                    {
                        PingLargestFileSize();
                    }

                    if (_TheReport._UsingFilePresent)
                    {
                        PingFilePresent();
                    }

                    if (_TheReport._FileIsPresent)
                    {
                        PingFileInfo();
                    }

                    // Always called, but it adds AvailableFreeSpace only when NecessaryFreeSpace
                    // ran and neither ratio check did, since those send the value through
                    // PingDirectorySize or PingFileInfo.
                    PingFreeSpace();

                    if (_TheReport._UsingNumberOfFiles)
                    {
                        // A null DirStats is sent as the text NULL rather than leaving the
                        // parameter out.
                        this.ParameterList.Add(_TheReport.DirStats == null ? new Parameter("NumberOfLogs", "NULL")
                            : new Parameter("NumberOfLogs", _TheReport.DirStats.FileCount.ToString()));
                    }

                    if (!String.IsNullOrEmpty(_PingName))
                    {
                        // Product-specific version parameters are chosen by the prefix of the ping
                        // name.
                        if (_PingName.StartsWith("EPClient.DU_SurveyPing"))
                        {
                            PingEpClient();
                        }
                        else if (_PingName.StartsWith("EPConsole.DU_SurveyPing"))
                        {
                            PingEpConsole();
                        }
                    }

                    // The injected delegate runs last, after all standard parameters, so it can
                    // add its own before Send.
                    if (additionalPings != null)
                        additionalPings(this);

                    this.Send();
                }
            }

            private bool IsPingSendable()
            {
                // A ping that is not switched on is skipped silently. A null report creates a
                // NullReferenceException and hands it to a reporting extension without throwing
                // it.
                if (!_PingOn)
                {
                    return false;
                }
                else if (_TheReport == null)
                {
                    new NullReferenceException("Unable to send the ping because _TheReport is null").ReportToAlvovio();
                    return false;
                }

                return true;
            }

            #region Individual Ping Methods

            private void PingEpConsole()
            {
                try
                {
                    // Version lookup failures are swallowed, so the ping still goes out without
                    // this parameter.
                    this.ParameterList.Add(new Parameter("SEPMVersion",
                    SdProd.GetVersion(_TheReport._Reporter.Db,"EPConsole")));
                }
                catch (Exception)
                {
                }

            }

            private void PingEpClient()
            {
                //EPClient version only
                try
                {
                    // Any failure in the version lookup is swallowed, and the check for stored
                    // definition results still runs.
                    this.ParameterList.Add(new Parameter("SEPVersion",
                    SdProd.GetVersion(_TheReport._Reporter.Db,"EPClient")));
                }
                catch (Exception)
                {
                }

                // Only pings whose name starts with this longer prefix add the stored definition
                // check results, and only when that database variable is non-empty.
                if (_PingName.StartsWith("EPClient.DU_SurveyPing.VirusDefs"))
                {
                    //EPClient virus definition check results
                    SqlWhere w = new SqlWhere();
                    w.And(SdRptTbl.Source, SqlWhere.Operator.SubStr,
                        "Alvovio.Diag.Products.RHC_DefinitionCorruptionAll");
                    String defs = DbVar.Get<String>(_TheReport._Reporter.Db, "RptDefs.EPClientVirusDefs");
                    if (!String.IsNullOrEmpty(defs))
                    {
                        this.ParameterList.Add(new Parameter("VirusDefCheckResults", defs));
                    }
                }
            }

            private void PingFreeSpace()
            {
                // Sends the drive's free space, or the text NULL when _Drive was never resolved.
                if (_TheReport._UsingNecessaryFreeSpace
                    && !_TheReport._UsingFileFreeSpaceRatio
                    && !_TheReport._UsingDirectoryFreeSpaceRatio)
                {
                    this.ParameterList.Add(_TheReport._Drive == null ? new Parameter("AvailableFreeSpace", "NULL")
                        : new Parameter("AvailableFreeSpace", _TheReport._Drive.AvailFreeSpaceI.ToString()));
                }
            }

            private void PingFileInfo()
            {
                // FileSize is sent for either file check, but AvailableFreeSpace only for the
                // ratio check.
                if (_TheReport._UsingFileSize || _TheReport._UsingFileFreeSpaceRatio)
                {
                    this.ParameterList.Add(new Parameter("FileSize",
                        _TheReport._FileInfo.Size.ToString()));
                }
                if (_TheReport._UsingFileFreeSpaceRatio)
                {
                    this.ParameterList.Add(_TheReport._Drive == null ? new Parameter("AvailableFreeSpace", "NULL")
                       : new Parameter("AvailableFreeSpace", _TheReport._Drive.AvailFreeSpaceI.ToString()));
                }
            }

            private void PingFilePresent()
            {
                // Sends the stored flag, so it reads False when FilePresent found no file or
                // threw.
                this.ParameterList.Add(new Parameter("FileIsPresent",
                    _TheReport._FileIsPresent.ToString()));
            }

            private void PingLargestFileSize()
            {
                // A null DirStats is sent as the text NULL.
                this.ParameterList.Add(_TheReport.DirStats == null ? new Parameter("LargestFileSize", "NULL")
                    : new Parameter("LargestFileSize", _TheReport.DirStats.LargestFileSize.ToString()));
            }

            private void PingDirectorySize()
            {
                // DirectorySize is sent for either directory check, but AvailableFreeSpace only
                // for the ratio check.
                if (_TheReport._UsingDirectorySize || _TheReport._UsingDirectoryFreeSpaceRatio)
                {
                    this.ParameterList.Add(_TheReport.DirStats == null ? new Parameter("DirectorySize", "NULL")
                        : new Parameter("DirectorySize", _TheReport.DirStats.TotalSizeOnDisk.ToString()));
                }
                if (_TheReport._UsingDirectoryFreeSpaceRatio)
                {
                    this.ParameterList.Add(_TheReport._Drive == null ? new Parameter("AvailableFreeSpace", "NULL")
                        : new Parameter("AvailableFreeSpace", _TheReport._Drive.AvailFreeSpaceI.ToString()));
                }
            }

            private void PingDirectoryPresent()
            {
                // Reads False when the directory was missing, the lookup failed or the report was
                // hidden, because DirectoryPresent sets the flag only in its visible success path.
                this.ParameterList.Add(new Parameter("DirectoryIsPresent",
                    (_TheReport)._DirectoryIsPresent.ToString()));
            }
            #endregion
        }
        #region var

        /// <summary>
        /// Filled only for DataType.Directory. It stays null otherwise or on failure, and the
        /// directory checks then report NoData.
        /// </summary>
        FsDirectoryStats dirStats = null;
        // Generic properties
        string driveLetter = null;
        // Generic use fields
        Memory _Memory = null;

        // DiskUsageDirectoryOnly
        bool scriptItemFound = false;
        bool _DirectoryIsPresent = false;           //for surveyping to test the known log directory is here?
        /// <summary>
        /// Each _Using flag records that the matching check method was called, hidden or not;
        /// DU_SurveyPing reads them to choose its parameters.
        /// </summary>
        bool _UsingDirectoryPresent = false;
        bool _UsingDirectorySize = false;
        bool _UsingDirectoryFreeSpaceRatio = false;
        bool _UsingLargestLog = false;
        bool _UsingNumberOfFiles = false;

        // DiskUsageFileOnly
        bool _FileIsPresent = false;                // for surveyping to test the known log file is here?
        bool _UsingFilePresent = false;
        bool _UsingFileSize = false;
        bool _UsingFileFreeSpaceRatio = false;
        bool _UsingNecessaryFreeSpace = false;

        /// <summary>
        /// Replaced in the constructor by the matched script item cast with as, which yields null
        /// when the item has another type.
        /// </summary>
        ScDir scDir = new ScDir();
        IDirectoryInfo _DirInfo = null;                // Generic properties(target directory) for DirectoryPresent command
        ScFile scFile = new ScFile();
        public IFileInfo _FileInfo = null;             // Generic properties(target file)      for FilePresent command

        /// <summary>
        /// Looked up by drive name in the constructor and shared by every free-space check and ping
        /// parameter.
        /// </summary>
        FsDrive _Drive = null;

        DataType _DataType;
        /// <summary>
        /// When true, the check methods skip adding rows, except FilePresent, which has no hidden
        /// test, and UpdateTests forces the OK result text.
        /// </summary>
        bool _Hidden;
        string _TargetName;
        #endregion

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reporter">To get _Reporter</param>
        /// <param name="targetName">Localizable Text</param>
        /// <param name="scriptItemName">The value of the script item, e.g. "sep.logdir"</param>
        /// <param name="hidden">The DiskUsageLogSize test script is hidden by default, but it can be visible.
        /// The HIDDEN parameter is passed in </param>
        /// <param name="dataType"></param>
        public RptDiskUsage(Reporter reporter, string targetName, string scriptItemName, bool hidden, DataType dataType = DataType.Directory)
        {
            // var init
            _Reporter = reporter;
            _DataType = dataType;
            _TargetName = targetName;
            scriptItemFound = false;
            _Hidden = hidden;
            _DirectoryIsPresent = false;
            _UsingDirectoryPresent = false;
            _UsingDirectorySize = false;
            _UsingDirectoryFreeSpaceRatio = false;
            _UsingLargestLog = false;
            _UsingNumberOfFiles = false;
            _FileIsPresent = false;
            _UsingFilePresent = false;
            _UsingFileFreeSpaceRatio = false;
            _UsingNecessaryFreeSpace = false;

            // Try to get the memory
            try
            {
                // The memory lookup is optional, and any failure leaves _Memory null.
                _Memory = DbVarClass<Memory>.Lookup(_Reporter.Db, App.Current.ExecutionDir);
            }
            catch (Exception)
            {
            }

            try
            {
                ScriptItem scriptItem;
                // When the script item name is absent, the target fields and driveLetter all stay
                // null, yet the drive lookup below still runs.
                if (_Reporter.ScriptItemList.TryGetValue(scriptItemName, out scriptItem))
                {
                    scriptItemFound = true;
                    // Get the target directory or file and the drive of its location.
                    switch (dataType)
                    {
                        case DataType.Directory:
                            // as yields null when the item is not an ScDir; the next line then
                            // throws, and the catch leaves _DirInfo, dirStats and _Drive unset.
                            scDir = scriptItem as ScDir;
                            _DirInfo = Alvovio.Diag.Os.DirectoryInfo.Lookup(_Reporter.Db, scDir.DirUID);

                            dirStats = FsDirectoryStats.Lookup(this._Reporter.Db, _DirInfo.UID, true);

                            // The first three characters of the native path form the drive name,
                            // so "C:\Logs\App" gives "C:\". A path shorter than three characters
                            // makes Substring throw, which skips the drive lookup.
                            driveLetter = _DirInfo.NativePath.Substring(0, 3);
                            break;
                        case DataType.File:
                            scFile = scriptItem as ScFile;
                            _FileInfo = Alvovio.Diag.Os.FileInfo.Lookup(_Reporter.Db, scFile.FileUID);
                            // Same drive-name rule as for directories; dirStats stays null for
                            // files, so the directory-only checks report NoData.
                            driveLetter = _FileInfo.NativePath.Substring(0, 3);
                            break;
                        default:
                            break;
                    }
                }
                // Get the available free space of its device
                SqlWhere w = new SqlWhere();
                w.And(FsDriveTbl.Name_LTH, SqlWhere.Operator.Equal, driveLetter);
                // Any exception above also skips this lookup, so _Drive stays null and every
                // free-space check reports NoData.
                _Drive = FsDrive.Lookup(_Reporter.Db, w);
            }
            catch (Exception)
            {
            }
        }
        #endregion

    }
}
