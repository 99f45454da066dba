namespace Alvovio.Diag.Framework.WinApi.TaskScheduler1
{
    using System;
    using System.Runtime.InteropServices;

    //
    // COM References:
    //   See: Task Scheduler 1.0 (mstask.h). ITask derives from IScheduledWorkItem through IUnknown:
    //   members stand in vtable order. The _VtblGap entries skip the slots of methods not called
    //   (the 29 IScheduledWorkItem methods and SetApplicationName, then each setter); each getter
    //   returns a CoTaskMem string that the marshaller frees.
    //

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("148BD524-A2AB-11CE-B11F-00AA00530503")]
    public interface ITask
    {
        void _VtblGap1_30();

        string ApplicationName { [return: MarshalAs(UnmanagedType.LPWStr)] get; }

        void _VtblGap2_1();

        string Parameters { [return: MarshalAs(UnmanagedType.LPWStr)] get; }

        void _VtblGap3_1();

        string WorkingDirectory { [return: MarshalAs(UnmanagedType.LPWStr)] get; }
    }
}
