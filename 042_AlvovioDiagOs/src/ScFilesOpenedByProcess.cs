/*
 * Records the kernel objects held open by the processes named in ProcessList. For each configured
 * name, every running process with that name is found. OpenedObjectInfo lists that process's open
 * objects, and each object becomes an OpenedFilesTbl row with its handle, name, type and owner
 * PID.
 */
using System;
using System.Diagnostics;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Collections.Generic;
using Alvovio.Diag.Framework.WinApi;
using System.Windows.Markup;
using System.Security.Permissions;
using Process = System.Diagnostics.Process;

namespace Alvovio.Diag.Os
{
    public class ScOwnerProcess : ScriptItem
    {
        public string OwnerProcessName { get; set; }
    }

    [ContentProperty("ProcessList")]
    public class ScFilesOpenedByProcess : Collector
    {
        public List<ScOwnerProcess> ProcessList { get; set; }

        public ScFilesOpenedByProcess()
        {
            ProcessList = new List<ScOwnerProcess>();
        }

        /// <summary>
        /// Reading another process's handles goes through unmanaged code, hence the demand.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public override SdCmdTbl.Status Run()
        {
            foreach (ScOwnerProcess OwnerProcess in ProcessList) {
                // An exception for one name silently ends that name's work, which may leave some
                // of its rows written, and moves on. The command always reports Completed.
                try {
                    Process[] Processes = Process.GetProcessesByName(OwnerProcess.OwnerProcessName);
                    foreach(Process proc in Processes) {
                        List<OpenedObjectInfo> ObjectList = OpenedObjectInfo.GetObjectsOpenedBy(proc.Id);
                        foreach(OpenedObjectInfo objInfo in ObjectList) {
                            WriteOpenedFileInfo(Db, objInfo);
                        }
                    }
                }
                catch {}
            }
            return SdCmdTbl.Status.Completed;
        }

        void WriteOpenedFileInfo(Db db, OpenedObjectInfo objInfo)
        {
            Sql<OpenedFilesTbl> sql = new Sql<OpenedFilesTbl>(db);
            sql.AddField(OpenedFilesTbl.HandleID_LTH, objInfo.HandleID);
            sql.AddField(OpenedFilesTbl.ObjectName_LTH, objInfo.Name);
            sql.AddField(OpenedFilesTbl.ObjectType_LTH, (int)objInfo.Type);
            sql.AddField(OpenedFilesTbl.OwnerPID, objInfo.OwnerID);
            // Insert errors do not throw, so one bad row does not stop the remaining objects.
            sql.Insert(DbException.Throw.No);
        }
    }
}
