namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Values are explicit and skip 10 and 11, so stored numbers must not be renumbered.
    /// </summary>
    public enum ExpandBy
    {
        NoExpansion = 0,
        None = NoExpansion,
        ProductVar = 1,
        FsRegMap = 2,
        DbVar = 3,
        WindowsFolderVar = 4,
        DosUserVar = 5,
        DosProcessVar = 6,
        DosSystemVar = 7,
        NativeRegValue = 8,
        Wow64RegValue = 9,
        /// <summary>
        /// The Multi members are separate values from their single forms.
        /// </summary>
        ProductVarMulti = 12,
        FsRegMapMulti = 13,
        // a path taken as it is
        File = NoExpansion,
        Disk = NoExpansion,
        Normal = NoExpansion,
        // EPClient: a folder map name (%EPClient.Folder.ConfigDir%) and the Windows folder names of its exceptions (%PROGRAMFILES%)
        System = FsRegMap, Signature = WindowsFolderVar,
        // the names the registry collectors use: the same as the one they are set to, or their own
        NoFileExpansion = NoExpansion,
        Unspecified = NoExpansion,
        RegKeyLocal = Wow64RegValue,
        RegKey64Local = NativeRegValue,
        UserKey = 14,
        UserKeyW = 15,
        ProductDirectory = 16,
        RegForFile = 17,
        RegForFileWow6432Node = 18,
        // the Windows folder names (CommonApplicationData, ...)
        C_D_N_and_V = WindowsFolderVar,
        // the custom file paths: the tool's own process, the user's and the machine's environment
        SD_PATH = DosProcessVar,
        SD_CUSTOM_FILES = DosUserVar,
        SYSTEM_PATH_NO_SUB = DosSystemVar,
        // the names the threat scan uses: a path as it is (its wildcards reach the subdirectories and
        // files), through the process environment, through the Windows folders
        Subdirs = NoExpansion,
        Files = NoExpansion,
        Environment = DosProcessVar,
        WinFolders = WindowsFolderVar,
        Drive = WindowsFolderVar,
        // the Windows collectors' names (042, 055): a path given whole, a product variable, a registry value
        UseNotDefined = NoExpansion, UseApp = NoExpansion, All = NoExpansion, Item = NoExpansion, Value = ProductVar,
        Registry = RegKeyLocal, ExpandByExpandRegValue = RegKeyLocal, ExpandByExpandRegFullValue = RegKey64Local, Guid_Registry = RegForFile,
        // the EPMP collectors' names: a Windows folder name (%ApplicationData%), a path taken as it is,
        // the product's install directory
        Generic = WindowsFolderVar, Nothing = NoExpansion, InstDirPortable = ProductDirectory,
        // 037's Exchange commands: a file named by its full path
        Name = NoExpansion,
        Explicit = NoExpansion,
        // EPConsole's additional database queries: a result file named by its full path
        Unexpanded = NoExpansion,
        // EV: a path under a folder map name (%EV.InstallPath%), an application's configuration path read from the registry
        Directory = FsRegMap,
        RegistryRule = RegKey64Local,
        // PELVEZO's collectors: %windir% and other environment variables, a path as it is, a product variable
        // (%PELVEZO.InPathVersion%), a registry value in the 32-bit or the native view
        WinDir = DosProcessVar, ENVIRONMENT_VARIABLE = DosProcessVar, AtPath = NoExpansion, InPathVersion = ProductVar,
        RegKeyEqOsType32or64 = Wow64RegValue, RegKeyEqOsType64or64 = NativeRegValue,
        // Syvenor's debug items: a key taken as it is, a registry value in the 32-bit view
        Default = NoExpansion, Registry32 = Wow64RegValue,
        Alphabetically = NoExpansion,
        // 033's TextFile: a file inside a package, which it shows without expanding
        Package = 19,
        PartialPackage = 20,
    }
}
