namespace Alvovio.Help
{
    /// <summary>
    /// Plain enum rather than flags, so one level is picked and the values cannot be combined.
    /// </summary>
    public enum ProductDataCollectionType
    {
        None = 0,

        LogsOnly = 1,
        Limited = 2,

        AllData = 3,
        // the EPConsole product's default: all its data
        ALL = AllData,
        Proactive180 = 4,
        ProactiveFull = 5,
        // a product's default: all its data
        Full = AllData,
        // the EPClient product's default: all its data
        FIRST_MGMT_GRP = AllData,
        // the scan wizard's names: scan and collect all data, an Alvovio product's data, general
        // data only, an Alvovio product's data in safe mode
        ScanAndDiagnose = AllData,
        AlvovioProductData = AllData,
        GeneralProductData = Limited,
        AlvovioProductSafeMode = 6,
    }
}
