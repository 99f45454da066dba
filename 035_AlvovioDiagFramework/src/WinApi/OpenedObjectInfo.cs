using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>
    /// A file, directory or registry key a process holds a handle to, found through the system handle
    /// table (NtQuerySystemInformation) and named through a copy of the handle (NtQueryObject).
    /// </summary>
    public class OpenedObjectInfo
    {
        public enum ObjectType
        {
            File = 1,
            Directory = 2,
            Key = 3
        }

        public long HandleID { get; private set; }
        public string Name { get; private set; }
        public ObjectType Type { get; private set; }
        public int OwnerID { get; private set; }

        /// <summary>
        /// The named files, directories and keys the process has open. File handles with the access
        /// of a synchronous pipe are left out: naming them can block.
        /// </summary>
        public static List<OpenedObjectInfo> GetObjectsOpenedBy(int pid)
        {
            var list = new List<OpenedObjectInfo>();
            IntPtr process = OpenProcess(PROCESS_DUP_HANDLE, false, pid);
            if (process == IntPtr.Zero)
                throw new Win32Exception();
            IntPtr table = QuerySystemHandles();
            try
            {
                long count = Marshal.ReadIntPtr(table).ToInt64();
                int size = 3 * IntPtr.Size + 16;
                for (long i = 0; i < count; i++)
                {
                    IntPtr entry = table + 2 * IntPtr.Size + (int)(i * size);
                    if (Marshal.ReadIntPtr(entry, IntPtr.Size).ToInt64() != pid)
                        continue;
                    IntPtr handle = Marshal.ReadIntPtr(entry, 2 * IntPtr.Size);
                    uint access = (uint)Marshal.ReadInt32(entry, 3 * IntPtr.Size);
                    IntPtr copy;
                    if (!DuplicateHandle(process, handle, GetCurrentProcess(), out copy, 0, false, DUPLICATE_SAME_ACCESS))
                        continue;
                    try
                    {
                        ObjectType type;
                        if (!Enum.TryParse(QueryObjectString(copy, ObjectTypeInformation), out type) || (type == ObjectType.File && access == 0x0012019F))
                            continue;
                        string name = QueryObjectString(copy, ObjectNameInformation);
                        if (!string.IsNullOrEmpty(name))
                            list.Add(new OpenedObjectInfo { HandleID = handle.ToInt64(), Name = name, Type = type, OwnerID = pid });
                    }
                    finally
                    {
                        CloseHandle(copy);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(table);
                CloseHandle(process);
            }
            return list;
        }

        /// <summary>SYSTEM_HANDLE_INFORMATION_EX: the count, a reserved word, then the entries.</summary>
        private static IntPtr QuerySystemHandles()
        {
            int length = 0x100000;
            while (true)
            {
                IntPtr buffer = Marshal.AllocHGlobal(length);
                int needed;
                int status = NtQuerySystemInformation(SystemExtendedHandleInformation, buffer, length, out needed);
                if (status == 0)
                    return buffer;
                Marshal.FreeHGlobal(buffer);
                if (status != STATUS_INFO_LENGTH_MISMATCH)
                    throw new Win32Exception(RtlNtStatusToDosError(status));
                length = Math.Max(length * 2, needed + 0x10000);
            }
        }

        /// <summary>The UNICODE_STRING that OBJECT_NAME_INFORMATION and OBJECT_TYPE_INFORMATION begin with.</summary>
        private static string QueryObjectString(IntPtr handle, int info_class)
        {
            int length = 0x1000, needed;
            IntPtr buffer = Marshal.AllocHGlobal(length);
            try
            {
                if (NtQueryObject(handle, info_class, buffer, length, out needed) != 0)
                {
                    if (needed <= length)
                        return null;
                    Marshal.FreeHGlobal(buffer);
                    buffer = Marshal.AllocHGlobal(length = needed);
                    if (NtQueryObject(handle, info_class, buffer, length, out needed) != 0)
                        return null;
                }
                int chars = Marshal.ReadInt16(buffer) / 2;
                IntPtr text = Marshal.ReadIntPtr(buffer, IntPtr.Size);
                return chars == 0 || text == IntPtr.Zero ? "" : Marshal.PtrToStringUni(text, chars);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private const int SystemExtendedHandleInformation = 64;
        private const int ObjectNameInformation = 1;
        private const int ObjectTypeInformation = 2;
        private const int STATUS_INFO_LENGTH_MISMATCH = unchecked((int)0xC0000004);
        private const uint PROCESS_DUP_HANDLE = 0x0040;
        private const uint DUPLICATE_SAME_ACCESS = 0x0002;

        [DllImport("ntdll.dll")]
        private static extern int NtQuerySystemInformation(int info_class, IntPtr info, int length, out int return_length);

        [DllImport("ntdll.dll")]
        private static extern int NtQueryObject(IntPtr handle, int info_class, IntPtr info, int length, out int return_length);

        [DllImport("ntdll.dll")]
        private static extern int RtlNtStatusToDosError(int status);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint access, bool inherit, int pid);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DuplicateHandle(IntPtr source_process, IntPtr source, IntPtr target_process, out IntPtr target, uint access, bool inherit, uint options);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
