namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Where a translation or a factory type comes from. Sdb: the session database's texts, and
    /// the factory every type is registered in. Local: the language database beside the program
    /// (SdLang.SdDb), and the factory filled at startup. The other names are the callers' names
    /// for one of the two.
    /// </summary>
    public enum TranslationContext
    {
        Sdb = 0,
        Local = 1,

        // Session database texts, or the factory every type is registered in.
        UserInterface = Sdb,
        FlowDoc = Sdb,
        Raw = Sdb,
        Database = Sdb,
        MultiThreaded = Sdb,
        Minimal = Sdb,
        Normal = Sdb,
        NotLocalized = Sdb,
        Run = Sdb,
        Settings = Sdb,
        SharedDiagnostics = Sdb,
        TestMode = Sdb,
        Trivial = Sdb,

        // Texts of the language database beside the program.
        SupportTool = Local,
        CurrentPerson = Local,
        DatabaseKeys = Local,
        Default = Local,
        DiagEngine = Local,
        DialogContents = Local,
        Display = Local,
        LocalizedText = Local,
        LocalSql = Local,
        Product = Local,
        ProductIso = Local,
        RunTime = Local,
        User = Local,
        WithDefaults = Local,
    }
}
