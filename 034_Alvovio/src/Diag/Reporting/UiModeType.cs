namespace Alvovio.Diag.Reporting
{
    public enum UiModeType
    {
        /// <summary>
        /// running in simple winform mode
        /// </summary>
        Ui,
        /// <summary>
        /// running in auto executed mode
        /// </summary>
        Silent,
        // names callers use
        Action,
        Advanced,
        Automatic,
        Blue,
        Browse,
        Consumer,
        FeatureUse,
        LogFileUploadCancelled,
        /// <summary>
        /// None is 10, not 0, so a default UiModeType reads as Ui.
        /// </summary>
        None,
        Normal,
        Opened,
        Other,
        Reproduce,
        Tech,
        Unknown,
        Update,
        kAuto,
        /// <summary>
        /// These are aliases of Ui (0). A member appended after them without a value would get 1,
        /// Silent's number.
        /// </summary>
        GUI = Ui,
        Ui3 = Ui
    }
}
