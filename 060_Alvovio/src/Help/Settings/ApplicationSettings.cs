namespace Alvovio.Help.Settings
{
    /// <summary>
    /// Settings of the running application that follow from the installed products.
    /// </summary>
    public static class ApplicationSettings
    {
        /// <summary>
        /// True when the UI shows the consumer products only.
        /// </summary>
        public static bool IsConsumerMode()
        {
            return UiProperties.Current.UiProductDisplayMode == ProductBrand.Consumer;
        }
    }
}
