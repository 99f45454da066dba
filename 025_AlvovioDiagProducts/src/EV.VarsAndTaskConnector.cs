/*
 * Defines the variable keys for the install paths of three products, the task state and start
 * option enums, and a COM dispatch interface for starting, stopping, pausing and querying tasks by
 * entry ID. The enums are the value types that the interface's methods take and return.
 */
using System;
using System.DirectoryServices;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using Alvovio.Diag.Tables;
using Alvovio.Diag;

namespace Alvovio.Diag.Products
{
    public static class EVVar
    {
        /// <summary>
        /// Each key is the product prefix, a dot and the setting name, and the prefix is what keeps
        /// the three InstallPath keys apart.
        /// </summary>
        public const string InstallPath = @"EV.InstallPath";
    }

    public static class CAVar
    {
        public const string InstallPath = @"CA.InstallPath";
    }

    public static class DAVar
    {
        public const string InstallPath = @"DA.InstallPath";
    }

    /// <summary>
    /// The members are numbered implicitly from Stopped = 0 to NotInSchedule = 13. GetTaskState and
    /// RunNow return these numbers across COM, so reordering or inserting members would change
    /// which name a returned value maps to.
    /// </summary>
    enum EVTaskState
    {
        Stopped,
        Running,
        Paused,
        Disabled,
        Loading,
        Stopping,
        Failed,
        Refreshing,
        TaskControllerNotRunning,
        Error,
        Completed,
        CompletedWithErrors,
        Queued,
        NotInSchedule

    };

    /// <summary>
    /// Internally is 0 and FromAPI is 1, as passed to StartTaskEx, so their order must stay fixed.
    /// </summary>
    enum EVTaskStartOptions
    {
        Internally, //Not using API
        FromAPI
    };

    //Interface used to connect to an external automation API of EV to retrieve task state & start & stop a task.
    [ComImport, Guid("F0A214F6-3190-4835-B290-F09AECCAB423"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    interface ITaskConnector
    {
        /// <summary>
        /// The interface is dispatch-only, so each call is routed by its DispId number and not by
        /// its method name. The numbers must match the server's.
        /// </summary>
        [DispId(1)]
        Int32 StartTask([In, MarshalAs(UnmanagedType.BStr)] string TaskEntryID);

        [DispId(2)]
        Int32 StopTask([In, MarshalAs(UnmanagedType.BStr)] string TaskEntryID);

        [DispId(3)]
        Int32 PauseTask([In, MarshalAs(UnmanagedType.BStr)] string TaskEntryID);

        [DispId(4)]
        Int32 ContinueTask([In, MarshalAs(UnmanagedType.BStr)] string TaskEntryID);

        [DispId(5)]
        Int32 RestartTask([In, MarshalAs(UnmanagedType.BStr)] string TaskEntryID);

        /// <summary>
        /// The state comes back as the return value, and a second state is written into
        /// pSlaveState, so the caller passes an initialized variable by ref.
        /// </summary>
        [DispId(6)]
        EVTaskState GetTaskState([In, MarshalAs(UnmanagedType.BStr)] string TaskEntryID, ref EVTaskState pSlaveState);

        [DispId(7)]
        EVTaskState RunNow([MarshalAs(UnmanagedType.BStr)] string taskEntryId, 
        Object parameters, [MarshalAs(UnmanagedType.VariantBool)] bool reportMode);

        [DispId(8)]
        Int32 StartTaskEx([MarshalAs(UnmanagedType.BStr)] string TaskEntryID, 
        EVTaskStartOptions StartOptions);

        [DispId(9)]
        Int32 StartSubTask([MarshalAs(UnmanagedType.BStr)] string TaskEntryID, [MarshalAs(UnmanagedType.BStr)] string SubTaskEntryID);

        [DispId(10)]
        Int32 StopSubTask([MarshalAs(UnmanagedType.BStr)] string TaskEntryID, [MarshalAs(UnmanagedType.BStr)] string SubTaskEntryID);

        [DispId(11)]
        Int32 RestartSubTask([MarshalAs(UnmanagedType.BStr)] string TaskEntryID, [MarshalAs(UnmanagedType.BStr)] string SubTaskEntryID);
    };
}
