namespace Alvovio.Diag.Framework.Win.SMR
{
    public enum ProgramType
    {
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
        SystemSettings = 10000
    }
}
