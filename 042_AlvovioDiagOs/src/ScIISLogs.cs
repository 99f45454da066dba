/*
 * Collects the IIS log files changed within the last Logdays days for the site named by
 * WebSiteName. Run stops early when no site name is set or IIS is not installed. It then picks a
 * log directory lookup by IIS version. The older lookup searches site ServerComment values and
 * then virtual directory paths. The newer one searches web application paths for a
 * "logFile.directory" property. CollectIISLogFiles passes the directory to ScTextFiles as two file
 * specs, one for the directory itself and one for its subfolders, under a name and groups prefixed
 * with ForProduct.
 */
using System;
using System.IO;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using System.Collections.Generic;


namespace Alvovio.Diag.Os
{
    public class ScIISLogs : Collector
    {
        public int Logdays { get; set; }
        public string WebSiteName { get; set; }
        public string ViewPath { get; set; }
        public string ProductGroupName { get; set; }

        public override string ProgressOperation
	    {
            get { return "ScIISLogs_LT"; }
	    }

        public ScIISLogs()
        {
            // Each file spec gets this value as its LastDays. Callers may change the 30-day
            // default before Run.
            Logdays = 30; // Default value is 30 days.
        }
        
        public override SdCmdTbl.Status Run()
        {
            try
            {
                // Without a site name no lookup can match, so the command reports Incomplete.
                if (string.IsNullOrEmpty(WebSiteName))
                {
                    return SdCmdTbl.Status.CompletedButRepliedIncomplete;    
                }

                // When IIS is not installed there is nothing to collect, and that counts as
                // success.
                if (!SdProd.IsInstalled(Db, "MsftIIS"))
                {
                    return SdCmdTbl.Status.CompletedButRepliedSuccess;    
                }
                
                SdVersion CurVer = new SdVersion(SdVersion.Type.FourPart, SdProd.GetVersion(Db, "MsftIIS"));
                // A BIsGreater result from the comparison with "7.0" selects the older lookup. Any
                // other result, equality included, takes the IIS 7 and above lookup.
                if (CurVer.CompareTo("7.0") == SdVersion.Result.BIsGreater)
                {
                    string logFileDirectory = GetIIS6LogFileDirectory();
                    CollectIISLogFiles(logFileDirectory); 
                }
                else
                {
                    string logFileDirectory = GetIIS7AboveLogFileDirectory();
                    CollectIISLogFiles(logFileDirectory); 
                }

                // Success is returned even when the lookup finds no directory. In that case
                // CollectIISLogFiles does nothing, and it reports its own errors instead of
                // throwing them.
                return SdCmdTbl.Status.CompletedButRepliedSuccess;
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.Both, Db);    
            }

            return SdCmdTbl.Status.CompletedButRepliedError;
        }

        private void CollectIISLogFiles(string LogFileDirectory)
        {
            try
            {
                if (!string.IsNullOrEmpty(LogFileDirectory))
                {
                    //Collect both the log folder and its sub- folder files for the specified time
                    ScTextFile files = new ScTextFile();
                    files.Path = Path.Combine(LogFileDirectory, "*.log");
                    files.ExpandBy = ExpandBy.Item;
                    files.SystemView = SystemView.OldView;
                    files.LastDays = Logdays;
                    
                    ScTextFile files2 = new ScTextFile();
                    // The "**" segment reaches log files in subfolders, while the first spec
                    // covers only the directory itself.
                    files2.Path = Path.Combine(LogFileDirectory, "**\\*.log");
                    files2.ExpandBy = ExpandBy.Item;
                    files2.SystemView = SystemView.OldView;
                    files2.LastDays = Logdays;
                    
                    ScTextFiles scIISlogs = new ScTextFiles();
                    scIISlogs.Items.Add(files);
                    scIISlogs.Items.Add(files2);
                    // The name, the first group and the optional view's group all use ForProduct
                    // plus "IISLogFiles", so these three must stay in step.
                    scIISlogs.Name = ForProduct + "IISLogFiles";
                    scIISlogs.Groups.Add(ForProduct + "IISLogFiles");

                    if (!string.IsNullOrEmpty(ProductGroupName))
                        scIISlogs.Groups.Add(ProductGroupName);

                    if (!string.IsNullOrEmpty(ViewPath))
                    {
                        ViewTextFileList views = new ViewTextFileList();
                        views.Path = ViewPath;
                        views.Groups.Add(ForProduct + "IISLogFiles");
                        scIISlogs.Views.Add(views);
                    }

                    scIISlogs.DirectCmd(new ObjectName(this), ForProduct + "IISLogFiles", null);
                }
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.Both, Db);    
            }
        }

        private string GetIIS6LogFileDirectory()
        {
            try
            {
                ICollection<Tables.IISDir> webSites = Tables.IISDir.LookupWebSites(Db);
                if (webSites != null && webSites.Count > 0)
                {
                    string logFileDirectory = string.Empty;

                    foreach (Tables.IISDir iisDirectory in webSites)
                    {
                        IISProperty iisserverComm = iisDirectory.LookupProperty(Db, "ServerComment", false);
                        // The match is a case-sensitive substring test, so a WebSiteName of
                        // "Default" matches a ServerComment of "Default Web Site". The first match
                        // returns at once, even when its log path is empty.
                        if (iisserverComm != null && !string.IsNullOrEmpty(iisserverComm.Value)
                            && iisserverComm.Value.Contains(WebSiteName))
                        {
                            logFileDirectory = GetLogFilePath(iisDirectory);
                            return logFileDirectory;
                        }
                    }

                    //If not find from default web site check if custom web application directory exist 
                    ICollection<Tables.IISDir> iisVirDirs = Tables.IISDir.GetAllVirtualDirectories(Db);
                    // Virtual directories are searched only when at least one web site was found.
                    // With no sites, the method falls through to an empty result.
                    if (iisVirDirs != null && iisVirDirs.Count > 0)
                    {
                        foreach (Tables.IISDir iisDirs in iisVirDirs)
                        {
                            if (iisDirs.Path.Contains(WebSiteName))
                            {
                                logFileDirectory = GetLogFilePath(iisDirs);
                                return logFileDirectory;
                            }
                        }
                    }

                    return logFileDirectory;
                }
            }
            catch
            {
            }

            // Any lookup exception is swallowed here without a report, and an empty directory is
            // returned.
            return string.Empty;
        }

        private string GetLogFilePath(Tables.IISDir dir)
        {
            IISProperty logFileDir = dir.LookupProperty(Db, "LogFileDirectory", true);

            if (logFileDir == null || string.IsNullOrEmpty(logFileDir.Value))
                return string.Empty;

            string logFileDirectory = (logFileDir.Value).ToString();

            //Incase if default log-directory divided by ';' seprator, fetch the first log path from the list.
            //For exmaple: D:\Inetpub\LOGS\LogFiles;Server=TestServer
            int firstIndex = logFileDirectory.IndexOf(';');
            // The test firstIndex > 0 leaves a value that starts with ';' unchanged.
            if (firstIndex > 0)
                logFileDirectory = logFileDirectory.Remove(firstIndex);

            // Environment variables are expanded, so "%SystemDrive%\logs" becomes the variable's
            // value followed by "\logs".
            return System.Environment.ExpandEnvironmentVariables(logFileDirectory);
        }

        private string GetIIS7AboveLogFileDirectory()
        {
            try
            {
                ICollection<Tables.IISDir> webApplications = Tables.IISDir.GetAllWebApplications(Db);
                if (webApplications != null && webApplications.Count > 0)
                {
                    string logFileDirectory = string.Empty;
                    foreach (Tables.IISDir iisDirectory in webApplications)
                    {
                        // Only applications that have a name and whose Path contains WebSiteName
                        // are checked. The first one with a non-empty "logFile.directory" wins,
                        // and no ';' splitting is applied.
                        if (!string.IsNullOrEmpty(iisDirectory.Name) &&  iisDirectory.Path.Contains(WebSiteName))
                        {
                            IISProperty fileDir = iisDirectory.LookupProperty(Db, "logFile.directory", true);
                            if (fileDir != null && !string.IsNullOrEmpty(fileDir.Value))
                            {
                                logFileDirectory = System.Environment.ExpandEnvironmentVariables(fileDir.Value);
                                break;
                            }
                        }    
                    }

                    return logFileDirectory;

                }
            }
            catch (Exception ex)
            {
                // Unlike the older lookup, this one reports a failure before returning the empty
                // result.
                ex.ReportTo(ReportException.To.Both, Db);    
            }

            return string.Empty;
        }
    }
}
