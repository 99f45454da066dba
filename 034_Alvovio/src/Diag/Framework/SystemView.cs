/*
 * Selects the system view to use: native, the 32-bit WOW64 view, or both. Native is 1 << 0 = 1,
 * Wow64 takes the next value 2, and Both is 1 | 2 = 3, so a bitwise test against Native or Wow64
 * is nonzero for Both as well as for the single view. Every other name is an alias holding one of
 * these three values, and parsing any alias gives the same number. Because values repeat, ToString
 * on a value may return any of the names that share it, so compare values rather than names.
 */
namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Determines view of system - wow / native, or both
    /// </summary>
    public enum SystemView
    {
        /// <summary>
        /// Native view only
        /// </summary>
        Native = (1 << 0),
        /// <summary>
        /// On 64-bit OS, simulates 32-bit view
        /// </summary>
        Wow64,
        /// <summary>
        /// Both
        /// </summary>
        Both = Native | Wow64,
        // names callers use: the 32-bit view, both views, and otherwise the native view
        Admin32Bit = Wow64, Backup32 = Wow64, Bit32 = Wow64, Both32 = Wow64, Explicit_32bit = Wow64,
        /// <summary>
        /// Like the names before it, each name from here through x86 equals Wow64, 2.
        /// </summary>
        Field32 = Wow64, ForceWow64 = Wow64, Forced32BitView = Wow64, HklmBit32 = Wow64, Host32 = Wow64,
        LocalWOW64 = Wow64, Microsoft32 = Wow64, Native32 = Wow64, Native32Bit = Wow64, Native64On32 = Wow64,
        Registry32 = Wow64, Selsarex32 = Wow64, Sys32Bit = Wow64, System32 = Wow64,
        SystemDrive32 = Wow64, ThirtyTwo = Wow64, Value32 = Wow64, Version32 = Wow64, WOW = Wow64,
        Win32 = Wow64, Wow = Wow64, Wow32 = Wow64, Wow6432Node = Wow64, X32 = Wow64, X86 = Wow64,
        X86ON64 = Wow64, X86View = Wow64, _32bitTS = Wow64, x32 = Wow64, x86 = Wow64, All = Both,
        /// <summary>
        /// Override_32bitand64bit and both equal Both, 3; from Active64 onward, every name through
        /// x64 equals Native, 1.
        /// </summary>
        Override_32bitand64bit = Both, both = Both, Active64 = Native, Admin64Bit = Native, Auto = Native,
        Cached = Native, Collected = Native, CollectedSystemOnly = Native, Content = Native, Current = Native,
        CurrentSystem = Native, DEFAULT = Native, Db = Native, Default = Native, Default64bit = Native,
        DefaultView = Native, Details = Native, Effective = Native, Explicit_64bit = Native,
        FileSystem = Native, Files = Native, First = Native, Force64 = Native, Forced64BitView = Native,
        Global = Native, Hidden = Native, HklmNative = Native, Host = Native, Host_64Bit = Native,
        Key64Bit = Native, LOCAL_SYSTEM = Native, Live = Native, Local = Native, LocalSystem = Native,
        Logged_On_User = Native, Memory = Native, NATIVE = Native, Native64 = Native, Native64Bit = Native,
        NativePlatform = Native, NativeSystemView = Native, NativeView = Native, Native_64 = Native,
        NixLog = Native, NoWow64Redirect = Native, Normal = Native, OldView = Native, Orig = Native,
        Os64 = Native, Parameter = Native, Persistent = Native, Product = Native, Raw = Native,
        Registry64 = Native, Sa = Native, Scanned = Native, Scanned64 = Native, Scanner = Native,
        SixtyFour = Native, Sixty_four_bit = Native, SoftwarePlatform = Native,
        Specific = Native, Strict = Native, Sys64Bit = Native, SysNative = Native, System64 = Native,
        SystemDrive64 = Native, SystemVariable = Native, TargetIgnoreRedirect = Native, TargetOs = Native,
        Task = Native, This64BitView = Native, ThisOs = Native, Type_64 = Native, User = Native,
        Version64 = Native, View64Bit = Native, Win64 = Native, Windows64BitView = Native, X64 = Native,
        X86_64OnAmd64 = Native, Yes = Native, kApplications = Native, kGroups = Native, local = Native,
        x64 = Native,
        // PELVEZO's debug settings: the native view, and both views
        NORMAL_VIEW = Native, EXTENDED_VIEW = Both
    }
}
