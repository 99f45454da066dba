/*
 * Enumerates the file-system filters registered with the Filter Manager through fltlib.dll, and
 * the per-volume instances of a named filter, returning them as MiniFlt and MiniFltInst values.
 * Each public method first asks FindFirst with an empty buffer to learn the size. It then
 * allocates an UnmanagedMemory of that size, repeats FindFirst, and calls FindNext until it stops
 * returning S_OK, growing the buffer when a record does not fit. When the aggregate information
 * class is rejected with ERROR_INVALID_PARAMETER, the same walk is redone with the full
 * information class. The _Internal helpers parse each raw record at fixed byte offsets and map an
 * instance's volume device path to a drive letter through a lazily built, cached map.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.IO;
using System.Text;

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>
    /// One filter as parsed by the _Internal readers; fields that the chosen record layout does not
    /// carry keep their defaults or are set to zero or empty text.
    /// </summary>
    public struct MiniFlt {
        public int InstanceCount;
        public int Frame;
        public bool LegacyFilter;
        public string FilterName;
        public string Altitude;

        public override string ToString()
        {
            // Joins the fields with " | " in declaration order; null strings become empty text
            // through string concatenation.
            return InstanceCount + " | " + Frame + " | " + LegacyFilter + " | " + FilterName + " | " + Altitude;
        }
    }

    /// <summary>
    /// One filter instance on a volume. Status is only ever set to "Detached" and otherwise stays
    /// null, DriveLetter is filled in afterwards by ListMiniFilterInstance, and Name stays null for
    /// legacy records.
    /// </summary>
    public struct MiniFltInst
    {
        public bool LegacyFilter;
        public int Frame;
        public string Name;
        public string FilterName;
        public string VolumeName;
        public string DriveLetter;
        public string Status;
        public string Altitude;

        public override string ToString()
        {
            // Unlike MiniFlt's ToString, this one leaves out LegacyFilter and Frame.
            return Name + " | " + FilterName + " | " + VolumeName + " | " + DriveLetter + " | " + Status + " | " + Altitude;
        }
    }

    public class MiniFilterInformation
    {
        /// <summary>
        /// Returns an empty list rather than throwing when the size probe gives any code other than
        /// the two handled ones, or reports a size of zero bytes.
        /// </summary>
        public static List<MiniFlt> ListAllminiFilters()
        {
            int nBytesReturned;
            IntPtr hFilterHandle = IntPtr.Zero;
            List<MiniFlt> ret = new List<MiniFlt>();
            
            // The probe passes a null buffer and size 0, so a working call fails with
            // ERROR_INSUFFICIENT_BUFFER and puts the needed size in nBytesReturned; the handle
            // from this call is not used.
            uint nRes = _Internal.FilterFindFirst(_Internal.FILTER_INFORMATION_CLASS.FilterAggregateBasicInformation, IntPtr.Zero, 0, out nBytesReturned, out hFilterHandle);
            if (nRes == (uint)_Internal.HRESULT.ERROR_INSUFFICIENT_BUFFER)
            {// should be (if we need a new buffer)
             // only now I allocate it to the proper size
                if (nBytesReturned > 0)
                {
                    // The using block frees the unmanaged buffer on every exit path, including
                    // exceptions thrown by the record parsers.
                    using (UnmanagedMemory uFilterInformationBuffer = new UnmanagedMemory(nBytesReturned))
                    {
                        // and reexecute with a real buffer
                        nRes = _Internal.FilterFindFirst(_Internal.FILTER_INFORMATION_CLASS.FilterAggregateBasicInformation, uFilterInformationBuffer.Ptr, uFilterInformationBuffer.Size, out nBytesReturned, out hFilterHandle);
                        // Only this second, sized call opens the find handle that the loop and
                        // FilterFindClose below use.
                        if (nRes == (uint)_Internal.HRESULT.S_OK)
                        {
                            // The loop stops on the first code that is not S_OK, normally
                            // ERROR_NO_MORE_ITEMS once the enumeration is exhausted; that code is
                            // not checked separately.
                            do
                            {
                                // The byte count from the latest call is passed so the parser
                                // bounds its reads to what was written, not to the whole buffer,
                                // which may be larger after an earlier Expand.
                                ret.Add(_Internal.IntPtrToMiniFilter(uFilterInformationBuffer, nBytesReturned));

                                // and execute again for the next filter
                                nRes = _Internal.FilterFindNext(hFilterHandle, _Internal.FILTER_INFORMATION_CLASS.FilterAggregateBasicInformation, uFilterInformationBuffer.Ptr, uFilterInformationBuffer.Size, out nBytesReturned);
                                // A later record can be larger than the buffer; it is grown to the
                                // reported size and the same FindNext is retried once. If the
                                // retry still fails, the loop ends and the filters after it are
                                // not listed.
                                if ((nRes == (uint)_Internal.HRESULT.ERROR_INSUFFICIENT_BUFFER) && (nBytesReturned > 0))
                                {
                                    uFilterInformationBuffer.Expand(nBytesReturned);
                                    nRes = _Internal.FilterFindNext(hFilterHandle, _Internal.FILTER_INFORMATION_CLASS.FilterAggregateBasicInformation, uFilterInformationBuffer.Ptr, uFilterInformationBuffer.Size, out nBytesReturned);
                                }
                            }
                            while (nRes == (uint)_Internal.HRESULT.S_OK);

                            // The find handle is released here, after the loop and before the
                            // using block disposes the buffer.
                            _Internal.FilterFindClose(hFilterHandle);
                        }
                    }
                }      
            }
            else if(nRes == (uint)_Internal.HRESULT.ERROR_INVALID_PARAMETER)
            {
                // Fallback for a rejected aggregate class: the same probe, allocate and walk
                // sequence with FilterFullInformation.
                nRes = _Internal.FilterFindFirst(_Internal.FILTER_INFORMATION_CLASS.FilterFullInformation, IntPtr.Zero, 0, out nBytesReturned, out hFilterHandle);
                if (nRes == (uint)_Internal.HRESULT.ERROR_INSUFFICIENT_BUFFER)
                {// should be (if we need a new buffer)
                    // only now I allocate it to the proper size
                    if (nBytesReturned > 0)
                    {
                        using (UnmanagedMemory uFilterInformationBuffer = new UnmanagedMemory(nBytesReturned))
                        {
                            // and reexecute with a real buffer
                            nRes = _Internal.FilterFindFirst(_Internal.FILTER_INFORMATION_CLASS.FilterFullInformation, uFilterInformationBuffer.Ptr, uFilterInformationBuffer.Size, out nBytesReturned, out hFilterHandle);
                            if (nRes == (uint)_Internal.HRESULT.S_OK)
                            {
                                do
                                {
                                    // Records of this class go through IntPtrToMiniFilterFullInfo,
                                    // so every entry from this branch has a null Altitude and
                                    // LegacyFilter false.
                                    ret.Add(_Internal.IntPtrToMiniFilterFullInfo(uFilterInformationBuffer, nBytesReturned));

                                    // and execute again for the next filter
                                    nRes = _Internal.FilterFindNext(hFilterHandle, _Internal.FILTER_INFORMATION_CLASS.FilterFullInformation, uFilterInformationBuffer.Ptr, uFilterInformationBuffer.Size, out nBytesReturned);
                                    if ((nRes == (uint)_Internal.HRESULT.ERROR_INSUFFICIENT_BUFFER) && (nBytesReturned > 0))
                                    {
                                        uFilterInformationBuffer.Expand(nBytesReturned);
                                        nRes = _Internal.FilterFindNext(hFilterHandle, _Internal.FILTER_INFORMATION_CLASS.FilterFullInformation, uFilterInformationBuffer.Ptr, uFilterInformationBuffer.Size, out nBytesReturned);
                                    }
                                }
                                while (nRes == (uint)_Internal.HRESULT.S_OK);

                                _Internal.FilterFindClose(hFilterHandle);
                            }
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Lists the instances of the filter named by FilterName with the same probe, allocate,
        /// walk and fallback sequence as ListAllminiFilters, trying
        /// InstanceAggregateStandardInformation first and InstanceFullInformation after
        /// ERROR_INVALID_PARAMETER.
        /// </summary>
        public static List<MiniFltInst> ListMiniFilterInstance(string FilterName)
        {
            int nBytesReturned;
            IntPtr hInstanceHandle = IntPtr.Zero;
            List<MiniFltInst> ret = new List<MiniFltInst>();
            uint nRes = _Internal.FilterInstanceFindFirst(FilterName, _Internal.INSTANCE_INFORMATION_CLASS.InstanceAggregateStandardInformation, IntPtr.Zero, 0, out nBytesReturned, out hInstanceHandle);
            if (nRes == (uint)_Internal.HRESULT.ERROR_INSUFFICIENT_BUFFER)
            {
                if (nBytesReturned > 0)
                {
                    using (UnmanagedMemory uInstanceInformationBuffer = new UnmanagedMemory(nBytesReturned))
                    {
                        nRes = _Internal.FilterInstanceFindFirst(FilterName, _Internal.INSTANCE_INFORMATION_CLASS.InstanceAggregateStandardInformation, uInstanceInformationBuffer.Ptr, uInstanceInformationBuffer.Size, out nBytesReturned, out hInstanceHandle);
                        if (nRes == (uint)_Internal.HRESULT.S_OK)
                        {
                            do
                            {
                                MiniFltInst tmp = _Internal.IntPtrToMiniFilterInstance(FilterName,uInstanceInformationBuffer, nBytesReturned);
                                // The drive letter comes from looking up VolumeName in the cached
                                // device-to-letter map; volumes with no letter get null.
                                tmp.DriveLetter = _Internal.GetDriveLetter(tmp.VolumeName);
                                ret.Add(tmp);
                                nRes = _Internal.FilterInstanceFindNext(hInstanceHandle, _Internal.INSTANCE_INFORMATION_CLASS.InstanceAggregateStandardInformation, uInstanceInformationBuffer.Ptr, uInstanceInformationBuffer.Size, out nBytesReturned);
                                // Same grow-and-retry-once step as in the filter enumeration; a
                                // second failure ends the listing early.
                                if ((nRes == (uint)_Internal.HRESULT.ERROR_INSUFFICIENT_BUFFER) && (nBytesReturned > 0))
                                {
                                    uInstanceInformationBuffer.Expand(nBytesReturned);
                                    nRes = _Internal.FilterInstanceFindNext(hInstanceHandle, _Internal.INSTANCE_INFORMATION_CLASS.InstanceAggregateStandardInformation, uInstanceInformationBuffer.Ptr, uInstanceInformationBuffer.Size, out nBytesReturned);
                                }
                            }
                            while (nRes == (uint)_Internal.HRESULT.S_OK);

                            // The instance find handle is closed only after a successful sized
                            // FindFirst, before the buffer is disposed.
                            _Internal.FilterInstanceFindClose(hInstanceHandle);
                        }
                    }
                }
            }
            else if (nRes == (uint)_Internal.HRESULT.ERROR_INVALID_PARAMETER)
            {
                nRes = _Internal.FilterInstanceFindFirst(FilterName, _Internal.INSTANCE_INFORMATION_CLASS.InstanceFullInformation, IntPtr.Zero, 0, out nBytesReturned, out hInstanceHandle);
                if (nRes == (uint)_Internal.HRESULT.ERROR_INSUFFICIENT_BUFFER)
                {
                    if (nBytesReturned > 0)
                    {
                        using (UnmanagedMemory uInstanceInformationBuffer = new UnmanagedMemory(nBytesReturned))
                        {
                            nRes = _Internal.FilterInstanceFindFirst(FilterName, _Internal.INSTANCE_INFORMATION_CLASS.InstanceFullInformation, uInstanceInformationBuffer.Ptr, uInstanceInformationBuffer.Size, out nBytesReturned, out hInstanceHandle);
                            if (nRes == (uint)_Internal.HRESULT.S_OK)
                            {
                                do
                                {
                                    MiniFltInst tmp = _Internal.IntPtrToMiniFilterInstanceFullInfo(FilterName, uInstanceInformationBuffer, nBytesReturned);
                                    // Same lookup as in the aggregate branch; the full-information
                                    // parser has already filled VolumeName.
                                    tmp.DriveLetter = _Internal.GetDriveLetter(tmp.VolumeName);
                                    ret.Add(tmp);
                                    nRes = _Internal.FilterInstanceFindNext(hInstanceHandle, _Internal.INSTANCE_INFORMATION_CLASS.InstanceFullInformation, uInstanceInformationBuffer.Ptr, uInstanceInformationBuffer.Size, out nBytesReturned);
                                    if ((nRes == (uint)_Internal.HRESULT.ERROR_INSUFFICIENT_BUFFER) && (nBytesReturned > 0))
                                    {
                                        uInstanceInformationBuffer.Expand(nBytesReturned);
                                        nRes = _Internal.FilterInstanceFindNext(hInstanceHandle, _Internal.INSTANCE_INFORMATION_CLASS.InstanceFullInformation, uInstanceInformationBuffer.Ptr, uInstanceInformationBuffer.Size, out nBytesReturned);
                                    }
                                }
                                while (nRes == (uint)_Internal.HRESULT.S_OK);

                                _Internal.FilterInstanceFindClose(hInstanceHandle);
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Holds the fltlib and kernel32 imports, the record parsers and the drive-letter cache
        /// that both public methods share.
        /// </summary>
        internal class _Internal
        {
            #region constants and enums
            private const int MAX_PATH = 260;

            /// <summary>
            /// Declaration order fixes the numeric values 0, 1 and 2 passed to fltlib, so members
            /// must not be reordered or removed.
            /// </summary>
            internal enum FILTER_INFORMATION_CLASS
            {
                FilterFullInformation,
                FilterAggregateBasicInformation,
                FilterAggregateStandardInformation
            }

            /// <summary>
            /// As with FILTER_INFORMATION_CLASS, the implicit values 0 to 3 are what fltlib
            /// receives, so the order matters.
            /// </summary>
            internal enum INSTANCE_INFORMATION_CLASS
            {
                InstanceBasicInformation,
                InstancePartialInformation,
                InstanceFullInformation,
                InstanceAggregateStandardInformation
            }

            /// <summary>
            /// The fltlib functions return HRESULTs; each error here is a Win32 error code wrapped
            /// as 0x8007xxxx, and the values are compared as uint against the UInt32 results.
            /// </summary>
            internal enum HRESULT : uint
            {
                S_OK = 0,
                ERROR_INVALID_PARAMETER = 0x80070057,
                ERROR_INSUFFICIENT_BUFFER = 0x8007007a,
                ERROR_NO_MORE_ITEMS = 0x80070103
            }
            #endregion

            #region dllimport
            /// <summary>
            /// nBytesReturned receives the size needed or written, and hFilterHandle the find
            /// handle later passed to FilterFindNext and FilterFindClose.
            /// </summary>
            [DllImport("fltlib.dll", SetLastError = true)]
            internal extern static UInt32 FilterFindFirst([In] FILTER_INFORMATION_CLASS FilterInformationClass, IntPtr FilterInfoBuffer, int BufferSize, out int nBytesReturned, out IntPtr hFilterHandle);

            [DllImport("fltlib.dll", SetLastError = true)]
            internal extern static UInt32 FilterFindNext(IntPtr hFilterFind, [In] FILTER_INFORMATION_CLASS FilterInformationClass, IntPtr FilterInfoBuffer, int BufferSize, out int nBytesReturned);

            [DllImport("fltlib.dll", SetLastError = true)]
            internal extern static int FilterFindClose([In] IntPtr lpFindHandle);

            /// <summary>
            /// FilterName is marshalled as a null-terminated UTF-16 string.
            /// </summary>
            [DllImport("fltlib.dll", SetLastError = true)]
            internal extern static UInt32 FilterInstanceFindFirst([In, MarshalAs(UnmanagedType.LPWStr)] string FilterName, [In] INSTANCE_INFORMATION_CLASS InstanceInformationClass, IntPtr InstanceInfoBuffer, int BufferSize, out int nBytesReturned, out IntPtr hInstanceHandle);

            [DllImport("fltlib.dll", SetLastError = true)]
            internal extern static UInt32 FilterInstanceFindNext(IntPtr hInstanceFind, [In] INSTANCE_INFORMATION_CLASS FilterInformationClass, IntPtr InstanceInfoBuffer, int BufferSize, out int nBytesReturned);

            [DllImport("fltlib.dll", SetLastError = true)]
            internal extern static int FilterInstanceFindClose(IntPtr lpFindHandle);

            /// <summary>
            /// No CharSet is given, so the default ANSI marshalling applies to both strings; the
            /// return value is the number of characters stored, or 0 on failure.
            /// </summary>
            [DllImport("kernel32.dll", SetLastError = true)]
            internal extern static int QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);
            #endregion

            #region static systems
            static _Internal()
            {}
            #endregion

            #region private s
            /// <summary>
            /// Maps a DOS device target path to a drive name such as "C:". It is built on the first
            /// GetDriveLetter call and then kept for the rest of the process, so drives added later
            /// are not found.
            /// </summary>
            static Dictionary<string, string> Drives;

            /// <summary>
            /// Demands unmanaged-code permission from callers under code access security before the
            /// raw memory reads.
            /// </summary>
            [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
            internal static MiniFlt IntPtrToMiniFilter(UnmanagedMemory buffer, Int32 nBufferSize)
            {
                MiniFlt MyMiniFilter = new MiniFlt();
                // The read bound is the smaller of the reported size and the buffer size, narrowed
                // further by the record's first 32-bit value when that is positive and smaller.
                // For example, 80 with a 64-byte buffer gives 64, and a first value of 40 then
                // gives 40.
                nBufferSize = Math.Min(nBufferSize, buffer.Size);
                int nBytesReturned = Marshal.ReadInt32((IntPtr)buffer);
                if (nBytesReturned > 0 && nBytesReturned < nBufferSize)
                {
                    nBufferSize = nBytesReturned;
                }
                // A value of 1 at offset 4 selects the minifilter layout; any other value is read
                // as a legacy filter record.
                int IsFltMgrFilter = Marshal.ReadInt32((IntPtr)buffer, 4);
                if (IsFltMgrFilter == 1)
                {
                    // Each size check (24 here, 12 in the legacy branch) is the last offset read
                    // plus four; a shorter record leaves the struct at its defaults.
                    if (nBufferSize >= 24)
                    {
                        MyMiniFilter.LegacyFilter = false;
                        MyMiniFilter.Frame = Marshal.ReadInt32((IntPtr)buffer, 8);
                        MyMiniFilter.InstanceCount = Marshal.ReadInt32((IntPtr)buffer, 12);
                        // The name and altitude are read through
                        // UnmanagedMemory.ReadStringUniIndirect from the entries at offsets 16 and
                        // 20.
                        MyMiniFilter.FilterName = buffer.ReadStringUniIndirect(16);
                        MyMiniFilter.Altitude = buffer.ReadStringUniIndirect(20);
                    }
                }
                else
                {
                    if (nBufferSize >= 12)
                    {
                        MyMiniFilter.LegacyFilter = true;
                        MyMiniFilter.Frame = 0;
                        MyMiniFilter.InstanceCount = 0; //don't know as from documentation it is not supported
                        MyMiniFilter.Altitude = "";//don't know as from documentation it is not supported
                        // Legacy records carry only the name, read from the entry at offset 8.
                        MyMiniFilter.FilterName = buffer.ReadStringUniIndirect(8);
                    }
                }
                return MyMiniFilter;
            }

            [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
            internal static MiniFlt IntPtrToMiniFilterFullInfo(UnmanagedMemory buffer, Int32 nBufferSize)
            {
                // Same bound narrowing as IntPtrToMiniFilter: buffer size, then the first 32-bit
                // value when it is positive and smaller.
                nBufferSize = Math.Min(nBufferSize, buffer.Size);
                MiniFlt MyMiniFilter = new MiniFlt();
                int nBytesReturned = Marshal.ReadInt32((IntPtr)buffer);
                if (nBytesReturned > 0 && nBytesReturned < nBufferSize)
                {
                    nBufferSize = nBytesReturned;
                }
                // 16 bytes cover the fields up to the name length at 12 and the first name
                // character, which follows inline at 14.
                if (nBufferSize >= 16)
                {
                    // This layout has no altitude, so Altitude is never set and stays null.
                    MyMiniFilter.LegacyFilter = false;
                    MyMiniFilter.Frame = Marshal.ReadInt32((IntPtr)buffer, 4);
                    MyMiniFilter.InstanceCount = Marshal.ReadInt32((IntPtr)buffer, 8);
                    // The length at 12 is a byte count. Masking with 0xFFFF reads it as unsigned,
                    // it is capped to the bytes left after offset 14, and it is halved into UTF-16
                    // characters; for example, a length of 20 with a bound of 30 gives min(20, 16)
                    // = 16 bytes, so 8 characters.
                    int nNameLength = Math.Min(Marshal.ReadInt16((IntPtr)buffer, 12) & 0xFFFF, nBufferSize - 14);
                    MyMiniFilter.FilterName = Marshal.PtrToStringUni(new IntPtr(((IntPtr)buffer).ToInt64() + 14), nNameLength / 2);
                }
                return MyMiniFilter;
            }

            [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
            internal static MiniFltInst IntPtrToMiniFilterInstance(string FilterName, UnmanagedMemory buffer, Int32 nBufferSize)
            {
                // Same bound narrowing as the filter parsers.
                nBufferSize = Math.Min(nBufferSize, buffer.Size);
                MiniFltInst Instance = new MiniFltInst();
                int nBytesReturned = Marshal.ReadInt32((IntPtr)buffer);
                if (nBytesReturned > 0 && nBytesReturned < nBufferSize)
                {
                    nBufferSize = nBytesReturned;
                }
                // As in IntPtrToMiniFilter, 1 at offset 4 means the minifilter layout and anything
                // else the legacy layout.
                int IsFltMgrFilter = Marshal.ReadInt32((IntPtr)buffer, 4);
                if (IsFltMgrFilter == 1)
                {
                    // 36 reaches four bytes past the filter-name entry at 32; the legacy branch
                    // needs 24 to reach past its entry at 20.
                    if (nBufferSize >= 36)
                    {
                        Instance.LegacyFilter = false;
                        int nStatus = Marshal.ReadInt32((IntPtr)buffer, 8);
                        // Only a value of 1 at offset 8 sets Status; any other value leaves it
                        // null.
                        if (nStatus == 1)
                        {
                            Instance.Status = "Detached";
                        }
                        Instance.Frame = Marshal.ReadInt32((IntPtr)buffer, 12);
                        // Offset 16 is not read; the four strings come from the entries at 20, 24,
                        // 28 and 32.
                        Instance.Name = buffer.ReadStringUniIndirect(20);
                        Instance.Altitude = buffer.ReadStringUniIndirect(24);
                        Instance.VolumeName = buffer.ReadStringUniIndirect(28);
                        Instance.FilterName = buffer.ReadStringUniIndirect(32);
                    }
                }
                else
                {
                    if (nBufferSize >= 24)
                    {
                        // Legacy records have no frame or instance name, so Frame stays 0 and Name
                        // null, and the strings start at offset 12.
                        Instance.LegacyFilter = true;
                        int nStatus = Marshal.ReadInt32((IntPtr)buffer, 8);
                        if (nStatus == 1)
                        {
                            Instance.Status = "Detached";
                        }
                        Instance.Altitude = buffer.ReadStringUniIndirect(12);
                        Instance.VolumeName = buffer.ReadStringUniIndirect(16);
                        Instance.FilterName = buffer.ReadStringUniIndirect(20);
                    }
                }
                return Instance;
            }

            [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
            internal static MiniFltInst IntPtrToMiniFilterInstanceFullInfo(string FilterName, UnmanagedMemory buffer, Int32 nBufferSize)
            {
                nBufferSize = Math.Min(nBufferSize, buffer.Size);
                MiniFltInst Instance = new MiniFltInst();
                int nBytesReturned = Marshal.ReadInt32((IntPtr)buffer);
                if (nBytesReturned > 0 && nBytesReturned < nBufferSize)
                {
                    nBufferSize = nBytesReturned;
                }
                // The four strings are read from the entries at 4, 8, 12 and 16; Status, Frame and
                // LegacyFilter keep their defaults.
                Instance.Name = buffer.ReadStringUniIndirect(4);
                Instance.Altitude = buffer.ReadStringUniIndirect(8);
                Instance.VolumeName = buffer.ReadStringUniIndirect(12);
                Instance.FilterName = buffer.ReadStringUniIndirect(16);
                return Instance;
            }

            /// <summary>
            /// Returns the drive name, such as "C:", whose DOS device target equals VolumnName, or
            /// null when none does. Matching uses the dictionary's default ordinal, case-sensitive
            /// comparison.
            /// </summary>
            internal static string GetDriveLetter(string VolumnName)
            {
                if (Drives == null)
                {
                    Drives = ConvertDriveNames();
                }
                
                string tmp = null;
                
                // TryGetValue throws ArgumentNullException on a null key, so VolumnName must be
                // non-null; a missing key leaves tmp null.
                Drives.TryGetValue(VolumnName, out tmp);
                
                return tmp;
            }

            /// <summary>
            /// Builds the reverse of QueryDosDevice for each drive that DriveInfo reports: the key
            /// is the device target path and the value the drive name without its trailing
            /// backslash.
            /// </summary>
            internal static Dictionary<string, string> ConvertDriveNames()
            {
                Dictionary<string, string> ret = new Dictionary<string, string>();
                DriveInfo[] driveletters = DriveInfo.GetDrives();
                string key;
                StringBuilder builder;
                int count;
                foreach(DriveInfo driveinfo in driveletters)
                {
                    // Drive names end in a backslash, so "C:\" becomes "C:", the form
                    // QueryDosDevice takes.
                    key = driveinfo.Name.Remove(driveinfo.Name.IndexOf('\\'));
                    // The capacity is MAX_PATH - 10 = 250 characters, and the same number is
                    // passed as ucchMax so the call writes no more than the builder holds.
                    builder = new StringBuilder(MAX_PATH - 10);

                    // The target can be a list of several null-terminated strings, but marshalling
                    // back into the StringBuilder keeps only the first.
                    count = QueryDosDevice(key, builder, MAX_PATH - 10);

                    if (count > 0)
                    {
                        // Drives whose query fails with count 0 are left out; Dictionary.Add
                        // throws ArgumentException if two drives report the same target path.
                        ret.Add(builder.ToString(),key);
                    }
                }
                return ret;        
            }
            #endregion
        }
    }
}
