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
        Silent
    }
}
