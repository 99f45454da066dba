/*
 * Base class for objects that work on one product script file row. It loads the row's XAML Script
 * either from a loose file or from a manifest resource in a verified assembly. It also provides
 * logging and naming helpers and runs the script's AddReport entries. Most members read
 * SdProdScriptFile, so the row must first be set, either through the constructor or through
 * SetSdProdScriptFile, which DeleteScriptFile calls.
 */
using System;
using System.IO;
using System.Windows;
using System.Xaml;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Framework
{
    public abstract class ScriptFileLoader
    {
        /// <summary>
        /// Only the constructor and SetSdProdScriptFile set this property. GetResourceName,
        /// GetLoggingName and DeleteScriptFile all read it without checking for null.
        /// </summary>
        protected SdProdScriptFile SdProdScriptFile { get; private set; }
        protected ScriptFileLoader() {}
        protected ScriptFileLoader(SdProdScriptFile sdProdScriptFile) { SdProdScriptFile = sdProdScriptFile; }

        internal T LoadScript<T>(string file, string resourceName, string scanGuid, string source)
            where T : Script
        {
            Stream stream;
            // The resource name is used as a loose file path only when the assembly path does not
            // exist and a file by that name does exist. In every other case the assembly is
            // loaded.
            if (!File.Exists(file) && File.Exists(resourceName))
                stream = File.OpenRead(resourceName);
            else
            {
                var assembly = VerifiedAssembly.LoadFrom(file);
                stream = assembly.GetManifestResourceStream(resourceName);
            }
            // The cast throws if the XAML root is not a T.
            if (stream != null) return (T)XamlServices.Load(stream);

            string dbg;
            // The debug text changes with whether a file path was given, so the log tells which
            // way of opening failed.
            if (String.IsNullOrEmpty(file))
            {
                dbg = "OpenRead = NULL" + Environment.NewLine +
                      "File: " + Path.GetFileName(file) + Environment.NewLine +
                      "Source: " + source;
            }
            else
            {
                dbg = "GetManifestResourceStream = NULL" + Environment.NewLine +
                      "Resource: " + resourceName + Environment.NewLine +
                      "File: " + Path.GetFileName(file) + Environment.NewLine +
                      "Source: " + source;
            }
            WriteLogEntry(SdCmdLogTbl.EntryType.WriteError, dbg);
            ScanCmdError.SendPing(SdCmdTbl.Status.StoppedByError, scanGuid,
                                                "Cant_Load_Xaml", source,
                                                dbg);
            // Returning null marks a failed load. Callers test for null, and the error has already
            // been logged and pinged.
            return null;
        }

        protected string GetResourceName()
        {
            string[] s = SdProdScriptFile.ResourceName.Split('.');
            // Keeps the last two dot-separated parts, so "A.B.Main.xaml" gives "Main.xaml". Names
            // with fewer parts are returned whole.
            if (s.Length >= 2) return s[s.Length - 2] + "." + s[s.Length - 1];
            return SdProdScriptFile.ResourceName;
        }

        protected void WriteLogEntry(SdCmdLogTbl.EntryType logCmd, string logEntry)
        {
            using (var db = ScGlobal.Sdb.OpenDb())
            {
                try
                {
                    // Before a row is set, the entry is written without a row id.
                    if(SdProdScriptFile == null)
                        new SdCmdLog(new ObjectName(), logCmd, logEntry).Write(db);
                    else 
                        new SdCmdLog(SdProdScriptFile.RowId, new ObjectName(this), logCmd, logEntry).Write(db);
                }
                catch (DbException) {}
            }
        }

        protected bool SetSdProdScriptFile(DeleteScriptFile deleteScriptFile)
        {
            using (var db = UserSdb.Current.Sdb.OpenDb())
            {
                try
                {
                    // A null lookup result also ends up in the catch, through the dereference on
                    // the next statement. Either way the method logs and returns false.
                    SdProdScriptFile = SdProdScriptFile.LookupByResourceName(
                        db, deleteScriptFile.File, deleteScriptFile.Name);
                    // The path is joined with the execution directory as stored, without the
                    // casing correction that ScriptEngine applies.
                    SdProdScriptFile.ResourceFile = Path.Combine(ScGlobal.ExecutionDir,
                                                                 SdProdScriptFile.ResourceFile);
                    return true;
                }
                catch (Exception)
                {
                    WriteLogEntry(SdCmdLogTbl.EntryType.WriteError, string.Format(
                        "Unable to find file '{0}', resource '{1}' in SdProdScriptFileTbl",
                        deleteScriptFile.File, deleteScriptFile.Name));
                    return false;
                }
            }
        }

        protected string GetLoggingName()
        {
            // If the directory part fails, the method falls back to the file name alone, and then
            // to an error text, so it does not throw.
            try { return "File: " + Path.GetFileName(SdProdScriptFile.ResourceFile) + Environment.NewLine +
                         "Path: " + Path.GetDirectoryName(SdProdScriptFile.ResourceFile); }
            catch(Exception) {}
            try { return "File: " + Path.GetFileName(SdProdScriptFile.ResourceFile); }
            catch(Exception e) { return "File name error: " + e; }
        }

        protected void AddReports(Script script, string scanGuid, string sourceFile)
        {
            // Each AddReport is passed this loader, so it can work with the current script file
            // row.
            foreach (AddReport addReport in script.AddReports)
                addReport.AddToScriptFile(this, script, scanGuid, sourceFile);
        }
    }
}
