/*
 * Removes the database data that one script file produced. It first looks up the script file's row
 * by File and Name, then loads its Script from an assembly resource or a loose file, adds any
 * reports the script declares, and calls the script's own DeleteFromDb. A failed row lookup
 * returns false. Load failures and CanRun=false are logged, after which the row status is still
 * updated and true is returned. Cancellation is the only error passed back to the caller.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Framework
{
    public class DeleteScriptFile : ScriptFileLoader
    {
        public DeleteScriptFile() {}
        public DeleteScriptFile(string file, string name) { File = file; Name = name; }

        public string File { get; set; }
        public string Name { get; set; }

        public bool DeleteFromDb(BackgroundWorker worker, string scanGuid)
        {
            // This must run first: it sets the SdProdScriptFile property that every later step and
            // log entry reads. When the lookup fails it has already written its own log entry.
            if(!SetSdProdScriptFile(this)) return false; // logging handled in this method
            
            WriteLogEntry(SdCmdLogTbl.EntryType.StartScriptFile, "Deleting database data from Resource Name: " + GetResourceName() + Environment.NewLine + 
                                                "Resource: " + SdProdScriptFile.ResourceName + Environment.NewLine + 
                                                "File: " + Path.GetFileName(SdProdScriptFile.ResourceFile));
            try
            {
                Script script = LoadScript<Script>(
                    SdProdScriptFile.ResourceFile, SdProdScriptFile.ResourceName, scanGuid,
                    SdProdScriptFile.ResourceName);

                // A null script means LoadScript has already logged and pinged the failure, so
                // nothing more is reported here.
                if (script != null && script.CanRun)
                {
                    try
                    {
                        // A failure to stamp the scan guid on the script root is ignored, so the
                        // delete still goes ahead.
                        script.GetScriptRoot().ScanGuid = scanGuid;
                    }
                    catch (Exception) {}

                    if (script.AddReports.Count > 0)
                    {
                        AddReports(script, scanGuid, Path.GetFileName(SdProdScriptFile.ResourceFile));
                    }
                    script.DeleteFromDb(worker, SdProdScriptFile.ResourceName, string.Empty,
                        SdProdScriptFile.ForProduct, scanGuid);
                }
                else if (script != null) WriteLogEntry(SdCmdLogTbl.EntryType.ScriptCancelled, "CanRun=false");
            }
            catch (OperationCanceledException)
            {
                // Rethrown so that ScriptEngineDelete stops its loop over files. Any other
                // exception is logged and pinged, and the status update below still runs.
                throw;
            }
            catch(Exception e)
            {
                WriteLogEntry(SdCmdLogTbl.EntryType.CmdExceptionNotReported, e.ToString());
                ScanCmdError.SendPing(SdCmdTbl.Status.SuccessCompleted, scanGuid, "Load_Xaml_Exception", Path.GetFileName(SdProdScriptFile.ResourceName), e);
            }

            using (var db = ScGlobal.Sdb.OpenDb())
            {
                // Reached after success, load failure or a caught exception alike, so the status
                // is written in all of these cases.
                SdProdScriptFile.UpdateStatus(db, SdProdScanTbl.StatusType.Started);
            }
            WriteLogEntry(SdCmdLogTbl.EntryType.EndScriptFile, "Completed deleting data from database for: " + GetLoggingName());
            return true;
        }
    }
}
