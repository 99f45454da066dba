namespace Alvovio.Diag.Database
{
    /// <summary>
    /// The type of license; determines color of icon (Validated in XSL as 'licensetype'
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// lt.colorUndefinedLicense
        /// </summary>
        None,

        /// <summary>
        /// lt.colorNormalLicense
        /// </summary>
        Normal,

        /// <summary>
        /// lt.colorTrialLicense
        /// </summary>
        Trial,

        /// <summary>
        /// lt.colorTempLicense
        /// </summary>
        Temporary,

        /// <summary>
        /// lt.colorInternalLicense
        /// </summary>
        NFR,

        // the key classes that a licensed product's ClassifyKey gives (ProductWrite ranks them)
        Maintenance,
        /// <summary>
        /// Numbers follow order: Maintenance is 5, Eval 6, Offline 7 and DemoProd 8. Every alias
        /// below copies one of these, so inserting a member above changes them all.
        /// </summary>
        Eval,
        Offline,
        DemoProd,
        /// <summary>
        /// a full (paid) key: counted as Maintenance
        /// </summary>
        Full = Maintenance,

        // the key classes EPConsole's ClassifyKey gives: an overdeployed key, like NFR, is not ranked;
        // a trial key ranks as Eval, a temporary (subscription) key as Offline, an active key as Maintenance
        OVERDEPLOYED = DemoProd + 1,
        /// <summary>
        /// Aliases share numbers, so ToString may return any of the equal names. OVERDEPLOYED, at
        /// DemoProd + 1, is 9, the only new number in this block.
        /// </summary>
        TRIAL = Eval,
        SUBSCRIPTION = Offline,
        ACTIVE = Maintenance,

        // the key classes PELVEZO's ClassifyKey gives: a trial or partner evaluation key ranks as Eval,
        // a 1-year or not-for-resale key as DemoProd
        Exec = Eval,
        Xlpd = DemoProd,

        // the license classes of the tool's licence pages: a production (normal) license, a
        // pre-release (temporary) one, and the trial kinds that state an expiration
        Production = Normal,
        PrereleaseTrial = Temporary,
        AnyStatedExpiration = Trial,
        UserCountThenAnyStatedExpiration = Trial,
    }
}
