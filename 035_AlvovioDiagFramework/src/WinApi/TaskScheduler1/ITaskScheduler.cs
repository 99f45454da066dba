namespace Alvovio.Diag.Framework.WinApi.TaskScheduler1
{
    using System;
    using System.Runtime.InteropServices;

    //
    // COM References (check on Windows):
    //   See: Task Scheduler 1.0 (mstask.h). ITaskScheduler and IEnumWorkItems derive from IUnknown:
    //   members stand in vtable order, _VtblGap skips SetTargetComputer and GetTargetComputer.
    //   Next returns an array of CoTaskMem strings that the caller frees.
    //

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("148BD527-A2AB-11CE-B11F-00AA00530503")]
    public interface ITaskScheduler
    {
        void _VtblGap1_2();

        IEnumWorkItems Enum();

        [return: MarshalAs(UnmanagedType.IUnknown)]
        object Activate([MarshalAs(UnmanagedType.LPWStr)] string name, [In] ref Guid riid);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("148BD528-A2AB-11CE-B11F-00AA00530503")]
    public interface IEnumWorkItems
    {
        [PreserveSig]
        int Next(uint count, out IntPtr names, out uint fetched);
    }

    /// <summary>The Task Scheduler 1.0 service object (CLSID_CTaskScheduler).</summary>
    public static class TaskScheduler
    {
        public static readonly Guid CLSID = new Guid("148BD52A-A2AB-11CE-B11F-00AA00530503");
    }
}
