/*
 * Records the loaded modules of one process. For each module it collects the module's file through
 * FileInfoCollector, inserts a row linking the process ID, the module name and the file ID, and
 * hands back the first module's file ID as the process image ID. Write is the entry point; the
 * constructor does all the work, and ImageUID is the only state it keeps. A separate static method
 * builds the grid view that joins these rows to the process table.
 */
using System;
using System.Diagnostics;
using Alvovio.Diag.Framework;
using System.ComponentModel;
using Alvovio.Diag.Tables;
using Process = System.Diagnostics.Process;

namespace Alvovio.Diag.Os
{
    class ProcessModule
    {
        enum ProcessModuleStr {FileName, ModuleName}
        long ImageUID = 0;  //primary ImageUID of a process, which is the first module's FileUid

        /// <summary>
        /// Returns 0 in three cases: the process is 64-bit, it has no modules, or an exception
        /// other than cancellation stops the loop before the first module's file is collected.
        /// </summary>
        public static long Write(Db db, FileInfoCollector dcFile, Process process, int processId, int processBit, BackgroundWorker worker)
        {
            return (new ProcessModule(db, dcFile, process, processId, processBit, worker)).ImageUID;
        }//end Write

        internal ProcessModule(Db db, FileInfoCollector dcFile, Process process, int processId, int processBit, BackgroundWorker worker)
        {
            if (processBit == 64) 
                return; //64-bit driver's file used to crash TestDiag GUI
            try
            {
                // Only the first module in process.Modules sets ImageUID. The flag is cleared
                // right after, so later modules only add rows.
                bool isPrimaryImage = true;
                foreach (System.Diagnostics.ProcessModule processModule in process.Modules)
                {
                    if (worker != null)
                        worker.CheckForCancel();
                    // A new Sql builder is made for each module, so each module becomes its own
                    // insert.
                    Sql<ProcessModuleTbl> sqlOut = new Sql<ProcessModuleTbl>(db);
                    if (isPrimaryImage)
                    {
                        ImageUID = GetProcessModuleFileId(dcFile, processModule, processBit);
                        isPrimaryImage = false;
                    }
                    sqlOut.AddField(ProcessModuleTbl.ProcessIDFK, processId);
                    sqlOut.AddField(ProcessModuleTbl.ModuleName_LTH, GetProcessModuleStr(ProcessModuleStr.ModuleName, processModule));
                    sqlOut.AddField(ProcessModuleTbl.FileUidFK, GetProcessModuleFileId(dcFile, processModule, processBit));
                    sqlOut.Insert();
                }//end foreach 
            }
            catch (OperationCanceledException)
            {
                // Cancellation is passed on to the caller. Any other exception ends the loop
                // silently, keeping the rows already inserted and any ImageUID already set.
                throw;
            }
            catch (Exception)
            { }
        }//end ctor       

        private string GetProcessModuleStr(ProcessModuleStr processModuleStr, System.Diagnostics.ProcessModule processModule)
        {
            //the following is designed to catch exceptions made here or by called methods
            try
            {
                switch (processModuleStr)
                {
                    case ProcessModuleStr.FileName: return processModule.FileName;
                    case ProcessModuleStr.ModuleName: return processModule.ModuleName;
                }
            }
            catch (Exception){}
            // Reached when the property throws or the selector matches no case, so callers get an
            // empty string rather than an exception.
            return string.Empty;
        }//end GetProcessModuleStr

        //process.Modules[0] is always the process ImageUID
        private long GetProcessModuleFileId(FileInfoCollector dcFile, System.Diagnostics.ProcessModule processModule, int processBit)
        {
            string filename = GetProcessModuleStr(ProcessModuleStr.FileName, processModule);
            long tempImageUID;
            // processBit picks the file-system view: 32 uses Win32, and any other value uses
            // Win64.
            if (processBit == 32)
                tempImageUID = dcFile.CollectFileInfo(filename, SystemView.Win32);
            else
                tempImageUID = dcFile.CollectFileInfo(filename, SystemView.Win64);
            return tempImageUID;
        }//end GetProcessModuleFileId

        internal static void WriteViewModules(Db db)
        {
            // The query starts from the module table and puts the process's leading columns first
            // through the inner join on process ID. It then adds the module name, then file
            // columns resolved through FileUidFK.
            Sql sql = new Sql(db, ProcessModuleTbl.ToString());
            sql.AddFields(ScProcessAll.ProcessFirstFields());
            sql.Join(SqlInst.JoinType.Inner, ProcessTbl.ProcessID_LTH, ProcessModuleTbl.ProcessIDFK);
            sql.AddFields(new Field[] { ProcessModuleTbl.ModuleName_LTH });
            FsFiles.DisplayFileColumns(sql, ProcessModuleTbl.FileUidFK, false);
            SdvView scView = new ScGridView(sql, new ObjectName(), "Os_LT\\Processes_LT\\Module_LT");
            scView.Write(db);
        }//end WriteViewModules
    }//end class ProcessModule
}//end namespace
