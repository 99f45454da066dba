/*
 * Saves four Windows event logs to files in the private temp directory through the advapi32 event
 * log API and registers each file for collection. Run gathers the Enterprise Vault, Enterprise
 * Vault Converters, Application and System logs in a fixed order. Each log gets a number from 1 to
 * 4 that makes its command name unique. GatherEventLogs picks the file extension from the recorded
 * OS type, opens the log, backs it up and closes the handle. It then wraps the file in a text-file
 * item placed in the EV all-files view.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
    {
    public class ScEventLogScan : Collector
        {
        [DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError = true)]
        private static extern bool BackupEventLog(IntPtr hEventLog, string backupFile);
        [DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError = true)]
        static extern IntPtr OpenEventLog(string lpUNCServerName, string lpSourceName);
        [DllImport("advapi32.dll", SetLastError=true)]
        static extern bool CloseEventLog(IntPtr hEventLog);

        public override SdCmdTbl.Status Run()
            {
            try
                {
                // An exception from any log skips the remaining ones, and the command reports
                // AccessDenied.
                GatherEventLogs("Alvovio Enterprise Vault",1);
                GatherEventLogs("Alvovio Enterprise Vault Converters", 2);
                GatherEventLogs("Application", 3);
                GatherEventLogs("System", 4);

                return SdCmdTbl.Status.OK;
                }
            catch (Exception e)
                {
                new CmdLogEntry(this.Source, SdCmdLogTbl.EntryType.Errors, e.Message).Write(this.Db);
                }
            return SdCmdTbl.Status.AccessDenied;
            }

        private void GatherEventLogs(string LogName,int id)
            {
            string EventLogFilePath;
            // The OS type comes from the stored SdSystem record for the execution directory.
            SdSystem System = DbVarClass<SdSystem>.Lookup(this.Db, App.Current.ExecutionDir);
            // Any OS type above WinXP uses the .evtx extension. For example, the Application log
            // becomes Application.evtx in the private temp directory.
            if (System.OsType > Framework.SdOs.OsType.WinXP)
                {
                //For Vista and above we need to copy the file with .evtx extension
                EventLogFilePath = string.Format("{0}\\{1}.evtx", App.Current.PrivateTempDir, LogName);
                }
            else
                {
                EventLogFilePath = string.Format("{0}\\{1}.evt", App.Current.PrivateTempDir, LogName);
                }

            // The handle is opened, used only for the backup, and then closed, in that order.
            IntPtr eventLog = OpenEventLog(null, LogName);
            BackupEventLog(eventLog, EventLogFilePath);
            CloseEventLog(eventLog);

            ScTextFile EVTextFile = new ScTextFile();
            EVTextFile.Path = EventLogFilePath;
            EVTextFile.ExpandBy = ExpandBy.None;
            EVTextFile.SystemView = SystemView.kApplications;
            ViewTextFileList ViewItem = new ViewTextFileList();
            ViewItem.Path = "DataByApplication_LT\\Alvovio_LT\\EV_LT\\AllFiles_LT";
            ViewItem.Groups.Add("EVTextFiles");
            ScTextFiles EVTextFiles = new ScTextFiles();
            EVTextFiles.Items.Add(EVTextFile);
            EVTextFiles.Groups.Add("EVTextFiles");
            EVTextFiles.Views.Add(ViewItem);
            // The id suffix gives the names EVEventLogFiles1 to EVEventLogFiles4, so the four
            // commands never share a name.
            EVTextFiles.DirectCmd(new ObjectName(this), "EVEventLogFiles" +id);
            }
        }
    }
