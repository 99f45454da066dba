using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Alvovio.Diag.Framework.Win;
using Microsoft.Win32.SafeHandles;

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>
    /// File-system calls of the Windows API. Where a call takes disable_wow64, a 32-bit process on 64-bit
    /// Windows sees the native System32 while it runs.
    /// </summary>
    public static class FileSystem
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WIN32_FIND_DATA
        {
            public FileAttributes dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternate;
        }

        public enum SeekFrom : uint
        {
            FILE_BEGIN = 0,
            FILE_CURRENT = 1,
            FILE_END = 2,
        }

        /// <summary>The version resource of a file.</summary>
        public class VersionInfo
        {
            public string FileVersion { get; internal set; }
            public string FileDescription { get; internal set; }
            public string Comments { get; internal set; }
            public string CompanyName { get; internal set; }
            public string ProductName { get; internal set; }
            public string ProductVersion { get; internal set; }
        }

        /// <summary>What IsPathValid accepts besides a plain drive path.</summary>
        [Flags]
        public enum PathOptions
        {
            None = 0,
            AllowUncPath = 1,
            AllowEnvironmentVariables = 2,
            AllowWildcards = 4,
        }

        /// <summary>
        /// True for a full Windows path below a drive root ("C:\dir"), or below a share ("\\server\share\dir")
        /// where UNC paths are allowed, whose parts hold no character Windows refuses in a name.
        /// </summary>
        public static bool IsPathValid(string path, PathOptions options)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            if ((options & PathOptions.AllowEnvironmentVariables) != 0)
            {
                // a variable at the start stands for a rooted path, any other for a name
                path = Regex.Replace(path, @"^%[^%\\]+%", "C:");
                path = Regex.Replace(path, @"%[^%\\]+%", "v");
            }

            string rest;
            if (Regex.IsMatch(path, @"^[A-Za-z]:\\"))
                rest = path.Substring(3);
            else if ((options & PathOptions.AllowUncPath) != 0 && Regex.IsMatch(path, @"^\\\\[^\\]+\\[^\\]+"))
                rest = Regex.Replace(path, @"^\\\\[^\\]+\\[^\\]+\\?", "x");
            else
                return false;

            if (rest.EndsWith(@"\"))
                rest = rest.Substring(0, rest.Length - 1);
            if (rest.Length == 0)
                return false; // a bare root
            string refused = (options & PathOptions.AllowWildcards) != 0 ? "<>:\"|/" : "<>:\"|/*?";
            foreach (string part in rest.Split('\\'))
            {
                if (part.Length == 0 || part.Any(c => c < ' ' || refused.IndexOf(c) >= 0))
                    return false;
            }
            return true;
        }

        public static WinError TryFindFirstFile(string path, out WIN32_FIND_DATA data, out IntPtr hFind)
        {
            return TryFindFirstFile(path, out data, false, out hFind);
        }

        /// <summary>Start a search; on success hFind must be closed with FindClose.</summary>
        public static WinError TryFindFirstFile(string path, out WIN32_FIND_DATA data, bool disable_wow64, out IntPtr hFind)
        {
            WIN32_FIND_DATA found = new WIN32_FIND_DATA();
            IntPtr handle = IntPtr.Zero;
            WinError error = WinError.ERROR_SUCCESS;
            WithoutRedirection(disable_wow64, () =>
            {
                handle = _FindFirstFile(path, out found);
                if (handle == INVALID_HANDLE_VALUE)
                    error = (WinError)Marshal.GetLastWin32Error();
            });
            data = found;
            hFind = error == WinError.ERROR_SUCCESS ? handle : IntPtr.Zero;
            return error;
        }

        public static bool FindNextFile(IntPtr hFind, out WIN32_FIND_DATA data, bool disable_wow64)
        {
            WIN32_FIND_DATA found = new WIN32_FIND_DATA();
            bool ok = false;
            WithoutRedirection(disable_wow64, () => ok = _FindNextFile(hFind, out found));
            data = found;
            return ok;
        }

        public static void FindClose(IntPtr hFind)
        {
            if (hFind != IntPtr.Zero && hFind != INVALID_HANDLE_VALUE)
                _FindClose(hFind);
        }

        /// <summary>Open a file for reading, sharing it with writers; throws Win32Exception on failure.</summary>
        public static IntPtr OpenFileForReading(string path, bool disable_wow64)
        {
            IntPtr file;
            WinError error = TryOpenFileForReading(path, disable_wow64, out file);
            if (error != WinError.ERROR_SUCCESS)
                throw new Win32Exception((int)error);
            return file;
        }

        public static WinError TryOpenFileForReading(string path, bool disable_wow64, out IntPtr file)
        {
            IntPtr handle = IntPtr.Zero;
            WinError error = WinError.ERROR_SUCCESS;
            WithoutRedirection(disable_wow64, () =>
            {
                handle = CreateFile(path, GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE | FILE_SHARE_DELETE, IntPtr.Zero,
                                    OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
                if (handle == INVALID_HANDLE_VALUE)
                    error = (WinError)Marshal.GetLastWin32Error();
            });
            file = error == WinError.ERROR_SUCCESS ? handle : IntPtr.Zero;
            return error;
        }

        public static void SeekFile(IntPtr file, long offset, SeekFrom from)
        {
            long position;
            if (!SetFilePointerEx(file, offset, out position, from))
                throw new Win32Exception();
        }

        /// <summary>Read up to count bytes into data; returns the number read.</summary>
        public static uint ReadFile(IntPtr file, uint count, byte[] data)
        {
            uint read;
            if (!_ReadFile(file, data, Math.Min(count, (uint)data.Length), out read, IntPtr.Zero))
                throw new Win32Exception();
            return read;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        public static void GetFileSize(SafeFileHandle file, ref long size, bool throw_on_error)
        {
            long value;
            if (GetFileSizeEx(file, out value))
                size = value;
            else if (throw_on_error)
                throw new Win32Exception();
        }

        public static long GetFileSize(string path, bool disable_wow64)
        {
            IntPtr file = OpenFileForReading(path, disable_wow64);
            using (var handle = new SafeFileHandle(file, true))
            {
                long size = 0;
                GetFileSize(handle, ref size, true);
                return size;
            }
        }

        /// <summary>Bytes the file takes on disk (less than its size when compressed or sparse).</summary>
        public static long GetCompressedFileSize(string path, bool disable_wow64)
        {
            uint high = 0, low = 0;
            int error = 0;
            WithoutRedirection(disable_wow64, () =>
            {
                low = _GetCompressedFileSize(path, out high);
                error = low == INVALID_FILE_SIZE ? Marshal.GetLastWin32Error() : 0;
            });
            if (error != 0)
                throw new Win32Exception(error);
            return ((long)high << 32) | low;
        }

        public static void FileCopy(string source, string destination, bool disable_wow64)
        {
            bool ok = false;
            int error = 0;
            WithoutRedirection(disable_wow64, () =>
            {
                ok = CopyFile(source, destination, false);
                error = ok ? 0 : Marshal.GetLastWin32Error();
            });
            if (!ok)
                throw new Win32Exception(error);
        }

        /// <summary>Delete a file in the given view; false if it could not be deleted.</summary>
        public static bool DeleteFile(string path, SystemView view)
        {
            bool ok = false;
            WithoutRedirection(view != SystemView.Wow64, () => ok = _DeleteFile(path));
            return ok;
        }

        /// <summary>True if Windows File Protection (System File Checker) guards the file.</summary>
        public static bool IsFileProtected(string path, bool disable_wow64)
        {
            bool isProtected = false;
            WithoutRedirection(disable_wow64, () => isProtected = SfcIsFileProtected(IntPtr.Zero, path));
            return isProtected;
        }

        /// <summary>The version resource of a file, or null if it has none.</summary>
        public static VersionInfo GetVersionInfo(string path, bool disable_wow64)
        {
            System.Diagnostics.FileVersionInfo info = null;
            WithoutRedirection(disable_wow64, () =>
            {
                try { info = System.Diagnostics.FileVersionInfo.GetVersionInfo(path); }
                catch (FileNotFoundException) { }
            });
            if (info == null || (info.FileVersion == null && info.ProductVersion == null && info.CompanyName == null))
                return null;
            return new VersionInfo
            {
                FileVersion = info.FileVersion,
                FileDescription = info.FileDescription,
                Comments = info.Comments,
                CompanyName = info.CompanyName,
                ProductName = info.ProductName,
                ProductVersion = info.ProductVersion,
            };
        }

        /// <summary>The names of the entries in a zip file.</summary>
        public static List<string> GetFilenamesInZip(string zip)
        {
            using (var archive = new System.IO.Compression.ZipArchive(File.OpenRead(zip), System.IO.Compression.ZipArchiveMode.Read))
                return archive.Entries.Select(e => e.Name).ToList();
        }

        /// <summary>Open Explorer with the file or folder selected.</summary>
        public static void ShowInExplorer(string path, SystemView view)
        {
            Process.LaunchChildProcess(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"),
                "/select,\"" + path + "\"", Process.LaunchFlags.None, null, null, view).Dispose();
        }

        /// <summary>Join arguments from start on into one command line, quoting as CommandLineToArgvW reads it.</summary>
        public static string QuoteForCommandLine(string[] args, int start)
        {
            return string.Join(" ", args.Skip(start).Select(a => QuoteForCommandLine(a)));
        }

        public static string QuoteForCommandLine(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return arg;
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // backslashes before a quote are doubled, and the quote escaped
                sb.Append('\\', c == '"' ? 2 * backslashes + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', 2 * backslashes);
            return sb.Append('"').ToString();
        }

        /// <summary>Split a command line into its arguments, as CommandLineToArgvW does.</summary>
        public static string[] UnquoteCommandLine(string cmdline)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < cmdline.Length; i++)
            {
                char c = cmdline[i];
                if (c == '\\')
                {
                    int n = 0;
                    while (i < cmdline.Length && cmdline[i] == '\\') { n++; i++; }
                    if (i < cmdline.Length && cmdline[i] == '"')
                    {
                        current.Append('\\', n / 2);
                        if (n % 2 == 1)
                            current.Append('"');
                        else
                            quoted = !quoted;
                    }
                    else
                    {
                        current.Append('\\', n);
                        i--;
                    }
                    any = true;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (!quoted && (c == ' ' || c == '\t'))
                {
                    if (any)
                        args.Add(current.ToString());
                    current.Clear();
                    any = false;
                }
                else
                {
                    current.Append(c);
                    any = true;
                }
            }
            if (any)
                args.Add(current.ToString());
            return args.ToArray();
        }

        /// <summary>Partition style of a drive and whether it lies on a dynamic disk.</summary>
        public struct DiskDataType
        {
            public DiskDataType(bool dynamic)
            {
                Dynamic = dynamic;
                PartStyle = PartitionType.RAW;
            }

            public bool Dynamic;
            public PartitionType PartStyle;
        }

        /// <summary>NTFS volume data (FSCTL_GET_NTFS_VOLUME_DATA) of a drive.</summary>
        public class DriveGeoemetry
        {
            public long VolumeSerialNumber, NumberSectors, TotalClusters, FreeClusters, TotalReserved;
            public int BytesPerSector, BytesPerCluster, BytesPerFileRecordSegment, ClustersPerFileRecordSegment;
            public long MftValidDataLength, MftStartLcn, Mft2StartLcn, MftZoneStart, MftZoneEnd;
            public string NTFSVersion;
        }

        /// <summary>The bus a drive's disk is attached by (IOCTL_STORAGE_QUERY_PROPERTY).</summary>
        public static BusType GetDriveBusType(char drive)
        {
            // STORAGE_PROPERTY_QUERY: StorageDeviceProperty, PropertyStandardQuery
            byte[] query = new byte[12];
            byte[] descriptor = DeviceIoControl(drive, IOCTL_STORAGE_QUERY_PROPERTY, query, 1024);
            // STORAGE_DEVICE_DESCRIPTOR.BusType is at offset 28
            return descriptor == null || descriptor.Length < 32 ? BusType.Unknown : (BusType)BitConverter.ToInt32(descriptor, 28);
        }

        /// <summary>Partition style of the drive's partition; dynamic where it is an LDM partition.</summary>
        public static DiskDataType GetPartInfo(char drive)
        {
            var result = new DiskDataType(false);
            byte[] info = DeviceIoControl(drive, IOCTL_DISK_GET_PARTITION_INFO_EX, null, 144);
            if (info == null)
                return result;
            // PARTITION_INFORMATION_EX: PartitionStyle at 0, the MBR or GPT part at 32
            int style = BitConverter.ToInt32(info, 0);
            result.PartStyle = style == 0 ? PartitionType.MBR : style == 1 ? PartitionType.GPT : PartitionType.RAW;
            if (style == 0)
                result.Dynamic = info[32] == PARTITION_LDM;
            else if (style == 1)
                result.Dynamic = new Guid(info.Skip(32).Take(16).ToArray()) == PARTITION_LDM_DATA_GUID;
            return result;
        }

        /// <summary>The file-system flags of a drive as hex, and its serial number.</summary>
        public static string GetFSFlagsSerialNumAsString(string root, out long serial)
        {
            uint serial_number, max_component, flags;
            if (!GetVolumeInformation(RootOf(root), null, 0, out serial_number, out max_component, out flags, null, 0))
                throw new Win32Exception();
            serial = serial_number;
            return "0x" + flags.ToString("x8");
        }

        /// <summary>True if the content of the drive's root is indexed.</summary>
        public static bool IsFileSystemIndexOn(string root)
        {
            return (new DirectoryInfo(RootOf(root)).Attributes & FileAttributes.NotContentIndexed) == 0;
        }

        public static DriveGeoemetry GetGeometryData(string root)
        {
            // NTFS_VOLUME_DATA_BUFFER followed by NTFS_EXTENDED_VOLUME_DATA
            byte[] data = DeviceIoControl(RootOf(root)[0], FSCTL_GET_NTFS_VOLUME_DATA, null, 96 + 32);
            if (data == null)
                throw new Win32Exception();
            return new DriveGeoemetry
            {
                VolumeSerialNumber = BitConverter.ToInt64(data, 0),
                NumberSectors = BitConverter.ToInt64(data, 8),
                TotalClusters = BitConverter.ToInt64(data, 16),
                FreeClusters = BitConverter.ToInt64(data, 24),
                TotalReserved = BitConverter.ToInt64(data, 32),
                BytesPerSector = BitConverter.ToInt32(data, 40),
                BytesPerCluster = BitConverter.ToInt32(data, 44),
                BytesPerFileRecordSegment = BitConverter.ToInt32(data, 48),
                ClustersPerFileRecordSegment = BitConverter.ToInt32(data, 52),
                MftValidDataLength = BitConverter.ToInt64(data, 56),
                MftStartLcn = BitConverter.ToInt64(data, 64),
                Mft2StartLcn = BitConverter.ToInt64(data, 72),
                MftZoneStart = BitConverter.ToInt64(data, 80),
                MftZoneEnd = BitConverter.ToInt64(data, 88),
                NTFSVersion = data.Length >= 108 ? BitConverter.ToUInt16(data, 100) + "." + BitConverter.ToUInt16(data, 102) : "",
            };
        }

        private static string RootOf(string drive)
        {
            return drive.Substring(0, 1) + @":\";
        }

        /// <summary>Send a control code to a drive's volume; null if it fails.</summary>
        private static byte[] DeviceIoControl(char drive, uint code, byte[] input, int output_size)
        {
            IntPtr volume = CreateFile(@"\\.\" + drive + ":", 0, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            if (volume == INVALID_HANDLE_VALUE)
                return null;
            try
            {
                byte[] output = new byte[output_size];
                uint returned;
                if (!_DeviceIoControl(volume, code, input, input == null ? 0 : (uint)input.Length, output, (uint)output.Length, out returned, IntPtr.Zero))
                    return null;
                Array.Resize(ref output, (int)returned);
                return output;
            }
            finally
            {
                CloseHandle(volume);
            }
        }

        private const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x002D1400;
        private const uint IOCTL_DISK_GET_PARTITION_INFO_EX = 0x00070048;
        private const uint FSCTL_GET_NTFS_VOLUME_DATA = 0x00090064;
        private const byte PARTITION_LDM = 0x42;
        private static readonly Guid PARTITION_LDM_DATA_GUID = new Guid("AF9B60A0-1431-4F62-BC68-3311714A69AD");

        [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
        private static extern bool _DeviceIoControl(IntPtr device, uint code, byte[] input, uint input_size, byte[] output, uint output_size, out uint returned, IntPtr overlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeInformation(string root, StringBuilder name, int name_size, out uint serial, out uint max_component, out uint flags, StringBuilder fs_name, int fs_name_size);

        /// <summary>Run action with WOW64 file-system redirection off, where asked and where it is on.</summary>
        internal static void WithoutRedirection(bool disable_wow64, System.Action action)
        {
            IntPtr old = IntPtr.Zero;
            bool off = disable_wow64 && Process.IsWow64Process(null) && Wow64DisableWow64FsRedirection(out old);
            try
            {
                action();
            }
            finally
            {
                if (off)
                    Wow64RevertWow64FsRedirection(old);
            }
        }

        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private const uint INVALID_FILE_SIZE = 0xFFFFFFFF;
        private const uint GENERIC_READ = 0x80000000;
        private const uint FILE_SHARE_READ = 1, FILE_SHARE_WRITE = 2, FILE_SHARE_DELETE = 4;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        [DllImport("kernel32.dll", EntryPoint = "FindFirstFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr _FindFirstFile(string path, out WIN32_FIND_DATA data);

        [DllImport("kernel32.dll", EntryPoint = "FindNextFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool _FindNextFile(IntPtr hFind, out WIN32_FIND_DATA data);

        [DllImport("kernel32.dll", EntryPoint = "FindClose", SetLastError = true)]
        private static extern bool _FindClose(IntPtr hFind);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateFile(string path, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetFilePointerEx(IntPtr file, long distance, out long new_position, SeekFrom from);

        [DllImport("kernel32.dll", EntryPoint = "ReadFile", SetLastError = true)]
        private static extern bool _ReadFile(IntPtr file, byte[] buffer, uint count, out uint read, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetFileSizeEx(SafeFileHandle file, out long size);

        [DllImport("kernel32.dll", EntryPoint = "GetCompressedFileSizeW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint _GetCompressedFileSize(string path, out uint high);

        [DllImport("kernel32.dll", EntryPoint = "CopyFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CopyFile(string source, string destination, bool fail_if_exists);

        [DllImport("kernel32.dll", EntryPoint = "DeleteFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool _DeleteFile(string path);

        [DllImport("sfc.dll", CharSet = CharSet.Unicode)]
        private static extern bool SfcIsFileProtected(IntPtr rpc, string path);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(out IntPtr old_value);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr old_value);
    }
}
