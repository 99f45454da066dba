namespace Alvovio.Diag.Framework.Win.SMR
{
    public enum ProgramType
    {
        /// <summary>
        /// Numbers are explicit, so list order does not change them. A reused number would make two
        /// names equal and indistinguishable once stored.
        /// </summary>
        Unspecified,
        Driver = 1000,
        Service = 2000,
        Process = 3000,
        LSP = 3500,
        NetworkPlugin = 4000,
        Shortcut = 4500,
        AutorunFile = 4750,
        StartupItem = 5000,
        BHO = 5400,
        BrowserToolbar = 5500,
        BrowserPlugin = 6000,
        ShellExtension = 6500,
        ExplorerPlugin = 7000,
        DNSEntry = 7500,
        NetworkSettings = 8000,
        Directory = 8250,
        File = 9000,
        BootRecord = 9250,
        SystemSettings = 10000,
        // Types the SMR code names that the list above lacks. The engine's numbers for them are
        // not known here (nothing in the code gives them): the values below are placeholders, to
        // be set from the engine's own list. Folder, ServiceDriver and ServiceOther are set only
        // by SmrScanLP for files it collects itself.
        Folder = 10500,
        ServiceDriver = 10600,
        ServiceOther = 10700,
        ColItem = 11000,
        DLL = 11100,
        MSConfigStartupCommon = 11200,
        RegistryValue = 11300,
        Rootkit = 11400,
        TmpPath = 11500,
        ExeScanner = 11600,
        // SMRUiScanViewModel.CanCopy: digital-signature entries, placeholders as above.
        DigSig_Cryptography = 11700,
        DigSig_Embedded = 11800,
        DigSig_HashStr = 11900
    }
}
