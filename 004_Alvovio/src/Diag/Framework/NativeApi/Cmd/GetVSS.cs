using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Alvovio.Diag.Framework.NativeApi.Cmd.VSSCore;

namespace Alvovio.Diag.Framework.NativeApi.Cmd
{
    /// <summary>
    /// The VSS writers and their status, read in the NativeApi host (VSS takes a caller of the
    /// system's own bitness): the writer metadata and status are gathered as vssadmin does.
    /// </summary>
    public class GetVSSWriters : NativeApiCmd
    {
        protected override object Execute(object parameter)
        {
            var list = new List<VSSWriterDat>();
            IVssBackupComponents backup = Vss.Create();
            try
            {
                Vss.Wait(backup.GatherWriterMetadata());
                Vss.Wait(backup.GatherWriterStatus());
                uint count = backup.GetWriterStatusCount();
                for (uint i = 0; i < count; i++)
                {
                    Guid instance, writer;
                    string name;
                    VssWriterState state;
                    int failure;
                    backup.GetWriterStatus(i, out instance, out writer, out name, out state, out failure);
                    list.Add(new VSSWriterDat
                    {
                        WriterName = name,
                        WriterId = writer.ToString("B"),
                        InstanceId = instance.ToString("B"),
                        State = state,
                        Error = (VssWriterError)failure
                    });
                }
                backup.FreeWriterStatus();
            }
            finally
            {
                Marshal.ReleaseComObject(backup);
            }
            return list;
        }
    }

    /// <summary>The registered VSS providers, read in the NativeApi host.</summary>
    public class GetVSSProviders : NativeApiCmd
    {
        protected override object Execute(object parameter)
        {
            var list = new List<VSSProviderDat>();
            IVssBackupComponents backup = Vss.Create();
            IntPtr prop = Marshal.AllocCoTaskMem(1024); // VSS_OBJECT_PROP: type, then the union (8-aligned)
            try
            {
                IVssEnumObject objects = backup.Query(Guid.Empty, Vss.OBJECT_NONE, Vss.OBJECT_PROVIDER);
                uint fetched;
                while (objects.Next(1, prop, out fetched) == 0 && fetched == 1)
                {
                    var p = (VssProviderProp)Marshal.PtrToStructure(prop + 8, typeof(VssProviderProp));
                    list.Add(new VSSProviderDat
                    {
                        ProviderName = Marshal.PtrToStringUni(p.Name),
                        ProviderID = p.ProviderId.ToString("B"),
                        ProviderType = p.Type.ToString(),
                        ProviderVer = Marshal.PtrToStringUni(p.Version)
                    });
                    Marshal.FreeCoTaskMem(p.Name);
                    Marshal.FreeCoTaskMem(p.Version);
                }
                Marshal.ReleaseComObject(objects);
            }
            finally
            {
                Marshal.FreeCoTaskMem(prop);
                Marshal.ReleaseComObject(backup);
            }
            return list;
        }
    }
}

namespace Alvovio.Diag.Framework.NativeApi.Cmd.VSSCore
{
    //
    // COM References (check on Windows):
    //   See: vsbackup.h (IVssBackupComponents, CreateVssBackupComponentsInternal in VssApi.dll),
    //   vss.h (IVssAsync, IVssEnumObject, VSS_OBJECT_PROP, VSS_PROVIDER_PROP, VSS_WRITER_STATE),
    //   vsserror.h (the writer failures). Members stand in vtable order; _VtblGap skips those not called.
    //

    /// <summary>VSS_WRITER_STATE</summary>
    public enum VssWriterState
    {
        Unknown = 0,
        Stable = 1,
        WaitingForFreeze = 2,
        WaitingForThaw = 3,
        WaitingForPostSnapshot = 4,
        WaitingForBackupComplete = 5,
        FailedAtIdentify = 6,
        FailedAtPrepareBackup = 7,
        FailedAtPrepareSnapshot = 8,
        FailedAtFreeze = 9,
        FailedAtThaw = 10,
        FailedAtPostSnapshot = 11,
        FailedAtBackupComplete = 12,
        FailedAtPreRestore = 13,
        FailedAtPostRestore = 14,
        FailedAtBackupShutdown = 15,
        VSS_WS_STABLE = Stable // vss.h's name (RHC_VSSWriterStatus)
    }

    /// <summary>The failure a writer reports (an HRESULT of vsserror.h; 0 when none).</summary>
    public enum VssWriterError
    {
        NoError = 0,
        InconsistentSnapshot = unchecked((int)0x800423F0),
        OutOfResources = unchecked((int)0x800423F1),
        Timeout = unchecked((int)0x800423F2),
        Retryable = unchecked((int)0x800423F3),
        NonRetryable = unchecked((int)0x800423F4),
        RecoveryFailed = unchecked((int)0x800423F5),
        PartialFailure = unchecked((int)0x80042336),
        StatusNotAvailable = unchecked((int)0x80042409)
    }

    /// <summary>VSS_PROVIDER_TYPE</summary>
    public enum VssProviderType
    {
        Unknown = 0,
        System = 1,
        Software = 2,
        Hardware = 3,
        FileShare = 4
    }

    [Serializable]
    public class VSSWriterDat
    {
        public string WriterName { get; set; }
        public string WriterId { get; set; }
        public string InstanceId { get; set; }
        public VssWriterError Error { get; set; }
        public VssWriterState State { get; set; }
    }

    [Serializable]
    public class VSSProviderDat
    {
        public string ProviderName { get; set; }
        public string ProviderID { get; set; }
        public string ProviderType { get; set; }
        public string ProviderVer { get; set; }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct VssProviderProp
    {
        public Guid ProviderId;
        public IntPtr Name;
        public VssProviderType Type;
        public IntPtr Version;
        public Guid VersionId;
        public Guid ClassId;
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("665C1D5F-C218-414D-A05D-7FEF5F9D5C86")]
    internal interface IVssBackupComponents
    {
        void _VtblGap1_2();
        void InitializeForBackup([MarshalAs(UnmanagedType.BStr)] string xml);
        void _VtblGap2_3();
        IVssAsync GatherWriterMetadata();
        void _VtblGap3_6();
        IVssAsync GatherWriterStatus();
        uint GetWriterStatusCount();
        void FreeWriterStatus();
        void GetWriterStatus(uint index, out Guid instanceId, out Guid writerId, [MarshalAs(UnmanagedType.BStr)] out string writerName,
                             out VssWriterState state, out int failure);
        void _VtblGap4_23();
        IVssEnumObject Query(Guid queriedObjectId, int queriedObjectType, int returnedObjectsType);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("507C37B4-CF5B-4E95-B0AF-14EB9767467E")]
    internal interface IVssAsync
    {
        void Cancel();
        void Wait(uint milliseconds);
        void QueryStatus(out int result, IntPtr reserved);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("AE1C7110-2F60-11D3-8A39-00C04F72D8E3")]
    internal interface IVssEnumObject
    {
        [PreserveSig]
        int Next(uint count, IntPtr props, out uint fetched);
    }

    internal static class Vss
    {
        public const int OBJECT_NONE = 1;
        public const int OBJECT_PROVIDER = 4;

        [DllImport("VssApi.dll")]
        private static extern int CreateVssBackupComponentsInternal(out IVssBackupComponents backup);

        /// <summary>Backup components ready for queries.</summary>
        public static IVssBackupComponents Create()
        {
            IVssBackupComponents backup;
            Marshal.ThrowExceptionForHR(CreateVssBackupComponentsInternal(out backup));
            backup.InitializeForBackup(null);
            return backup;
        }

        /// <summary>Wait for an asynchronous VSS call and throw if it failed.</summary>
        public static void Wait(IVssAsync async)
        {
            int result;
            async.Wait(uint.MaxValue);
            async.QueryStatus(out result, IntPtr.Zero);
            Marshal.ReleaseComObject(async);
            Marshal.ThrowExceptionForHR(result);
        }
    }
}
