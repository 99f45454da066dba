/*
 * Wraps Windows networking APIs from netapi32, iphlpapi and ws2_32 for diagnostics. It covers
 * local sessions and shares, the IP neighbor table, IPv4 TCP and UDP endpoints with owning process
 * ids, the local server type, and installed Winsock protocol and namespace providers. Most readers
 * follow one pattern: get a size or buffer from the API, let it fill unmanaged memory, read the
 * leading entry count, copy each row at a fixed stride with Marshal.PtrToStructure, then free the
 * memory. Neighbor lookups try GetIpNetTable2 and GetIpNetEntry2 for both address families first;
 * when that path throws, they fall back to the IPv4-only GetIpNetTable.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Framework.WinApi
{
    public static partial class Network
    {
        /// <summary>
        /// Passed as prefmaxlen to NetShareEnum; with all bits set, the API allocates as much
        /// memory as the full result needs.
        /// </summary>
        const uint MAX_PREFERRED_LENGTH = 0xFFFFFFFF; // Maximum length of returned data 

        internal const int HIGH_VERSION = 2;
        internal const int LOW_VERSION = 2;
        /// <summary>
        /// 514 is 0x0202, so the low byte (major version) and the high byte (minor version) are
        /// both 2, matching HIGH_VERSION and LOW_VERSION.
        /// </summary>
        public const short WORD_VERSION = 514; //0x00000202; // WinSock 2.0

        // return the Servers list on SV_TYPE.
        // NOTE:The Server List will display only if the current computer is SV_TYPE_MASTER_BROWSER or SV_TYPE_DOMAIN_MASTER
        public static string[,] ServerList = { 
			{"SV_TYPE_WORKSTATION",                 "All LAN Manager workstations"}, 
			{"SV_TYPE_SERVER",                      "All LAN Manager servers"}, 
			{"SV_TYPE_SQLSERVER",                   "Microsoft SQL Server "}, 
			{"SV_TYPE_DOMAIN_CTRL",                 "Primary domain controller"}, 
			{"SV_TYPE_DOMAIN_BAKCTRL",              "Backup domain controller"}, 
			{"SV_TYPE_TIME_SOURCE",                 "Timesource service server"}, 
			{"SV_TYPE_AFP",                         "Apple File Protocol server"},
			{"SV_TYPE_NOVELL",                      "Novell serves"}, 
			{"SV_TYPE_DOMAIN_MEMBER",               "LAN Manager 2.x Domain Member"},						
			{"SV_TYPE_LOCAL_LIST_ONLY",             "Servers maintained by the browser"},
			{"SV_TYPE_PRINTQ_SERVER",               "Print Queue server"},
			{"SV_TYPE_DIALIN_SERVER",               "Dial-in service server"},
			{"SV_TYPE_XENIX_SERVER",                "Xenix server"},
			{"SV_TYPE_SERVER_MFPN",                 "Microsoft File and Print for Netware server"}, 
			{"SV_TYPE_NT",                          "Windows NT (either Workstation or Server)"},
			{"SV_TYPE_WFW",                         "Server running Windows for Workgroups"}, 
			{"SV_TYPE_SERVER_NT",                   "Windows NT non-DC server"},
			{"SV_TYPE_POTENTIAL_BROWSER",           "Server that can run the Browser service"},
			{"SV_TYPE_BACKUP_BROWSER",              "Server running a Browser service as backup"},
			{"SV_TYPE_MASTER_BROWSER",              "Server running the master Browser service"},
			{"SV_TYPE_DOMAIN_MASTER",               "Server running the domain master Browser"},
			{"SV_TYPE_DOMAIN_ENUM",                 "Primary Domain"}, 
			{"SV_TYPE_WINDOWS",                     "Windows 95 or later"},
            {"SV_TYPE_ALL",                         "All servers"},
            {"SV_TYPE_TERMINALSERVER",              "Server running Terminal Services"},
            {"SV_TYPE_CLUSTER_NT",                  "Server clusters available in the domain"},
            {"SV_TYPE_CLUSTER_VS_NT",               "Cluster virtual servers available in the domain"}
			}; 

        /// <summary>
        /// Each member is a single bit, so a server type value is a combination tested with bitwise
        /// AND. SV_TYPE_SERVER_UNIX shares the XENIX bit, and SV_TYPE_ALL sets all 32 bits.
        /// GetServerType returns such a combination as an int.
        /// </summary>
        [Flags]
        public enum SvType : uint
        {
            SV_TYPE_WORKSTATION = 0x00000001,
            SV_TYPE_SERVER = 0x00000002,
            SV_TYPE_SQLSERVER = 0x00000004,
            SV_TYPE_DOMAIN_CTRL = 0x00000008,
            SV_TYPE_DOMAIN_BAKCTRL = 0x00000010,
            SV_TYPE_TIME_SOURCE = 0x00000020,
            SV_TYPE_AFP = 0x00000040,
            SV_TYPE_NOVELL = 0x00000080,
            SV_TYPE_DOMAIN_MEMBER = 0x00000100,
            SV_TYPE_PRINTQ_SERVER = 0x00000200,
            SV_TYPE_DIALIN_SERVER = 0x00000400,
            SV_TYPE_XENIX_SERVER = 0x00000800,
            SV_TYPE_SERVER_UNIX = SV_TYPE_XENIX_SERVER,
            SV_TYPE_NT = 0x00001000,
            SV_TYPE_WFW = 0x00002000,
            SV_TYPE_SERVER_MFPN = 0x00004000,
            SV_TYPE_SERVER_NT = 0x00008000,
            SV_TYPE_POTENTIAL_BROWSER = 0x00010000,
            SV_TYPE_BACKUP_BROWSER = 0x00020000,
            SV_TYPE_MASTER_BROWSER = 0x00040000,
            SV_TYPE_DOMAIN_MASTER = 0x00080000,
            SV_TYPE_SERVER_OSF = 0x00100000,
            SV_TYPE_SERVER_VMS = 0x00200000,
            SV_TYPE_WINDOWS = 0x00400000,				/* Windows95 and above sentinel.*/
            SV_TYPE_DFS = 0x00800000,                   /* Root of a DFS tree. */
            SV_TYPE_CLUSTER_NT = 0x01000000,            /* Server clusters available in the domain */
            SV_TYPE_TERMINALSERVER = 0x02000000,        /* Server running Terminal Services. */
            SV_TYPE_CLUSTER_VS_NT = 0x04000000,            /* Cluster virtual servers available in the domain. */
            SV_TYPE_DCE = 0x10000000,                   /* IBM DSS (Directory and Security Services) */
            SV_TYPE_ALTERNATE_XPORT = 0x20000000,		/* return list for alternate transport */
            SV_TYPE_LOCAL_LIST_ONLY = 0x40000000,       /* return local list only*/
            SV_TYPE_DOMAIN_ENUM = 0x80000000,
            SV_TYPE_ALL = 0xFFFFFFFF					/* handy for NetServerEnum2 */
        }

#pragma warning disable 0649
        /// <summary>
        /// Level-101 server info as NetServerGetInfo lays it out. Both strings arrive as pointers
        /// to Unicode text and are copied into managed strings when GetServerType marshals the
        /// buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SERVER_INFO_101
        {
            public int PlatformId;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string Name;
            public int VersionMajor;
            public int VersionMinor;
            public int Type;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string Comment;
        };

        /// <summary>
        /// SOCKET_ERROR (-1) is the failure return of WSAEnumProtocols that GetProtocolProviders
        /// tests for.
        /// </summary>
        internal enum WSA_STATUS : int
        {
            SOCKET_ERROR = -1,
            WSAEFAULT = 0x10014,
            WSAENOBUFS = 0x10055,
        }

        // enum TCP_TABLE_CLASS
        private enum TCP_TABLE_CLASS : int
        {
            /// <summary>
            /// The implicit numbering 0 through 8 must match the native table classes. GetAllTcp4
            /// passes TCP_TABLE_OWNER_PID_ALL, which is 5, to get both listening and connected rows
            /// with owning process ids.
            /// </summary>
            TCP_TABLE_BASIC_LISTENER,
            TCP_TABLE_BASIC_CONNECTIONS,
            TCP_TABLE_BASIC_ALL,
            TCP_TABLE_OWNER_PID_LISTENER,
            TCP_TABLE_OWNER_PID_CONNECTIONS,
            TCP_TABLE_OWNER_PID_ALL,
            TCP_TABLE_OWNER_MODULE_LISTENER,
            TCP_TABLE_OWNER_MODULE_CONNECTIONS,
            TCP_TABLE_OWNER_MODULE_ALL
        }

        private enum UDP_TABLE_CLASS : int
        {
            /// <summary>
            /// UDP_TABLE_OWNER_PID is 1, the class that GetAllUdp4 requests.
            /// </summary>
            UDP_TABLE_BASIC,
            UDP_TABLE_OWNER_PID,
            UDP_TABLE_OWNER_MODULE
        }

        // SHARE TYPES
        private enum SHARE_TYPE : uint
        {
            /// <summary>
            /// The low two bits select one base share type, and the high bits are independent
            /// modifier flags; ConvertShareType decodes the two parts separately.
            /// </summary>
            STYPE_DISKTREE = 0x00000000,
            STYPE_PRINTQ = 0x00000001,
            STYPE_DEVICE = 0x00000002,
            STYPE_IPC = 0x00000003,
            STYPE_TEMPORARY = 0x40000000,
            STYPE_SPECIAL = 0x80000000,
        }

        // SESSION_INFO_502
        public struct SESSION_INFO_502
        {
            /// <summary>
            /// The sequential field order and sizes set the stride EnumSessions walks. In a 64-bit
            /// process, four pointers and four uints give 48 bytes per row; in a 32-bit process, 32
            /// bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string sesi502_cname;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string sesi502_username;
            public uint sesi502_num_opens;
            public uint sesi502_time;
            public uint sesi502_idle_time;
            public uint sesi502_user_flags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string sesi502_cltype_name;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string sesi502_transport;
        };

        // SHARE_INFO_502
        public struct SHARE_INFO_502
        {
            /// <summary>
            /// Read from the NetShareEnum buffer. The password and security descriptor stay raw
            /// pointers into that buffer, which EnumShares frees after copying the rows.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi502_netname;
            public uint shi502_type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi502_remark;
            public int shi502_permissions;
            public int shi502_max_uses;
            public int shi502_current_uses;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi502_path;
            internal IntPtr shi502_passwd;
            public int shi502_reserved;
            internal IntPtr shi502_security_descriptor;
        }
#pragma warning restore 0649


#pragma warning disable 0649, 0169

        /// <summary>
        /// Each row is 24 bytes. Each port takes four bytes, of which the first two hold the port
        /// in network byte order, and GetTcp4EndPoint combines those two. Addresses are also stored
        /// in network byte order.
        /// </summary>
        public struct MIB_TCPROW_OWNER_PID
        {
            public uint state;
            public uint localAddr;
            public byte localPort1;
            public byte localPort2;
            public byte localPort3;
            public byte localPort4;
            public uint remoteAddr;
            public byte remotePort1;
            public byte remotePort2;
            public byte remotePort3;
            public byte remotePort4;
            [MarshalAs(UnmanagedType.U4)]
            public int owningPid;
        }

        // The structure used to hold the returned data
        // Pointer to Array of table entries
        [StructLayout(LayoutKind.Sequential)]
        struct MIB_TCPTABLE_OWNER_PID
        {
            /// <summary>
            /// The single row field only extends the header's managed layout to the first row.
            /// GetAllTcp4 reads just dwNumEntries and starts reading rows 4 bytes in.
            /// </summary>
            public uint dwNumEntries;
            MIB_TCPROW_OWNER_PID table;
        }

        /// <summary>
        /// Each row is 12 bytes, with the same port byte layout as the TCP row.
        /// </summary>
        public struct MIB_UDPROW_OWNER_PID
        {
            public uint localAddr;
            public byte localPort1;
            public byte localPort2;
            public byte localPort3;
            public byte localPort4;
            [MarshalAs(UnmanagedType.U4)]
            public int owningPid;
        }

        // Pointer to Array of table entries
        [StructLayout(LayoutKind.Sequential)]
        struct MIB_UDPTABLE_OWNER_PID
        {
            /// <summary>
            /// As with the TCP table, only dwNumEntries is read, and rows start 4 bytes after it.
            /// </summary>
            public uint dwNumEntries;
            MIB_UDPROW_OWNER_PID table;
        }
#pragma warning restore 0649, 0169

         /// <summary>
        /// Contains information about the Windows Sockets implementation
        /// </summary>
        /// <remarks>WSAData will be filled by a call to WSAStartup</remarks>
#pragma warning disable 0649
        public struct WSAData
        {
            /// <summary>
            /// Filled by WSAStartup. description and systemStatus are inline character buffers of
            /// 257 and 129 characters, not pointers.
            /// </summary>
            public short version;
            public short highVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256 + 1)]
            public string description;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128 + 1)]
            public string systemStatus;
            public short maxSockets;
            public short maxUdpDg;
            internal IntPtr vendorInfo;
        }
#pragma warning restore 0649

        /// <summary>
        /// One entry of the WSAEnumNameSpaceProviders buffer. GetNamespaceProviders steps through
        /// entries by this struct's marshalled size, and the identifier is copied from an ANSI
        /// string pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WSANAMESPACE_INFO
        {
            public Guid NSProviderId;           /* Id of provider being registered */
            public uint dwNameSpace;             /* Name space that provider is ... */
            [MarshalAs(UnmanagedType.Bool)]
            public bool fActive;                  /* TRUE if provider is active, ... */
            public uint dwVersion;               /* Version of the provider help... */
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpszIdentifier;         /* Zero terminated string of th... */
        }

        /// <summary>
        /// One entry of the WSAEnumProtocols buffer. With no CharSet given, szProtocol marshals as
        /// a 256-byte inline ANSI buffer, and the struct's marshalled size is the stride
        /// GetProtocolProviders uses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WSAPROTOCOL_INFO
        {
            public uint dwServiceFlags1;
            public uint dwServiceFlags2;
            public uint dwServiceFlags3;
            public uint dwServiceFlags4;
            public uint dwProviderFlags;
            public Guid ProviderId;
            public uint dwCatalogEntryId;
            public WSAPROTOCOLCHAIN ProtocolChain;
            public int iVersion;
            public int iAddressFamily;
            public int iMaxSockAddr;
            public int iMinSockAddr;
            public int iSocketType;
            public int iProtocol;
            public int iProtocolMaxOffset;
            public int iNetworkByteOrder;
            public int iSecurityScheme;
            public uint dwMessageSize;
            public uint dwProviderReserved;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szProtocol;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WSAPROTOCOLCHAIN
        {
            /// <summary>
            /// ChainEntries is always marshalled as exactly seven inline uints, whatever ChainLen
            /// holds.
            /// </summary>
            public int ChainLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public uint[] ChainEntries;
        }

        /// <summary>
        /// Initiates use of the Winsock DLL by a process.
        /// </summary>
        /// <param name="wVersionRequested">The highest version of Windows Sockets support that the caller can use. The high order byte specifies the minor version (revision) number; the low-order byte specifies the major version number</param>
        /// <param name="wsaData">A pointer to the WSAData data structure that is to receive details of the Windows Sockets implementation.</param>
        /// <returns>0 if successful, WSA_STATUS otherwise.</returns>
        [DllImport("ws2_32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int WSAStartup(
                            Int16 wVersionRequested, 
                            ref WSAData wsaData);    
        
        /// <summary>
        /// Terminates use of the Winsock 2 DLL (Ws2_32.dll).
        /// </summary>
        /// <returns>0 if successful, WSA_STATUS otherwise.</returns>
        [DllImport("ws2_32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Int32 WSACleanup();

        /// <summary>
        /// Returns extended error information for the last Windows Sockets API call that failed.
        /// </summary>
        [DllImport("ws2_32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Int32 WSAGetLastError();

        /// <summary>
        /// The WSAEnumProtocols function retrieves information about the installed network protocols that are available.
        /// </summary>
        [DllImport("ws2_32.dll")]
        public static extern int WSAEnumProtocols([In] IntPtr lpiProtocols,
                                    [Out] IntPtr ProtocolBuffer,
                                    [In, Out] ref int BufferLength);
        
        /// <summary>
        /// Retrieves the file system path to the network service provider identified by the specified provider GUID.
        /// </summary>
        [DllImport("ws2_32.dll")]
        public static extern int WSCGetProviderPath([In] Guid ProviderId,
                                    [Out] StringBuilder Path,
                                    [In, Out] ref int PathLength,
                                    out int Errno);


        /// <summary>
        /// The WSAEnumNameSpaceProviders function retrieves information about registered namespace providers.
        /// </summary>
        [DllImport("ws2_32.dll")]
        public static extern int WSAEnumNameSpaceProviders([In, Out] ref int BufferLength,
                                    [Out] IntPtr NSBuffer);

        /// <summary>
        /// Returns a list of SESSION_INFO_502 objects
        /// </summary>
        /// <returns>A SESSION_INFO_502 array</returns>
        /// <remarks>
        /// <exceptions>4 Exceptions per API Docs.  ERROR_ACCESS_DENIED, ERROR_INVALID_LEVEL, ERROR_INVALID_PARAMETER, ERROR_NOT_ENOUGH_MEMORY</exceptions>
        /// </remarks>
        [DllImport("netapi32.dll", SetLastError = true)]
        static extern int NetSessionEnum( // returns Win32 Error Code.
                        [In, MarshalAs(UnmanagedType.LPWStr)] string ServerName, // from MSDN:UNC path (\\computername)
                        [In, MarshalAs(UnmanagedType.LPWStr)] string UncClientName, // from MSDN:lpszClientName
                        [In, MarshalAs(UnmanagedType.LPWStr)] string UserName, // from MSDN:lpszUserName, should typically be null per MSDN Doc.
                        Int32 Level, // from MSDN:dwLevel
                        out IntPtr bufptr, // from MSDN:lpBuffer
                        Int32 prefmaxlen, // from MSDN:dwPrefMaxLen
                        ref Int32 entriesread, // from MSDN:dwEntriesRead
                        ref Int32 totalentries, // from MSDN:dwTotalEntries
                        ref int resume_handle // from MSDN:dwResumeHandle
                        );
        /// <summary>
        /// Lists sessions on the local computer at level 502, passing null server, client and user
        /// names and unlimited preferred length. It repeats while the API returns 234
        /// (ERROR_MORE_DATA) and frees each native buffer after its rows are copied.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static SESSION_INFO_502[] EnumSessions()
        {
            IntPtr srvBuffer;
            int entriesRead = 0, totalRecords = 0, resumeHandle = 0;

            srvBuffer = (System.IntPtr)Marshal.SizeOf(typeof(SESSION_INFO_502));
            SESSION_INFO_502[] structArray = new SESSION_INFO_502[0];
            int result = 0;
            do
            {
                result = NetSessionEnum(null, null, null, 502, out srvBuffer, -1, ref entriesRead, ref totalRecords, ref resumeHandle);
                structArray = new SESSION_INFO_502[entriesRead];

                // 234 means more entries remain; rows returned with it are still valid and are
                // read the same way as on success.
                if (result == 234 || result == 0)
                {
                    long strLocation = ((System.IntPtr)srvBuffer).ToInt64();
                    for (int i = 0; i < entriesRead; i++)
                    {
                        // PtrToStructure copies the LPWStr fields into managed strings, so the
                        // native buffer can be freed right after the loop.
                        SESSION_INFO_502 strctSessionInfo = (SESSION_INFO_502)Marshal.PtrToStructure(new System.IntPtr(strLocation), typeof(SESSION_INFO_502));
                        structArray[i] = strctSessionInfo;
                        // Rows are contiguous, so in a 64-bit process the third row starts at the
                        // buffer address plus 2 × 48 = 96.
                        strLocation += Marshal.SizeOf(typeof(SESSION_INFO_502));
                    }
                }
                NetApiBufferFree(srvBuffer);
            } while (result == 234);
            return structArray; // avoids mixed use of arrays and generic lists (which would be overkill anyway)
        }

        /// <summary>
        /// A null ServerName makes NetShareEnum list the shares of the local computer.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        static extern Int32 NetShareEnum(
            StringBuilder ServerName,
            int level,
            ref IntPtr bufPtr,
            uint prefmaxlen,
            ref int entriesread,
            ref int totalentries,
            ref int resume_handle
            );

        [DllImport("Netapi32.dll", SetLastError = true)]
        static extern int NetApiBufferFree(IntPtr Buffer);

        
        /// <summary>
        /// Returns a list of SHARE_INFO_502 objects
        /// </summary>
        /// <returns>A SHARE_INFO_502 array</returns>
        /// <remarks>
        /// <exceptions>4 Exceptions per API Docs.  ERROR_ACCESS_DENIED, ERROR_INVALID_LEVEL, ERROR_INVALID_PARAMETER, ERROR_NOT_ENOUGH_MEMORY</exceptions>
        /// </remarks>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static SHARE_INFO_502[] EnumShares()
        {
            // Rows from every pass are added here, so a result that needs several calls comes back
            // whole.
            List<SHARE_INFO_502> output = new List<SHARE_INFO_502>();

            int entriesRead = 0, totalRecords = 0, resumeHandle = 0;
            int structSize = Marshal.SizeOf(typeof(SHARE_INFO_502));
            IntPtr bufPtr = IntPtr.Zero; //need to free this buffer after unmarshalling the data
            int result = 0;
            do
            {
                // resumeHandle carries the position between passes; with MAX_PREFERRED_LENGTH the
                // whole list normally arrives in one pass.
                result = NetShareEnum(null, 502, ref bufPtr, MAX_PREFERRED_LENGTH, ref entriesRead, ref totalRecords, ref resumeHandle);
                IntPtr currentPtr = bufPtr;
                // Eat from Marshalled result bufptr
                // http://msdn.microsoft.com/en-us/library/windows/desktop/bb525409.aspx
                for (int i = 0; i < entriesRead; i++)
                {
                    SHARE_INFO_502 s502 = (SHARE_INFO_502)Marshal.PtrToStructure(currentPtr, typeof(SHARE_INFO_502));
                    output.Add(s502);
                    currentPtr = new IntPtr(currentPtr.ToInt64() + structSize);
                }
                // Freed on every pass, after PtrToStructure has copied the strings out.
                NetApiBufferFree(bufPtr);
            } while (result == 234);
            return (output.ToArray());
        }
        /// <summary>
        /// Builds a space-delimited list of tokens: modifier flags first, then exactly one base
        /// type. For example, 0x80000003 has STYPE_SPECIAL set and base bits 3, giving Special_LT
        /// followed by IPC_LT; 0 gives only DiskDrive_LT.
        /// </summary>
        public static string ConvertShareType (uint shareType)
        {
            StringBuilder _shareType = new StringBuilder();
            if ((shareType & (uint)SHARE_TYPE.STYPE_TEMPORARY) == (uint)SHARE_TYPE.STYPE_TEMPORARY)
            {
                _shareType.AppendDelimited("Temporary_LT", " ");
            }
            if ((shareType & (uint)SHARE_TYPE.STYPE_SPECIAL) == (uint)SHARE_TYPE.STYPE_SPECIAL)
            {
                _shareType.AppendDelimited("Special_LT", " ");
            }
            // Masking with 3 keeps only the base type bits, and two bits can hold only the four
            // values the switch covers.
            SHARE_TYPE realType = (SHARE_TYPE)(shareType & 3);
            switch (realType)
            {
                case SHARE_TYPE.STYPE_DISKTREE:
                    _shareType.AppendDelimited("DiskDrive_LT", " ");
                    break;
                case SHARE_TYPE.STYPE_PRINTQ:
                    _shareType.AppendDelimited("PrintQueue_LT", " ");
                    break;
                case SHARE_TYPE.STYPE_DEVICE:
                    _shareType.AppendDelimited("CommunicationDevice_LT", " ");
                    break;
                case SHARE_TYPE.STYPE_IPC:
                    _shareType.AppendDelimited("IPC_LT", " ");
                    break;
            }

            return _shareType.ToString();
        }


#region Ip Neighbor

        /// <summary>
        /// Any exception from the newer path, including a Win32Exception for an unexpected error
        /// code, falls back to the IPv4-only table.
        /// </summary>
        public static List<IPNeighbor> GetIpNetTable()
        {
            try
            {
                return GetIpNet6Table();
            }
            catch
            {
                return GetIpNet4Table();
            }
        }

        /// <summary>
        /// Gathers IPv4 rows first and then IPv6 rows into one list.
        /// </summary>
        private static List<IPNeighbor> GetIpNet6Table()
        {
            var output = new List<IPNeighbor>();

            IntPtr ptr;

            WinError error = _Internals.GetIpNetTable2(_Internals.AddressFamily.INet, out ptr);
            switch (error)
            {
                // The native call allocates the table. It is released with FreeMibTable only after
                // its rows have been copied into IPNeighbor objects.
                case WinError.ERROR_SUCCESS:
                    ParseMibIpNetTable2(ptr, output);
                    _Internals.FreeMibTable(ptr);
                    break;
                // If this family is unsupported or has no entries, it adds no rows rather than
                // raising an error, so the IPv6 query still runs.
                case WinError.ERROR_NOT_SUPPORTED:
                case WinError.ERROR_NOT_FOUND:
                    break;
                default:
                    throw new System.ComponentModel.Win32Exception((int)error);
            }

            // IPv6 gets the same handling. A failure here throws even though IPv4 rows were
            // already gathered, and GetIpNetTable then switches to the IPv4-only table.
            error = _Internals.GetIpNetTable2(_Internals.AddressFamily.INet6, out ptr);
            switch (error)
            {
                case WinError.ERROR_SUCCESS:
                    ParseMibIpNetTable2(ptr, output);
                    _Internals.FreeMibTable(ptr);
                    break;
                case WinError.ERROR_NOT_SUPPORTED:
                case WinError.ERROR_NOT_FOUND:
                    break;

                default:
                    throw new System.ComponentModel.Win32Exception((int)error);
            }

            return output;
        }

        /// <summary>
        /// Sizing loop: the first call, with no buffer and size 0, reports
        /// ERROR_INSUFFICIENT_BUFFER and sets the needed size. The block is then grown to pdwSize
        /// and the call retried. If the table grows between calls, the retry fails the same way
        /// with a larger size, and the loop repeats until success, no data or another error.
        /// </summary>
        private static List<IPNeighbor> GetIpNet4Table()
        {
            List<IPNeighbor> neighbors = null;

            UInt32 pdwSize = 0;
            WinError error = _Internals.GetIpNetTable(IntPtr.Zero, ref pdwSize, false);

            // The block starts at one byte and is reallocated on demand. Disposing it at the end
            // is fine because IPNeighbor copies everything it keeps out of the rows.
            using (var mem = new HGlobalMemoryBlock(1))
            {
                while (neighbors == null)
                {
                    switch (error)
                    {
                        case WinError.ERROR_SUCCESS:
                            neighbors = ParseMibIpNetTable(mem);
                            break;

                        case WinError.ERROR_INSUFFICIENT_BUFFER:
                            mem.Reallocate((int)pdwSize);
                            error = _Internals.GetIpNetTable(mem.PtrAt(0), ref pdwSize, false);
                            break;

                        // An empty neighbor table is reported as ERROR_NO_DATA and becomes an
                        // empty list.
                        case WinError.ERROR_NO_DATA:
                            neighbors = new List<IPNeighbor>();
                            break;

                        default:
                            throw new System.ComponentModel.Win32Exception((int)error);
                    }
                }
            }
            return neighbors;
        }

        private static void ParseMibIpNetTable2(
            IntPtr mem,
            List<IPNeighbor> out_list)
        {
            // The count is in the first 4 bytes. Rows start at offset 8 because the header is
            // padded to keep the 88-byte rows, which hold an 8-byte LUID, 8-byte aligned. For
            // example, row 2 starts at 8 + 2 × 88 = 184.
            int count = System.Runtime.InteropServices.Marshal.ReadInt32(mem);
            int offset = 8;
            for (int i = 0; i < count; i++)
            {
                IntPtr current = new IntPtr(mem.ToInt64() + offset);
                var row = System.Runtime.InteropServices.Marshal.PtrToStructure(current, typeof(_Internals.MIB_IPNET_ROW2));
                out_list.Add(new IPNeighbor(row));
                offset += _Internals.MIB_IPNET_ROW2.Size;
            }
        }

        private static List<IPNeighbor> ParseMibIpNetTable(UnmanagedMemoryBlock mem)
        {
            List<IPNeighbor> neighbors = new List<IPNeighbor>();
            // A buffer of 4 bytes or less has no room for any row and gives an empty list.
            if (mem.Length > 4)
            {
                Int32 dwNumEntries = System.Runtime.InteropServices.Marshal.ReadInt32(mem.PtrAt(0));

                int dwOffset = 4;
                for (int i = 0; i < dwNumEntries; ++i)
                {
                    // Stops instead of reading past the buffer when the count claims more rows
                    // than fit. With a 60-byte buffer and 3 claimed rows, the rows at offsets 4
                    // and 28 fit (ending at 28 and 52), but the third would end at 76, so 2 rows
                    // are returned.
                    if (mem.Length < dwOffset + _Internals.MIB_IPNETROW.SizeOf)
                        break;

                    object row = System.Runtime.InteropServices.Marshal.PtrToStructure(mem.PtrAt(dwOffset), typeof(_Internals.MIB_IPNETROW));
                    neighbors.Add(new IPNeighbor(row));

                    dwOffset += _Internals.MIB_IPNETROW.SizeOf;
                }
            }

            return neighbors;
        }

        /// <summary>
        /// Looks up one neighbor by address and interface index. The native call fills in the
        /// remaining row fields, and any nonzero status returns null.
        /// </summary>
        public static IPNeighbor GetIpNetEntry(IPAddress addr, long interface_index)
        {
            try
            {
                // The row constructor throws ArgumentException for families other than IPv4 and
                // IPv6. The catch then returns null, because such an address is not InterNetwork.
                _Internals.MIB_IPNET_ROW2 row = new _Internals.MIB_IPNET_ROW2(addr, interface_index);
                var status = _Internals.GetIpNetEntry2(ref row);
                return ((uint)status == 0U) ? new IPNeighbor(row) : null;
            }
            catch
            {
                // if we get here the system doesn't support GetIpNetEntry2 or GetIpNetTable2 so fall
                // back on GetIpNetTable, which does not support IPV6 lookup
                if (addr.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                    return null;

                // The fallback ignores interface_index and returns the first IPv4 row with an
                // equal address, or null from Find when none matches.
                var output = GetIpNet4Table();
                return output.Find((neighbor) => { return addr.Equals(neighbor.IPAddress); });
            }
        }

#endregion

#region Tcp Table Functions

        /// <summary>
        /// Gets a TCPv4 Table
        /// </summary>
        /// <returns>MIB_TCPROW_OWNER_PID[]</returns>
        /// <remarks>
        /// <exceptions>Unknown, no information available for IPAPI</exceptions>
        /// </remarks>
        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern UInt32 GetExtendedTcpTable(IntPtr pTcpTable, ref int dwOutBufLen, bool sort, int ipVersion, TCP_TABLE_CLASS tblClass, int reserved);
        /// <summary>
        /// Gets every IPv4 TCP row, sorted, with its owning process id. The first call only reports
        /// the needed size in tcpSize, and a failing second call returns null. The buffer is freed
        /// in finally, including on that early return.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static MIB_TCPROW_OWNER_PID[] GetAllTcp4()
        {
            const int AF_INET = 2;    // IP_v4

            MIB_TCPROW_OWNER_PID[] tTable;
            int tcpSize = 0;
            uint err = GetExtendedTcpTable(IntPtr.Zero,
                                        ref tcpSize,
                                        true,
                                        AF_INET,
                                        TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL,
                                        0);
            IntPtr tcpTable = Marshal.AllocHGlobal(tcpSize);
            try
            {
                err = GetExtendedTcpTable(tcpTable, ref tcpSize, true, AF_INET, TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL, 0);
                if (err != 0)
                    return null;

                MIB_TCPTABLE_OWNER_PID tab = (MIB_TCPTABLE_OWNER_PID)Marshal.PtrToStructure(tcpTable, typeof(MIB_TCPTABLE_OWNER_PID));
                // Marshal.SizeOf of the uint count is 4, so rows begin 4 bytes in and follow every
                // 24 bytes after that.
                IntPtr rowPtr = (IntPtr)((long)tcpTable + Marshal.SizeOf(tab.dwNumEntries));
                tTable = new MIB_TCPROW_OWNER_PID[tab.dwNumEntries];
                for (int i = 0; i < tab.dwNumEntries; i++)
                {
                    MIB_TCPROW_OWNER_PID tcpRow = (MIB_TCPROW_OWNER_PID)Marshal.PtrToStructure(rowPtr, typeof(MIB_TCPROW_OWNER_PID));
                    tTable[i] = tcpRow;
                    rowPtr = (IntPtr)((long)rowPtr + Marshal.SizeOf(tcpRow));   // next entry
                }
            }
            finally
            {
                Marshal.FreeHGlobal(tcpTable);
            }
            return tTable;
        }

        public static IPEndPoint GetTcp4EndPoint(MIB_TCPROW_OWNER_PID tcpRow,
                                                bool isRemoteEndPoint)
        {
            Int32 port;
            Int64 ipAddr;
            if (!isRemoteEndPoint)
            {
                // The first port byte is the high byte, so bytes 0x01 and 0xBB give (1 << 8) + 187
                // = 443. The address is passed in its stored network byte order, which the
                // IPEndPoint long constructor expects.
                port = ((tcpRow.localPort1 << 8) + tcpRow.localPort2);
                ipAddr = tcpRow.localAddr;
            }
            else
            {
                port = ((tcpRow.remotePort1 << 8) + tcpRow.remotePort2);
                ipAddr = tcpRow.remoteAddr;
            }
            return new IPEndPoint(ipAddr, port);
        }
#endregion

#region UDP Table Functions

        /// <summary>
        /// Gets a UDPv4 Table
        /// </summary>
        /// <returns>MIB_UDPROW_OWNER_PID[]</returns>
        /// <remarks>
        /// <exceptions>Unknown, no information available for IPAPI</exceptions>
        /// </remarks>
        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern UInt32 GetExtendedUdpTable(IntPtr pTcpTable, ref int dwOutBufLen, bool sort, int ipVersion, UDP_TABLE_CLASS tblClass, int reserved);
        /// <summary>
        /// Same two-call pattern as GetAllTcp4, here for IPv4 UDP endpoints with owning process
        /// ids: 12-byte rows after the 4-byte count.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static MIB_UDPROW_OWNER_PID[] GetAllUdp4()
        {
            // GetExtendedUdpTable Declared Here for convenience.

            const int AF_INET = 2;    // IP_v4

            MIB_UDPROW_OWNER_PID[] uTable;
            int udpSize = 0;
            uint err = GetExtendedUdpTable(IntPtr.Zero,
                                        ref udpSize,
                                        true,
                                        AF_INET,
                                        UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID,
                                        0);
            IntPtr udpTable = Marshal.AllocHGlobal(udpSize);
            try
            {
                err = GetExtendedUdpTable(udpTable, ref udpSize, true, AF_INET, UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID, 0);
                if (err != 0)
                    return null;

                MIB_UDPTABLE_OWNER_PID tab = (MIB_UDPTABLE_OWNER_PID)Marshal.PtrToStructure(udpTable, typeof(MIB_UDPTABLE_OWNER_PID));
                IntPtr rowPtr = (IntPtr)((long)udpTable + Marshal.SizeOf(tab.dwNumEntries));
                uTable = new MIB_UDPROW_OWNER_PID[tab.dwNumEntries];
                for (int i = 0; i < tab.dwNumEntries; i++)
                {
                    MIB_UDPROW_OWNER_PID udpRow = (MIB_UDPROW_OWNER_PID)Marshal.PtrToStructure(rowPtr, typeof(MIB_UDPROW_OWNER_PID));
                    uTable[i] = udpRow;
                    rowPtr = (IntPtr)((long)rowPtr + Marshal.SizeOf(udpRow));   // next entry
                }
            }
            finally
            {
                Marshal.FreeHGlobal(udpTable);
            }
            return uTable;
        }
        public static IPEndPoint GetUdp4EndPoint(MIB_UDPROW_OWNER_PID tcpRow)
        {
            // Port decoding matches GetTcp4EndPoint; UDP rows carry only a local endpoint.
            Int32 port = ((tcpRow.localPort1 << 8) + tcpRow.localPort2);
            Int64 ipAddr = tcpRow.localAddr;

            return new IPEndPoint(ipAddr, port);
        }
#endregion

#region ServerType
        [DllImport("Netapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int NetServerGetInfo(string serverName,
                        int level,
                        out IntPtr pSERVER_INFO_XXX);

        /// <summary>
        /// Reads level-101 info for the local computer and returns its Type bits, which can be
        /// tested against SvType. Any nonzero API status returns 0. A value of 0x1001, for example,
        /// means workstation plus NT.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static int GetServerType()
        {
            IntPtr pBuf = IntPtr.Zero;
            SERVER_INFO_101 si;

            // Call for level 101
            if (NetServerGetInfo(null, 101, out pBuf) != 0)
            {
                return 0;
            }

            si = (SERVER_INFO_101)Marshal.PtrToStructure(pBuf, typeof(SERVER_INFO_101));
            {
                return (si.Type);
            }
        }


#endregion

        /// <summary>
        /// The first call, with a null buffer and zero length, fails with SOCKET_ERROR and stores
        /// the needed length; the buffer is then allocated and the call repeated. If the second
        /// call also fails, the buffer is freed and an exception is thrown with the WSAGetLastError
        /// code. Otherwise the return value is the protocol count.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static List<WSAPROTOCOL_INFO> GetProtocolProviders()
        {
            List<WSAPROTOCOL_INFO> retVal = new List<WSAPROTOCOL_INFO>();

            IntPtr buffer = IntPtr.Zero;
            int bufferLength = 0;

            // Get length
            int totalProtocols = WSAEnumProtocols(IntPtr.Zero, buffer, ref bufferLength);
            if (totalProtocols == (int)WSA_STATUS.SOCKET_ERROR)
            {
                // Allocate Buffer
                buffer = Marshal.AllocHGlobal(bufferLength);
                totalProtocols = WSAEnumProtocols(IntPtr.Zero, buffer, ref bufferLength);
            }

            // Check for Error
            if (totalProtocols == (int)WSA_STATUS.SOCKET_ERROR)
            {
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);

                totalProtocols = WSAGetLastError();
                throw new Exception("Error in WSAEnumProtocol function Err = " + totalProtocols);
            }

            // Read Buffer
            for (int index = 0; index < totalProtocols; index++)
            {
                WSAPROTOCOL_INFO info = new WSAPROTOCOL_INFO();
                // Entries are contiguous, so entry n sits at the buffer address plus n × the
                // marshalled size of WSAPROTOCOL_INFO.
                IntPtr temp = new IntPtr(buffer.ToInt64() + Marshal.SizeOf(info) * index);
                info = (WSAPROTOCOL_INFO)Marshal.PtrToStructure(temp, info.GetType());
                retVal.Add(info);
            }

            if (buffer != IntPtr.Zero)
                Marshal.FreeHGlobal(buffer);

            return retVal;
        }

        public static string GetProviderPath(Guid ProviderId)
        {
            string retVal = string.Empty;

            return retVal;
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static List<WSANAMESPACE_INFO> GetNamespaceProviders()
        {
            List<WSANAMESPACE_INFO> retVal = new List<WSANAMESPACE_INFO>();

            IntPtr buffer = IntPtr.Zero;
            int bufferlen = 0;

            // A zero result from the sizing call leaves the list empty; otherwise bufferlen now
            // holds the needed size. If the second call returns zero or SOCKET_ERROR, nothing is
            // read, and the buffer is freed either way.
            if (WSAEnumNameSpaceProviders(ref bufferlen, buffer) != 0)
            {
                buffer = Marshal.AllocHGlobal(bufferlen);
                int count = WSAEnumNameSpaceProviders(ref bufferlen, buffer);
                // Read Buffer
                if (count > 0)
                {
                    for (int index = 0; index < count; index++)
                    {
                        WSANAMESPACE_INFO info = new WSANAMESPACE_INFO();
                        IntPtr temp = new IntPtr(buffer.ToInt64() + Marshal.SizeOf(info) * index);
                        info = (WSANAMESPACE_INFO)Marshal.PtrToStructure(temp, info.GetType());
                        retVal.Add(info);
                    }
                }
                Marshal.FreeHGlobal(buffer);
            }
            return retVal;
        }

        /// <summary>
        /// The native neighbor-table functions return their Win32 code directly as WinError, which
        /// is why SetLastError is off.
        /// </summary>
        private static class _Internals
        {
            [DllImport("Iphlpapi.dll", EntryPoint = "GetIpNetTable", SetLastError = false)]
            internal static extern WinError GetIpNetTable(
                [In] IntPtr pIpNetTable,
                [In, Out] ref UInt32 pdwSize,
                [In]Boolean bOrder);

            /// <summary>
            /// Allocates the table itself and returns it through Table; on success the caller must
            /// release it with FreeMibTable, as GetIpNet6Table does.
            /// </summary>
            [DllImport("Iphlpapi.dll", EntryPoint = "GetIpNetTable2", SetLastError = false)]
            internal static extern WinError GetIpNetTable2(
                AddressFamily Family,
                [Out] out IntPtr Table);

            /// <summary>
            /// The caller fills in Address and InterfaceIndex; on success the call fills in the
            /// remaining fields of the same row.
            /// </summary>
            [DllImport("Iphlpapi.dll", EntryPoint = "GetIpNetEntry2", SetLastError = false)]
            internal static extern WinError GetIpNetEntry2(
                [In,Out] ref MIB_IPNET_ROW2 Row);

            [DllImport("Iphlpapi.dll", EntryPoint = "FreeMibTable", SetLastError=false)]
            internal static extern void FreeMibTable([In] IntPtr Memory);

            /// <summary>
            /// Values follow the Winsock AF_ numbers; this class uses INet (2) for IPv4 and INet6
            /// (23) for IPv6.
            /// </summary>
            internal enum AddressFamily : ushort
            {
                Unspecified = 0x00,
                Unix = 0x01,
                INet = 0x02,
                ImpLink = 0x03,
                Pup = 0x04,
                Chaos = 0x05,
                NS = 0x06,
                ISO = 0x07,
                ECMA = 0x08,
                Datakit = 0x09,
                CCITT = 0x0A,
                SNA = 0x0B,
                DECnet = 0x0C,
                DLI = 0x0D,
                LAT = 0x0E,
                HyLink = 0x0F,
                AppleTalk = 0x10,
                NetBios = 0x11,
                VoiceView = 0x12,
                Firefox = 0x13,
                Unknown1 = 0x14,
                Banyan = 0x15,
                ATM = 0x16,
                INet6 = 0x17,
                Cluster = 0x18,
                IEEE12844 = 0x19,
                IrDA = 0x1A,
                NetDes = 0x1C,

                IPX = NS,
                OSI = ISO
            }

            internal struct IN6_ADDR
            {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                internal Byte[] Byte;
            };

#pragma warning disable 0649

            /// <summary>
            /// A 28-byte union of the IPv4 and IPv6 socket address layouts, sharing the family at
            /// offset 0. sin_addr and sin6_flowinfo overlap at offset 4, the IPv6 address occupies
            /// bytes 8 through 23, and the scope id bytes 24 through 27.
            /// </summary>
            [StructLayout(LayoutKind.Explicit, Size = 28)]
            internal struct SOCKADDR_INET
            {
                [FieldOffset(0)]
                [MarshalAs(UnmanagedType.U2)]
                public _Internals.AddressFamily sin_family;

                [FieldOffset(2)]
                public ushort sin_port;

                [FieldOffset(4)]
                public uint sin_addr;

                [FieldOffset(4)]
                public uint sin6_flowinfo;

                [FieldOffset(8)]
                public _Internals.IN6_ADDR sin6_addr;

                [FieldOffset(24)]
                public uint sin6_scope_id;
            };

#pragma warning restore 0649

            /// <summary>
            /// A row is 24 bytes: index 4, length 4, inline physical address 8, IPv4 address 4 and
            /// type 4. ParseMibIpNetTable uses SizeOf as its stride.
            /// </summary>
            internal struct MIB_IPNETROW
            {
                internal const int SizeOf = 24;

                internal UInt32 dwIndex;          // Interface index
                internal UInt32 dwPhysAddrLen;    // ARP -> 6, NDN -> 16
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                internal byte[] bPhysAddr;        // 8 - but up to dwPhysAddrLen
                internal UInt32 dwAddr;           // IP address
                internal IPNeighbor.EntryType Type;
            };

            /// <summary>
            /// An 88-byte row with explicit offsets. Size is the stride ParseMibIpNetTable2 uses,
            /// so it must match the layout below.
            /// </summary>
            [StructLayout(LayoutKind.Explicit, Size=88)]
            internal struct MIB_IPNET_ROW2
            {
                internal const int Size = 88;

                internal MIB_IPNET_ROW2(IPAddress addr, long interface_index)
                {
                    this.InterfaceIndex = (uint)interface_index;
                    this.Address = new SOCKADDR_INET();

                    // A ByValArray field must hold a 16-byte array before marshalling, so it is
                    // allocated even for IPv4, where its bytes stay zero.
                    Address.sin6_addr.Byte = new byte[16];

                    if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        Address.sin_family = AddressFamily.INet;
                        Address.sin_addr = BitConverter.ToUInt32(addr.GetAddressBytes(), 0);
                        Address.sin6_flowinfo = Address.sin_addr; // for IPv4, zero out trailing 12 bytes
                    }
                    else if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        Address.sin_family = AddressFamily.INet6;
                        Address.sin6_addr.Byte = addr.GetAddressBytes();
                        // ScopeId is a long in .NET and the native field is 32 bits, hence the
                        // cast.
                        Address.sin6_scope_id = (uint)addr.ScopeId;
                    }
                    else
                    {
                        throw new ArgumentException("addr");
                    }

                    this.InterfaceLuid = 0L;
                    // Allocated at its full 32 bytes so it matches the ByValArray size when
                    // marshalled; with a length of 0, none of its bytes count yet.
                    this.PhysicalAddress = new Byte[32]; // (IF_MAX_PHYS_ADDRESS_LENGTH);
                    this.PhysicalAddressLength = 0;
                    // The output fields start at zero values, and GetIpNetEntry2 overwrites them
                    // on success.
                    this.State = IPNeighbor.NeighborState.Unreachable;
                    this.Flags = 0;
                    this.LastReachableStateChange = 0;
                }

                [Flags]
                internal enum EntryFlags : byte
                {
                    IsRouter = 0x01,
                    IsReachable = 0x02
                };

                [FieldOffset(0), MarshalAs(UnmanagedType.Struct)]
                internal SOCKADDR_INET Address;

                [FieldOffset(28)]
                internal UInt32 InterfaceIndex;

                /// <summary>
                /// Offset 32 keeps the 8-byte LUID 8-byte aligned after the 4-byte index at offset
                /// 28.
                /// </summary>
                [FieldOffset(32)]
                internal UInt64 InterfaceLuid;

                [FieldOffset(40), MarshalAs(UnmanagedType.ByValArray, SizeConst=32)]
                internal Byte[] PhysicalAddress;

                /// <summary>
                /// Gives how many of the 32 PhysicalAddress bytes are valid; IPNeighbor copies at
                /// most 32.
                /// </summary>
                [FieldOffset(72)]
                internal UInt32 PhysicalAddressLength;

                [FieldOffset(76)]
                internal IPNeighbor.NeighborState State;

                /// <summary>
                /// Flags is one byte; bytes 81 to 83 are padding before the 4-byte value at 84,
                /// which ends the row at 88.
                /// </summary>
                [FieldOffset(80)]
                internal EntryFlags Flags;

                [FieldOffset(84)]
                internal UInt32 LastReachableStateChange;
            };

        }

    } // class Network
     
} // namespace WinApi
