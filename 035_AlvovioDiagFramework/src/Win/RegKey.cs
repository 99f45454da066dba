using System;
using System.Security.Permissions;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Alvovio.Diag.Framework.Win;

#pragma warning disable 1591

namespace Alvovio.Diag.Framework.Win
{
    public delegate void APIListenerEvent(object sender, APIListenerEventArgs args);

    /// <summary>
    /// Values are the predefined registry root handles, kept as uint so they can be passed straight
    /// to registry calls without sign issues.
    /// </summary>
    [TypeConverterAttribute(typeof(RegHiveConverter))]
    public enum RegHive : uint
    {
        ClassesRoot = 0x80000000, // HKEY_CLASSES_ROOT  
        CurrentUser = 0x80000001, // HKEY_CURRENT_USER  
        LocalMachine = 0x80000002, // HKEY_LOCAL_MACHINE  
        Users = 0x80000003, // HKEY_USERS  
        CurrentConfig = 0x80000005, // HKEY_CURRENT_CONFIG  
        HKLM = LocalMachine,
        HKLM64 = LocalMachine,
        pHKEY_LOCAL_MACHINE = LocalMachine,
    }

    /// <summary>
    /// Numbers match the registry value type codes, so a value read from the registry casts to this
    /// enum directly.
    /// </summary>
    public enum RegValueKind : uint
    {
        Invalid = 0xFFFFFFFF, // No value: it does not exist or could not be read
        Unknown = 0, // Unknown type
        String = 1, // Null-terminated string
        ExpandString = 2, // Null-terminated string
        Binary = 3, // Binary data in any form
        Dword = 4, // 32-bit number
        DwordBigEndian = 5, // 32-bit number
        Link = 6, // Symbolic link (Unicode)
        MultiString = 7, // Multiple Unicode strings
        ResourceList = 8, // Resource list in the resource map
        FullResourceDescriptor = 9, // Resource list in the hardware description
        ResourceRequirementsList = 10,
        Qword = 11, // 64-bit number
        BinaryDate = 12,
        // names callers use
        REG_SZ = String, SZ = String, sz = String, KIND_SZ = String, REG_EXPAND_SZ = ExpandString, MULTI_SZ = MultiString,
        REG_DWORD = Dword, DWord = Dword, dword = Dword, KIND_DWORD = Dword,
    }

    /// <summary>
    /// Members keep the Win32 names and numbers so a returned error code can be cast and compared
    /// without translation.
    /// </summary>
    public enum WinError : uint
    {
        ERROR_SUCCESS = 0,
        SUCCESS = ERROR_SUCCESS,
        Success = ERROR_SUCCESS,
        NoError = ERROR_SUCCESS,
        None = ERROR_SUCCESS,
        ERROR_FILE_NOT_FOUND = 2,
        FILE_NOT_FOUND = ERROR_FILE_NOT_FOUND,
        FileNotFound = ERROR_FILE_NOT_FOUND,
        ERROR_PATH_NOT_FOUND = 3,
        PathNotFound = ERROR_PATH_NOT_FOUND,
        ERROR_NO_MORE_FILES = 18,
        ERROR_NOT_SUPPORTED = 50,
        ERROR_INSUFFICIENT_BUFFER = 122,
        ERROR_INVALID_NAME = 123,
        ERROR_ALREADY_EXISTS = 183,
        ERROR_BAD_EXE_FORMAT = 193,
        ERROR_NO_DATA = 232,
        /// <summary>
        /// Returned when a buffer was too small for the data; the caller retries with the size
        /// reported.
        /// </summary>
        ERROR_MORE_DATA = 234,
        ERROR_NO_MORE_ITEMS = 259,
        ERROR_NOT_FOUND = 1168,
    }
}
