/*
 * Disk usage checks for EPConsole log files and directories, each built on RptDiskUsage. Every
 * constructor does all of its work at once: it checks that the target is present, runs the size
 * and free-space tests, adds any configured-limit test, calls UpdateTests, and then sends a survey
 * ping. Configured log settings come from the "EPConsoleTomcatConfigFile" script item through
 * ConfigFileInfo.LookupProperty. They are stored in fields before the ping is sent, so the
 * AdditionalPings callbacks report them. When the target is absent, those fields stay at zero and
 * the ping carries zeros.
 */
using Alvovio.Diag.Framework;
using static Alvovio.Diag.Framework.ScriptCmd;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System;
using System.IO;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Single-file check that also compares the file's size against the configured scm.log.logsize.
    /// </summary>
    public class DU_ScmServer0Log : RptDiskUsage
    {
        public override string ShortName
        {
            get
            {
                return "EPConsole";
            }
        }

        /// <summary>
        /// Configured maximum log size in bytes. It is zero when the file is absent, when the
        /// script item is missing, or when the value fails to parse.
        /// </summary>
        private long _ConfLogSize;    //CR73732 Collecting logsize SCM server logs

        public DU_ScmServer0Log(
            Alvovio.Diag.Framework.Reporter reporter,
            string targetName,
            string scriptItemName,
            bool hidden = false
            )
            : base(reporter, targetName, scriptItemName, hidden, RptDiskUsage.DataType.File)
        {


            // The tests only run when the file exists. UpdateTests and the ping run in either
            // case.
            if (this.FilePresent())
            {
                this.FileSize(1449551462, 0);

                this.FileFreeSpaceRatio();
                ConfiguredMax();//CR73732 Collecting logsize SCM server logs
            }

            // Runs after ConfiguredMax so that its added test is part of the update.
            this.UpdateTests();

            // Submit PF Ping
            RptDiskUsage.DU_SurveyPing Nping = new RptDiskUsage.DU_SurveyPing("ScmServer0Log",
                                                                                this,
                                                                    new RptDiskUsage.DU_SurveyPing.SendPingMethod(this.AdditionalPings));
            Nping.SendPing();
        }
        //CR73732 Collecting logsize SCM server logs++
        private void ConfiguredMax()
        {
            // Reads scm.log.logsize, using 10000000 when it is empty. The result is OK when the
            // configured size is at least the current file size, otherwise a Warning. For example,
            // a 10000000 limit against a 12000000-byte file warns. A missing script item, or any
            // exception, adds NoData instead.
            ScriptItem scriptItem = new ScriptItem();
            bool ScriptResult = _Reporter.ScriptItemList.TryGetValue("EPConsoleTomcatConfigFile", out scriptItem);
            string strConf = string.Empty; _ConfLogSize = 0;
            try
            {
                if (ScriptResult)
                {
                    // The as cast gives null for an item that is not an ScTextFile. Reading
                    // FileUID then throws, and the catch records NoData.
                    long FileUID = (scriptItem as ScTextFile).FileUID;
                    strConf = ConfigFileInfo.LookupProperty(_Reporter.Db, FileUID, "scm.log.logsize");
                    //If attribute not got in XML getting its default value as 10 MB (10000000)
                    if (string.IsNullOrEmpty(strConf))
                    {
                        _ConfLogSize = 10000000;
                    }
                    else
                    {
                        // A non-numeric value throws here before assignment, leaving _ConfLogSize
                        // at 0 and recording NoData.
                        _ConfLogSize = Convert.ToInt64(strConf);
                    }

                    if (_ConfLogSize >= Convert.ToInt64(_FileInfo.Size))
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format
                            ("EPConsole_RHC_DiskUsage_DU_ScmServer0Log_ConfiguredMax_Ok_LT", SdConvert.FormatSize(_ConfLogSize)));
                    }
                    else
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format
                            ("EPConsole_RHC_DiskUsage_DU_ScmServer0Log_ConfiguredMax_Warning_LT", SdConvert.FormatSize(_ConfLogSize)));
                    }
                }
                else
                {
                    _Tests.AddTest(SdRptTbl.StatusType.NoData,
                        "EPConsole_RHC_DiskUsage_DU_ScmServer0Log_ConfiguredMax_NoData_LT");
                }
            }
            catch (Exception)
            {
                _Tests.AddTest(SdRptTbl.StatusType.NoData, "EPConsole_RHC_DiskUsage_DU_ScmServer0Log_ConfiguredMax_NoData_LT");
            }
        }

        //Additional Ping Call For CR73732 Collecting logsize SCM server logs
        public void AdditionalPings(Alvovio.Help.Ping ping)
        {
            //Get configured log size and log level from configuration file and send in ping
            ping.ParameterList.Add(new Parameter("ConfiguredLogSize", this._ConfLogSize.ToString()));
            // ConfiguredLogSize is always added, even when it is 0. Level and count are added only
            // when the script item exists, with "WARNING" and "2" used for empty values. Any
            // exception is swallowed, so parameters added before the failure remain in the ping.
            ScriptItem scriptItem = new ScriptItem();
            bool ScriptResult = _Reporter.ScriptItemList.TryGetValue("EPConsoleTomcatConfigFile", out scriptItem);
            string strConfLogLevel = string.Empty;
            string strConfLogCount = string.Empty;
            try
            {
                if (ScriptResult)
                {
                    long FileUID = (scriptItem as ScTextFile).FileUID;
                    strConfLogLevel = ConfigFileInfo.LookupProperty(_Reporter.Db, FileUID, "scm.log.loglevel");
                    if (string.IsNullOrEmpty(strConfLogLevel))
                    {
                        strConfLogLevel = "WARNING";
                    }
                    ping.ParameterList.Add(new Parameter("ConfiguredLogLevel", strConfLogLevel));
                    strConfLogCount = ConfigFileInfo.LookupProperty(_Reporter.Db, FileUID, "scm.log.logcount");
                    if (string.IsNullOrEmpty(strConfLogCount))
                    {
                        strConfLogCount = "2";
                    }
                    ping.ParameterList.Add(new Parameter("ConfiguredLogCount", strConfLogCount));
                }
            }
            catch { }
        }
        //++CR73732 Collecting logsize SCM server logs
    }

    /// <summary>
    /// Single-file check with size, free-space-ratio and necessary-free-space tests but no
    /// configured-limit test. Its ping has no callback.
    /// </summary>
    public class DU_Sem5Log : RptDiskUsage
    {
        public override string ShortName
        {
            get
            {
                return "EPConsole";
            }
        }

        public DU_Sem5Log(
            Alvovio.Diag.Framework.Reporter reporter,
            string directoryName,
            string scriptItemName,
            bool hidden
        )
            : base(reporter, directoryName, scriptItemName, hidden, RptDiskUsage.DataType.File)
        {


            // When the file is absent, no tests are added and the ping is still sent.
            if (this.FilePresent())
            {
                this.FileSize(282452557824, 0);

                this.FileFreeSpaceRatio();
                this.NecessaryFreeSpace(1073741824);
            }

            this.UpdateTests();

            // Submit PF Ping
            RptDiskUsage.DU_SurveyPing Nping = new RptDiskUsage.DU_SurveyPing("Sem5Log",
                                                                                          this);
            Nping.SendPing();
        }
    }

    /// <summary>
    /// Same flow as DU_ScmServer0Log. It differs in its message keys and in the ping name
    /// "SesmLuLog".
    /// </summary>
    public class DU_SesmLuLog : RptDiskUsage
    {
        public override string ShortName
        {
            get
            {
                return "EPConsole";
            }
        }

        /// <summary>
        /// Zero until ConfiguredMax runs, so it stays zero when the file is absent.
        /// </summary>
        private long _ConfLogSize;    //CR73732 Collecting logsize SCM server logs

        public DU_SesmLuLog(
            Alvovio.Diag.Framework.Reporter reporter,
            string targetName,
            string scriptItemName,
            bool hidden = false
            )
            : base(reporter, targetName, scriptItemName, hidden, RptDiskUsage.DataType.File)
        {

            // Runs ConfiguredMax only for a present file, which sets what AdditionalPings later
            // reports.
            if (this.FilePresent())
            {
                this.FileSize(1449551462, 0);

                this.FileFreeSpaceRatio();

                ConfiguredMax();//CR73732 Collecting logsize SCM server logs
            }

            this.UpdateTests();

            // Submit PF Ping
            RptDiskUsage.DU_SurveyPing Nping = new RptDiskUsage.DU_SurveyPing("SesmLuLog",
                                                                                this,
                                                                                new RptDiskUsage.DU_SurveyPing.SendPingMethod(this.AdditionalPings));
            Nping.SendPing();
        }
        //CR73732 Collecting logsize SCM server logs++
        private void ConfiguredMax()
        {
            // Uses the same logsize rule as DU_ScmServer0Log: a configured size of at least the
            // file size is OK, a smaller one is a Warning, and a missing item or an exception
            // gives NoData.
            ScriptItem scriptItem = new ScriptItem();
            bool ScriptResult = _Reporter.ScriptItemList.TryGetValue("EPConsoleTomcatConfigFile", out scriptItem);
            string strConf = string.Empty; _ConfLogSize = 0;
            try
            {
                if (ScriptResult)
                {
                    long FileUID = (scriptItem as ScTextFile).FileUID;
                    strConf = ConfigFileInfo.LookupProperty(_Reporter.Db, FileUID, "scm.log.logsize");
                    //If attribute not got in XML getting its default value as 10 MB (10000000)
                    if (string.IsNullOrEmpty(strConf))
                    {
                        _ConfLogSize = 10000000;
                    }
                    else
                    {
                        // A parse failure skips this assignment, so _ConfLogSize keeps the 0 set
                        // above.
                        _ConfLogSize = Convert.ToInt64(strConf);
                    }

                    if (_ConfLogSize >= Convert.ToInt64(_FileInfo.Size))
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format
                            ("EPConsole_RHC_DiskUsage_DU_SesmLuLog_ConfiguredMax_Ok_LT", SdConvert.FormatSize(_ConfLogSize)));
                    }
                    else
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format
                            ("EPConsole_RHC_DiskUsage_DU_SesmLuLog_ConfiguredMax_Warning_LT", SdConvert.FormatSize(_ConfLogSize)));
                    }
                }
                else
                {
                    _Tests.AddTest(SdRptTbl.StatusType.NoData,
                        "EPConsole_RHC_DiskUsage_DU_SesmLuLog_ConfiguredMax_NoData_LT");
                }
            }
            catch (Exception)
            {
                _Tests.AddTest(SdRptTbl.StatusType.NoData, "EPConsole_RHC_DiskUsage_DU_SesmLuLog_ConfiguredMax_NoData_LT");
            }
        }

        //Additional Ping Call For CR73732 Collecting logsize SCM server logs
        public void AdditionalPings(Alvovio.Help.Ping ping)
        {
            //Get configured log size and log level from configuration file and send in ping
            ping.ParameterList.Add(new Parameter("ConfiguredLogSize", this._ConfLogSize.ToString()));
            // Size is always reported. Level and count are added only when the config item
            // resolves, with defaults "WARNING" and "2" for empty values.
            ScriptItem scriptItem = new ScriptItem();
            bool ScriptResult = _Reporter.ScriptItemList.TryGetValue("EPConsoleTomcatConfigFile", out scriptItem);
            string strConfLogLevel = string.Empty;
            string strConfLogCount = string.Empty;
            try
            {
                if (ScriptResult)
                {
                    long FileUID = (scriptItem as ScTextFile).FileUID;
                    strConfLogLevel = ConfigFileInfo.LookupProperty(_Reporter.Db, FileUID, "scm.log.loglevel");
                    if (string.IsNullOrEmpty(strConfLogLevel))
                    {
                        strConfLogLevel = "WARNING";
                    }
                    ping.ParameterList.Add(new Parameter("ConfiguredLogLevel", strConfLogLevel));
                    strConfLogCount = ConfigFileInfo.LookupProperty(_Reporter.Db, FileUID, "scm.log.logcount");
                    if (string.IsNullOrEmpty(strConfLogCount))
                    {
                        strConfLogCount = "2";
                    }
                    ping.ParameterList.Add(new Parameter("ConfiguredLogCount", strConfLogCount));
                }
            }
            catch { }
        }
        //++CR73732 Collecting logsize SCM server logs
    }

    /// <summary>
    /// Directory check: free space, necessary free space and file count, then compares the
    /// configured Tomcat log size and count against their defaults.
    /// </summary>
    public class DU_TomcatLogs : RptDiskUsage
    {
        public override string ShortName
        {
            get
            {
                return "EPConsole";
            }
        }

        /// <summary>
        /// Configured log size and count. Both are zero when the directory is absent, because
        /// GetTomcatLogConfiguration only runs when the directory is present.
        /// </summary>
        private long _ConfLogSize;    //CR73732 Collecting logsize SCM server logs
        private int _ConfLogCount;  //CR73732 Collecting logsize SCM server logs        

        public DU_TomcatLogs(
            Alvovio.Diag.Framework.Reporter reporter,
            string directoryName,
            string scriptItemName,
            bool hidden = false)
            : base(reporter, directoryName, scriptItemName, hidden, RptDiskUsage.DataType.Directory)
        {
            if (this.DirectoryPresent())
            {
                this.DirectoryFreeSpaceRatio();
                this.NecessaryFreeSpace(1073741824);
                // The configuration must be read before the two comparisons that use its fields.
                this.NumberOfFiles(9104);
                //GetConfigFile Not as Extended to CR73732 Collecting logsize SCM server logs
                GetTomcatLogConfiguration();
                // Passes the key, the configured value, its default and a unit suffix to the base
                // class check.
                GreaterThanDefaultConfiguration("scm.log.logsize", _ConfLogSize, 10000000, " bytes");
                GreaterThanDefaultConfiguration("scm.log.logcount", _ConfLogCount, 2, "");
            }

            this.UpdateTests();

            // Submit PF Ping
            RptDiskUsage.DU_SurveyPing Nping = new RptDiskUsage.DU_SurveyPing("TomcatLogs",
                                                                                                this,
                                                                                new RptDiskUsage.DU_SurveyPing.SendPingMethod(this.AdditionalPings));
            Nping.SendPing();
        }

        private void GetTomcatLogConfiguration()    //Name changed to GetTomcatLogConfiguration for PF survey(CR73732 Collecting logsize SCM server logs)
        {
            // Defaults are set before the lookup, so a missing key or missing script item keeps
            // them. The values are read in order, so a bad logcount after a good logsize keeps the
            // parsed size and the default count, and the error is logged.
            ScriptItem scriptItem = new ScriptItem();
            bool ScriptResult = _Reporter.ScriptItemList.TryGetValue("EPConsoleTomcatConfigFile", out scriptItem);
            string strConf = string.Empty;
            _ConfLogSize = 10000000;
            _ConfLogCount = 2;
            try
            {
                if (ScriptResult)
                {
                    long FileUID = (scriptItem as ScTextFile).FileUID;
                    strConf = ConfigFileInfo.LookupProperty(_Reporter.Db, FileUID, "scm.log.logsize");
                    //If attribute not got in XML getting its default value as 10 MB (10000000)
                    if (!string.IsNullOrEmpty(strConf)) //set default value of _ConfLogSize if scm.log.logsize is not found - CR 72279
                    {
                        _ConfLogSize = Convert.ToInt64(strConf);
                    }
                    strConf = ConfigFileInfo.LookupProperty(_Reporter.Db, FileUID, "scm.log.logcount");
                    //If attribute not got in XML getting its default value as 2 
                    if (!string.IsNullOrEmpty(strConf)) //set default value of _ConfLogCount if scm.log.logcount is not found - CR 72279
                    {
                        _ConfLogCount = Convert.ToInt32(strConf);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog.Current.Write(DebugLog.EntryType.Error, e.Message);
            }
        }

        /// <summary>
        /// Reports the two fields exactly as GetTomcatLogConfiguration left them.
        /// </summary>
        public void AdditionalPings(Alvovio.Help.Ping ping)
        {
            //Get configured log size and log level of Tomcat from configuration file and send in ping(CR73732)
            ping.ParameterList.Add(new Parameter("ConfiguredLogSize", this._ConfLogSize.ToString()));
            ping.ParameterList.Add(new Parameter("ConfiguredLogCount", this._ConfLogCount.ToString()));
        }

    }

}
